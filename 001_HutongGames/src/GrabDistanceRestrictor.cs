/*
 * Keeps a cube-shaped trigger BoxCollider on this object, sized from boxSize and centerOffset, and
 * switches it off while the object is held. Awake forces the collider to be a trigger and applies
 * the size, OnValidate reapplies it whenever inspector values change, and OnDrawGizmos draws the
 * same box in local space. OnGrabEntered and OnGrabExited are meant to be wired to grab and
 * release events, and they just disable and re-enable the collider.
 */
using UnityEngine;
using Autohand;

/// <summary>
/// オブジェクトのパーツに付与することで、
/// Grabbableが掴まれていない間、他の物体の進入や削りを防ぐ安全柵（ディスタンス制限）を展開するコンポーネント
/// </summary>
[RequireComponent(typeof(BoxCollider))]
public class GrabDistanceRestrictor : MonoBehaviour
{
    [Header("Box Settings")]
    [SerializeField]
    [Range(0.01f, 5.0f)]
    [Tooltip("ボックスの各辺のサイズ（メートル単位）。最大5.0mまで設定可能。")]
    private float boxSize = 0.05f;

    [SerializeField]
    [Tooltip("判定の中心オフセット位置。")]
    private Vector3 centerOffset = Vector3.zero;

    [Header("Debug Visualization")]
    [SerializeField]
    private bool showDebugGizmo = true;

    [SerializeField]
    private Color gizmoColor = new Color(0f, 1f, 0f, 0.3f);

    private BoxCollider proximitySensor;

    private void Awake()
    {
        if (!TryGetComponent(out proximitySensor))
        {
            Debug.LogError($"[{name}] BoxCollider is missing.");
            enabled = false;
            return;
        }

        // 必ずTriggerとして動作させる
        proximitySensor.isTrigger = true;
        // Runs after isTrigger is forced, so the sensor is a trigger sized from the current
        // inspector values.
        SyncColliderSettings();
    }

    /// <summary>
    /// In the editor this can run before Awake, which is why SyncColliderSettings fetches the
    /// collider itself when the field is still empty.
    /// </summary>
    private void OnValidate()
    {
        SyncColliderSettings();
    }

    /// <summary>
    /// インスペクタの値をコライダーに即時反映する
    /// </summary>
    private void SyncColliderSettings()
    {
        if (proximitySensor == null)
        {
            TryGetComponent(out proximitySensor);
        }

        if (proximitySensor != null)
        {
            // boxSize is one edge length used on all three axes, so 0.05 gives a 0.05 cube in
            // local units, scaled by the transform.
            proximitySensor.size = new Vector3(boxSize, boxSize, boxSize);
            proximitySensor.center = centerOffset;
        }
    }

    /// <summary>
    /// シーンビュー上に確実なデバッグ描画を行う
    /// </summary>
    private void OnDrawGizmos()
    {
        if (!showDebugGizmo) return;

        Gizmos.color = gizmoColor;
        // Drawing in the transform's local space makes the gizmo follow position, rotation and
        // scale the same way the collider does.
        Gizmos.matrix = transform.localToWorldMatrix;

        // コライダーと同じローカル基準で描く
        Gizmos.DrawWireCube(centerOffset, new Vector3(boxSize, boxSize, boxSize));
        // The fill is drawn at 95% size so the wire outline stays visible around it.
        Gizmos.DrawCube(centerOffset, new Vector3(boxSize, boxSize, boxSize) * 0.95f);
    }

    /// <summary>
    /// この関数名をGrabbableの「OnGrabEvent」にドラッグ＆ドロップして接続してください。
    /// </summary>
    public void OnGrabEntered()
    {
        // 掴まれた瞬間にOFFにしてカットの進入を許可する
        proximitySensor.enabled = false;
    }

    /// <summary>
    /// この関数名をGrabbableの「OnReleaseEvent」にドラッグ＆ドロップして接続してください。
    /// </summary>
    public void OnGrabExited()
    {
        // リリースされた瞬間にONに戻して再度削りを防止する
        proximitySensor.enabled = true;
    }
}
