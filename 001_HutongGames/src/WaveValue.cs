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
        initialOffset = (startValue.Value - minValue.Value) / (maxValue.Value - minValue.Value);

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
        float normalizedSine = Mathf.Sin(Time.time * waveSpeed.Value) * 0.5f + 0.5f; // normalize Sine to 0-1 range
        // Mathf.Lerp clamps t to 0..1, so any sum above 1 holds at maxValue.
        outputValue.Value = Mathf.Lerp(minValue.Value, maxValue.Value, normalizedSine + initialOffset);
    }
}
