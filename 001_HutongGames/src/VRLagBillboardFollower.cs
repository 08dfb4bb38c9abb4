/*
 * Keeps this object at a fixed offset in the camera's own frame and eases its position, rotation
 * and scale toward that pose each LateUpdate, so it trails head motion instead of being rigidly
 * attached. Awake resolves the camera and records the current transform as the starting smoothed
 * state. Start can then snap straight to the target so the first frames don't sweep in from the
 * scene position. LateUpdate and SnapToCameraNow build the same target pose; the snap writes it
 * directly and resets the smoothed state that LateUpdate continues from.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class VRLagBillboardFollower : MonoBehaviour
{
    [Header("参照（未設定時は Camera.main を使用）")]
    [Tooltip("追従対象のカメラ(通常はHMD)")]
    public Transform mainCamera;

    [Header("カメラ相対オフセット（ローカル空間）")]
    public Vector3 localOffset = new Vector3(0f, -0.22f, 2.2f);

    [Header("追従の“遅れ”(秒) ※0で即追従")]
    [Tooltip("位置の遅れ秒数（大きいほど“ゆっくり付いてくる”）")]
    public float positionLagSeconds = 0.18f;
    [Tooltip("回転の遅れ秒数")]
    public float rotationLagSeconds = 0.15f;
    [Tooltip("スケールの遅れ秒数（出現時のふわっと感などに）")]
    public float scaleLagSeconds = 0.10f;

    [Header("回転の合わせ方")]
    [Tooltip("true: 常にカメラの方を向く（ビルボード）/ false: カメラと同じ向き")]
    public bool faceCamera = true;
    [Tooltip("true: 首の傾き(ロール)を無視して水平上向きを維持")]
    public bool ignoreRoll = true;

    [Header("Canvas関連（任意）")]
    [Tooltip("同一オブジェクトにあるCanvas。WorldSpace化のチェックに使用（未指定でも可）")]
    public Canvas canvasRef;

    [Header("起動時のふるまい")]
    [Tooltip("開始時にこのコンポーネントを強制有効化（BehaviourがOFF対策）")]
    public bool ensureEnabledOnStart = true;
    [Tooltip("開始時に自分のGameObjectを強制Active（親が非Activeだと無効）")]
    public bool ensureActiveOnStart = true;
    [Tooltip("開始時に現在のカメラ基準へ即スナップ（初期のポップ/ブレ防止）")]
    public bool snapOnStart = true;

    [Header("デバッグ出力（Inspectorで切替）")]
    public bool enableDebugLog = false;

    [Header("実行制御")]
    [Tooltip("追従の有効/無効を切り替え（外部からも可）")]
    public bool followEnabled = true; // 外部から SetFollowEnabled() で切り替え

    // === internal state ===
    private Vector3 _prevPos;
    /// <summary>
    /// The _prev fields are the last pose this component applied, and smoothing starts from them
    /// rather than from transform, so other writes to transform are overwritten on the next frame.
    /// _targetScale is set only in Awake, so scale smoothing always converges back to the scale the
    /// object had then.
    /// </summary>
    private Quaternion _prevRot;
    private Vector3 _prevScale;
    private Vector3 _targetScale;
    private bool _initialized = false;

    private void Awake()
    {
        // 自分が非アクティブだと何も動かないので事前対策
        if (ensureActiveOnStart && !gameObject.activeSelf) gameObject.SetActive(true);
        if (ensureEnabledOnStart && !enabled) enabled = true;

        // The camera is looked up only here; if Camera.main is null at this point, LateUpdate
        // stays idle because it never queries again.
        if (mainCamera == null && Camera.main != null) mainCamera = Camera.main.transform;
        if (canvasRef == null) canvasRef = GetComponent<Canvas>();

        if (canvasRef != null && canvasRef.renderMode != RenderMode.WorldSpace)
        {
            if (enableDebugLog) Debug.LogWarning("[VRLagBillboardFollower] Canvas は WorldSpace 推奨です（現在: " + canvasRef.renderMode + "）");
        }

        _targetScale = transform.localScale;
        _prevScale = _targetScale;
        _prevPos = transform.position;
        _prevRot = transform.rotation;
        _initialized = true;

        if (enableDebugLog) Debug.Log("[VRLagBillboardFollower] Awake 完了");
    }

    private void Start()
    {
        if (snapOnStart)
        {
            SnapToCameraNow();
        }
    }

    private void LateUpdate()
    {
        if (!_initialized || !followEnabled) return;
        var cam = mainCamera;
        if (cam == null) return;

        // ====== ローカル → ワールド（合成変換：座標＋向きに追従）======
        // 座標：
        Vector3 basePos = cam.position
                          + cam.right   * localOffset.x
                          + cam.up      * localOffset.y
                          + cam.forward * localOffset.z;

        // 望みの回転（ビルボード/同向き）
        Quaternion desiredRot;

        if (faceCamera)
        {
            // カメラに向ける（水平固定 or カメラの up に合わせるかを選択）
            Vector3 toCam = (cam.position - basePos);
            // A zero offset puts the target on the camera, and LookRotation needs a non-zero
            // direction; with this fallback, -toCam becomes cam.forward.
            if (toCam.sqrMagnitude < 1e-6f) toCam = -cam.forward;

            // In both branches the object's forward axis points away from the camera along the
            // camera-to-object line; only the up reference changes.
            if (ignoreRoll)
            {
                // 水平上向き（Yを常に上に）にして首の傾きを無視
                desiredRot = Quaternion.LookRotation(-toCam, Vector3.up);
            }
            else
            {
                // カメラの up に合わせてゆるく回転（首の傾きも反映）
                desiredRot = Quaternion.LookRotation(-toCam, cam.up);
            }
        }
        else
        {
            // カメラと同じ向き
            if (ignoreRoll)
            {
                // Yは水平に固定しつつ、前方方向だけ合わせる
                Vector3 fwd = cam.forward;
                fwd.y = 0f;
                // When looking straight up or down the flattened forward is nearly zero, so the
                // unflattened forward is used instead.
                if (fwd.sqrMagnitude < 1e-6f) fwd = cam.forward;
                desiredRot = Quaternion.LookRotation(fwd.normalized, Vector3.up);
            }
            else
            {
                // 首の傾きも含めてカメラに完全同期
                desiredRot = cam.rotation;
            }
        }

        // ====== タイムベース・スムージング（フレーム率に依存しない遅れ）======
        float dt = Time.deltaTime;

        // 指数減衰ベースの簡易遅れ（lag秒を時定数に近似して Lerp 係数化）
        float tPos = (positionLagSeconds <= 0f) ? 1f : (1f - Mathf.Exp(-dt / Mathf.Max(0.0001f, positionLagSeconds)));
        // Each factor is 1 - exp(-dt/lag), so about 63% of the remaining gap closes per lag
        // interval at any frame rate. For example, dt = 1/60 ≈ 0.0167 and lag 0.15 give
        // exp(-0.111) ≈ 0.895, so t ≈ 0.105 of the gap per frame. A lag of zero or below gives t =
        // 1 and snaps at once. Time.deltaTime is scaled, so at timeScale 0 the object stops
        // following.
        float tRot = (rotationLagSeconds <= 0f) ? 1f : (1f - Mathf.Exp(-dt / Mathf.Max(0.0001f, rotationLagSeconds)));
        float tScl = (scaleLagSeconds <= 0f) ? 1f : (1f - Mathf.Exp(-dt / Mathf.Max(0.0001f, scaleLagSeconds)));

        Vector3 newPos = Vector3.Lerp(_prevPos, basePos, tPos);
        Quaternion newRot = Quaternion.Slerp(_prevRot, desiredRot, tRot);
        Vector3 newScale = Vector3.Lerp(_prevScale, _targetScale, tScl);

        // ====== 適用 ======
        transform.position = newPos;
        transform.rotation = newRot;
        transform.localScale = newScale;

        // These feed the next frame's interpolation; without them each frame would start again
        // from the stale Awake pose.
        _prevPos = newPos;
        _prevRot = newRot;
        _prevScale = newScale;
    }

    /// <summary>
    /// 外部から追従ON/OFFを切り替える。
    /// </summary>
    public void SetFollowEnabled(bool enabledFlag)
    {
        // While disabled the object stays at its last pose, and on re-enable it eases from there
        // toward the current target.
        followEnabled = enabledFlag;
        if (enableDebugLog) Debug.Log("[VRLagBillboardFollower] followEnabled = " + followEnabled);
    }

    /// <summary>
    /// 現在のカメラ基準に即時スナップ。
    /// </summary>
    public void SnapToCameraNow()
    {
        // Unlike Awake, this falls back to Camera.main on every call but does not store the
        // result, so LateUpdate still needs mainCamera set.
        var cam = mainCamera ?? (Camera.main != null ? Camera.main.transform : null);
        if (cam == null) return;

        Vector3 pos = cam.position
                      + cam.right * localOffset.x
                      + cam.up * localOffset.y
                      + cam.forward * localOffset.z;

        Quaternion rot;
        if (faceCamera)
        {
            Vector3 toCam = (cam.position - pos);
            if (toCam.sqrMagnitude < 1e-6f) toCam = -cam.forward;
            rot = ignoreRoll ? Quaternion.LookRotation(-toCam, Vector3.up)
                             : Quaternion.LookRotation(-toCam, cam.up);
        }
        else
        {
            if (ignoreRoll)
            {
                Vector3 fwd = cam.forward;
                fwd.y = 0f;
                if (fwd.sqrMagnitude < 1e-6f) fwd = cam.forward;
                rot = Quaternion.LookRotation(fwd.normalized, Vector3.up);
            }
            else
            {
                rot = cam.rotation;
            }
        }

        transform.position = pos;
        transform.rotation = rot;
        // The snap also resets scale to the Awake scale, ending any scale easing.
        transform.localScale = _targetScale;

        // Resetting the smoothed state makes the next LateUpdate start from the snapped pose
        // rather than interpolating back from the old one.
        _prevPos = pos;
        _prevRot = rot;
        _prevScale = _targetScale;

        if (enableDebugLog) Debug.Log("[VRLagBillboardFollower] SnapToCameraNow()");
    }

    /// <summary>
    /// 遅れ時間（秒）を途中で変えたい時のセッター付き。
    /// </summary>
    public void SetPositionLag(float seconds) { positionLagSeconds = Mathf.Max(0f, seconds); }
    /// <summary>
    /// These clamp at zero, but the public fields can be set negative directly; LateUpdate treats
    /// any value of zero or below as instant.
    /// </summary>
    public void SetRotationLag(float seconds) { rotationLagSeconds = Mathf.Max(0f, seconds); }
    public void SetScaleLag(float seconds) { scaleLagSeconds = Mathf.Max(0f, seconds); }

    /// <summary>
    /// 相対オフセットを途中変更したい時のセッター付き。
    /// </summary>
    public void SetLocalOffsetX(float x) { localOffset.x = x; }
    /// <summary>
    /// Offset changes take effect on the next LateUpdate and are eased in with the position lag
    /// rather than applied as a jump.
    /// </summary>
    public void SetLocalOffsetY(float y) { localOffset.y = y; }
    public void SetLocalOffsetZ(float z) { localOffset.z = z; }

    /// <summary>
    /// ビルボードON/OFF切り替え。
    /// </summary>
    public void SetFaceCamera(bool value) { faceCamera = value; }

    /// <summary>
    /// ロール無視ON/OFF切り替え。
    /// </summary>
    public void SetIgnoreRoll(bool value) { ignoreRoll = value; }
}
