/*
 * Each test starts from Host.Reset and builds the component under test with Scene.Add, using its
 * initializer to set private fields by name through Scene.Set. It then drives the component by
 * direct calls, simulated presses, or Host.Run and Host.Step. Finally it checks which blocks are
 * executing and which lines reached Host.Log. Hold gives a block a single waiting command, so a
 * started block keeps reporting IsExecuting until its event id is invoked; the Running checks
 * depend on this.
 */
using System.Collections.Generic;
using Fungus;
using StandIn;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// Components that start Fungus blocks or act on the say dialog from inputs, contacts, events and settings.
public class FlowchartDriverTests
{
    // A block that waits on a WaitForUnityTriggerMulti, so a started block stays visible as executing.
    static WaitForUnityTriggerMulti Hold(Flowchart fc, string block)
    {
        // The event id equals the block name, so InvokeByEventId with that name releases the
        // block, as the router test does for A.
        var w = Flowcharts.Cmd<WaitForUnityTriggerMulti>(fc, ("eventId", block));
        fc.HostAddBlock(block, w);
        return w;
    }

    static bool Running(Flowchart fc, string block) => fc.FindBlock(block).IsExecuting();

    [Fact]
    public void FlowchartToggleByProgress_turns_on_only_the_flowchart_for_the_saved_progress()
    {
        Host.Reset();
        // Slot index matches a progress value. Slot 2 is null and P1 starts inactive, so the later
        // checks show the toggle both activates the chosen slot and gets past an empty one.
        var objs = new List<GameObject> { new GameObject("P0"), new GameObject("P1"), null, new GameObject("P3") };
        objs[1].SetActive(false);
        var toggle = Scene.Add<FlowchartToggleByProgress>(t => Scene.Set(t, "_flowchartObjects", objs));
        // No AdventureGameManager exists yet, so the call only logs and P0 keeps its active state.
        toggle.ActivateCurrentFlowchart();
        Assert.Contains("[FlowchartToggle] AdventureGameManagerが存在しません。", Host.Log);
        Assert.True(objs[0].activeSelf);

        // Progress 1 is saved before the manager is added. After the second call only slot 1 is
        // active, and P0 and P3 are switched off.
        PlayerPrefs.SetInt("QuestVR_Progress_v1", 1);
        Scene.Add<AdventureGameManager>();
        toggle.ActivateCurrentFlowchart();
        Assert.False(objs[0].activeSelf);
        Assert.True(objs[1].activeSelf);
        Assert.False(objs[3].activeSelf);
    }

    [Fact]
    public void FungusBlockInvoker_executes_named_block_and_refuses_empty_name()
    {
        Host.Reset();
        var fc = Flowcharts.Chart();
        Hold(fc, "Go");
        Hold(fc, "Other");
        var inv = Scene.Add<FungusBlockInvoker>(i => { Scene.Set(i, "flowchart", fc); Scene.Set(i, "enableDebugLog", true); });
        // blockName is still empty here, so the invoker logs and starts nothing.
        inv.ExecuteBlock();
        Assert.Contains("[FungusBlockInvoker] Block名が未設定です", Host.Log);
        Assert.False(fc.HasExecutingBlocks());
        Scene.Set(inv, "blockName", "Go");
        inv.ExecuteBlock();
        Assert.True(Running(fc, "Go"));
        // ExecuteBlockByName takes the block name as its argument instead of reading the blockName
        // field.
        inv.ExecuteBlockByName("Other");
        Assert.True(Running(fc, "Other"));
    }

