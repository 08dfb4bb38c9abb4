/*
 * Places an object at an offset from a target anchor, then slides it to the anchor's position over
 * stabDuration during physics ticks, tracking progress in StabState. ShowAndPrepare positions and
 * activates it, ExecuteStab records start and end points, FixedUpdate interpolates and ends in
 * Stabbed, and Hide deactivates it. After each placement and step, locked local axes are forced
 * back to the first captured local position.
 */
using UnityEngine;

/// <summary>
/// 指定のアンカー(弱点)に対して、オブジェクトを突き刺す演出を制御するコンポーネント。
/// </summary>
public class KeyStabController : MonoBehaviour
{
    public enum StabState
    {
        Hidden,     // 非表示
        Prepared,   // 表示中（準備中）
        Stabbing,   // 移動中
        Stabbed     // 突き刺し完了
    }

    [Header("Target Settings")]
    [Tooltip("突き刺す対象となる弱点アンカー（Transform）")]
    [SerializeField] private Transform targetAnchor;
    
    [Tooltip("アンカーを基準にした出現位置の微調整（アンカーのローカル座標系）")]
    [SerializeField] private Vector3 positionOffset = new Vector3(0f, 0f, -0.5f);
    
    [HideInInspector]
    public Vector3 rotationOffset = Vector3.zero;

    [Header("Lock Settings (Position Only)")]
    [Tooltip("チェックを入れると、その軸の移動をロックし、仮置き時のローカル座標を維持します。")]
    [SerializeField] private bool lockPositionX;
    [SerializeField] private bool lockPositionY;
    [SerializeField] private bool lockPositionZ;
    
    [HideInInspector] public bool lockRotationX;
    [HideInInspector] public bool lockRotationY;
    [HideInInspector] public bool lockRotationZ;

    [Header("Animation Settings")]
    [Tooltip("突き刺さる移動にかける時間（秒）")]
    [SerializeField] private float stabDuration = 0.5f;

    // 内部ステート管理
    private StabState currentState = StabState.Hidden;
    private float stabTimer;

    // 移動スタート時の絶対座標を記録
    private Vector3 moveStartWorldPos;
    /// <summary>
    /// Both points are captured once when the stab starts, so later movement of the anchor does not
    /// change the end point.
    /// </summary>
    private Vector3 moveTargetWorldPos;

    // Awake時にのみ初期化フラグを持つ、独自のローカルポジション原点
    private Vector3 initialLocalPos;
    private bool isInitialized;

    private void Awake()
    {
        EnsureInitialized();
    }

    /// <summary>
    /// オブジェクトが可視（アクティブ）になる前に、座標の原点をAwakeの初期状態で確定させる
    /// </summary>
    private void EnsureInitialized()
    {
        if (!isInitialized)
        {
            // The local position is captured at whichever comes first, Awake or ShowAndPrepare. On
            // an inactive object Awake waits for activation, so ShowAndPrepare can capture it
            // before SetActive.
            initialLocalPos = transform.localPosition;
            isInitialized = true;
        }
    }

    /// <summary>
    /// 突き刺す前の準備状態で、配置場所へ出現させます。
    /// </summary>
    public void ShowAndPrepare()
    {
        if (targetAnchor == null)
        {
            Debug.LogWarning($"[KeyStabController] Target Anchor is not set on {gameObject.name}");
            return;
        }

        EnsureInitialized();

        currentState = StabState.Prepared;
        stabTimer = 0f;

        // アンカーのワールド空間での向きを基準にオフセット計算
        Vector3 worldOffset = targetAnchor.TransformDirection(positionOffset);
        // TransformDirection applies only the anchor's rotation, so the offset keeps its length.
        // For example, (0,0,-0.5) places the object 0.5 units behind the anchor along the anchor's
        // own forward axis.
        transform.position = targetAnchor.position + worldOffset;

        // Locks run after placement, so a locked axis overrides the offset.
        ApplyLock();
        gameObject.SetActive(true);
    }

    /// <summary>
    /// 突き刺しアニメーションを開始させます。
    /// </summary>
    public void ExecuteStab()
    {
        if (!gameObject.activeInHierarchy || targetAnchor == null) return;

        // Calls are ignored while moving or after finishing; ShowAndPrepare sets the state back to
        // Prepared so the object can stab again.
        if (currentState == StabState.Stabbing || currentState == StabState.Stabbed) return;

        moveStartWorldPos = transform.position;
        moveTargetWorldPos = targetAnchor.position;

        stabTimer = 0f;
        currentState = StabState.Stabbing;
    }

    /// <summary>
    /// オブジェクトを再び非表示（非アクティブ）にします。
    /// </summary>
    public void Hide()
    {
        currentState = StabState.Hidden;
        gameObject.SetActive(false);
    }

    private void FixedUpdate()
    {
        if (targetAnchor == null) return;

        if (currentState == StabState.Stabbing)
        {
            stabTimer += Time.fixedDeltaTime;
            // Example: stabDuration 0.5 with fixedDeltaTime 0.02 adds 0.04 to t per tick and
            // reaches 1 after 25 ticks; the clamp keeps the last step from overshooting.
            float t = Mathf.Clamp01(stabTimer / stabDuration);

            Vector3 currentPos = Vector3.Lerp(moveStartWorldPos, moveTargetWorldPos, t);
            transform.position = currentPos;

            // The lock is reapplied on each step so locked axes stay fixed throughout the move.
            ApplyLock();

            if (t >= 1.0f)
            {
                currentState = StabState.Stabbed;
            }
        }
    }

    /// <summary>
    /// 親からの相対座標軸に基づき、チェックが入っている軸の座標を固定します。
    /// </summary>
    private void ApplyLock()
    {
        Vector3 currentLocal = transform.localPosition;

        if (lockPositionX) currentLocal.x = initialLocalPos.x;
        if (lockPositionY) currentLocal.y = initialLocalPos.y;
        if (lockPositionZ) currentLocal.z = initialLocalPos.z;

        transform.localPosition = currentLocal;
    }
}
