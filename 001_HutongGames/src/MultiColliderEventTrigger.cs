/*
 * Invokes OnDetected once for every collision or trigger entry on this object whose other object's
 * layer is included in targetLayerMask. Awake warns when the mask is empty, and fills
 * detectionColliders from this object's own Collider when no colliders are assigned, disabling the
 * component if none exists.
 */
using UnityEngine;
using UnityEngine.Events;

[DisallowMultipleComponent]
public class MultiColliderEventTrigger : MonoBehaviour {
    [Header("Detection Settings")]
    [SerializeField, Tooltip("判定対象とするレイヤーを指定します")]
    private LayerMask targetLayerMask;

    [SerializeField, Tooltip("判定に使用する子コライダー群（未設定時は自身を対象とします）")]
    private Collider[] detectionColliders;

    [Header("Events")]
    public UnityEvent OnDetected;

    private void Awake() {
        // With a mask value of 0, no layer matches, so OnDetected can never fire.
        if (targetLayerMask.value == 0) {
            Debug.LogWarning($"[{name}] Target Layer Mask is not set.");
        }

        // 判定用コライダーの取得と検証
        if (detectionColliders == null || detectionColliders.Length == 0) {
            if (TryGetComponent<Collider>(out var selfCollider)) {
                detectionColliders = new Collider[] { selfCollider };
            } else {
                Debug.LogError($"[{name}] No Colliders assigned or found. Component disabled.");
                enabled = false;
            }
        }
    }

    private void OnCollisionEnter(Collision collision) {
        if (IsInLayerMask(collision.gameObject.layer)) {
            OnDetected.Invoke();   
        }
    }

    private void OnTriggerEnter(Collider other) {
        if (IsInLayerMask(other.gameObject.layer)) {
            OnDetected.Invoke();
        }
    }

    private bool IsInLayerMask(int layer) {
        // Tests the layer's bit; for example, layer 8 is bit 256, so it matches only if the mask
        // includes 256.
        return (targetLayerMask.value & (1 << layer)) != 0;
    }
}
