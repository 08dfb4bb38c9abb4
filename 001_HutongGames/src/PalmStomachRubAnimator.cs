/*
 * Moves a hand transform each frame around a circle centred on a stomach transform, to mimic
 * rubbing. The circle lies in the plane perpendicular to stomachNormal. Its speed swells and slows
 * sinusoidally by naturalAccent, and the hand bobs along the normal twice per loop. The palm
 * rotation is captured on the first active frame and re-applied every frame. SetActive switching
 * from off to on re-arms that capture and the start event.
 */
using UnityEngine;
using UnityEngine.Events;

public class PalmStomachRubAnimator : MonoBehaviour
{
    [Header("■ 円運動の半径（おなかの大きさ・cm単位目安）")]
    [Min(0.01f)]
    public float radius = 0.15f;

    [Header("■ 1周にかかる平均秒数")]
    [Min(0.1f)]
    public float secondsPerLoop = 2f;

    [Header("■ おなかの法線方向（Z=正面、Y=上、X=横）")]
    public Vector3 stomachNormal = Vector3.forward;

    [Header("■ 強弱の大きさ（0～1）")]
    [Range(0f, 1f)]
    public float naturalAccent = 0.5f;

    [Header("■ 揺れ幅（おなか面からの高さ変化、m単位）")]
    [Min(0f)]
    public float rubVerticalAmplitude = 0.02f;

    [Header("■ 実行ON/OFF")]
    public bool isActive = true;

    [Header("■ さする手のTransform（手のひら位置）")]
    public Transform handPalm;

    [Header("■ おなか中心のTransform（おなかの真ん中のEmpty等）")]
    public Transform stomachCenter;

    [Header("■ 開始時に呼びたいUnityEvent")]
    public UnityEvent onStartRub;

    [Header("■ デバッグログ")]
    public bool debugLog = false;

    private float timer = 0f;
    private float rubAngle = 0f;
    private Quaternion initialPalmRotation;
    private bool hasStarted = false;

    void Reset()
    {
        radius = 0.15f;
        secondsPerLoop = 2f;
        stomachNormal = Vector3.forward;
        naturalAccent = 0.5f;
        rubVerticalAmplitude = 0.02f;
        isActive = true;
    }

    void Start()
    {
        if (handPalm != null)
            initialPalmRotation = handPalm.rotation;

        hasStarted = false;
    }

    void Update()
    {
        if (!isActive || handPalm == null || stomachCenter == null)
            return;

        if (!hasStarted)
        {
            initialPalmRotation = handPalm.rotation;
            if (onStartRub != null)
            {
                try
                {
                    onStartRub.Invoke();
                    if (debugLog) Debug.Log("[PalmStomachRubAnimator] onStartRub UnityEvent invoked", this);
                }
                catch (System.Exception ex)
                {
                    Debug.LogWarning("[PalmStomachRubAnimator] onStartRub 実行時エラー: " + ex.Message, this);
                }
            }
            hasStarted = true;
        }

        timer += Time.deltaTime;

        // ---- 強弱
        float accent = Mathf.Clamp01(naturalAccent);
        float speedDiff = Mathf.Sin((timer / secondsPerLoop) * Mathf.PI * 2f); // -1～1
        // speedMod spans 1 ± 0.4·accent, for example 0.8 to 1.2 with accent 0.5, cycling once per
        // secondsPerLoop of elapsed time.
        float speedMod = 1.0f + speedDiff * accent * 0.4f;

        // ---- 円運動
        rubAngle += (Time.deltaTime * speedMod / secondsPerLoop) * Mathf.PI * 2f;
        // rubAngle has just advanced by deltaTime·speedMod/secondsPerLoop of a turn; for example
        // speedMod 1, secondsPerLoop 2 and a 0.02 s frame add about 0.063 rad.
        float angle = rubAngle;

        Vector3 forward = Vector3.Cross(stomachNormal, Vector3.up).normalized;
        // When stomachNormal is parallel to world up the cross product is zero, so world right is
        // used as the in-plane axis instead.
        if (forward.sqrMagnitude < 0.001f)
            forward = Vector3.right;
        Vector3 right = Vector3.Cross(forward, stomachNormal).normalized;

        Vector3 circlePos = (Mathf.Cos(angle) * forward + Mathf.Sin(angle) * right) * radius;

        // ---- 表面からの強弱の浮き沈み
        float verticalWave = Mathf.Sin(angle * 2 + Mathf.PI / 2);
        // sin(2·angle + π/2) equals cos(2·angle), so the palm sits rubVerticalAmplitude out along
        // the normal at angles 0 and π, and the same distance in at π/2 and 3π/2.
        circlePos += stomachNormal.normalized * (verticalWave * rubVerticalAmplitude);

        // ---- 位置と回転を設定
        handPalm.position = stomachCenter.position + circlePos;
        handPalm.rotation = initialPalmRotation;

        if (debugLog)
            Debug.Log($"[PalmStomachRubAnimator] angle:{angle:F2} pos:{handPalm.position} accent:{speedDiff:F2}", this);
    }

    /// <summary>
    /// ON/OFFをAPIで変更できるようにしたメソッド
    /// </summary>
    public void SetActive(bool active)
    {
        if (this.isActive != active)
        {
            this.isActive = active;
            if (this.isActive)
                this.hasStarted = false; // ON切替で再開
        }
    }
}
