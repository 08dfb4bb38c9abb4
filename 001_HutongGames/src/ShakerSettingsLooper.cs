/*
 * Shakes the object by repeatedly moving it from its rest position to a random local offset and
 * back, while still following any movement of its parent. Enabling the component starts the shake.
 * Disabling it stops the shake and returns the object to rest, so StartShakeEvent and
 * StopShakeEvent work only by toggling enabled. LateUpdate alternates an outward phase over
 * moveTime with a return phase over returnTime, and draws a new offset from GetRandomOffset after
 * each return.
 */
using UnityEngine;
[DisallowMultipleComponent]
public class ShakerSettingsLooper : MonoBehaviour
{
    [Header("■ 振動設定")]
    [Tooltip("一度の移動の最小力（速さ）")] public float minForce = 0.01f;
    [Tooltip("一度の移動の最大力（速さ）")] public float maxForce = 0.1f;
    [Tooltip("移動範囲（ローカル空間での範囲。親の動きに追従する場合推奨）")]
    public Vector3 moveRange = Vector3.one;
    [Tooltip("ランダム移動から元の位置に戻るまでの時間（秒）")] public float moveTime = 0.1f;
    public float returnTime = 0.1f;

    [Header("UnityEvent: 開始時に発火")]
    public UnityEngine.Events.UnityEvent onShakeStart;
    [Header("UnityEvent: 停止時に発火")]
    public UnityEngine.Events.UnityEvent onShakeStop;
    
    [Header("デバッグ")]
    public bool debugLog = false;

    // 状態管理
    private Vector3 baseWorldPos;
    private Vector3 currentOffsetLocal = Vector3.zero;
    private Vector3 targetOffsetLocal;
    private float timer = 0f;
    private bool isMovingOut = true;
    private bool isShaking = false;

    void OnEnable()
    {
        StartShake();
    }

    void OnDisable()
    {
        StopShake();
    }

    private void StartShake()
    {
        // The isShaking flag makes repeated starts or stops harmless and keeps the start and stop
        // events from firing twice.
        if (isShaking) return;
        isShaking = true;
        // 起動時のワールド座標を基準目的で保存
        baseWorldPos = transform.position;
        timer = 0f;
        isMovingOut = true;
        targetOffsetLocal = GetRandomOffset();
        currentOffsetLocal = Vector3.zero;
        if (debugLog) Debug.Log("[ShakerSettingsLooper] StartShake");
        onShakeStart?.Invoke();
    }

    private void StopShake()
    {
        if (!isShaking) return;
        isShaking = false;
        // 揺れを止めて、開始位置（ワールド座標）に戻す
        currentOffsetLocal = Vector3.zero;
        // baseWorldPos holds the rest position computed in the last LateUpdate, so the object
        // returns there, including any parent movement since the start.
        transform.position = baseWorldPos;
        if (debugLog) Debug.Log("[ShakerSettingsLooper] StopShake");
        onShakeStop?.Invoke();
    }

    void LateUpdate()
    {
        if (!isShaking) return;

        // 親の位置変化を取得するために、現在の追加分を除いたワールド座標を「移動追従用の基準」として毎フレーム計算し直す
        // これにより baseWorldPos が自動的に現在の親の位置に追従する（グラブ中など）
        baseWorldPos = transform.position - transform.TransformVector(currentOffsetLocal);

        timer += Time.deltaTime;

        if (isMovingOut)
        {
            // A zero or negative moveTime finishes the phase in a single frame.
            float t = moveTime > 0f ? Mathf.Clamp01(timer / moveTime) : 1f;
            // ローカル空間でオフセットを補間
            currentOffsetLocal = Vector3.Lerp(Vector3.zero, targetOffsetLocal, t);
            if (t >= 1f)
            {
                isMovingOut = false;
                // Any timer overshoot is dropped at each phase switch, so every phase starts from
                // zero.
                timer = 0f;
            }
        }
        else
        {
            float t = returnTime > 0f ? Mathf.Clamp01(timer / returnTime) : 1f;
            // ローカル空間でオフセットを補間
            currentOffsetLocal = Vector3.Lerp(targetOffsetLocal, Vector3.zero, t);
            if (t >= 1f)
            {
                isMovingOut = true;
                timer = 0f;
                // A new target is drawn only once the object is back at rest.
                targetOffsetLocal = GetRandomOffset();
            }
        }

        // ローカル空間のオフセットをワールド空間の位置に適用
        transform.position = baseWorldPos + transform.TransformVector(currentOffsetLocal);
    }

    private Vector3 GetRandomOffset()
    {
        // Each axis gets a magnitude between minForce and maxForce with a random sign, and is then
        // scaled by moveRange. With the defaults, each axis moves 0.01 to 0.1 in either direction.
        float randX = Random.Range(minForce, maxForce) * (Random.value > 0.5f ? 1 : -1);
        float randY = Random.Range(minForce, maxForce) * (Random.value > 0.5f ? 1 : -1);
        float randZ = Random.Range(minForce, maxForce) * (Random.value > 0.5f ? 1 : -1);
        return new Vector3(randX * moveRange.x, randY * moveRange.y, randZ * moveRange.z);
    }

    // 外部から強制的に有効化トリガー（UnityEvent可）
    public void StartShakeEvent()
    {
        // Setting enabled makes Unity call OnEnable, which starts the shake; the call has no
        // effect if the component is already enabled.
        enabled = true;
    }
    // 外部から強制的に無効化トリガー（UnityEvent可）
    public void StopShakeEvent()
    {
        enabled = false;
    }
}
