/*
 * Controls a FinalIK FullBodyBipedIK in two independent ways. SetGlobalWeightSmooth moves the
 * solver's overall position weight toward a target at a fixed rate per physics step, restarting
 * its coroutine on each call. ExecuteTargetSwap runs one sequence at a time: it fades each listed
 * effector's position and rotation weight from 1 to 0, waits, points the effectors at their new
 * targets, then fades back to 1. Awake looks up each setting's effector from the solver once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RootMotion.FinalIK;
using UnityEngine;

[RequireComponent(typeof(FullBodyBipedIK))]
public class VRFullBodyIKManager : MonoBehaviour
{
    [Serializable]
    public class EffectorSetting
    {
        public FullBodyBipedEffector effectorType;

        [Tooltip("次に吸着させたいTransform。空のままExecuteすると現在のターゲットを維持またはリセットします。")]
        public Transform newTarget;

        [HideInInspector]
        public IKEffector effector;
    }

    [Header("IK References")]
    [SerializeField]
    private FullBodyBipedIK _ik;

    [Header("Global Settings (Smooth Controller)")]
    [Range(0.01f, 10f)]
    [SerializeField]
    private float _globalLerpSpeed = 5f;

    [SerializeField]
    private bool _enableGlobalControl = true;

    /// <summary>
    /// The global weight is tracked here and starts at 1 rather than at the solver's value, so the
    /// first smooth change steps from 1.
    /// </summary>
    private float _currentGlobalWeight = 1f;
    private float _targetGlobalWeight = 1f;

    [Header("Sequence Settings (Effector Blender)")]
    [SerializeField]
    private List<EffectorSetting> _effectorTargets = new List<EffectorSetting>();

    [Range(0f, 2f)]
    [SerializeField]
    private float _fadeOutTime = 0.2f;

    [Range(0f, 2f)]
    [SerializeField]
    private float _fadeInTime = 0.2f;

    [Range(0f, 2f)]
    [SerializeField]
    private float _animationDelay = 0.1f;

    private bool _isSequenceRunning;
    private WaitForSeconds _waitAnimationDelay;
    private WaitForFixedUpdate _waitFixedUpdate;
    private Coroutine _globalWeightCoroutine;

    private void Awake()
    {
        if (_ik == null)
        {
            if (!TryGetComponent(out _ik))
            {
                Debug.LogError($"{name}: FullBodyBipedIKが見つかりません。");
                enabled = false;
                return;
            }
        }

        foreach (var setting in _effectorTargets)
        {
            setting.effector = _ik.solver.GetEffector(setting.effectorType);
        }

        // The delay is read only here, so changing _animationDelay afterwards does not affect the
        // wait.
        _waitAnimationDelay = new WaitForSeconds(_animationDelay);
        _waitFixedUpdate = new WaitForFixedUpdate();
    }

    private void OnDisable()
    {
        // Deactivating the object stops its coroutines, so an interrupted swap is cleared here.
        if (_isSequenceRunning && !gameObject.activeInHierarchy)
        {
            _isSequenceRunning = false;
            SetEffectorWeights(1f);
        }
    }

    // -------------------------------------------------------------
    // 1. グローバル重み (FullBodyBipedIK全体) のスムーズ制御メソッド
    // -------------------------------------------------------------

    public void SetGlobalWeightSmooth(float weight)
    {
        // Restarting the routine means the latest call wins; the current weight carries over, so
        // the new fade starts where the old one stopped.
        _targetGlobalWeight = Mathf.Clamp01(weight);

        if (_globalWeightCoroutine != null)
        {
            StopCoroutine(_globalWeightCoroutine);
        }

        _globalWeightCoroutine = StartCoroutine(GlobalWeightRoutine());
    }

    private IEnumerator GlobalWeightRoutine()
    {
        while (!Mathf.Approximately(_currentGlobalWeight, _targetGlobalWeight))
        {
            // Example: speed 5 with a 0.02 s fixed step moves the weight 0.1 per step, so going
            // from 1 to 0 takes ten physics steps.
            _currentGlobalWeight = Mathf.MoveTowards(_currentGlobalWeight, _targetGlobalWeight, _globalLerpSpeed * Time.fixedDeltaTime);
            _ik.solver.IKPositionWeight = _currentGlobalWeight;
            yield return _waitFixedUpdate;
        }

        _ik.solver.IKPositionWeight = _targetGlobalWeight;
        _globalWeightCoroutine = null;
    }

    // -------------------------------------------------------------
    // 2. アニメーション遅延用：エフェクターリストの一括ターゲット切り替えメソッド
    // -------------------------------------------------------------

    public void ExecuteTargetSwap()
    {
        // Calls made during a running swap are dropped, and the active check avoids starting a
        // coroutine on an inactive object, which Unity refuses.
        if (!_isSequenceRunning && gameObject.activeInHierarchy)
        {
            StartCoroutine(TargetSwapRoutine());
        }
    }

    private IEnumerator TargetSwapRoutine()
    {
        _isSequenceRunning = true;

        yield return FadeEffectorWeights(1f, 0f, _fadeOutTime);
        yield return _waitAnimationDelay;

        foreach (var setting in _effectorTargets)
        {
            if (setting.effector != null && setting.newTarget != null)
            {
                // Entries with no new target keep their current effector target, but they still go
                // through both fades.
                setting.effector.target = setting.newTarget;
            }
        }

        yield return FadeEffectorWeights(0f, 1f, _fadeInTime);

        _isSequenceRunning = false;
    }

    private IEnumerator FadeEffectorWeights(float from, float to, float duration)
    {
        var elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.fixedDeltaTime;
            // Lerp clamps t, so the last step cannot overshoot; a duration of 0 skips the loop,
            // and the final call sets the end weight at once.
            var currentWeight = Mathf.Lerp(from, to, elapsed / duration);
            SetEffectorWeights(currentWeight);
            yield return _waitFixedUpdate;
        }
        SetEffectorWeights(to);
    }

    private void SetEffectorWeights(float weight)
    {
        foreach (var setting in _effectorTargets)
        {
            if (setting.effector != null)
            {
                setting.effector.positionWeight = weight;
                setting.effector.rotationWeight = weight;
            }
        }
    }
}
