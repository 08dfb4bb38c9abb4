using HutongGames.PlayMaker;
using UnityEngine;

public class WaveValue : FsmStateAction
{
    // Minimum value of the wave
    public FsmFloat minValue;
    // Maximum value of the wave
    public FsmFloat maxValue;
    // Speed of the wave
    public FsmFloat waveSpeed;
    // Initial value to start the wave from within the min-max range
    public FsmFloat startValue;
    // The FSM variable where the result will be stored
    public FsmFloat outputValue;

    // Stores the internally tracked initial offset for continuation from the specified startValue
    private float initialOffset;

    public override void OnEnter()
    {
        // Calculate the initial offset based on the startValue
        initialOffset = (float)System.Math.Asin(2f * (startValue.Value - minValue.Value) / (maxValue.Value - minValue.Value) - 1f) - Time.time * waveSpeed.Value;

        // Ensure the output is set initially to the startValue
        outputValue.Value = startValue.Value;
    }

    public override void OnUpdate()
    {
        CalculateWaveValue();
    }

    private void CalculateWaveValue()
    {
        // Calculate the value using sine wave, starting from the initial offset
        // The value moves between min and max
        float normalizedSine = Mathf.Sin(Time.time * waveSpeed.Value + initialOffset) * 0.5f + 0.5f; // normalize Sine to 0-1 range
        outputValue.Value = Mathf.Lerp(minValue.Value, maxValue.Value, normalizedSine);
    }
}