    [Fact]
    public void FungusBlockRouter_runs_queued_routes_one_at_a_time_after_wait_and_permission()
    {
        Host.Reset();
        // Route a waits 0.3 s before its block starts. Route b has no wait but still queues behind
        // a.
        var router = Scene.Add<FungusBlockRouter>(r => Scene.Set(r, "routes", new[]
        {
            new FungusBlockRouter.Route { eventKey = "a", blockName = "A", preWaitTime = 0.3f },
            new FungusBlockRouter.Route { eventKey = "b", blockName = "B", preWaitTime = 0f },
        }));
        var fc = router.GetComponent<Flowchart>();
        var holdA = Hold(fc, "A");
        Hold(fc, "B");
        // No route has key zzz, so this call starts nothing.
        router.RouteByKey("zzz");
        router.RouteByKey("a");
        router.RouteByKey("b");
        // At 0.2 s route a is still inside its 0.3 s pre-wait; at 0.4 s its block A is running.
        Host.Run(0.2f);
        Assert.False(fc.HasExecutingBlocks());
        Host.Run(0.2f);
        Assert.True(Running(fc, "A"));
        // Ending A does not start B on its own: after another 0.2 s nothing runs until
        // GrantPermission, and one Step after that B is executing.
        holdA.InvokeByEventId("A");
        Host.Run(0.2f);
        Assert.False(fc.HasExecutingBlocks());
        router.GrantPermission();
        Host.Step();
        Assert.True(Running(fc, "B"));
    }

    [Fact]
    public void FungusColliderGroupTrigger_runs_enter_and_exit_blocks_for_listed_pairs_only()
    {
        Host.Reset();
        var fc = Flowcharts.Chart();
        var enter = Hold(fc, "Enter");
        var exit = Hold(fc, "Exit");
        // Both colliders start 5 units from the zone at the origin, so no contact exists when the
        // trigger is set up.
        var hand = new GameObject("Hand").AddComponent<SphereCollider>();
        hand.transform.position = new Vector3(5, 0, 0);
        var stranger = new GameObject("Stranger").AddComponent<SphereCollider>();
        stranger.transform.position = new Vector3(-5, 0, 0);
        var zone = Scene.Add<FungusColliderGroupTrigger>(z =>
        {
            var box = z.gameObject.AddComponent<BoxCollider>();
            box.isTrigger = true;
            z.gameObject.AddComponent<Rigidbody>().isKinematic = true;
            // Only hand is a listed A collider, with a null slot beside it, and the zone's own box
            // is the only B collider.
            z.targetAs = new Collider[] { hand, null };
            z.targetBs = new Collider[] { box };
            z.flowchart = fc;
            z.enterBlockName = "Enter";
            z.exitBlockName = "Exit";
        });
        // Stranger overlaps the zone but is not listed, so no block starts.
        stranger.transform.position = Vector3.zero;
        Host.Run(0.1f);
        Assert.False(fc.HasExecutingBlocks());
        hand.transform.position = Vector3.zero;
        Host.Run(0.1f);
        Assert.True(Running(fc, "Enter"));
        Assert.False(Running(fc, "Exit"));
        // Moving the hand back out starts Exit, and the log line begins with the trigger prefix
        // and ends with the block name.
        hand.transform.position = new Vector3(5, 0, 0);
        Host.Run(0.1f);
        Assert.True(Running(fc, "Exit"));
        Assert.Contains(Host.Log, l => l.StartsWith("[FungusTrigger:Trigger:Exit]") && l.EndsWith("Block: Exit"));
    }

    [Fact]
    public void FungusDialogToggleHandler_toggles_say_dialog_canvas_on_action()
    {
        Host.Reset();
        var dlg = new GameObject("SayDialog");
        dlg.AddComponent<SayDialog>();
        var canvas = dlg.AddComponent<Canvas>();
        // The action is created disabled; the handler enables it itself, as checked just below.
        var r = Flowcharts.Act("Toggle", out var act, enable: false);
        Scene.Add<FungusDialogToggleHandler>(h => Scene.Set(h, "_toggleAction", r));
        Assert.True(act.enabled);
        // The first press hides the canvas; after a release, the second press shows it again.
        act.HostPress();
        Assert.False(canvas.enabled);
        act.HostRelease();
        act.HostPress();
        Assert.True(canvas.enabled);

        // A handler added with no action disables itself and logs a line about _toggleAction.
        var bad = Scene.Add<FungusDialogToggleHandler>();
        Assert.False(bad.enabled);
        Assert.Contains("_toggleAction がアサインされていません。", Host.Log);
    }

