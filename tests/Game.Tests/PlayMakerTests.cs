/*
 * Drives two PlayMaker actions through a real FSM on the StandIn host. Each test configures one
 * action and places it in a two-state FSM whose only transition fires on the action's event. It
 * then activates the owner and steps the host until the active state moves from "Watching" to
 * "Done". The first test drives a trigger-watching action through physics overlap. The second
 * drives an Animator play action through clip time.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using Xunit;

public class PlayMakerTests
{
    // Builds a PlayMakerFSM on an inactive object with a first state holding 'action' and a second state "Done".
    static PlayMakerFSM Fsm(GameObject go, FsmStateAction action, string eventName)
    {
        var pm = go.AddComponent<PlayMakerFSM>();
        pm.Fsm.AddState("Watching", action);
        pm.Fsm.AddState("Done");
        // Only this transition leaves "Watching", so reaching "Done" shows the action sent the
        // event name passed in.
        pm.Fsm.AddTransition("Watching", eventName, "Done");
        return pm;
    }

    [Fact]
    public void MultiTriggerEvent_sends_its_event_when_a_watched_object_is_entered_and_stores_the_other()
    {
        StandIn.Host.Reset();
        var pad = new GameObject("Pad");
        pad.AddComponent<BoxCollider>().isTrigger = true;
        pad.transform.position = new Vector3(5f, 0f, 0f);
        var hand = new GameObject("Hand");
        hand.AddComponent<BoxCollider>();
        // A trigger only reports contacts when one side carries a Rigidbody. Kinematic keeps the
        // hand exactly where the test puts it.
        hand.AddComponent<Rigidbody>().isKinematic = true;
        hand.tag = "Player";

        var owner = new GameObject("Owner");
        // The owner stays inactive while the action gets its fields, so the FSM is not started on
        // a half-configured action.
        owner.SetActive(false);
        var action = new MultiTriggerEvent();
        action.Reset();
        action.gameObjects = new FsmGameObject[] { pad };
        action.collideTag = "Player";
        action.sendEvent = new FsmEvent("TOUCHED");
        action.storeCollider = new FsmGameObject();
        var pm = Fsm(owner, action, "TOUCHED");
        owner.SetActive(true);

        StandIn.Host.Step();
        StandIn.Host.Step();
        Assert.Equal("Watching", pm.ActiveStateName);
        Assert.NotNull(pad.GetComponent<PlayMakerTriggerEnter>()); // the action attached its proxy on enter

        // Both boxes have the default unit size. At x 4.5 the hand spans 4 to 5, which overlaps
        // the pad's span of 4.5 to 5.5.
        hand.transform.position = new Vector3(4.5f, 0f, 0f);
        StandIn.Host.Step();
        StandIn.Host.Step();
        Assert.Equal("Done", pm.ActiveStateName);
        Assert.Same(hand, action.storeCollider.Value);
    }

    [Fact]
    public void AnimatorPlayWithFinishEvent_plays_its_state_and_moves_the_FSM_by_its_event_when_the_clip_ends()
    {
        StandIn.Host.Reset();
        var controller = new RuntimeAnimatorController();
        controller.AddState("Idle", loop: true);
        controller.AddState("Wave", length: 0.5f);
        var npc = new GameObject("Npc");
        npc.SetActive(false);
        var animator = npc.AddComponent<Animator>();
        animator.runtimeAnimatorController = controller;
        var action = new AnimatorPlayWithFinishEvent();
        action.Reset();
        action.stateName = "Wave";
        action.finishEvent = new FsmEvent("WAVED");
        var pm = Fsm(npc, action, "WAVED");
        npc.SetActive(true);

        StandIn.Host.Step(0.1f); // Start: the state is entered and Wave plays
        Assert.Equal("Watching", pm.ActiveStateName);
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Wave"));

        StandIn.Host.Run(0.2f); // updates while the clip runs
        Assert.Equal("Watching", pm.ActiveStateName);

        // Wave is 0.5 s long, and 0.1 + 0.2 + 0.4 = 0.7 s have now passed in total, so the clip
        // has ended.
        StandIn.Host.Run(0.4f); // past the clip's end
        Assert.Equal("Done", pm.ActiveStateName);
    }
}
