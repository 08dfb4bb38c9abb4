/*
 * PlayMaker action that writes a float into a RadialSlider on the target object, clamped to the
 * slider's range, and refreshes its UI. It writes once on entering the state, or on every frame
 * while the state is active if everyFrame is set.
 */
using HutongGames.PlayMaker;
using UnityEngine;
// Michsky Modern UI Pack
using Michsky.MUIP;
using TooltipAttribute = HutongGames.PlayMaker.TooltipAttribute;

[ActionCategory("UI")]
[Tooltip("Sets the value of a RadialSlider.")]
public class SetRadialSliderValue : FsmStateAction
{
	[RequiredField]
	[CheckForComponent (typeof(RadialSlider))]
	[Tooltip("The RadialSlider component to update.")]
	public FsmOwnerDefault gameObject;

	[Tooltip("The value to set the slider to.")]
	public FsmFloat value;

	[Tooltip("Whether to use a fixed value or a variable.")]
	public bool everyFrame;

	private RadialSlider slider;

	public override void Reset()
	{
		gameObject = null;
		value = 50f;
		everyFrame = false;
	}

	/// <summary>
	/// Sets the value once, then finishes unless everyFrame is on.
	/// </summary>
	public override void OnEnter()
	{
		UpdateSliderValue();
		if (!everyFrame)
		{
			Finish();
		}
	}

	public override void OnUpdate()
	{
		if (everyFrame)
		{
			UpdateSliderValue();
		}
	}

	/// <summary>
	/// Returns false without writing when the target or its RadialSlider is missing; only a missing
	/// component is logged. The component is fetched on each call, so a changed target is picked
	/// up.
	/// </summary>
	private bool UpdateSliderValue()
	{
		GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);

		if (go == null)
		{
			return false;
		}

		slider = go.GetComponent<RadialSlider>();

		if (slider == null)
		{
			LogError("Missing RadialSlider component on " + go.name);
			return false;
		}

		// Example: with min 0 and max 100, a value of 130 stores 100 and -5 stores 0.
		slider.SliderValueRaw = Mathf.Clamp(value.Value, slider.minValue, slider.maxValue);
		slider.UpdateUI();

		return true;
	}
}
