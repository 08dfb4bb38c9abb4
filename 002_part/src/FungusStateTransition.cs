/*
 * Fungus command that, when its flowchart reaches it, sends the named event to the assigned
 * PlayMaker state machine and then moves on.
 */
using Fungus;
using UnityEngine;

[CommandInfo("Playmaker", "Global State Transition", "Send an event from Fungus to Playmaker")]
public class FungusStateTransition : Command
{
    public PlayMakerFSM FSM;
    private string destination;
    private HutongGames.PlayMaker.FsmString destString;
    public string destinationEvent;
    private HutongGames.PlayMaker.FsmString destEvent;

    public override void OnEnter()
    {
        FSM.SendEvent(destinationEvent);
        // Continue runs right after the send, so the flowchart goes to its next command without
        // waiting for the state machine to react.
        Continue();
    }

    void Update()
    {

    }

    void CallMe()
    {
        Debug.Log("Hi there!");
    }

}
