/*
 * Turns an NPC's head toward one of several inspector-listed targets after the FullBodyBipedIK
 * solver has run, blending between the solved pose and a full look-at by a weight from 0 to 1.
 * Start finds the IK component and head bone, applies the default speed and target, and subscribes
 * UpdateLookAt to the solver's OnPostUpdate. After that, OnEnable and OnDisable subscribe and
 * unsubscribe it. Public calls start one coroutine at a time that moves the shared weight in
 * fixed-timestep steps. A target switch fades to zero, swaps the target, then fades back to the
 * maximum.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RootMotion.FinalIK;
[RequireComponent(typeof(FullBodyBipedIK))]
public class NPCFBBIKLookAtController : MonoBehaviour
{
    [HeaderAttribute("Target Settings")]
    [SerializeField] private List<LookAtTarget> _targets = new List<LookAtTarget>();
    [SerializeField][TooltipAttribute("起動時にデフォルトで選択するターゲットのインデックス")] private int _defaultTargetIndex = 0;

    [HeaderAttribute("Weight Settings")]
    [SerializeField][RangeAttribute(0f, 1f)][TooltipAttribute("目標とする最終的な最大重み")] private float _maxTargetWeight = 1.0f;
    [SerializeField][TooltipAttribute("起動時に即座に注視を開始するか")] private bool _playOnAwake = true;
    /// <summary>
    /// Stays false until Start finishes, so OnEnable does not subscribe before Start has found the
    /// solver.
    /// </summary>
    private bool _isInitialized = false;

    [HeaderAttribute("Speed Settings")]
    [SerializeField] private List<SpeedSettings> _speedPresets = new List<SpeedSettings>();
    [SerializeField][TooltipAttribute("デフォルトで使用する速度設定のインデックス")] private int _defaultSpeedIndex = 0;
    /// <summary>
    /// Weight change per second used by FadeRoutine, left at 5 when no speed presets exist. For
    /// example, 5 with a 0.02 s fixed step moves the weight 0.1 per step, so a full 0-to-1 fade
    /// takes 10 steps.
    /// </summary>
    private float _activeLerpSpeed = 5.0f;

    [HeaderAttribute("Bone References")]
    [SerializeField][TooltipAttribute("アバターの頭部ボーン")] private Transform _headBone;

    [HeaderAttribute("Debug Settings")]
    [SerializeField][TooltipAttribute("チェックを入れると、LookAtの状態をPlayer.logに出力します")] private bool _enableDebugLog = false;

    private FullBodyBipedIK _fbbik;
    private Transform _activeTarget;
    /// <summary>
    /// Blend factor read by UpdateLookAt on each solver update; at or below 0.001 the head is left
    /// as the solver posed it.
    /// </summary>
    private float _currentWeight = 0f;
    /// <summary>
    /// Handle of the running fade or switch routine, cleared by StopSequence so a new sequence
    /// never runs alongside an old one.
    /// </summary>
    private Coroutine _sequenceCoroutine;
    /// <summary>
    /// Created once in Start and reused by every fade step.
    /// </summary>
    private WaitForFixedUpdate _waitFixedUpdate;
    /// <summary>
    /// Time of the last status log, which limits UpdateLookAt's debug output to about one line per
    /// second.
    /// </summary>
    private float _lastLogTime;

    [System.Serializable]
    public struct LookAtTarget
    {
        [TooltipAttribute("ターゲットの識別名")] public string name;
        [TooltipAttribute("注視対象のTransform")] public Transform transform;
    }

    [System.Serializable]
    public struct SpeedSettings
    {
        [TooltipAttribute("速度設定の識別名")] public string name;
        [TooltipAttribute("重み変化のスピード (1.0に到達するまでの速さ)")][RangeAttribute(0.1f, 20.0f)] public float speed;
    }

    private void Start()
    {
        // Each failed check below disables the component and returns before _isInitialized is set,
        // so no subscription is made.
        if (!TryGetComponent(out _fbbik))
        {
            Debug.LogError($"[{name}] FullBodyBipedIK not found.");
            enabled = false;
            return;
        }

        if (_fbbik.solver == null)
        {
            Debug.LogError($"[{name}] FBIK Solver is null.");
            enabled = false;
            return;
        }

        // Falls back to the head bone in the IK references when none was assigned in the
        // inspector.
        if (_headBone == null && _fbbik.references != null)
        {
            _headBone = _fbbik.references.head;
        }

        if (_headBone == null)
        {
            Debug.LogError($"[{name}] Head Bone is not assigned.");
            enabled = false;
            return;
        }

        _waitFixedUpdate = new WaitForFixedUpdate();

        // デフォルト速度の適用
        if (_speedPresets.Count > 0)
        {
            // Out-of-range indices are clamped rather than rejected: index 5 with three presets
            // uses index 2, and -1 uses 0.
            int speedIdx = Mathf.Clamp(_defaultSpeedIndex, 0, _speedPresets.Count - 1);
            _activeLerpSpeed = _speedPresets[speedIdx].speed;
        }

        // デフォルトターゲットの設定
        if (_playOnAwake && _targets.Count > 0)
        {
            // The weight jumps straight to its maximum here with no fade. With _playOnAwake off,
            // no target is set and the weight stays 0, so the head is untouched until a switch
            // call.
            int targetIdx = Mathf.Clamp(_defaultTargetIndex, 0, _targets.Count - 1);
            _activeTarget = _targets[targetIdx].transform;
            _currentWeight = _maxTargetWeight;
        }

        if (_enableDebugLog)
        {
            string targetName = _activeTarget != null ? _activeTarget.name : "None";
            Debug.Log($"[{name}] LookAt Start - PlayOnAwake: {_playOnAwake}, InitialTarget: {targetName}, InitialWeight: {_currentWeight}", this);
        }

        _isInitialized = true;

        // Ensure we are registered even if OnEnable was called before Start completed or component was already active
        if (enabled && _fbbik != null && _fbbik.solver != null)
        {
            _fbbik.solver.OnPostUpdate -= UpdateLookAt; // Prevent double registration
            _fbbik.solver.OnPostUpdate += UpdateLookAt;
            if (_enableDebugLog) Debug.Log($"[{name}] Start: (Re)Registered to FBBIK OnPostUpdate", this);
        }
    }

    private void OnEnable()
    {
        if (!_isInitialized)
        {
            // 初期化完了前は、Start内での登録を待機する（二重登録防止）
            return;
        }

        if (_fbbik != null && _fbbik.solver != null)
        {
            // Paired with the removal in OnDisable, so enable and disable cycles add and remove
            // the handler together.
            _fbbik.solver.OnPostUpdate += UpdateLookAt;
            if (_enableDebugLog)
            {
                Debug.Log($"[{name}] OnEnable: Registered to FBBIK OnPostUpdate", this);
            }
        }
    }

    private void OnDisable()
    {
        if (_fbbik != null && _fbbik.solver != null)
        {
            _fbbik.solver.OnPostUpdate -= UpdateLookAt;
            if (_enableDebugLog)
            {
                Debug.Log($"[{name}] OnDisable: Unregistered from FBBIK OnPostUpdate", this);
            }
        }

        // Stopping the routine leaves the weight wherever the fade had reached; it is not reset.
        StopSequence();
    }

    public void SwitchTargetByIndex(int index)
    {
        if (_enableDebugLog) Debug.Log($"[{name}] SwitchTargetByIndex: {index}", this);
        // An out-of-range index is ignored, leaving the current target and weight unchanged.
        if (index < 0 || index >= _targets.Count)
        {
            if (_enableDebugLog) Debug.LogWarning($"[{name}] SwitchTargetByIndex: Index out of range", this);
            return;
        }
        StartTargetSwitchSequence(_targets[index].transform);
    }

    public void SwitchTargetByName(string targetName)
    {
        if (_enableDebugLog) Debug.Log($"[{name}] SwitchTargetByName: {targetName}", this);
        // The first entry whose name equals targetName is used; a miss changes nothing.
        for (int i = 0; i < _targets.Count; i++)
        {
            if (_targets[i].name == targetName)
            {
                StartTargetSwitchSequence(_targets[i].transform);
                return;
            }
        }
        if (_enableDebugLog) Debug.LogWarning($"[{name}] SwitchTargetByName: Target '{targetName}' not found in list", this);
    }

    public void SetSpeedByName(string speedName)
    {
        if (_enableDebugLog) Debug.Log($"[{name}] SetSpeedByName: {speedName}", this);
        // A name with no preset leaves the speed unchanged. A fade already running picks up a new
        // speed on its next step, because FadeRoutine reads the field every step.
        for (int i = 0; i < _speedPresets.Count; i++)
        {
            if (_speedPresets[i].name == speedName)
            {
                _activeLerpSpeed = _speedPresets[i].speed;
                return;
            }
        }
    }

    public void FadeOut()
    {
        if (_enableDebugLog) Debug.Log($"[{name}] FadeOut called", this);
        // FadeOut and FadeIn keep the current target and only move the weight, to 0 or to
        // _maxTargetWeight.
        StartWeightFadeSequence(0f);
    }

    public void FadeIn()
    {
        if (_enableDebugLog) Debug.Log($"[{name}] FadeIn called", this);
        StartWeightFadeSequence(_maxTargetWeight);
    }

    private void StartTargetSwitchSequence(Transform newTarget)
    {
        if (_enableDebugLog)
        {
            string oldTargetName = _activeTarget != null ? _activeTarget.name : "null";
            string newTargetName = newTarget != null ? newTarget.name : "null";
            Debug.Log($"[{name}] StartTargetSwitchSequence: {oldTargetName} -> {newTargetName}", this);
        }
        // Any running fade or switch is cancelled first, so the new sequence starts from whatever
        // weight the old one reached.
        StopSequence();
        
        // Coroutines cannot start on an inactive object, so in that case the new target and full
        // weight are applied at once.
        if (gameObject.activeInHierarchy)
        {
            _sequenceCoroutine = StartCoroutine(SwitchSequenceRoutine(newTarget));
        }
        else
        {
            _activeTarget = newTarget;
            _currentWeight = _maxTargetWeight;
            // オブジェクトが非アクティブの場合はCoroutineを開始できないため、即時反映
        }
    }

    private void StartWeightFadeSequence(float targetWeight)
    {
        if (_enableDebugLog) Debug.Log($"[{name}] StartWeightFadeSequence: targetWeight={targetWeight}", this);
        StopSequence();

        if (gameObject.activeInHierarchy)
        {
            _sequenceCoroutine = StartCoroutine(FadeRoutine(targetWeight));
        }
        else
        {
            _currentWeight = targetWeight;
        }
    }

    private IEnumerator SwitchSequenceRoutine(Transform newTarget)
    {
        // The nested yield runs the fade to completion before continuing, so the target only
        // changes while the weight is 0 and UpdateLookAt is skipping the head.
        yield return FadeRoutine(0f);
        _activeTarget = newTarget;
        yield return FadeRoutine(_maxTargetWeight);
        // Clearing the handle marks that no sequence is running once the fade-in ends.
        _sequenceCoroutine = null;
    }

    private IEnumerator FadeRoutine(float targetWeight)
    {
        // Clamping keeps the weight within 0 to 1 even if _maxTargetWeight or a caller passes a
        // value outside that range.
        float target = Mathf.Clamp01(targetWeight);
        if (_enableDebugLog) Debug.Log($"[{name}] FadeRoutine Start: currentWeight={_currentWeight:F3} -> target={target:F3} (Speed: {_activeLerpSpeed})", this);
        
        // Each fixed step moves the weight by speed times the fixed timestep. For example, going
        // from 1 to 0 at speed 2 with a 0.02 s step moves 0.04 per step and takes 25 steps. The
        // loop ends within 0.001 of the target, and the assignment after it snaps the weight
        // exactly.
        while (Mathf.Abs(_currentWeight - target) > 0.001f)
        {
            _currentWeight = Mathf.MoveTowards(_currentWeight, target, _activeLerpSpeed * Time.fixedDeltaTime);
            yield return _waitFixedUpdate;
        }
        
        _currentWeight = target;
        if (_enableDebugLog) Debug.Log($"[{name}] FadeRoutine End: currentWeight={_currentWeight:F3}", this);
    }

    /// <summary>
    /// Called from the solver's OnPostUpdate, so the rotation set here replaces the IK-solved head
    /// rotation instead of being overwritten by the solve.
    /// </summary>
    private void UpdateLookAt()
    {
        // With debug on, logs at most once per second of game time.
        if (_enableDebugLog && Time.time - _lastLogTime > 1.0f)
        {
            _lastLogTime = Time.time;
            string targetName = _activeTarget != null ? _activeTarget.name : "null";
            bool isFBBIKEnabled = _fbbik != null && _fbbik.enabled;
            Debug.Log($"[{name}] LookAt Status: Target={targetName}, Weight={_currentWeight:F3}, FBBIK Enabled={isFBBIKEnabled}, ActiveInHierarchy={gameObject.activeInHierarchy}", this);
        }

        // With no target, or a weight at or below 0.001, the solver's head pose is kept as is.
        if (_activeTarget == null || _currentWeight <= 0.001f) return;

        Vector3 targetPos = _activeTarget.position;
        Vector3 currentHeadPos = _headBone.position;

        Vector3 direction = targetPos - currentHeadPos;

        // A target at the head's position gives no usable direction, so the head is left alone.
        if (direction.sqrMagnitude < Mathf.Epsilon) return;

        // LookRotation points the rotation's forward (+Z) axis along the direction, using world
        // up. Slerp then blends from the solved rotation toward it, so a weight of 0.5 turns the
        // head halfway.
        Quaternion targetRotation = Quaternion.LookRotation(direction);
        _headBone.rotation = Quaternion.Slerp(_headBone.rotation, targetRotation, _currentWeight);
    }

    private void StopSequence()
    {
        // Does nothing when no sequence is running.
        if (_sequenceCoroutine != null)
        {
            if (_enableDebugLog) Debug.Log($"[{name}] StopSequence: Stopping active coroutine", this);
            StopCoroutine(_sequenceCoroutine);
            _sequenceCoroutine = null;
        }
    }
}
