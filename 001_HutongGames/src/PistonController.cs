/*
 * Drives one float parameter of an Animator from handle progress between 0 and 1, listening only
 * to the active handle chosen by name among registered PistonGrabBridge instances. SetTargetByName
 * picks the handle; StartSmoothSync then eases the parameter from its current value toward that
 * handle's progress in Update, after which live values are written directly.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class PistonController : MonoBehaviour
{
    [Header("Target Settings")]
    [SerializeField] private Animator targetAnimator;
    [SerializeField]private string animatorFloatParam = "PistonProgress";
    
    private int _paramHash;
    

    [Header("Smooth Sync Settings")]
    [SerializeField, Range(1f, 20f), Tooltip("同期時の追従スピード")]
    private float smoothSpeed = 8f;

    private string _activeHandleName = "";
    /// <summary>
    /// Starts at -1 so the first progress in 0..1 always passes the change check in UpdateAnimator.
    /// </summary>
    private float _lastProgress = -1f;
    private float _targetProgress;
    private bool _isTransitioning;

    private readonly Dictionary<string, PistonGrabBridge> _bridgeDict = new Dictionary<string, PistonGrabBridge>();

    private void Awake()
    {
        if (targetAnimator == null) TryGetComponent(out targetAnimator);
        _paramHash = Animator.StringToHash(animatorFloatParam);
    }

    public void RegisterBridge(string handleName, PistonGrabBridge bridge)
    {
        if (string.IsNullOrEmpty(handleName)) return;
        // A second bridge under the same name is ignored; the first one registered keeps it.
        if (!_bridgeDict.ContainsKey(handleName))
        {
            _bridgeDict.Add(handleName, bridge);
        }
    }

    public void SetTargetByName(string handleName)
    {
        if (!_bridgeDict.ContainsKey(handleName)) return;

        _activeHandleName = handleName;
        _targetProgress = _bridgeDict[handleName].CalculateCurrentProgress();
    }

    public void StartSmoothSync()
    {
        if (string.IsNullOrEmpty(_activeHandleName)) return;
        _lastProgress = targetAnimator.GetFloat(_paramHash);
        _isTransitioning = true;
    }

    public void ReceiveProgress(string senderName, float progress)
    {
        if (senderName != _activeHandleName) return;

        if (_isTransitioning)
        {
            _targetProgress = progress;
            return;
        }
        UpdateAnimator(progress);
    }

    private void Update()
    {
        if (_isTransitioning)
        {
            // _lastProgress holds the last written value, so this approaches the target
            // exponentially: with smoothSpeed 8 at 60 fps each frame covers about 13% of the gap,
            // e.g. 0 toward 1 gives 0.133 on the first frame.
            float current = Mathf.Lerp(_lastProgress, _targetProgress, Time.deltaTime * smoothSpeed);
            UpdateAnimator(current);

            if (Mathf.Abs(current - _targetProgress) < 0.001f)
            {
                _isTransitioning = false;
            }
        }
    }

    private void UpdateAnimator(float progress)
    {
        if (Mathf.Abs(progress - _lastProgress) < 0.0001f) return;
        
        _lastProgress = progress;
        targetAnimator.SetFloat(_paramHash, progress);
    }

    /// <summary>
    /// With no name set, ReceiveProgress ignores every sender and StartSmoothSync returns early
    /// until a handle is chosen again.
    /// </summary>
    public void ShowAllHandles() => _activeHandleName = "";
}
