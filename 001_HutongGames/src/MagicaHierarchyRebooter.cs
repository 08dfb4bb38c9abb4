/*
 * Checks a set of bones every LateUpdate, which runs late in the frame because of the high
 * execution order. When a bone's position becomes NaN, moves more than a threshold within one
 * frame, or sharply reverses its last movement, all listed cloth objects are restarted in a
 * coroutine. Each bone's last position and last per-frame displacement live in two dictionaries.
 * InitializeHistory reseeds both in Awake and after every reboot, so the jump caused by the reset
 * is not itself detected. _isRebooting suppresses all checks while the restart is in progress.
 */
using UnityEngine;
using MagicaCloth2;
using System.Collections;
using System.Collections.Generic;
[DefaultExecutionOrder(32000)]
public class MagicaHierarchyRebooter : MonoBehaviour {
    [Header("Target Settings")]
    [SerializeField] private GameObject[] _clothObjects;
    [SerializeField] private Transform[] _monitorBones;

    [Header("Explosion Guard")]
    [SerializeField] private bool _useExplosionGuard = true;
    /// <summary>
    /// Displacement per frame in world units, not per second; at 60 frames per second, 0.005 is
    /// about 0.3 units per second.
    /// </summary>
    [SerializeField] private float _velocityThreshold = 0.005f;
    [SerializeField] private bool _detectSnapBack = true;

    private Dictionary<Transform, Vector3> _lastPositions = new Dictionary<Transform, Vector3>();
    private Dictionary<Transform, Vector3> _lastVelocities = new Dictionary<Transform, Vector3>();
    private bool _isRebooting = false;

    void Awake() {
        // 起動時に一度履歴を初期化しておく
        InitializeHistory();
    }

    void LateUpdate() {
        if (_isRebooting) return;

        foreach (var bone in _monitorBones) {
            if (bone == null) continue;
            Vector3 currentPos = bone.position;

            // Any comparison with NaN is false, and a real squared length is never negative, so
            // this is true only when the position holds NaN.
            if (!(currentPos.sqrMagnitude >= 0f)) {
                StartCoroutine(SafeRebootRoutine(bone.name, "NaN消失"));
                // Returning stops the loop, so at most one reboot starts per frame even if several
                // bones misbehave.
                return;
            }

            if (_useExplosionGuard && _lastPositions.TryGetValue(bone, out Vector3 lastPos)) {
                Vector3 currentVelocity = currentPos - lastPos;
                float magnitude = currentVelocity.magnitude;

                // 速度チェック
                if (magnitude > _velocityThreshold) {
                    StartCoroutine(SafeRebootRoutine(bone.name, $"速度超過({magnitude:F4}m)"));
                    return;
                }

                // バインバイン検知
                if (_detectSnapBack && _lastVelocities.TryGetValue(bone, out Vector3 lastVelocity)) {
                    // normalized returns a zero vector for zero length, so right after
                    // InitializeHistory the stored zero velocity gives a dot of 0 and cannot
                    // trigger.
                    float dot = Vector3.Dot(currentVelocity.normalized, lastVelocity.normalized);
                    // Example with threshold 0.005: a 0.003 move directly opposite the previous
                    // one gives dot −1, and 0.003 > 0.0025, so it triggers.
                    if (magnitude > (_velocityThreshold * 0.5f) && dot < -0.7f) {
                        StartCoroutine(SafeRebootRoutine(bone.name, $"バインバイン弾け({dot:F2})"));
                        return;
                    }
                }
                // Velocity history is only updated while the explosion guard is on and a previous
                // position exists.
                _lastVelocities[bone] = currentVelocity;
            }
            _lastPositions[bone] = currentPos;
        }
    }

    private IEnumerator SafeRebootRoutine(string boneName, string reason) {
        _isRebooting = true;

        // ログ出力
        Debug.LogWarning($"<color=orange>【物理リカバリ】</color> {boneName} の {reason} を検知。");

        // 1. まず全ての対象InstanceをSetActive(false)
        foreach (var clothObj in _clothObjects) {
            if (clothObj == null) continue;
            
            var cloth = clothObj.GetComponent<MagicaCloth>();
            if (cloth != null) cloth.enabled = false;
            
            clothObj.SetActive(false);
        }

        // 2. 次のフレームまで完全に待機（Magica内部の掃除を待つ）
        yield return null;

        // 3. 一つずつ再起動
        foreach (var clothObj in _clothObjects) {
            if (clothObj == null) continue;

            // SetActive(true)
            clothObj.SetActive(true);

            var cloth = clothObj.GetComponent<MagicaCloth>();
            if (cloth != null) {
                // 4. MagicaCloth.enabled = true
                cloth.enabled = true;
                
                // 5. MagicaCloth.ResetCloth()
                cloth.ResetCloth(false);
            }
        }

        // 6. 履歴を現在の位置で初期化
        InitializeHistory();

        _isRebooting = false;
        Debug.Log("<color=cyan>【復旧完了】</color>");
    }

    private void InitializeHistory() {
        foreach (var bone in _monitorBones) {
            if (bone != null) {
                _lastPositions[bone] = bone.position;
                _lastVelocities[bone] = Vector3.zero;
            }
        }
    }
}
