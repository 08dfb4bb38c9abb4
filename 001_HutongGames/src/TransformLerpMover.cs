/*
 * Moves this object's world position and rotation and its local scale from a start pose to an end
 * pose over a set time. StartLerpMove targets another Transform or the configured vectors, and
 * StartLerpToInitial targets the pose recorded on first use. Both set the shared start, end and
 * timer fields that Update interpolates each frame until done, raising onMoveComplete once.
 * Calling either start method mid-move restarts from the current pose.
 */
using UnityEngine;
using UnityEngine.Events;

[DisallowMultipleComponent]
public class TransformLerpMover : MonoBehaviour
{
    [Header("移動先のTransform（空なら直接値指定でOK）")]
    public Transform targetTransform;

    [Header("目標値（Position/Rotation/Scale のいずれか単独でもOK）")]
    public Vector3 targetPosition;
    public Vector3 targetEulerAngles;
    public Vector3 targetScale = Vector3.one;

    [Header("補間時間（秒）")]
    public float duration = 1.0f;

    [Header("開始時に現在値を目標値として使う")]
    public bool useCurrentAsStart = true;

    [Header("移動タイプ")]
    public bool movePosition = true;
    public bool moveRotation = true;
    public bool moveScale = false;

    [Header("デバッグログ出力")]
    public bool enableDebugLog = false;

    [Header("移動終了時イベント")]
    public UnityEvent onMoveComplete;

    private Vector3 startPosition;
    private Quaternion startRotation;
    private Vector3 startScale;
    private Vector3 endPosition;
    private Quaternion endRotation;
    private Vector3 endScale;
    private float elapsed = 0f;
    private bool moving = false;

    // 初期値保存
    private Vector3 initialPosition;
    private Quaternion initialRotation;
    private Vector3 initialScale;
    /// <summary>
    /// Guards the pose captured by Awake or the first start call, so it is recorded once per
    /// component lifetime and later moves return to it.
    /// </summary>
    private bool isInitialSet = false;

    // 補間の実時間[sec]
    private float lerpDuration = 1f;

    void Awake()
    {
        // 初期値を保存（スクリプト配置時の値が正）
        if (!isInitialSet)
        {
            initialPosition = transform.position;
            initialRotation = transform.rotation;
            initialScale = transform.localScale;
            isInitialSet = true;
            if (enableDebugLog)
                Debug.Log($"[TransformLerpMover] 初期値記録: {initialPosition}, {initialRotation.eulerAngles}, {initialScale}");
        }
    }

    /// <summary>
    /// 補間移動開始
    /// </summary>
    public void StartLerpMove()
    {
        if (!isInitialSet)
        {
            initialPosition = transform.position;
            initialRotation = transform.rotation;
            initialScale = transform.localScale;
            isInitialSet = true;
        }
        if (targetTransform != null)
        {
            // Uses the target's world position and rotation but its local scale.
            endPosition = targetTransform.position;
            endRotation = targetTransform.rotation;
            endScale = targetTransform.localScale;
        }
        else
        {
            endPosition = targetPosition;
            endRotation = Quaternion.Euler(targetEulerAngles);
            endScale = targetScale;
        }

        if (useCurrentAsStart)
        {
            startPosition = transform.position;
            startRotation = transform.rotation;
            startScale = transform.localScale;
        }
        else
        {
            // Enabled channels start from the current value here too; disabled ones start at the
            // end value, and Update never writes them.
            startPosition = movePosition ? transform.position : endPosition;
            startRotation = moveRotation ? transform.rotation : endRotation;
            startScale = moveScale ? transform.localScale : endScale;
        }
        lerpDuration = duration;
        elapsed = 0f;
        moving = true;
        if (enableDebugLog)
            Debug.Log("[TransformLerpMover] 補間移動開始");
    }

    /// <summary>
    /// 元に戻す補間移動開始
    /// </summary>
    public void StartLerpToInitial()
    {
        // 必ず初期状態を記録
        if (!isInitialSet)
        {
            initialPosition = transform.position;
            initialRotation = transform.rotation;
            initialScale = transform.localScale;
            isInitialSet = true;
        }
        startPosition = transform.position;
        startRotation = transform.rotation;
        startScale = transform.localScale;
        endPosition = initialPosition;
        endRotation = initialRotation;
        endScale = initialScale;
        lerpDuration = duration;
        elapsed = 0f;
        moving = true;
        if (enableDebugLog)
            Debug.Log("[TransformLerpMover] 元に戻す補間開始");
    }

    void Update()
    {
        if (!moving) return;

        elapsed += Time.deltaTime;
        // lerpDurationの分母が0のときも即端へ飛ばす
        float t = Mathf.Clamp01(lerpDuration > 0f ? elapsed / lerpDuration : 1.0f);

        if (movePosition)
            transform.position = Vector3.Lerp(startPosition, endPosition, t);
        if (moveRotation)
            transform.rotation = Quaternion.Slerp(startRotation, endRotation, t);
        if (moveScale)
            transform.localScale = Vector3.Lerp(startScale, endScale, t);

        // 1.0fに到達したら確実に終了(精度の問題で漏れやすい)
        if (t >= 1.0f)
        {
            // Clearing moving before the event lets a listener start a new move from it without
            // that move being stopped afterward.
            moving = false;
            if (enableDebugLog)
                Debug.Log("[TransformLerpMover] 補間移動完了");
            onMoveComplete?.Invoke();
        }
    }

    /// <summary>
    /// ContextMenu items appear in the component's inspector menu, so a move can be triggered by
    /// hand in the editor.
    /// </summary>
    [ContextMenu("Move To Target (Lerp)")]
    void _ContextMenu_MoveToTarget()
    {
        StartLerpMove();
    }

    [ContextMenu("Move Back To Initial (Lerp)")]
    void _ContextMenu_MoveToInitial()
    {
        StartLerpToInitial();
    }

    [ContextMenu("Log Initial Values")]
    void _ContextMenu_LogInitial()
    {
        Debug.Log($"[TransformLerpMover] 初期値: {initialPosition}, {initialRotation.eulerAngles}, {initialScale}");
    }
}
