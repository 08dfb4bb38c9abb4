/*
 * Exercises trigger and collision components by placing unit box colliders along the x axis and
 * moving them into or out of overlap. Each test resets the host and builds objects through Boxes.
 * It attaches the component under test with Scene.On or Scene.Add, using a setup callback that
 * assigns fields, often by name. It then advances time with Boxes.Move, Host.Run or Host.Step, and
 * asserts on listener logs, counters, Host log entries or the component's getters. Boxes at x 0
 * and 5 are apart, while boxes less than one unit apart overlap.
 */
using System;
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

// Box colliders placed along x; a move steps long enough for a fixed step.
static class Boxes
{
    /// <summary>
    /// A default BoxCollider is a unit cube centred on the object, so boxes at x 0 and 0.5 overlap
    /// and boxes at 0 and 5 don't. body adds a kinematic Rigidbody, because Unity reports trigger
    /// and collision callbacks only when at least one side of a pair has a body. A null tag leaves
    /// the default tag.
    /// </summary>
    public static GameObject Box(string name, float x = 0f, bool trigger = false, bool body = true, string tag = null, int layer = 0)
    {
        var go = new GameObject(name) { layer = layer };
        go.transform.position = new Vector3(x, 0f, 0f);
        go.AddComponent<BoxCollider>().isTrigger = trigger;
        if (body) go.AddComponent<Rigidbody>().isKinematic = true;
        if (tag != null) go.tag = tag;
        return go;
    }

    /// <summary>
    /// Every Move also advances time by 0.05 s, and the tests count that time when they compare
    /// elapsed time against delays and cooldowns.
    /// </summary>
    public static void Move(GameObject go, float x)
    {
        go.transform.position = new Vector3(x, 0f, 0f);
        Host.Run(0.05f);
    }

    /// <summary>
    /// Returns a fresh event whose one listener appends name to log, so a test can check both which
    /// events fired and in what order.
    /// </summary>
    public static UnityEvent Count(List<string> log, string name)
    {
        var e = new UnityEvent();
        e.AddListener(() => log.Add(name));
        return e;
    }
}

