/*
 * Adds a debug toggle that runs the game at triple speed. The physics step is scaled by the same
 * factor, so the number of physics steps per real second stays the same: a 0.02 s step becomes
 * 0.06 s at 3x.
 */
using System.ComponentModel;
using UnityEngine;

/// <summary>
/// SRDebuggerのオーバーレイから呼び出されるデバッグオプション
/// </summary>
public class SROptions
{
    const float FastForwardScale = 3f;

    /// <summary>
    /// -1 means "not captured yet". The first set stores the real physics step, so switching the
    /// toggle off returns to it.
    /// </summary>
    static float _initialFixedDeltaTime = -1f;

    [Category("Debug Tools"), DisplayName("Fast Forward (3x)")]
    public bool IsFastForward
    {
        get => Time.timeScale > 1f;
        set
        {
        // 初回ロード時に元の物理間隔を保存
        if(_initialFixedDeltaTime < 0) 
        {
            _initialFixedDeltaTime = Time.fixedDeltaTime;
        }

        float targetScale = value ? FastForwardScale : 1.0f;
            ApplyTimeScale(targetScale);
        }
    }

    private void ApplyTimeScale(float scale)
    {
        Time.timeScale = scale;
        // 物理演算が乱れないように固定デルタタイムを調整
        Time.fixedDeltaTime = _initialFixedDeltaTime * scale;
    }
}
