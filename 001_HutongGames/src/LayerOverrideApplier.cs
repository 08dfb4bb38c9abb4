/*
 * Forces a chosen layer onto the root GameObject and all its descendants, either at once or
 * through a coroutine that waits and then writes the layer again several times, so the result
 * holds against code that changes layers over later frames. Each apply checks the root and layer
 * setting, builds or reuses a flat list of the hierarchy, writes the layer to each entry, then
 * raises OnApplied. The list and the traversal stack are fields reused across calls, and
 * SetTargetRoot empties the list so the next apply rebuilds it. At most one delayed routine runs
 * at a time, tracked in _running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// AutoHand の Grabbable 解除後などにレイヤーが書き換わった場合、
/// Inspector で指定した値へ「都度上書き適用」するコンポーネント。
/// 
/// 設計方針：
/// ・ゲーム本体の挙動は一切変更しない（参照しない）。
/// ・任意の GameObject(Prefab/Instance) に手動追加して使う。
/// ・可能な限りメモリ効率重視：ターゲット直下から子孫を走査し、
///   List<Transform> と Stack を軽量再利用。Start/Update/LINQ 依存なし。
/// </summary>
public class LayerOverrideApplier : MonoBehaviour
{
    [Header("◆ 対象設定")]
    [Tooltip("レイヤーを書き換えるルート。子孫すべてを上書きします。")]
    [SerializeField] private GameObject targetRoot;

    [Header("◆ レイヤー設定")]
    [Tooltip("インデックス指定で上書きするレイヤー。useLayerName=falseのとき使用")]
    [Range(0, 31)]
    [SerializeField] private int layerIndex = 0;

    [Tooltip("レイヤー名（存在しない場合は処理しません）")]
    [SerializeField] private string layerName = "Default";

    [Tooltip("レイヤー名で上書きする場合はこちらを有効にします。")]
    [SerializeField] private bool useLayerName = false;

    [Header("◆ 自動実行")]
    [Tooltip("OnEnable時に自動で適用（遅延付き）します。")]
    [SerializeField] private bool applyOnEnable = false;

    [Header("◆ 遅延/リトライ設定")]
    [Tooltip("最初の適用までの遅延秒数（AutoHand等によるレイヤー強制変更後に上書きしたい場合に使用）")]
    [SerializeField, Min(0f)] private float firstDelaySeconds = 0.05f;

    [Tooltip("上書き適用を繰り返す回数（AutoHand側が複数フレームに渡ってレイヤーを変更する場合の保険）。0なら1回のみ。")]
    [SerializeField, Min(0)] private int retryCount = 2;

    [Tooltip("リトライ間隔秒数")]
    [SerializeField, Min(0f)] private float retryIntervalSeconds = 0.05f;

    [Header("◆ デバッグ出力")]
    [Tooltip("ログ出力を有効化（初期値はOFF推奨）")]
    [SerializeField] private bool enableDebugLog = false;

    [Header("◆ UnityEvents（外部からフック可能）")]
    [Tooltip("適用が完了したタイミングで呼ばれます（各リトライごとに発火）。")]
    public UnityEvent OnApplied;

    // 内部：再利用コレクション（GC抑制）
    private readonly List<Transform> _cachedTransforms = new List<Transform>(128);
    private readonly Stack<Transform> _workStack = new Stack<Transform>(128);

    /// <summary>
    /// Handle to the active ApplyRoutine, or null when none runs; StartApplyRoutine stops it before
    /// starting another, and the routine clears it when it ends.
    /// </summary>
    private Coroutine _running;

    // =========================================================
    // Public API
    // =========================================================

    /// <summary>直ちに適用（遅延なし）</summary>
    public void ApplyNow()
    {
        if (!ValidateTarget()) return;
        CacheHierarchyIfNeeded();
        ApplyLayerToCached();
        SafeInvokeAppliedEvent();
        Log("[ApplyNow] 1回適用完了。");
    }

    /// <summary>Inspector値（firstDelay/retryCount/interval）を使って遅延適用を開始</summary>
    public void ApplyWithConfiguredDelay()
    {
        if (!ValidateTarget()) return;
        StartApplyRoutine(firstDelaySeconds, retryCount, retryIntervalSeconds);
        Log("[ApplyWithConfiguredDelay] 遅延適用を開始。");
    }

    /// <summary>実行中の遅延適用があればキャンセル</summary>
    public void CancelApplying()
    {
        if (_running != null)
        {
            StopCoroutine(_running);
            _running = null;
            Log("[CancelApplying] 遅延適用をキャンセル。");
        }
    }

    /// <summary>ターゲットを差し替え（任意実行用）</summary>
    public void SetTargetRoot(GameObject newRoot)
    {
        // Emptying the cached list below makes the count check in CacheHierarchyIfNeeded fail,
        // which forces a full rebuild from the new root on the next apply.
        targetRoot = newRoot;
        // キャッシュは次回の Apply で再キャッシュ
        _cachedTransforms.Clear();
        Log("[SetTargetRoot] 対象を差し替え。");
    }

    /// <summary>インデックスで設定（0〜31）。useLayerName は false になります。</summary>
    public void SetLayerIndex(int newIndex)
    {
        if (newIndex < 0 || newIndex > 31)
        {
            LogWarning("[SetLayerIndex] 0〜31の範囲外です。処理しません。");
            return;
        }
        // Switching modes here means later applies use this index even if a layer name was set
        // earlier; SetLayerName does the reverse.
        useLayerName = false;
        layerIndex = newIndex;
        Log("[SetLayerIndex] レイヤーインデックスを更新。");
    }

    /// <summary>名前で設定。useLayerName は true になります。</summary>
    public void SetLayerName(string newName)
    {
        if (string.IsNullOrEmpty(newName))
        {
            LogWarning("[SetLayerName] 空のレイヤー名は無効です。");
            return;
        }
        // Whether the name exists is not checked here; ValidateTarget rejects it at the next apply
        // if the project defines no such layer.
        useLayerName = true;
        layerName = newName;
        Log("[SetLayerName] レイヤー名を更新。");
    }

    // =========================================================
    // Lifecycle
    // =========================================================

    private void OnEnable()
    {
        if (applyOnEnable)
        {
            ApplyWithConfiguredDelay();
        }
    }

    // =========================================================
    // Internal: ルーチン
    // =========================================================

    private void StartApplyRoutine(float startDelay, int retries, float interval)
    {
        if (!ValidateTarget()) return;

        // A second call restarts the routine instead of queuing, discarding the pending waits of
        // the first.
        if (_running != null)
        {
            StopCoroutine(_running);
            _running = null;
        }

        _running = StartCoroutine(ApplyRoutine(startDelay, retries, interval));
    }

    private IEnumerator ApplyRoutine(float startDelay, int retries, float interval)
    {
        // 最初にキャッシュ（生成/再同期コスト軽減）
        CacheHierarchyIfNeeded();

        if (startDelay > 0f)
            yield return new WaitForSeconds(startDelay);

        // The routine makes retries + 1 passes, never fewer than one. With the defaults
        // (retryCount 2, firstDelay 0.05, interval 0.05), the layer is written at about 0.05, 0.10
        // and 0.15 seconds. A negative retries value still gives one pass.
        int total = Mathf.Max(1, retries + 1);
        for (int i = 0; i < total; i++)
        {
            ApplyLayerToCached();
            SafeInvokeAppliedEvent();

            // No wait follows the last pass, and an interval of 0 makes all passes run in the same
            // frame.
            if (i < total - 1 && interval > 0f)
                yield return new WaitForSeconds(interval);
        }

        Log($"[ApplyRoutine] 適用完了（合計{total}回）。");
        _running = null;
    }

    // =========================================================
    // Internal: ユーティリティ
    // =========================================================

    private bool ValidateTarget()
    {
        if (targetRoot == null)
        {
            LogWarning("[ValidateTarget] targetRootが未設定です。");
            return false;
        }

        // Only the active mode is checked: in name mode layerIndex is ignored, and NameToLayer
        // returns -1 for a name not defined in the project.
        if (useLayerName)
        {
            int idx = LayerMask.NameToLayer(layerName);
            if (idx == -1)
            {
                LogWarning($"[ValidateTarget] レイヤー名 '{layerName}' が見つかりません。Project Settings > Tags and Layers を確認してください。");
                return false;
            }
        }
        else
        {
            if (layerIndex < 0 || layerIndex > 31)
            {
                LogWarning("[ValidateTarget] layerIndexは0〜31で指定してください。");
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns the layer to write. In name mode it looks up layerName and falls back to 0 if the
    /// lookup fails; otherwise it returns layerIndex.
    /// </summary>
    private int GetTargetLayerIndex()
    {
        if (useLayerName)
        {
            int idx = LayerMask.NameToLayer(layerName);
            // ValidateTargetで存在チェック済み
            return (idx != -1) ? idx : 0;
        }
        return layerIndex;
    }

    /// <summary>
    /// The list is reused when it is non-empty and its first entry, the root of the last walk,
    /// still exists and shares targetRoot's top-level transform. Otherwise the list is rebuilt by
    /// popping nodes from a stack and pushing each node's direct children, so every descendant,
    /// active or inactive, is collected once.
    /// </summary>
    private void CacheHierarchyIfNeeded()
    {
        // 既にキャッシュ済みで、ターゲットが変わっていなければ終了。
        // ※ 変わっていないかの判定は軽量化のため簡易に（ルートTransform比較）
        if (_cachedTransforms.Count > 0 && _cachedTransforms[0] != null && _cachedTransforms[0].root == targetRoot.transform.root)
        {
            return;
        }

        _cachedTransforms.Clear();
        _workStack.Clear();

        // 幅優先 or 深さ優先は不問。処理順序は適用結果に影響しない前提（単純セット）。
        Transform root = targetRoot.transform;
        _workStack.Push(root);

        while (_workStack.Count > 0)
        {
            Transform t = _workStack.Pop();
            // The root is popped first, so it always sits at index 0, which the reuse check above
            // depends on.
            _cachedTransforms.Add(t);

            // 直接の子だけをスタックに積む（再帰で巡回しているのと等価）
            int childCount = t.childCount;
            for (int i = 0; i < childCount; i++)
            {
                Transform child = t.GetChild(i);
                _workStack.Push(child);
            }
        }

        Log($"[CacheHierarchyIfNeeded] キャッシュ数: {_cachedTransforms.Count} 個。");
    }

    private void ApplyLayerToCached()
    {
        int layerIdx = GetTargetLayerIndex();

        // 上書き（Start/Update等を使わず、呼び出し時のみ）
        // null はスキップ（非アクティブオブジェクトも対象に含む）
        for (int i = 0; i < _cachedTransforms.Count; i++)
        {
            var t = _cachedTransforms[i];
            // Entries whose objects were destroyed after caching compare equal to null under
            // Unity's equality and are skipped.
            if (t == null) continue;

            t.gameObject.layer = layerIdx;
        }

        Log($"[ApplyLayerToCached] 階層 {_cachedTransforms.Count} 個にレイヤー {layerIdx} を適用。");
    }

    private void SafeInvokeAppliedEvent()
    {
        if (OnApplied != null)
        {
            // Listener exceptions are caught so that, inside ApplyRoutine, a failing listener does
            // not end the coroutine and drop the remaining passes.
            try
            {
                OnApplied.Invoke();
            }
            catch (System.Exception e)
            {
                LogWarning("[OnApplied] 例外: " + e.Message);
            }
        }
    }

    private void Log(string msg)
    {
        if (!enableDebugLog) return;
        Debug.Log("[LayerOverrideApplier] " + msg, this);
    }

    /// <summary>
    /// Both logging helpers are gated by enableDebugLog, so validation warnings are silent too when
    /// it is off.
    /// </summary>
    private void LogWarning(string msg)
    {
        if (!enableDebugLog) return;
        Debug.LogWarning("[LayerOverrideApplier] " + msg, this);
    }
}