public class ColliderTriggerTests
{
    [Fact]
    public void BonusPointTriggerArea_takes_its_collider_as_trigger_and_logs_target_contacts()
    {
        Host.Reset();
        var target = Boxes.Box("Target", 5f);
        // The area has a collider but no body, and the target supplies the kinematic body. The
        // next assertion expects the component to have switched the area's own collider to
        // trigger.
        var area = Scene.On<BonusPointTriggerArea>(Boxes.Box("Area", body: false), a => a.targetCollider = target.GetComponent<Collider>());
        Assert.True(area.triggerCollider.isTrigger);
        // An object with no collider is expected to produce an error log naming the component type
        // rather than an exception.
        Scene.On<BonusPointTriggerArea>(new GameObject("Broken"));
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Error && e.text.Contains("BonusPointTriggerArea"));
        // At 0.5 the target overlaps the area at 0, and the log line shows the contact was
        // compared against targetCollider.
        Boxes.Move(target, 0.5f);
        Assert.Contains(Host.Log, l => l.Contains("targetCollider.gameObject : True"));
        // Back at 5 the overlap ends, so an exit entry naming the target must appear.
        Boxes.Move(target, 5f);
        Assert.Contains(Host.Log, l => l.Contains("OnTriggerExit") && l.Contains("Target"));
    }

    [Fact]
    public void ColliderTriggerRelay_forwards_enter_and_exit_with_its_collider()
    {
        Host.Reset();
        // The relay sits on a trigger with no body, and Other brings the kinematic body that makes
        // the pair report.
        var relay = Scene.On<ColliderTriggerRelay>(Boxes.Box("Src", trigger: true, body: false));
        var other = Boxes.Box("Other", 5f);
        var seen = new List<string>();
        // The handler receives the relay's collider, the other collider and true on enter or false
        // on exit, so an enter becomes SrcOtherTrue.
        relay.OnTriggerEvent += (s, o, enter) => seen.Add(s.name + o.name + enter);
        Boxes.Move(other, 0f);
        Boxes.Move(other, 5f);
        Assert.Equal(new[] { "SrcOtherTrue", "SrcOtherFalse" }, seen);
    }

    [Fact]
    public void MultiColliderPointAccumulator_adds_points_after_the_delay_while_a_tagged_target_overlaps()
    {
        Host.Reset();
        var src = Boxes.Box("Src", trigger: true, body: false);
        var target = Boxes.Box("T", 5f, tag: "Target");
        var stranger = Boxes.Box("S", 5f);
        // sourceColliders, targetColliders and delayBeforeAdding are assigned by field name inside
        // the setup callback.
        var acc = Scene.On<MultiColliderPointAccumulator>(new GameObject("Acc"), a =>
        {
            Scene.Set(a, "sourceColliders", new[] { src.GetComponent<Collider>() });
            Scene.Set(a, "targetColliders", new[] { target.GetComponent<Collider>() });
            Scene.Set(a, "delayBeforeAdding", 0.5f);
        });
        // The stranger overlaps the source but is not in targetColliders, and the test only checks
        // that a log line containing that text appears.
        Boxes.Move(stranger, 0f);
        Assert.Contains(Host.Log, l => l.Contains("無視"));
        // Entering takes 0.05 s and the run adds 0.45 s, which is 0.5 s in all, and with a 0.5 s
        // delay the point total must still be zero.
        Boxes.Move(target, 0f);
        Host.Run(0.45f);
        Assert.Equal(0f, acc.GetCurrentPoint());
        // A further second of overlap is expected to add about 10 points, and the 9 to 11 window
        // allows for frame timing.
        Host.Run(1f);
        Assert.InRange(acc.GetCurrentPoint(), 9f, 11f);
        // After the target leaves, half a second must add nothing, so accrual stops on exit.
        Boxes.Move(target, 5f);
        float p = acc.GetCurrentPoint();
        Host.Run(0.5f);
        Assert.Equal(p, acc.GetCurrentPoint());
    }

    [Fact]
    public void MultiColliderPointAccumulator_keeps_adding_while_the_target_still_touches_another_source()
    {
        Host.Reset();
        var src1 = Boxes.Box("Src1", trigger: true, body: false);
        var src2 = Boxes.Box("Src2", 1f, trigger: true, body: false);
        var target = Boxes.Box("T", 5f, tag: "Target");
        var acc = Scene.On<MultiColliderPointAccumulator>(new GameObject("Acc"), a =>
        {
            Scene.Set(a, "sourceColliders", new[] { src1.GetComponent<Collider>(), src2.GetComponent<Collider>() });
            Scene.Set(a, "targetColliders", new[] { target.GetComponent<Collider>() });
            Scene.Set(a, "delayBeforeAdding", 0f);
        });
        // At 0.5 the target overlaps both Src1 at 0 and Src2 at 1. At 1.5 it is 1.5 from Src1 and
        // 0.5 from Src2, so only Src1 is left.
        Boxes.Move(target, 0.5f);
        Boxes.Move(target, 1.5f);
        float p = acc.GetCurrentPoint();
        // With no delay, accrual continues through the remaining source: half a second at about 10
        // per second gives the 4 to 6 window.
        Host.Run(0.5f);
        Assert.InRange(acc.GetCurrentPoint() - p, 4f, 6f);
    }

    [Fact]
    public void GaugeTriggerZone_fires_on_first_enter_and_after_the_delay_on_last_exit()
    {
        Host.Reset();
        // All three start apart at 5, and only A and B are listed as targets.
        GameObject a = Boxes.Box("A", 5f), b = Boxes.Box("B", 5f), c = Boxes.Box("C", 5f);
        var log = new List<string>();
        var zone = Scene.On<GaugeTriggerZone>(Boxes.Box("Zone", trigger: true, body: false), z =>
        {
            Scene.Set(z, "targetColliders", new List<Collider> { a.GetComponent<Collider>(), b.GetComponent<Collider>() });
            z.OnEnterFirst.AddListener(() => log.Add("in"));
            z.OnExitLast.AddListener(() => log.Add("out"));
        });
        // C overlaps but isn't listed, so neither event fires.
        Boxes.Move(c, 0f);
        Assert.Empty(log);
        // A entering fires in once. B joining and then A leaving fire nothing more, because a
        // listed collider is still inside.
        Boxes.Move(a, 0f);
        Boxes.Move(b, 0f);
        Boxes.Move(a, 5f);
        Assert.Equal(new[] { "in" }, log);
        Boxes.Move(b, 5f);
        Boxes.Move(b, 0f); // back within the delay: no exit
        // After 0.3 s more there is still no out, so B's return cancelled the pending exit. This
        // also shows the exit delay exceeds the 0.05 s step.
        Host.Run(0.3f);
        Assert.Equal(new[] { "in" }, log);
        // Leaving for good and waiting 0.05 s plus 0.2 s is enough to fire out, so the exit delay
        // is at most about 0.25 s.
        Boxes.Move(b, 5f);
        Host.Run(0.2f);
        Assert.Equal("out", log[^1]);
        // A enters for a second in and then leaves, so an exit is pending when the component is
        // disabled.
        Boxes.Move(a, 0f);
        Boxes.Move(a, 5f);
        zone.enabled = false;        // the exit is still pending: it fires now
        zone.enabled = true;
        // After re-enabling, A entering gives a third in. Disabling while A is inside gives a
        // third out at once and leaves nothing counted as inside.
        Boxes.Move(a, 0f);
        zone.enabled = false;
        Assert.Equal(new[] { "in", "out", "in", "out", "in", "out" }, log);
        Assert.False(zone.IsAnyInside());
    }

    [Fact]
    public void HeadKissTriggerReliabilityBridge_forwards_contact_only_inside_the_armed_window()
    {
        Host.Reset();
        var log = new List<string>();
        var zoneGo = Boxes.Box("Zone", trigger: true, body: false);
        zoneGo.SetActive(false);
        var tue = zoneGo.AddComponent<TriggerUnityEvent>();
        // An interval of 100 s keeps TriggerUnityEvent's periodic check from firing within the few
        // seconds this test runs.
        tue.checkInterval = 100f;
        tue.OnTriggerEnterEvents = new[] { Boxes.Count(log, "enter") };
        tue.OnTriggerExitEvents = new[] { Boxes.Count(log, "exit") };
        var head = Boxes.Box("Head", 5f);
        // targetCollider is set to the head's GameObject by field name.
        var bridge = Scene.On<HeadKissTriggerReliabilityBridge>(zoneGo, br => Scene.Set(br, "targetCollider", head));
        bridge.ArmForOneContactWindow();
        Host.Run(2.1f); // the window runs out
        // Entering after the armed window has closed must not reach either event.
        Boxes.Move(head, 0f);
        Assert.Empty(log);
        bridge.ArmForOneContactWindow(); // already overlapping: Stay counts
        Host.Run(0.05f);
        Assert.Equal(new[] { "enter" }, log);
        // Leaving while still armed forwards the exit within the same 0.05 s step.
        Boxes.Move(head, 5f);
        Assert.Equal(new[] { "enter", "exit" }, log);
    }

    [Fact]
    public void TriggerUnityEvent_reports_listed_colliders_at_its_interval()
    {
        Host.Reset();
        var log = new List<string>();
        GameObject a = Boxes.Box("A", 5f), b = Boxes.Box("B", 5f);
        var tue = Scene.On<TriggerUnityEvent>(Boxes.Box("Zone", trigger: true, body: false), t =>
        {
            t.targetColliders = new List<GameObject> { a };
            // The null slot in the enter array is expected to be skipped, so only in1 and in2 are
            // logged.
            t.OnTriggerEnterEvents = new[] { Boxes.Count(log, "in1"), null, Boxes.Count(log, "in2") };
            t.OnTriggerExitEvents = new[] { Boxes.Count(log, "out") };
        });
        // B overlaps but isn't listed, so half a second of checks reports nothing.
        Boxes.Move(b, 0f);
        Host.Run(0.5f);
        Assert.Empty(log);
        // After A enters, the next check within 0.55 s sets IsInside and fires each non-null enter
        // event in array order.
        Boxes.Move(a, 0f);
        Host.Run(0.5f);
        Assert.True(tue.IsInside);
        Assert.Equal(new[] { "in1", "in2" }, log);
        Boxes.Move(a, 5f);
        Host.Run(0.5f);
        Assert.Equal(new[] { "in1", "in2", "out" }, log);
    }

    [Fact]
    public void TriggerEventLinker_forces_enter_and_exit_for_listed_objects()
    {
        Host.Reset();
        var log = new List<string>();
        GameObject a = Boxes.Box("A", 5f), b = Boxes.Box("B", 5f), bare = new GameObject("Bare");
        // Zone has no collider, so only the linker's forced calls can produce events.
        var go = new GameObject("Zone");
        go.SetActive(false);
        var tue = go.AddComponent<TriggerUnityEvent>();
        tue.targetColliders = new List<GameObject> { a, bare };
        tue.OnTriggerEnterEvents = new[] { Boxes.Count(log, "in") };
        tue.OnTriggerExitEvents = new[] { Boxes.Count(log, "out") };
        var linker = Scene.On<TriggerEventLinker>(go);
        linker.onForceEntered.AddListener(g => log.Add("E" + g.name));
        linker.onForceExited.AddListener(g => log.Add("X" + g.name));
        // B isn't in targetColliders, and the expected log shows it produces nothing, not even an
        // onForceEntered entry.
        linker.ForceTriggerEnter(b);
        // Bare is listed but has no collider, so the linker warns with its name and still raises
        // onForceEntered, yet no in follows.
        linker.ForceTriggerEnter(bare);
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Warning && e.text.Contains("Bare"));
        // A is listed and has a collider, so EA is followed by the zone's in, and IsInside becomes
        // true.
        linker.ForceTriggerEnter(a);
        Assert.True(tue.IsInside);
        linker.ForceTriggerExit(a);
        Assert.Equal(new[] { "EBare", "EA", "in", "XA", "out" }, log);
    }

    [Fact]
    public void LayerTriggerDispatcher_fires_once_for_the_target_layer_until_reset()
    {
        Host.Reset();
        int n = 0;
        var d = Scene.On<LayerTriggerDispatcher>(Boxes.Box("D", body: false), x =>
        {
            // targetLayer is a bit mask, and 1 << 8 selects layer 8, the layer Hand is created on.
            Scene.Set(x, "settings", new LayerTriggerDispatcher.TriggerSettings { targetLayer = 1 << 8, triggerOnce = true });
            Host.Get<UnityEvent>(x, "onTriggerEntered").AddListener(() => n++);
        });
        // The box was created as non-trigger, so the dispatcher itself must switch its collider to
        // trigger.
        Assert.True(d.GetComponent<Collider>().isTrigger);
        GameObject other = Boxes.Box("Other", 5f), hand = Boxes.Box("Hand", 5f, layer: 8);
        Boxes.Move(other, 0f);
        Assert.Equal(0, n);
        // Hand enters, leaves and enters again, but triggerOnce allows only one fire.
        Boxes.Move(hand, 0f);
        Boxes.Move(hand, 5f);
        Boxes.Move(hand, 0f);
        Assert.Equal(1, n);
        // After ResetTriggerState, two ExecuteAction calls add just one fire, so the manual path
        // also obeys triggerOnce.
        d.ResetTriggerState();
        d.ExecuteAction();
        d.ExecuteAction();
        Assert.Equal(2, n);
    }

    [Fact]
    public void MultiColliderEventTrigger_fires_on_collision_or_trigger_from_the_layer()
    {
        Host.Reset();
        int n = 0;
        // The wall has a solid collider and no body, and a targetLayerMask of 1 << 9 matches layer
        // 9.
        Scene.On<MultiColliderEventTrigger>(Boxes.Box("Wall", body: false), t =>
        {
            Scene.Set(t, "targetLayerMask", (LayerMask)(1 << 9));
            t.OnDetected.AddListener(() => n++);
        });
        var ball = Boxes.Box("Ball", 5f, layer: 9);
        // A non-kinematic body lets hitting the solid wall report a collision, because Unity sends
        // collision messages only when a pair has a non-kinematic body.
        ball.GetComponent<Rigidbody>().isKinematic = false;
        var other = Boxes.Box("Other", 5f);
        other.GetComponent<Rigidbody>().isKinematic = false;
        Boxes.Move(other, 0f);
        Assert.Equal(0, n);
        // Ball on layer 9 collides and fires once, while Other on layer 0 fired nothing.
        Boxes.Move(ball, 0f);
        Assert.Equal(1, n);
        // Ghost is a trigger with a kinematic body on layer 9, so this second fire comes through
        // the trigger path.
        var ghost = Boxes.Box("Ghost", 5f, trigger: true, layer: 9);
        Boxes.Move(ghost, 0f);
        Assert.Equal(2, n);
        // An object without colliders is expected to log a warning that names it.
        Scene.On<MultiColliderEventTrigger>(new GameObject("Empty"));
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Warning && e.text.Contains("Empty"));
    }

    [Fact]
    public void MultiTagAreaEventTriggerAdvanced_fires_every_pair_matching_tag_and_object()
    {
        Host.Reset();
        var log = new List<string>();
        var hand = Boxes.Box("Hand", 5f, tag: "Hand");
        var foot = Boxes.Box("Foot", 5f, tag: "Foot");
        // A local helper builds a pair whose enter event logs name.
        MultiTagAreaEventTriggerAdvanced.TagEventPair Pair(string tag, GameObject obj, string name) =>
            new MultiTagAreaEventTriggerAdvanced.TagEventPair { tagName = tag, targetObject = obj, onTriggerEnter = Boxes.Count(log, name) };
        Scene.On<MultiTagAreaEventTriggerAdvanced>(Boxes.Box("Area", trigger: true, body: false), t =>
            Scene.Set(t, "tagEventPairs", new[] { Pair("Hand", null, "anyHand"), Pair("", hand, "thisHand"), null, Pair("Hand", foot, "never") }));
        // Hand matches the first two pairs, which fire in array order. The fourth pair needs both
        // tag Hand and object Foot, so it doesn't fire.
        Boxes.Move(hand, 0f);
        Assert.Equal(new[] { "anyHand", "thisHand" }, log);
        // Foot's tag matches no pair, and the only pair naming Foot also needs tag Hand, so the
        // count stays at two.
        Boxes.Move(foot, 0f);
        Assert.Equal(2, log.Count);
    }

    [Fact]
    public void ObjectTriggerDispatcher_fires_for_its_target_once_until_reset()
    {
        Host.Reset();
        int n = 0;
        GameObject target = Boxes.Box("T", 5f), other = Boxes.Box("O", 5f);
        var d = Scene.On<ObjectTriggerDispatcher>(Boxes.Box("D", body: false), x =>
        {
            Scene.Set(x, "settings", new ObjectTriggerDispatcher.TriggerSettings { targetObject = target, triggerOnce = true });
            Host.Get<UnityEvent>(x, "onTargetTriggerEntered").AddListener(() => n++);
        });
        // O isn't the target, so its overlap is ignored.
        Boxes.Move(other, 0f);
        Boxes.Move(target, 0f);
        Boxes.Move(target, 5f);
        Boxes.Move(target, 0f);
        Assert.Equal(1, n);
        // After the reset, the target's next enter counts again.
        d.ResetTriggerState();
        Boxes.Move(target, 5f);
        Boxes.Move(target, 0f);
        Assert.Equal(2, n);
        // With no targetObject set, the dispatcher is expected to disable itself.
        var lost = Scene.On<ObjectTriggerDispatcher>(Boxes.Box("Lost", body: false));
        Assert.False(lost.enabled);
    }

    [Fact]
    public void ParticleDensityMultiZoneTrigger_switches_particles_by_zone_tag()
    {
        Host.Reset();
        // High and Low are plain objects that the switcher activates or deactivates, and both
        // start active.
        GameObject high = new GameObject("High"), low = new GameObject("Low");
        var sw = Scene.On<ParticleDensitySwitcher>(new GameObject("Sw"), s =>
        {
            Scene.Set(s, "highDensityParticle", high);
            Scene.Set(s, "lowDensityParticle", low);
        });
        var player = Boxes.Box("Player", 10f);
        // The trigger component sits on the player, which has the kinematic body, while the zones
        // are triggers without bodies.
        Scene.On<ParticleDensityMultiZoneTrigger>(player, t => Scene.Set(t, "densitySwitcher", sw));
        Boxes.Box("ZH", 0f, trigger: true, body: false, tag: "HighDensityZone");
        Boxes.Box("ZL", 5f, trigger: true, body: false, tag: "LowDensityZone");
        Boxes.Box("ZX", 20f, trigger: true, body: false, tag: "Other");
        // One step with the player at 10, inside no zone, must leave both particle objects
        // inactive.
        Host.Step();
        Assert.False(high.activeSelf || low.activeSelf);
        Boxes.Move(player, 0f);
        Assert.True(high.activeSelf && !low.activeSelf);
        // Moving from 0 to 5 leaves the high zone and enters the low one in the same step, and
        // afterwards only low must be active.
        Boxes.Move(player, 5f);
        Assert.True(low.activeSelf && !high.activeSelf);
        // At 20 the player is inside a zone tagged Other, and both objects are expected off.
        Boxes.Move(player, 20f);
        Assert.False(high.activeSelf || low.activeSelf);
    }

    [Fact]
    public void SpecificTriggerEventDispatcher_locks_after_firing_until_a_reset_zone_is_entered()
    {
        Host.Reset();
        int n = 0;
        var target = new GameObject("Target");
        var part = Boxes.Box("Part", 5f, body: false);
        // Part carries the collider, while targetObject is its parent Target, so the match has to
        // go through the parent.
        part.transform.SetParent(target.transform, true);
        // Grab has the kinematic body, and the assertion below expects the dispatcher to make its
        // collider a trigger.
        var go = Boxes.Box("Grab", 0f);
        var d = Scene.On<SpecificTriggerEventDispatcher>(go, x =>
        {
            Scene.Set(x, "targetObject", target);
            Host.Get<UnityEvent>(x, "onTriggerActivated").AddListener(() => n++);
        });
        Assert.True(go.GetComponent<Collider>().isTrigger);
        // The reset zone sits at 20, and the leading null in its list must be skipped.
        Scene.On<TriggerResetZone>(Boxes.Box("Reset", 20f, body: false), z => Scene.Set(z, "targetDispatchers", new[] { null, d }));
        // Part enters and fires once. After leaving and waiting 0.5 s out the cooldown, its
        // re-entry still doesn't fire, because the dispatcher is waiting for the reset zone.
        Boxes.Move(part, 0f);
        Boxes.Move(part, 5f);
        Host.Run(0.5f); // cooldown over, still waiting for the reset zone
        Boxes.Move(part, 0f);
        Assert.Equal(1, n);
        // Grab entering the reset zone at 20 rearms the dispatcher, and Part following it fires a
        // second time.
        Boxes.Move(go, 20f);
        Boxes.Move(part, 20f);
        Assert.Equal(2, n);
    }

    [Fact]
    public void SpecificTriggerEventDispatcher_fires_again_after_deactivation_during_cooldown()
    {
        Host.Reset();
        int n = 0;
        var go = Boxes.Box("Grab", 0f);
        var d = Scene.On<SpecificTriggerEventDispatcher>(go, x =>
        {
            Scene.Set(x, "targetObject", new GameObject("Target"));
            // With useExternalReset off, only the cooldown stands between two fires.
            Scene.Set(x, "useExternalReset", false);
            Host.Get<UnityEvent>(x, "onTriggerActivated").AddListener(() => n++);
        });
        d.ExecuteTrigger();
        // Deactivating and reactivating during the cooldown, then waiting 0.5 s, must not leave
        // the dispatcher locked.
        go.SetActive(false);
        go.SetActive(true);
        Host.Run(0.5f);
        d.ExecuteTrigger();
        Assert.Equal(2, n);
    }

    [Fact]
    public void SpeedBasedTriggerHandler_picks_the_event_by_body_speed_with_a_cooldown()
    {
        Host.Reset();
        var log = new List<string>();
        var target = Boxes.Box("Target", 5f, body: false);
        var root = new GameObject("Hand");
        var rb = root.AddComponent<Rigidbody>();
        rb.isKinematic = true;
        // Tip has a trigger but no body, and as a child of Hand its contacts come with Hand's
        // kinematic body, whose velocity sets the speed tier.
        var tip = Boxes.Box("Tip", 0f, trigger: true, body: false);
        tip.transform.SetParent(root.transform, true);
        Scene.On<SpeedBasedTriggerHandler>(tip, h =>
        {
            Scene.Set(h, "targetObject", target);
            h.onHighSpeedTrigger.AddListener(() => log.Add("high"));
            h.onMediumSpeedTrigger.AddListener(() => log.Add("mid"));
            h.onLowSpeedTrigger.AddListener(() => log.Add("low"));
        });
        // A speed of 6 selects the high event.
        rb.velocity = new Vector3(6f, 0f, 0f);
        Boxes.Move(target, 0f);
        Boxes.Move(target, 5f);
        // The next entry comes 0.1 s after the first, so the cooldown blocks it and speed 3 is not
        // reported.
        rb.velocity = new Vector3(0f, 3f, 0f);
        Boxes.Move(target, 0f); // within the cooldown
        Assert.Equal(new[] { "high" }, log);
        Boxes.Move(target, 5f);
        // After a one-second wait the cooldown has passed, and speed 3 selects medium. After
        // another second, speed 0 selects low.
        Host.Run(1f);
        Boxes.Move(target, 0f);
        Boxes.Move(target, 5f);
        Host.Run(1f);
        rb.velocity = Vector3.zero;
        Boxes.Move(target, 0f);
        Assert.Equal(new[] { "high", "mid", "low" }, log);
    }

    [Fact]
    public void StageAreaEventTrigger_runs_stages_in_turn_for_a_matching_hand_inside()
    {
        Host.Reset();
        var log = new List<string>();
        var area = Scene.On<StageAreaEventTrigger>(Boxes.Box("Area", trigger: true, body: false), a =>
        {
            // Only right hands count, and the two stages are used in turn.
            a.targetHands = StageAreaEventTrigger.HandFilter.Right;
            a.stages = new List<StageAreaEventTrigger.StageEvents>
            {
                new StageAreaEventTrigger.StageEvents { events = Boxes.Count(log, "s0") },
                new StageAreaEventTrigger.StageEvents { events = Boxes.Count(log, "s1") },
            };
        });
        // A hand is recognised by the Hand_Trigger tag together with a HandIdentity that gives its
        // side.
        var right = Boxes.Box("R", 5f, tag: "Hand_Trigger");
        right.AddComponent<HandIdentity>().handType = HandIdentity.HandType.Right;
        var left = Boxes.Box("L", 5f, tag: "Hand_Trigger");
        left.AddComponent<HandIdentity>().handType = HandIdentity.HandType.Left;
        // With no hand inside, the action does nothing.
        area.PerformStageAction(HandIdentity.HandType.Right);
        Boxes.Move(right, 0f);
        Boxes.Move(left, 0f);
        // Left is inside but filtered out, and the first Right call runs s0.
        area.PerformStageAction(HandIdentity.HandType.Left);
        area.PerformStageAction(HandIdentity.HandType.Right);
        area.PerformStageAction(HandIdentity.HandType.Right); // still toggling
        // After 0.1 s the next Right call runs s1. After another 0.1 s the sequence wraps round to
        // s0.
        Host.Run(0.1f);
        area.PerformStageAction(HandIdentity.HandType.Right);
        Host.Run(0.1f);
        area.PerformStageAction(HandIdentity.HandType.Right);
        Assert.Equal(new[] { "s0", "s1", "s0" }, log);
        // Leaving the area clears the right hand's inside state.
        Boxes.Move(right, 5f);
        Assert.False(area.IsHandInside(HandIdentity.HandType.Right));
    }

    [Fact]
    public void VRMassageTouchDetector_fills_a_tag_gauge_after_its_delay_and_feeds_the_awake_gauge()
    {
        Host.Reset();
        // The detector is expected to feed this AwakeGaugeManager, whose value field is read at
        // the end.
        var gauge = Scene.Add<AwakeGaugeManager>();
        int max = 0;
        // The Back tag gains 100 points per second once contact has lasted 0.5 s, and max counts
        // the onMaxPointReached fires.
        var cfg = new VRMassageTouchDetector.TagPointConfig { targetTag = "Back", pointIncreaseRate = 100f, delayBeforeAdding = 0.5f, onMaxPointReached = new UnityEvent() };
        cfg.onMaxPointReached.AddListener(() => max++);
        var det = Scene.Add<VRMassageTouchDetector>(d =>
        {
            Scene.Set(d, "targetLayer", (LayerMask)(1 << 8));
            Scene.Set(d, "tagConfigs", new List<VRMassageTouchDetector.TagPointConfig> { cfg });
        });
        Boxes.Box("Back", 0f, body: false, tag: "Back", layer: 0);
        Host.Run(1f);
        Assert.Equal(0f, det.GetSensitivity("Back")); // wrong layer
        // Back2 on layer 8 passes the mask, but after 0.5 s the delay still holds the value at
        // zero.
        Boxes.Box("Back2", 0f, body: false, tag: "Back", layer: 8);
        Host.Run(0.5f);
        Assert.Equal(0f, det.GetSensitivity("Back"));
        // At 2 s in, 1.5 s past the delay would give 150, but the value stops at 100 and the max
        // event has fired exactly once.
        Host.Run(1.5f);
        Assert.Equal(100f, det.GetSensitivity("Back"));
        Assert.Equal(1, max);
        // The awake gauge is expected to be near 10 by this point.
        Assert.InRange(Host.Get<float>(gauge, "value"), 9f, 11f);
        det.ResetSensitivity("Back");
        Assert.Equal(0f, det.GetSensitivity("Back"));
    }

    [Fact]
    public void MultiTagOverlapPointAccumulatorSimple_adds_tag_points_and_levels_up_by_the_peak_total()
    {
        Host.Reset();
        var levels = new List<int>();
        int max = 0;
        // Arm rises by 100 per second and is capped at 100.
        var cfg = new MultiTagOverlapPointAccumulatorSimple.TagPointConfig { targetTag = "Arm", pointIncreaseRate = 100f, maxPoint = 100f, onMaxPointReached = new UnityEvent() };
        cfg.onMaxPointReached.AddListener(() => max++);
        var acc = Scene.Add<MultiTagOverlapPointAccumulatorSimple>(a =>
        {
            Scene.Set(a, "targetLayer", (LayerMask)(1 << 8));
            Scene.Set(a, "sensitivityLevelStep", 40);
            // The null config and the Leg config, which no box overlaps, must be tolerated, and
            // Leg stays at zero.
            a.tagConfigs = new[] { cfg, null, new MultiTagOverlapPointAccumulatorSimple.TagPointConfig { targetTag = "Leg" } };
            Host.Get<UnityEvent<int>>(a, "onLevelUp").AddListener(levels.Add);
        });
        Boxes.Box("Arm", 0f, body: false, tag: "Arm", layer: 8);
        // The expected levels fit one level per 40 points above level 1: 40 gives 2, 80 gives 3,
        // and the cap of 100 stays at 3, so onLevelUp reports 2 and then 3.
        Host.Run(1.5f);
        Assert.Equal(100f, acc.GetCurrentPoint("Arm"));
        Assert.Equal(0f, acc.GetCurrentPoint("Leg"));
        Assert.Equal(1, max);
        Assert.Equal(new[] { 2, 3 }, levels);
        Assert.Equal(3, acc.GetCurrentSensitivityLevel());
        // While paused, Arm stays at 0 after the reset, and the level holds at 3, matching a level
        // that follows the peak total.
        acc.SetPaused(true);
        acc.ResetPoints("Arm");
        Host.Run(0.5f);
        Assert.Equal(0f, acc.GetCurrentPoint("Arm"));
        Assert.Equal(3, acc.GetCurrentSensitivityLevel());
    }

    [Fact]
    public void MultiTagOverlapPointAccumulatorSimple_levels_up_from_a_start_level_above_one()
    {
        Host.Reset();
        var acc = Scene.Add<MultiTagOverlapPointAccumulatorSimple>(a =>
        {
            // startLevel 2 with a maxPoint of 500 leaves room for 100 points, and the level is
            // expected to end one above the start.
            Scene.Set(a, "startLevel", 2);
            a.tagConfigs = new[] { new MultiTagOverlapPointAccumulatorSimple.TagPointConfig { targetTag = "Arm", maxPoint = 500f } };
        });
        // AddPoint applies 100 points at once, and the step that follows lets the accumulator act
        // on them.
        acc.AddPoint("Arm", 100f);
        Host.Step();
        Assert.Equal(3, acc.GetCurrentSensitivityLevel());
    }
}
