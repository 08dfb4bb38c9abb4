/*
 * Drives an Animator float parameter from the world position of a Transform, once per LateUpdate.
 * Each frame it optionally clamps the X, Y and Z axes and writes any clamped position back to the
 * Transform. It then maps the chosen axis into 0..1 using that axis's clamp range, applies reverse
 * and sensitivity, and calls SetFloat. SetFloat and onParameterChanged run only when the result
 * changes, or on the first frame.
 */
using UnityEngine;
using UnityEngine.Events;

[DisallowMultipleComponent]
public class AxisToAnimatorParameterSync : MonoBehaviour
{
    [Header("連動設定")]
    [Tooltip("連動させるパラメータ名（float型推奨）")]
    public string animatorParameterName = "HandUpValue";
    [Tooltip("どの軸で値を取るか（X/Y/Zを選択）")]
    public AxisType axis = AxisType.Y;
    [Tooltip("増減速度の倍率（1.0=等倍, 2.0=2倍, -1.0=逆転2倍）")]
    public float sensitivity = 1f;
    [Tooltip("増減方向を逆転する場合はON（例: 上に上げるとパラメータ減少）")]
    public bool reverse = false;

    [Tooltip("X軸の最小値（clampX有効時のみ）")]
    public float clampMinX = 0f;
    [Tooltip("X軸の最大値（clampX有効時のみ）")]
    public float clampMaxX = 1f;
    [Tooltip("Y軸の最小値（clampY有効時のみ）")]
    public float clampMinY = 0f;
    [Tooltip("Y軸の最大値（clampY有効時のみ）")]
    public float clampMaxY = 1f;
    [Tooltip("Z軸の最小値（clampZ有効時のみ）")]
    public float clampMinZ = 0f;
    [Tooltip("Z軸の最大値（clampZ有効時のみ）")]
    public float clampMaxZ = 1f;

    [Header("デバッグ設定")]
    [Tooltip("Debug.Log出力ON/OFF")]
    public bool enableDebugLog = false;

    [Header("制御対象")]
    [Tooltip("監視するTransform（通常は自分自身 or グラブ対象）")]
    public Transform targetTransform;
    [Tooltip("制御対象のAnimator")]
    public Animator targetAnimator;

    [Header("クランプ設定（各軸ごと有効/無効）")]
    [Tooltip("X軸をクランプする場合はON")]
    public bool clampX = false;
    [Tooltip("Y軸をクランプする場合はON")]
    public bool clampY = false;
    [Tooltip("Z軸をクランプする場合はON")]
    public bool clampZ = false;

    [Header("外部イベント")]
    [Tooltip("値が変化したとき発火")]
    public UnityEvent onParameterChanged;

    // --- 前回値キャッシュ ---
    private float _prevValue = -99999f;
    /// <summary>
    /// _isFirst forces the first LateUpdate to write the parameter and fire the event, whatever
    /// _prevValue holds.
    /// </summary>
    private bool _isFirst = true;

    // --- 軸タイプ ---
    public enum AxisType { X, Y, Z }

    // --- Inspector初期化 ---
    void Reset()
    {
        // Unity calls Reset when the component is added or reset in the Inspector; it fills only
        // empty references, using this object's own Transform and Animator.
        if (targetTransform == null)
            targetTransform = this.transform;
        if (targetAnimator == null)
            targetAnimator = GetComponent<Animator>();
    }

    // グラブ中のキネマティック化（物理停止）にも対応しつつ、
    // 位置更新された後に取得することで常に追従する
    void LateUpdate()
    {
        if (!Application.isPlaying) return;
        // Missing references or an empty parameter name make the frame do nothing, and that
        // includes the clamping.
        if (targetTransform == null || targetAnimator == null || string.IsNullOrEmpty(animatorParameterName))
            return;

        // ----- クランプ処理（有効な軸のみ）-----
        Vector3 pos = targetTransform.position;
        Vector3 clampedPos = pos;

        if (clampX)
            clampedPos.x = Mathf.Clamp(pos.x, clampMinX, clampMaxX);

        if (clampY)
            clampedPos.y = Mathf.Clamp(pos.y, clampMinY, clampMaxY);

        if (clampZ)
            clampedPos.z = Mathf.Clamp(pos.z, clampMinZ, clampMaxZ);

        // The clamped position is written back to the Transform, so the object itself is held
        // inside the range, not just the parameter. The write happens only when some axis was out
        // of range.
        if (clampedPos != pos)
        {
            targetTransform.position = clampedPos;
            if (enableDebugLog)
                Debug.Log($"[AxisToAnimatorParameterSync] クランプ適用: {clampedPos}", this);
        }

        // ----- 選択軸をピックアップ（クランプ済みpositionから取得）-----
        float axisValue = 0f;
        float min = 0f;
        float max = 1f;
        // The normalization range is the clamp range of the chosen axis; an unclamped axis gets
        // infinite bounds here.
        switch (axis)
        {
            case AxisType.X:
                axisValue = clampedPos.x;
                min = clampX ? clampMinX : float.NegativeInfinity;
                max = clampX ? clampMaxX : float.PositiveInfinity;
                break;
            case AxisType.Y:
                axisValue = clampedPos.y;
                min = clampY ? clampMinY : float.NegativeInfinity;
                max = clampY ? clampMaxY : float.PositiveInfinity;
                break;
            case AxisType.Z:
                axisValue = clampedPos.z;
                min = clampZ ? clampMinZ : float.NegativeInfinity;
                max = clampZ ? clampMaxZ : float.PositiveInfinity;
                break;
        }

        // --- Animator値に変換（0～1に正規化）---
        float animValue = 0.5f;
        // Infinite bounds, or a range with min >= max, leave animValue at 0.5. Example: with
        // clampY on, a range of 0..1 and y = 0.25, the result is 0.25 / 1 = 0.25.
        if (min < max && !float.IsInfinity(min) && !float.IsInfinity(max))
        {
            animValue = (axisValue - min) / Mathf.Max(0.0001f, (max - min));
            animValue = Mathf.Clamp01(animValue);
        }

        // --- 増減反転 & 感度ごと反映 ---
        if (reverse) animValue = 1.0f - animValue;
        // Reverse is applied before sensitivity, and the product is clamped again to 0..1.
        // Continuing the example, reverse gives 0.75, and sensitivity 2 gives 1.5, which is
        // clamped to 1. Any negative sensitivity clamps every value to 0.
        float animValueMultiplied = Mathf.Clamp01(animValue * sensitivity);

        // --- 値が変わったか判定 ---
        if (_isFirst || !Mathf.Approximately(_prevValue, animValueMultiplied))
        {
            targetAnimator.SetFloat(animatorParameterName, animValueMultiplied);

            if (enableDebugLog)
                Debug.Log($"[AxisToAnimatorParameterSync] {axis.ToString()}軸: {axisValue} / 正規化: {animValue} / animValue(感度反映・0～1clamp): {animValueMultiplied} / reverse:{reverse} / sensitivity:{sensitivity} / param:{animatorParameterName}", this);

            onParameterChanged?.Invoke();
            _prevValue = animValueMultiplied;
            _isFirst = false;
        }
    }
}
