/*
 * Logs whenever the current state of one Animator layer changes, comparing full path hashes each
 * frame. Start records the initial state so the first Update does not report it as a change.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class AnimatorStateDebugLogger : MonoBehaviour
{
    [Header("Debug Settings")]
    [SerializeField]
    [Tooltip("監視するAnimatorのレイヤーインデックス")]
    [Range(0, 5)]
    private int _targetLayerIndex;

    private Animator _animator;
    private int _previousStateHash;

    private void Awake()
    {
        if (!TryGetComponent(out _animator))
        {
            Debug.LogError("Animator component is missing.", this);
            enabled = false;
        }
    }

    private void Start()
    {
        // Layer indexes at or beyond layerCount are skipped silently, so an index inside the 0–5
        // Range that the controller lacks produces no logs.
        if (_animator != null && _animator.layerCount > _targetLayerIndex)
        {
            _previousStateHash = _animator.GetCurrentAnimatorStateInfo(_targetLayerIndex).fullPathHash;
        }
    }

    private void Update()
    {
        if (_animator != null && _animator.layerCount > _targetLayerIndex)
        {
            int currentStateHash = _animator.GetCurrentAnimatorStateInfo(_targetLayerIndex).fullPathHash;
            if (currentStateHash != _previousStateHash)
            {
                // Logs hashes, not state names; they match Animator.StringToHash of the full path,
                // such as "Base Layer.Idle".
                Debug.Log($"[AnimatorStateDebugLogger] Layer {_targetLayerIndex}: {_previousStateHash} -> {currentStateHash}", this);
                _previousStateHash = currentStateHash;
            }
        }
    }
}
