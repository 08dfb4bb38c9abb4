/*
 * Shows or hides a list of target GameObjects in one of three ways: SetActive on the target,
 * enabling its renderers, or driving a CanvasGroup's alpha, raycast blocking and interactable
 * flag. One-shot requests go through ApplyOnce. It either disables the Animator, writes the state
 * and re-enables it within the same call, or just writes the state. Forced requests run a
 * coroutine that rewrites the last requested state at the end of every frame until StopForce.
 * Renderer and CanvasGroup modes read per-target caches built in Awake and rebuilt by
 * SetControlMode, and every write ends in ApplyToTargets, which raises the on/off events.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Animator が Bound にしている Renderer / SkinnedMeshRenderer の表示を強制 ON/OFF する。
/// 別スクリプトからは SetOnOnce()/SetOffOnce()/ForceOnStart()/ForceOffStart() を呼ぶだけでOK。
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(Animator))]
[AddComponentMenu("VR Helpers/Animation/Animator Bound Visibility Override")]
public class AnimatorBoundVisibilityOverride : MonoBehaviour
{
    /// <summary>
    /// Chooses only how ApplyOnce behaves; ForceOnStart and ForceOffStart start the per-frame loop
    /// whatever this is set to, and SetStrategy maps 0 and 1 onto these members in declaration
    /// order.
    /// </summary>
    public enum Strategy
    {
        SuspendAnimatorOnce,
        ForceEveryFrame
    }

    public enum ControlMode
    {
        ActiveSelf,
        RendererEnabled,
        CanvasGroup
    }

    [Header("基本設定")]
    [SerializeField, Tooltip("表示制御の方式")]
    private ControlMode controlMode = ControlMode.ActiveSelf;

    /// <summary>
    /// Read only when the cache is built, in Awake or SetControlMode; inactive descendants are
    /// included too, because GetComponentsInChildren is called with true.
    /// </summary>
    [SerializeField, Tooltip("RendererEnabled 選択時、ターゲットの子孫 Renderer も含める")]
    private bool includeChildrenRenderers = true;

    [SerializeField, Tooltip("上書きの戦略")]
    private Strategy strategy = Strategy.SuspendAnimatorOnce;

    /// <summary>
    /// Null entries are skipped in every mode; Renderer and CanvasGroup modes act on the cached
    /// components, so a change to this array after Awake reaches them only after SetControlMode
    /// rebuilds the cache, while ActiveSelf reads the array directly.
    /// </summary>
    [SerializeField, Tooltip("ON/OFF したいターゲット（複数指定可）")]
    private GameObject[] targets;

    [Header("デバッグ設定")]
    [SerializeField, Tooltip("最小限のログ（初期はOFF）")]
    private bool enableDebugLog = false;

    /// <summary>
    /// Both events are raised by ApplyToTargets after every one-shot write, even when no target
    /// changed; in the forced loop they are raised only on the first pass and when the forced state
    /// flips.
    /// </summary>
    [Header("イベント（任意）")]
    [SerializeField, Tooltip("ON に切り替わった直後に通知")]
    private UnityEvent onTurnedOn;

    [SerializeField, Tooltip("OFF に切り替わった直後に通知")]
    private UnityEvent onTurnedOff;

    // 内部状態
    private Animator _animator;
    private WaitForEndOfFrame _waitEOF;
    /// <summary>
    /// Non-null while the forced loop is running; StartForce checks it to avoid starting a second
    /// loop, and StopForce uses it to stop the running one.
    /// </summary>
    private Coroutine _forceRoutine;
    private bool _isForceActive;
    /// <summary>
    /// Read by the loop on each pass, so ForceOffStart during a running forced ON only flips this
    /// value and the existing loop writes the new state at the next end of frame.
    /// </summary>
    private bool _lastForcedState;

    // 追加：パフォーマンス & メモリ削減用のキャッシュ
    private Renderer[][] _cachedRendererSets;
    private CanvasGroup[] _cachedCanvasGroups;

    private void Awake()
    {
        _animator = GetComponent<Animator>();
        _waitEOF = new WaitForEndOfFrame();

        // keepAnimatorStateOnDisable: Animator を一時停止しても状態が飛ばないよう保険
        if (_animator != null)
            _animator.keepAnimatorStateOnDisable = true;

        // ControlMode 毎のキャッシュ構築
        CachePerTargetComponents();
    }

    /// <summary>
    /// Only the handle is cleared; _isForceActive and _lastForcedState keep their values, so a
    /// later ForceOnStart or ForceOffStart finds a null handle and starts a fresh loop.
    /// </summary>
    private void OnDisable()
    {
        // Unity stops coroutines on deactivation, so the handle is no longer valid.
        if (!gameObject.activeInHierarchy) _forceRoutine = null;
    }

    // 追加：各 GameObject ごとにパフォーマンス & メモリ削減用のコンポーネントをキャッシュ
    private void CachePerTargetComponents()
    {
        if (targets == null || targets.Length == 0)
        {
            _cachedRendererSets = null;
            _cachedCanvasGroups = null;
            return;
        }

        // Renderer 制御の場合：子孫も含めた Renderer をキャッシュ
        if (controlMode == ControlMode.RendererEnabled)
        {
            if (_cachedRendererSets == null || _cachedRendererSets.Length != targets.Length)
            {
                _cachedRendererSets = new Renderer[targets.Length][];
            }

            for (int i = 0; i < targets.Length; i++)
            {
                GameObject go = targets[i];
                if (go == null)
                {
                    _cachedRendererSets[i] = null;
                    continue;
                }

                if (includeChildrenRenderers)
                {
                    _cachedRendererSets[i] = go.GetComponentsInChildren<Renderer>(true);
                }
                else
                {
                    Renderer r = go.GetComponent<Renderer>();
                    if (r != null)
                    {
                        _cachedRendererSets[i] = new[] { r };
                    }
                    else
                    {
                        _cachedRendererSets[i] = new Renderer[0];
                    }
                }
            }
            return;
        }

        // CanvasGroup 制御の場合：CanvasGroup をキャッシュ（なければ自動追加）
        if (controlMode == ControlMode.CanvasGroup)
        {
            if (_cachedCanvasGroups == null || _cachedCanvasGroups.Length != targets.Length)
            {
                _cachedCanvasGroups = new CanvasGroup[targets.Length];
            }

            for (int i = 0; i < targets.Length; i++)
            {
                GameObject go = targets[i];
                if (go == null)
                {
                    _cachedCanvasGroups[i] = null;
                    continue;
                }

                CanvasGroup cg = go.GetComponent<CanvasGroup>();
                if (cg == null)
                {
                    // Choosing this mode adds a CanvasGroup to each target lacking one, and that
                    // component stays when the mode is switched back.
                    cg = go.AddComponent<CanvasGroup>();
                }
                _cachedCanvasGroups[i] = cg;
            }
            return;
        }

        // それ以外は現状キャッシュ不要
        _cachedRendererSets = null;
        _cachedCanvasGroups = null;
    }

    /// <summary>
    /// 1回だけ ON を適用（戦略は Inspector の設定に従う）
    /// </summary>
    public void SetOnOnce()
    {
        ApplyOnce(true);
    }

    /// <summary>
    /// 1回だけ OFF を適用（戦略は Inspector の設定に従う）
    /// </summary>
    public void SetOffOnce()
    {
        ApplyOnce(false);
    }

    /// <summary>
    /// ForceEveryFrame 戦略でON状態を持続させる
    /// </summary>
    public void ForceOnStart()
    {
        StartForce(true);
    }

    /// <summary>
    /// ForceEveryFrame 戦略でOFF状態を持続させる
    /// </summary>
    public void ForceOffStart()
    {
        StartForce(false);
    }

    /// <summary>
    /// ForceEveryFrame の強制上書きを停止（状態は保持される）
    /// </summary>
    public void StopForce()
    {
        // Stops the loop at once and leaves the targets in whatever state was last written.
        if (_forceRoutine != null)
        {
            StopCoroutine(_forceRoutine);
            _forceRoutine = null;
        }
        _isForceActive = false;

        if (enableDebugLog)
        {
            Debug.Log("[AnimatorBoundVisibilityOverride] 強制上書きを終了");
        }
    }

    /// <summary>
    /// デバッグログを切り替え（UIから呼ぶ用）
    /// </summary>
    public void SetDebugLog(bool on)
    {
        enableDebugLog = on;
    }

    /// <summary>
    /// UnityEvent から呼ぶ用: 戦略を int で指定
    /// 0 = SuspendAnimatorOnce, 1 = ForceEveryFrame
    /// </summary>
    public void SetStrategy(int index)
    {
        if (index < 0 || index > 1)
            return;

        strategy = (Strategy)index;
    }

    /// <summary>
    /// UnityEvent から呼ぶ用: 制御モードを int で指定
    /// 0 = ActiveSelf, 1 = RendererEnabled, 2 = CanvasGroup
    /// </summary>
    public void SetControlMode(int index)
    {
        // Out-of-range values are ignored without touching the cache; a valid value rebuilds the
        // cache right after the assignment, even when the mode is unchanged.
        if (index < 0 || index > 2)
            return;

        controlMode = (ControlMode)index;

        // ControlMode 変更時はキャッシュ構成もやり直す
        CachePerTargetComponents();
    }

    // ========== 実装 ==========

    private void ApplyOnce(bool turnOn)
    {
        // With ForceEveryFrame configured, a one-shot call writes once directly and does not start
        // the per-frame loop.
        if (strategy == Strategy.SuspendAnimatorOnce)
        {
            SuspendAnimatorAndApply(turnOn);
        }
        else
        {
            ApplyToTargets(turnOn);
        }
    }

    /// <summary>
    /// Nothing changes in the calling frame, because the first write waits for the end of the
    /// frame; a second call while the loop runs only replaces the stored state.
    /// </summary>
    private void StartForce(bool turnOn)
    {
        _lastForcedState = turnOn;
        _isForceActive = true;

        if (_forceRoutine == null)
        {
            _forceRoutine = StartCoroutine(ForceRoutine());
        }

        if (enableDebugLog)
        {
            Debug.Log($"[AnimatorBoundVisibilityOverride] 強制上書き開始: {(turnOn ? "ON" : "OFF")}");
        }
    }

    private System.Collections.IEnumerator ForceRoutine()
    {
        // 毎フレーム、アニメーション適用の後に上書きし続ける
        bool? notified = null;
        // notified starts as null, so the first pass always raises an event; afterwards an event
        // is raised only when the stored state differs from the last one notified.
        while (_isForceActive)
        {
            yield return _waitEOF;
            // The turned on/off events fire only when the forced state has switched.
            bool state = _lastForcedState;
            ApplyToTargets(state, notified != state);
            notified = state;
        }

        _forceRoutine = null;
    }

    /// <summary>
    /// All three steps run inside this one call with no frame passing between them; if the Animator
    /// was disabled beforehand, step 1 is skipped but step 3 still enables it.
    /// </summary>
    private void SuspendAnimatorAndApply(bool turnOn)
    {
        // 1) Animator を一時停止
        if (_animator != null && _animator.enabled)
        {
            _animator.enabled = false;
            _animator.Update(0f);
        }

        // 2) その瞬間の bind 値は残っている → そのまま上書き
        ApplyToTargets(turnOn);

        // 3) 安定したフレームでアニメーターを再開
        if (_animator != null)
        {
            _animator.enabled = true;
            _animator.Update(0f);
        }

        if (enableDebugLog)
        {
            Debug.Log($"[AnimatorBoundVisibilityOverride] SuspendAnimatorOnce 適用: {(turnOn ? "ON" : "OFF")}");
        }
    }

    // 最適化：Find を排除・キャッシュを利用
    private void ApplyToTargets(bool turnOn, bool notify = true)
    {
        // Returns before the events, so no event is raised when there are no targets.
        if (targets == null || targets.Length == 0)
        {
            if (enableDebugLog)
            {
                Debug.LogWarning("[AnimatorBoundVisibilityOverride] Targets が空です。処理スキップ");
            }
            return;
        }

        switch (controlMode)
        {
            case ControlMode.ActiveSelf:
                {
                    // ActiveSelf は Find 不要で十分重いのでそのまま
                    for (int i = 0; i < targets.Length; i++)
                    {
                        GameObject go = targets[i];
                        if (go == null)
                            continue;

                        // SetActive is called only when the active flag differs, so repeated
                        // writes of the same state, as in the forced loop, leave the object
                        // untouched.
                        if (go.activeSelf != turnOn)
                        {
                            go.SetActive(turnOn);
                        }
                    }
                    break;
                }

            case ControlMode.RendererEnabled:
                {
                    // キャッシュ済みの Renderer 配列を使って GetComponent を排除
                    if (_cachedRendererSets == null)
                        break;

                    // Iterates the cache rather than targets, so it acts on the targets as they
                    // were when the cache was last built.
                    for (int i = 0; i < _cachedRendererSets.Length; i++)
                    {
                        Renderer[] renderers = _cachedRendererSets[i];
                        if (renderers == null)
                            continue;

                        for (int r = 0; r < renderers.Length; r++)
                        {
                            Renderer rend = renderers[r];
                            if (rend != null && rend.enabled != turnOn)
                            {
                                rend.enabled = turnOn;
                            }
                        }
                    }
                    break;
                }

            case ControlMode.CanvasGroup:
                {
                    // こちらもキャッシュ済み CanvasGroup を利用
                    if (_cachedCanvasGroups == null)
                        break;

                    for (int i = 0; i < _cachedCanvasGroups.Length; i++)
                    {
                        CanvasGroup cg = _cachedCanvasGroups[i];
                        if (cg == null)
                            continue;

                        // Hidden here means transparent, letting raycasts pass through and not
                        // interactable; the GameObject itself stays active.
                        cg.alpha = turnOn ? 1f : 0f;
                        cg.blocksRaycasts = turnOn;
                        cg.interactable = turnOn;
                    }
                    break;
                }
        }

        // イベント呼び出し
        if (!notify) return;
        // Reached even when every target already held the requested state or a cache was null, so
        // listeners can run without any visible change.
        if (turnOn)
        {
            onTurnedOn?.Invoke();
        }
        else
        {
            onTurnedOff?.Invoke();
        }
    }
}
