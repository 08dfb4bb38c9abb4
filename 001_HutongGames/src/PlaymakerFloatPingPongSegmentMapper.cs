/*
 * Maps a PlayMaker global float onto an Animator float in three bands: a ramp below pingStart, a
 * back-and-forth wave between pingStart and pingEnd, and a ramp above pingEnd. Awake finds the
 * global and its Value property through reflection. Update reads it every frame and writes the
 * mapped result, and stays idle if the lookup failed.
 */
using System;
using System.Reflection;
using UnityEngine;

public class PlaymakerFloatPingPongSegmentMapper : MonoBehaviour
{
    [Header("Animator設定")]
    public Animator targetAnimator;
    public string animatorFloatParam = "animBlend";

    [Header("Playmakerグローバル変数設定")]
    public string playmakerGlobalFloatName = "MyGlobalFloat";

    [Header("全体の進行範囲（0～1化）")]
    public float inputMin = 0f;
    public float inputMax = 100f;

    [Header("ピンポン区間（この中だけ往復波）")]
    public float pingStart = 40f;   // 1区間目だけ往復
    public float pingEnd = 80f;     // 2区間目スタート直前まで往復

    public int bounceCount = 2;     // 往復波の回数

    [Header("出力値の範囲（Animatorに渡す値）")]
    public float outputMin = 0f;
    public float outputMax = 1f;

    // Playmaker取得用
    private object playmakerFloatRef;
    private PropertyInfo valueProp;

    /// <summary>
    /// Only the loaded assembly named PlayMaker is searched. If no global has the given name,
    /// valueProp stays null and Update never writes.
    /// </summary>
    void Awake()
    {
        // Assemblyの明示的なforeach
        foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
        {
            if (asm.GetName().Name == "PlayMaker")
            {
                Type fsmVarType = asm.GetType("HutongGames.PlayMaker.FsmVariables");
                var prop = fsmVarType?.GetProperty("GlobalVariables")?.GetGetMethod();
                var globalVars = prop?.Invoke(null, null);
                var findMethod = fsmVarType?.GetMethod("FindFsmFloat");
                playmakerFloatRef = findMethod?.Invoke(globalVars, new object[] { playmakerGlobalFloatName });
                if (playmakerFloatRef == null) return;
                valueProp = playmakerFloatRef.GetType().GetProperty("Value");
                break;
            }
        }
    }

    void Update()
    {
        if (valueProp == null || targetAnimator == null || string.IsNullOrEmpty(animatorFloatParam))
            return;

        float value = (float)valueProp.GetValue(playmakerFloatRef, null);

        // 全体で0〜1
        float globalNorm = Mathf.Clamp01(Mathf.InverseLerp(inputMin, inputMax, value));
        float outValue;

        // Below pingStart the output rises from outputMin to a fixed 0.6. With the defaults, a
        // value of 20 gives localT 0.5 and writes 0.3.
        if (value < pingStart)
        {
            float localT = Mathf.InverseLerp(inputMin, pingStart, value);
            outValue = Mathf.Lerp(outputMin, 0.6f, localT);
        }
        else if (value > pingEnd)
        {
            // Above pingEnd the output rises from a fixed 0.7 to outputMax. With the defaults, a
            // value of 90 gives localT 0.5 and writes 0.85.
            float localT = Mathf.InverseLerp(pingEnd, inputMax, value);
            outValue = Mathf.Lerp(0.7f, outputMax, localT);
        }
        else
        {
            // Inside the band the output swings between the fixed 0.6 and 0.7, bounceCount times
            // each way. With the defaults, 50 gives localT 0.25, PingPong(1,1) is 1, so it writes
            // 0.7; 60 gives PingPong(2,1) of 0, so it writes 0.6.
            float localT = Mathf.InverseLerp(pingStart, pingEnd, value);
            float bounce = Mathf.PingPong(localT * (bounceCount * 2f), 1f);
            outValue = Mathf.Lerp(0.6f, 0.7f, bounce);
        }

        targetAnimator.SetFloat(animatorFloatParam, outValue);
    }
}
