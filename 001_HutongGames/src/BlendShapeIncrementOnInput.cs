/*
 * Drives one blend shape weight upward from input. Each performed event of the bound action, or
 * each AddAmount call, raises a target weight capped at maxWeight. Update moves the current weight
 * toward the target at a fixed rate, writes it to the SkinnedMeshRenderer, and fires the threshold
 * and max events. Only SetWeightImmediate can lower the weight. Awake resolves the blend shape
 * index and seeds both weights from the mesh, OnEnable and OnDisable manage the action
 * subscription, and RebindByName and RebindAction swap the shape or action at run time.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

public class BlendShapeIncrementOnInput : MonoBehaviour
{
    // ===== ログ接頭辞 =====
    private static readonly string LogPrefix = "[BlendShapeIncrementOnInput] ";

    // ===============================
    //  Inspector：入力（Input System）
    // ===============================
    [Header("■ 入力（Input System: InputActionReference）")]
    [Tooltip("performed ごとに加算する Action（例：ボタン/トリガー等）")]
    public InputActionReference incrementActionRef;

    /// <summary>
    /// When this is on, the amount per event is addPerTrigger plus the action's float value times
    /// actionValueScale. Example: 10 + 0.5 * 20 = 20.
    /// </summary>
    [Tooltip("Action の float 値を加算量に乗算する（アナログトリガー等）")]
    public bool scaleByActionValue = false;

    [Tooltip("scaleByActionValue 有効時のスケール係数")]
    public float actionValueScale = 1.0f;

    // ===============================
    //  Inspector：ブレンドシェイプ指定
    // ===============================
    [Header("■ 対象ブレンドシェイプ")]
    [Tooltip("加算対象の SkinnedMeshRenderer")]
    public SkinnedMeshRenderer targetSmr;

    [Tooltip("ブレンドシェイプ名（こちらが設定されていれば優先）")]
    public string blendShapeName;

    /// <summary>
    /// This index is used only when blendShapeName is empty. A name that matches no shape leaves
    /// the index unresolved and does not fall back to this number.
    /// </summary>
    [Tooltip("インデックス直接指定（blendShapeName 未設定時に使用）")]
    public int blendShapeIndex = -1;

    // ===============================
    //  Inspector：加算と追従のパラメータ
    // ===============================
    [Header("■ 加算・追従パラメータ")]
    [Tooltip("入力発火1回あたりの加算量（0〜100スケール）")]
    public float addPerTrigger = 10f;

    [Tooltip("currentWeight を targetWeight へ近づける速度（1秒あたりの増分量）")]
    public float increaseSpeedPerSec = 50f;

    [Header("■ 上限・閾値")]
    [Tooltip("ウェイトの上限（通常100）。target/currentともにこの値でクランプ")]
    public float maxWeight = 100f;

    [Tooltip("Time.unscaledDeltaTime を使用（タイムスケール無視）")]
    public bool useUnscaledTime = false;

    // ===============================
    //  Inspector：しきい値とイベント
    // ===============================
    [Tooltip("しきい値（上方向に超えたときイベント発火）")]
    public float thresholdWeight = 50f;

    [Tooltip("閾値イベントを“一度だけ”にするか")]
    public bool thresholdOnce = true;

    [Tooltip("MAXイベントを“一度だけ”にするか")]
    public bool maxOnce = true;

    [Header("■ イベント（UnityEvent）")]
    public UnityEvent OnThresholdReached;   // current >= thresholdWeight（上方向を跨いだ時）
    public UnityEvent OnMaxReached;         // current >= maxWeight（上方向を跨いだ時）

    // ===============================
    //  Inspector：デバッグ（初期OFF）
    // ===============================
    [Header("■ デバッグ（初期OFF）")]
    public bool enableDebugLog = false;

    // ===============================
    //  内部状態
    // ===============================
    private int _resolvedIndex = -1;

    /// <summary>
    /// _currentWeight is the value applied to the mesh, and _targetWeight is where Update is
    /// heading. Outside SetWeightImmediate, the current weight only moves up toward the target.
    /// </summary>
    private float _currentWeight;
    private float _targetWeight;

    // 一度きり制御
    private bool _thresholdFired;
    /// <summary>
    /// Each flag is set whenever its event fires. It blocks repeats only while the matching Once
    /// option is on, and ResetEventArms clears both flags.
    /// </summary>
    private bool _maxFired;

    // 自分で Enable した場合に OnDisable で戻すためのフラグ
    private bool _enabledActionBySelf = false;

    // -----------------------------
    // Unity ライフサイクル
    // -----------------------------
    void Awake() {
        ResolveBlendShapeIndex();

        // 既存ウェイトを currentWeight/targetWeight に反映（存在すれば）
        if (IsSmrValid() && _resolvedIndex >= 0) {
            // Both weights are seeded from the mesh, clamped to 0..100, so the first Update does
            // not jump from zero.
            _currentWeight = Clamp01to100(targetSmr.GetBlendShapeWeight(_resolvedIndex));
            _targetWeight = _currentWeight;
        } else {
            _currentWeight = 0f;
            _targetWeight = 0f;
        }
    }

    void OnEnable() {
        var action = GetAction();
        if (action != null) {
            action.performed += OnActionPerformed;
            if (!action.enabled) {
                action.Enable();
                _enabledActionBySelf = true;
            } else {
                _enabledActionBySelf = false;
            }
        }
        Log("Enabled & input subscribed");
    }

    void OnDisable() {
        var action = GetAction();
        if (action != null) {
            action.performed -= OnActionPerformed;
            if (_enabledActionBySelf && action.enabled) {
                action.Disable();
            }
            _enabledActionBySelf = false;
        }
        Log("Disabled & input unsubscribed");
    }

    void Update() {
        if (!enabled) return; // コンポーネント無効なら何もしない

        if (!IsSmrValid() || _resolvedIndex < 0)
            return;

        // target への追従
        float dt = useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
        // With zero frame time (for example timeScale 0 while useUnscaledTime is off) or a speed
        // of zero or less, the current weight snaps to the target instead of stepping.
        if (dt <= 0f || increaseSpeedPerSec <= 0f) {
            // 速度が0なら即時反映
            if (_currentWeight < _targetWeight) {
                _currentWeight = _targetWeight;
                ApplyWeight(_currentWeight);
                CheckAndFireEvents();
            }
            return;
        }

        if (_currentWeight < _targetWeight) {
            // Example: current 20, target 30, speed 50 and dt 0.1 give 25 this frame, then 30
            // (capped at the target) the next frame.
            float next = _currentWeight + (increaseSpeedPerSec * dt);
            if (next > _targetWeight) next = _targetWeight;

            _currentWeight = next;
            ApplyWeight(_currentWeight);
            CheckAndFireEvents();
        }
        // currentWeight > targetWeight の場合は特に処理なし
    }

    // -----------------------------
    // 入力ハンドラ
    // -----------------------------
    private void OnActionPerformed(InputAction.CallbackContext ctx) {
        if (!enabled) return;

        // 加算量を決定
        float add = addPerTrigger;
        if (scaleByActionValue) {
            float val = 0f;
            // If reading a float fails, the value counts as 0 and only addPerTrigger is added.
            try { val = ctx.ReadValue<float>(); } catch { val = 0f; }
            add += (val * actionValueScale);
        }
        // Totals of zero or less are ignored, so a negative scaled value cannot lower the target.
        // Example: 10 + (-1 * 20) = -10 is dropped.
        if (add <= 0f) return;

        _targetWeight += add;
        if (_targetWeight > maxWeight) _targetWeight = maxWeight;

        Log($"Action performed -> + {add:F2}, target={_targetWeight:F2}");
    }

    // -----------------------------
    // パブリックAPI（他スクリプト/UnityEvent連携）
    // -----------------------------
    /// <summary>固定量を加算（InspectorのUnityEventからFloatで呼べます）</summary>
    public void AddAmount(float amount) {
        if (!enabled) return;
        if (amount <= 0f) return;

        _targetWeight += amount;
        if (_targetWeight > maxWeight) _targetWeight = maxWeight;

        Log($"AddAmount {amount:F2} -> target={_targetWeight:F2}");
    }

    /// <summary>現フレームで即時にウェイトを強制（current/target 同期、線形補間なし）</summary>
    public void SetWeightImmediate(float weight) {
        // Sets both weights so Update has nothing to chase. This path does not check events, and
        // the Once flags stay as they were.
        if (!enabled) return;

        float w = Clamp01to100(weight);
        _currentWeight = w;
        _targetWeight = w;

        if (IsSmrValid() && _resolvedIndex >= 0) {
            targetSmr.SetBlendShapeWeight(_resolvedIndex, w);
        }
        Log($"SetWeightImmediate -> {w:F2}");
    }

    /// <summary>しきい値/MAX の一度きりイベントを再度“発火可能”な状態にリセット</summary>
    public void ResetEventArms() {
        _thresholdFired = false;
        _maxFired = false;
        Log("Event arms reset");
    }

    /// <summary>名前指定でブレンドシェイプを再バインド（動的切替用）</summary>
    public void RebindByName(string newBlendShapeName) {
        if (!enabled) return;

        blendShapeName = newBlendShapeName;
        // Re-resolves using the new name; an empty name falls back to blendShapeIndex. The current
        // weight is written to the new shape, while the previous shape keeps its last value.
        ResolveBlendShapeIndex();
        // 形状が変わった場合は現在weightを再適用しておく
        if (IsSmrValid() && _resolvedIndex >= 0) {
            targetSmr.SetBlendShapeWeight(_resolvedIndex, _currentWeight);
        }
        Log($"RebindByName -> {blendShapeName}");
    }

    /// <summary>アクションを差し替えたい場合（任意のInputActionReference）</summary>
    public void RebindAction(InputActionReference newRef) {
        // OnDisable and OnEnable are called directly so the old action is unsubscribed, and
        // disabled if this component enabled it, before the reference changes. While the component
        // is disabled, the next real OnEnable subscribes the new action.
        bool wasEnabled = enabled;
        if (wasEnabled) OnDisable();  // いったん購読解除

        incrementActionRef = newRef;

        if (wasEnabled) OnEnable();  // 新しい Action に購読
        Log("RebindAction");
    }

    // -----------------------------
    // 内部ユーティリティ
    // -----------------------------
    private InputAction GetAction() {
        return incrementActionRef != null ? incrementActionRef.action : null;
    }

    /// <summary>
    /// A non-empty name takes priority and is compared exactly, case included; the first matching
    /// shape wins.
    /// </summary>
    private void ResolveBlendShapeIndex() {
        _resolvedIndex = -1;

        if (!IsSmrValid()) return;

        if (!string.IsNullOrEmpty(blendShapeName)) {
            // 名前検索
            var mesh = targetSmr.sharedMesh;
            if (mesh != null) {
                int count = mesh.blendShapeCount;
                for (int i = 0; i < count; i++) {
                    if (mesh.GetBlendShapeName(i) == blendShapeName) {
                        _resolvedIndex = i;
                        break;
                    }
                }
            }
        } else if (blendShapeIndex >= 0) {
            // インデックス指定
            _resolvedIndex = blendShapeIndex;
        }

        if (_resolvedIndex < 0) {
            LogWarn("ブレンドシェイプが見つかりません。name/index設定を確認してください。");
        } else {
            Log($"Resolved Index = {_resolvedIndex}");
        }
    }

    private void ApplyWeight(float w) {
        if (!IsSmrValid() || _resolvedIndex < 0) return;
        float val = Clamp01to100(w);
        targetSmr.SetBlendShapeWeight(_resolvedIndex, val);
    }

    /// <summary>
    /// These checks test the current level, not a crossing. With a Once option off, the event fires
    /// on every Update step in which the weight rises while at or above the level. Update calls
    /// this only while the weight is moving up, so nothing fires while it holds steady.
    /// </summary>
    private void CheckAndFireEvents() {
        // 閾値（上方向を跨いだ時のみ、OnceならON）
        if (_currentWeight >= thresholdWeight) {
            if (!_thresholdFired || !thresholdOnce) {
                _thresholdFired = true;
                OnThresholdReached?.Invoke();
                Log($"Threshold reached ({thresholdWeight:F2})");
            }
        }

        // MAX（上方向を跨いだ時のみ、OnceならON）
        if (_currentWeight >= maxWeight) {
            if (!_maxFired || !maxOnce) {
                _maxFired = true;
                OnMaxReached?.Invoke();
                Log($"Max reached ({maxWeight:F2})");
            }
        }
    }

    private bool IsSmrValid() {
        return targetSmr != null && targetSmr.sharedMesh != null;
    }

    /// <summary>
    /// This is a fixed 0..100 range, independent of maxWeight.
    /// </summary>
    private static float Clamp01to100(float v) {
        if (v < 0f) return 0f;
        if (v > 100f) return 100f;
        return v;
    }

    private void Log(string msg) {
        if (!enableDebugLog) return;
        Debug.Log(LogPrefix + msg, this);
    }

    private void LogWarn(string msg) {
        if (!enableDebugLog) return;
        Debug.LogWarning(LogPrefix + msg, this);
    }
}
