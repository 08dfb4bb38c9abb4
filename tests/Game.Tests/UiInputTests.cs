/*
 * Builds an input action asset holding Grip and Trigger button actions in one map and wires them
 * into InputChordTrigger through references made by Ref. It also drives a UI Slider into
 * UISliderThresholdEvent. Each component is added to an inactive object, so all its fields and
 * listeners are in place before the object is activated.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using StandIn;
using Xunit;

// UI and Input System driven jobs: components reacting to an InputActionReference or a Slider.
public class UiInputTests
{
    static InputActionReference Ref(InputActionAsset asset, string map, string action)
    {
        var r = ScriptableObject.CreateInstance<InputActionReference>();
        r.Set(asset, map, action);
        return r;
    }

    [Fact]
    public void InputChordTrigger_fires_only_while_the_modifier_is_held()
    {
        Host.Reset();
        var asset = ScriptableObject.CreateInstance<InputActionAsset>();
        var map = asset.AddActionMap("XRI RightHand");
        var grip = map.AddAction("Grip", InputActionType.Button);
        var trigger = map.AddAction("Trigger", InputActionType.Button);

        var go = new GameObject("Chord");
        // Kept inactive until both references and the listener are set, so the component is
        // enabled with everything in place.
        go.SetActive(false);
        var chord = go.AddComponent<InputChordTrigger>();
        Host.Set(chord, "_modifierAction", Ref(asset, "XRI RightHand", "Grip"));
        Host.Set(chord, "_triggerAction", Ref(asset, "XRI RightHand", "Trigger"));
        int fired = 0;
        Host.Get<UnityEvent>(chord, "_onChordPerformed").AddListener(() => fired++);
        go.SetActive(true);
        Host.Step();

        // Pressing Trigger without Grip held fires nothing.
        trigger.HostPress(); trigger.HostRelease();
        Assert.Equal(0, fired);

        // With Grip held, the Trigger press fires the chord once.
        grip.HostPress();
        trigger.HostPress();
        Host.Step();
        Assert.Equal(1, fired);
        trigger.HostRelease();

        // Once disabled the component no longer listens.
        chord.enabled = false;
        trigger.HostPress();
        Assert.Equal(1, fired);
    }

    [Fact]
    public void UISliderThresholdEvent_fires_on_crossing_but_not_on_silent_changes()
    {
        Host.Reset();
        var sliderGo = new GameObject("Slider");
        var slider = sliderGo.AddComponent<Slider>();

        var go = new GameObject("Threshold");
        go.SetActive(false);
        var watcher = go.AddComponent<UISliderThresholdEvent>();
        Host.Set(watcher, "targetSlider", slider);
        int exceeded = 0, lost = 0;
        watcher.onThresholdExceeded.AddListener(() => exceeded++);
        watcher.onThresholdLost.AddListener(() => lost++);
        go.SetActive(true);

        // 0.5 stays below the threshold, 0.85 crosses it and fires once, and 1 stays above it
        // without firing again.
        slider.value = 0.5f;
        Assert.Equal(0, exceeded);
        slider.value = 0.85f;
        slider.value = 1f;            // still above: no second event
        Assert.Equal(1, exceeded);

        slider.SetValueWithoutNotify(0.1f);   // no event, so the watcher misses the drop
        Assert.Equal(0, lost);
        // The watcher still treats the slider as above the threshold, so the move to 0.2 reports
        // the loss once.
        slider.value = 0.2f;
        Assert.Equal(1, lost);
    }
}