    [Fact]
    public void FungusInputActionCaller_runs_block_on_input_only_while_enabled()
    {
        Host.Reset();
        var fc = Flowcharts.Chart();
        Hold(fc, "Open");
        var r = Flowcharts.Act("Use", out var act, enable: false);
        var log = new List<string>();
        var caller = Scene.Add<FungusInputActionCaller>(c =>
        {
            c.inputAction = r;
            c.targetFlowchart = fc;
            c.blockName = "Open";
            c.enableDebugLog = true;
            c.OnCallFungus.AddListener(() => log.Add("called"));
            c.onInputEnable.AddListener(() => log.Add("on"));
        });
        // Until EnableInput is called the caller ignores presses: no block starts and a log line
        // is written.
        act.HostPress();
        Assert.False(fc.HasExecutingBlocks());
        Assert.Contains("[FungusInputActionCaller] 入力は無効化中です", Host.Log);
        act.HostRelease();
        // EnableInput fires onInputEnable, and the next press runs Open and fires OnCallFungus,
        // giving the logged order on, called.
        caller.EnableInput();
        act.HostPress();
        Assert.True(Running(fc, "Open"));
        Assert.Equal(new[] { "on", "called" }, log);

        // With an unknown block name the call logs and OnCallFungus does not fire, so the listener
        // count stays at 2.
        caller.SetBlockName("Nope");
        caller.CallFungusBlock();
        Assert.Contains("[FungusInputActionCaller] 指定Blockが見つかりません: Nope", Host.Log);
        Assert.Equal(2, log.Count);
    }

    [Fact]
    public void FungusSayDialogVerticalPositionApplier_adds_saved_and_changed_offset_to_base_height()
    {
        Host.Reset();
        // A saved offset of 0.1 is added to the base height 1.2, giving 1.3.
        PlayerPrefs.SetFloat("BG2_DialogVerticalOffset", 0.1f);
        var settings = Scene.Add<DialogPositionSettingsManager>();
        var applier = Scene.Add<FungusSayDialogVerticalPositionApplier>(a =>
            a.GetComponent<SayDialogForVR>().localPosition = new Vector3(0, 1.2f, 0.8f));
        var vr = applier.GetComponent<SayDialogForVR>();
        Assert.Equal(1.3f, vr.localPosition.y, 4);
        // The new offset replaces the saved one rather than adding to it: 1.2 plus 0.3 gives 1.5.
        settings.SetVerticalOffset(0.3f);
        Assert.Equal(1.5f, vr.localPosition.y, 4);
        // An offset of 2 gives 1.75, so the applied offset stops at 0.55, and z stays at 0.8.
        settings.SetVerticalOffset(2f);
        Assert.Equal(1.75f, vr.localPosition.y, 4);
        Assert.Equal(0.8f, vr.localPosition.z);
    }

    [Fact]
    public void FungusTriggerStarter_starts_its_block_and_warns_without_flowchart()
    {
        Host.Reset();
        // No flowchart is assigned, so StartDialog only logs.
        var starter = Scene.Add<FungusTriggerStarter>(s => s.enableDebugLog = true);
        starter.StartDialog();
        Assert.Contains("[FungusTriggerStarter] Flowchartが未設定です", Host.Log);
        var fc = Flowcharts.Chart();
        // The test never sets a block name, yet the starter runs the block named StartDialog and
        // logs that name.
        Hold(fc, "StartDialog");
        starter.targetFlowchart = fc;
        starter.StartDialog();
        Assert.True(Running(fc, "StartDialog"));
        Assert.Contains("[FungusTriggerStarter] ブロック 'StartDialog' を実行しました", Host.Log);
    }
}
