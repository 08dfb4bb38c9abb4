/*
 * Moves the full-body IK solver's IKPositionWeight linearly from its current value to a target
 * over a set time, one step per physics tick. Each start reads the present weight as its origin,
 * so a new request mid-transition continues without a jump. FixedUpdate advances the timer, raises
 * an optional early event before the end, and snaps to the exact target on completion.
 * SetWeightImmediate cancels the transition and writes the weight at once.
 */
using UnityEngine;
using UnityEngine.Events;
using RootMotion.FinalIK;

/// <summary>
/// FullBodyBipedIKのWeightを指定した時間で目的の値まで遷移させるコンポーネント。
/// アニメーションループへの依存を排除し、FixedUpdateのフレームレートに同期させて遅延を防ぎます。
/// </summary>
[RequireComponent(typeof(FullBodyBipedIK))]
[DefaultExecutionOrder(101)] // FinalIKの計算後にWeightを上書き適用するために実行順序を微調整
public class IKWeightTransitioner : MonoBehaviour
{
    [System.Serializable]
    public struct TransitionSettings
    {
        [Tooltip("目標とするWeight値 (0.0 - 1.0)")]
        [Range(0f, 1f)]
        public float TargetWeight;

        [Tooltip("遷移にかける時間（秒）")]
        [Range(0f, 5f)]
        public float Duration;

        [Header("Pre-Completion Event")]
        [Tooltip("完了の何秒前にイベントを発火するか")]
        [Range(0f, 2f)]
        public float PreCompletionOffset;

        [Tooltip("完了前のイベントを使用するかどうか")]
        public bool EnablePreCompletionEvent;
    }

    [Header("References")]
    [SerializeField] private FullBodyBipedIK _ik;

    [Header("Preset Settings")]
    [SerializeField] private TransitionSettings _settingsOn;
    [SerializeField] private TransitionSettings _settingsOff;

    // 遷移開始時のWeights
    private float _startWeight;

    // 目標のWeight
    private float _targetWeight;

    private float _duration;
    private float _invDuration;

    // 経過時間
    private float _elapsedTime;

    // 完了前イベントを発火する、完了までの残り時間（秒）
    private float _offset;

    // 遷移中フラグ
    private bool _isTransitioning;

    // 完了前イベントが発火済みかどうか
    private bool _preCompletionFired;

    // オフセットを使用するかどうか
    private bool _useOffset;

    /// <summary>
    /// Records which preset was last started through StartTransitionOn or StartTransitionOff;
    /// ToggleTransition reads it to pick the opposite one.
    /// </summary>
    private bool _isOn;

    [Header("Events")]
    public UnityEvent OnTransitionStarted;
    public UnityEvent OnPreCompletionReached;
    public UnityEvent OnTransitionCompleted;

    private void Awake()
    {
        // When none is assigned, it falls back to a FullBodyBipedIK on the same GameObject. With
        // neither, the component disables itself, so FixedUpdate never runs.
        if (_ik == null)
        {
            if (!TryGetComponent(out _ik))
            {
                Debug.LogError($"[{name}] FullBodyBipedIK component not found.");
                enabled = false;
                return;
            }
        }
    }

    /// <summary>
    /// プリセットを使用してWeightを上昇させる遷移を開始します。
    /// </summary>
    public void StartTransitionOn()
    {
        _isOn = true;
        // A disabled IK component is re-enabled so the rising weight has an effect; the Off path
        // leaves its enabled state unchanged.
        if (_ik != null && !_ik.enabled)
        {
            _ik.enabled = true;
        }

        StartTransition(_settingsOn);
    }

    /// <summary>
    /// プリセットを使用してWeightを下降させる遷移を開始します。
    /// </summary>
    public void StartTransitionOff()
    {
        _isOn = false;
        StartTransition(_settingsOff);
    }

    public void ToggleTransition()
    {
        if (_isOn)
        {
            StartTransitionOff();
        }
        else
        {
            StartTransitionOn();
        }
    }

    /// <summary>
    /// 任意の目標値で遷移を開始します（プリセットの時間と完了時間調整を使用）。
    /// </summary>
    public void StartTransitionWithWeight(float weight)
    {
        // The preset is a struct, so this copy can change its target without touching the stored
        // preset. Duration and pre-completion settings are kept, and _isOn is not changed.
        TransitionSettings customSettings = _settingsOn;
        customSettings.TargetWeight = weight;
        StartTransition(customSettings);
    }

    /// <summary>
    /// 設定を適用して遷移（Lerp）を開始します。
    /// </summary>
    /// <param name="settings">補間パラメータ。</param>
    public void StartTransition(TransitionSettings settings)
    {
        if (_ik == null || _ik.solver == null)
        {
            return;
        }

        _startWeight = _ik.solver.IKPositionWeight;
        _targetWeight = Mathf.Clamp01(settings.TargetWeight);

        // A zero duration becomes Mathf.Epsilon, which makes _invDuration huge, so the first
        // FixedUpdate gives t >= 1 and completes at once.
        _duration = Mathf.Max(settings.Duration, Mathf.Epsilon);
        _invDuration = 1f / _duration;

        _offset = settings.PreCompletionOffset;
        _useOffset = settings.EnablePreCompletionEvent;
        
        _elapsedTime = 0f;
        _preCompletionFired = false;
        _isTransitioning = true;

        OnTransitionStarted.Invoke();
    }

    /// <summary>
    /// アニメーションのフレームレートに依存しない固定タイムステップ同期型の物理演算・IK更新処理
    /// </summary>
    private void FixedUpdate()
    {
        if (!_isTransitioning)
        {
            return;
        }

        // Time.fixedDeltaTime を使用して、Physicsや物理IKソルバーのタイミングと完全に同期させる
        _elapsedTime += Time.fixedDeltaTime;

        // 進捗を逆引き除算処理 (0.0 ~ 1.0) で計算
        float t = _elapsedTime * _invDuration;

        // IKのWeightを線形補間で更新
        _ik.solver.IKPositionWeight = Mathf.Lerp(_startWeight, _targetWeight, t);

        // 完了前イベントの監視・発火
        if (_useOffset && !_preCompletionFired && _elapsedTime >= (_duration - _offset))
        {
            // Fires once, when the remaining time drops to the offset: Duration 1 with offset 0.3
            // fires at 0.7 s elapsed. An offset at or above the duration fires on the first tick,
            // and this check runs before completion.
            _preCompletionFired = true;
            OnPreCompletionReached.Invoke();
        }

        // 完了判定
        if (t >= 1f)
        {
            // Mathf.Lerp already clamps t, so this only guarantees the exact target. Example:
            // Duration 0.5 with fixedDeltaTime 0.02 gives _invDuration 2, so t reaches 1 after 25
            // ticks.
            _ik.solver.IKPositionWeight = _targetWeight;
            _isTransitioning = false;
            OnTransitionCompleted.Invoke();
        }
    }

    /// <summary>
    /// 遷移アニメーションを即時停止し、値をセットします。
    /// </summary>
    /// <param name="weight">設定する目標Weight値。</param>
    public void SetWeightImmediate(float weight)
    {
        // The flag is cleared first so FixedUpdate does not overwrite the value on the next tick;
        // no completion event is raised.
        _isTransitioning = false;
        if (_ik != null && _ik.solver != null)
        {
            _ik.solver.IKPositionWeight = Mathf.Clamp01(weight);
        }
    }
}
