/*
 * These tests cover a game-over and game-clear sequence, step toggles and contact modes driven by
 * button presses, and a hand-ownership input gate. They also cover canvas camera and appearance
 * helpers, an IK reset helper and an active-state watcher. Press gives a full press and release so
 * each call counts as a new press. Button makes an action that starts disabled, so a test can see
 * when a component enables it. Timing is driven through Host.Run and Host.Step, and warnings are
 * found in Host.LogEntries by type and text.
 */
using System.Collections.Generic;
using RootMotion.FinalIK;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class GameFlowTests
{
    static void Press(InputAction a) { a.HostPress(); a.HostRelease(); }

    static InputAction Button(string n) => new InputAction(n, InputActionType.Button);

    [Fact]
    public void GameOverControllerFadesShowsUiScreamsThenLoadsTheTargetScene()
    {
        Host.Reset();
        // Title is registered under build index 1 so the LoadTargetScene mode can load it by name.
        SceneManager.HostRegisterScene("Title", 1);
        var fade = new GameObject("Fade").AddComponent<CanvasGroup>();
        var ui = new GameObject("UI");
        ui.SetActive(false);
        var uiGroup = ui.AddComponent<CanvasGroup>();
        var text = ui.AddComponent<TextMeshProUGUI>();
        var sfx = new GameObject("Sfx").AddComponent<AudioSource>();
        var g = Scene.Add<GameOverController>(c =>
        {
            c.fadeCanvasGroup = fade; c.gameOverUI = ui; c.gameOverUIGroup = uiGroup; c.messageText = text;
            c.sfxAudioSource = sfx; c.screamClip = AudioPlayerTests.Clip("scream", 3f); c.fadeDuration = 1f;
            c.gameOverMode = GameOverController.GameOverMode.LoadTargetScene; c.targetSceneName = "Title";
        });
        int triggered = 0, faded = 0;
        g.onGameOverTriggered.AddListener(() => triggered++);
        g.onFadeComplete.AddListener(() => faded++);
        // The second trigger is ignored: triggered counts 1 and the message stays Caught.
        g.TriggerGameOver("Caught");
        g.TriggerGameOver("Again");
        Host.Step();
        Assert.Equal(1, triggered);
        Assert.True(ui.activeSelf);
        Assert.Equal("Caught", text.text);
        Assert.True(sfx.isPlaying);
        // Halfway through the 1 s fade the alpha lies between 0.4 and 0.55.
        Host.Run(0.5f);
        Assert.InRange(fade.alpha, 0.4f, 0.55f);
        // Calling ContinueAfterFade before the fade is done only logs a warning.
        g.ContinueAfterFade();
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Warning);
        // By 1.1 s the screen fade and the UI group are both at 1, and onFadeComplete has fired
        // once.
        Host.Run(0.6f);
        Assert.Equal(1f, fade.alpha);
        Assert.Equal(1f, uiGroup.alpha);
        Assert.Equal(1, faded);
        // Now ContinueAfterFade loads Title, which is the active scene one Step later.
        g.ContinueAfterFade();
        Host.Step();
        Assert.Equal("Title", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void GameClearFlowStarterRunsTheGameOverFlowWithItsOwnFadeAndMessage()
    {
        Host.Reset();
        var text = new GameObject("Msg").AddComponent<TextMeshProUGUI>();
        var g = Scene.Add<GameOverController>(c => { c.fadeDuration = 2f; c.messageText = text; });
        int extra = 0;
        // The starter swaps the 2 s fade for 0.5 s during its run; fadeDuration reads 0.5 right
        // after the trigger and is back at 2 once the fade completes.
        var s = Scene.Add<GameClearFlowStarter>(c => { c.gameOverController = g; c.overrideFadeDuration = 0.5f; });
        s.onFadeCompletedExtra.AddListener(() => extra++);
        s.TriggerGameClear();
        Assert.Equal(0.5f, g.fadeDuration);
        Host.Run(0.6f);
        // The clear message replaces the text and onFadeCompletedExtra has fired once.
        Assert.Equal("ゲームクリア！", text.text);
        Assert.Equal(1, extra);
        Assert.Equal(2f, g.fadeDuration);
        // A second TriggerGameClear fires nothing more, so extra stays 1.
        s.TriggerGameClear();
        Host.Run(0.6f);
        Assert.Equal(1, extra);
        // A starter without a controller logs a warning naming GameClearFlowStarter.
        Scene.Add<GameClearFlowStarter>().TriggerGameClear();
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Warning && e.text.Contains("GameClearFlowStarter"));
    }

    [Fact]
    public void GameObjectStepTogglePairOnInputStepsBothListsOnePressAtATime()
    {
        Host.Reset();
        var action = Button("Step");
        GameObject Obj(bool on) { var o = new GameObject(); o.SetActive(on); return o; }
        GameObject a1 = Obj(true), a2 = Obj(true), b1 = Obj(false), b2 = Obj(false);
        var log = new List<string>();
        var p = Scene.Add<GameObjectStepTogglePairOnInput>(c =>
        {
            Scene.Set(c, "inputActionRef", InputActionReference.Create(action));
            // disableTargets has a null between two active objects, and enableTargets holds two
            // inactive ones.
            Scene.Set(c, "disableTargets", new[] { a1, null, a2 });
            Scene.Set(c, "enableTargets", new[] { b1, b2 });
            Scene.Set(c, "seClip", AudioPlayerTests.Clip("se", 0.2f));
        });
        foreach (var (ev, n) in new[] { (p.onPressed, "press"), (p.onDisableStep, "off"), (p.onEnableStep, "on"), (p.onDisableCompleted, "offDone"), (p.onEnableCompleted, "onDone"), (p.onBothCompleted, "both") })
            ev.AddListener(() => log.Add(n));
        var se = p.GetComponent<AudioSource>();
        // Each press steps both lists by one: the first turns a1 off and b1 on and starts the
        // sound effect.
        Press(action);
        Assert.True(!a1.activeSelf && a2.activeSelf && b1.activeSelf && !b2.activeSelf);
        Assert.True(se.isPlaying);
        // The second press passes the null slot, turns a2 off and b2 on, and completes both lists,
        // which fires offDone, onDone and both after the step events.
        Press(action);
        Assert.True(!a2.activeSelf && b2.activeSelf);
        // After 0.3 s the 0.2 s clip has ended; a third press only logs press, with no step and no
        // new sound.
        Host.Run(0.3f);
        Press(action);
        Assert.False(se.isPlaying);
        Assert.Equal(new[] { "press", "off", "on", "press", "off", "on", "offDone", "onDone", "both", "press" }, log);
    }

    [Fact]
    public void GameObjectStepTogglePairOnInputIgnoresInputOnceAStoppingListIsDone()
    {
        Host.Reset();
        var action = Button("Step");
        GameObject a1 = new GameObject(), b1 = new GameObject(), b2 = new GameObject();
        b1.SetActive(false); b2.SetActive(false);
        Scene.Add<GameObjectStepTogglePairOnInput>(c =>
        {
            Scene.Set(c, "inputActionRef", InputActionReference.Create(action));
            Scene.Set(c, "disableTargets", new[] { a1 });
            Scene.Set(c, "enableTargets", new[] { b1, b2 });
            // Once the one-entry disable list is done, input is ignored, so the second press
            // leaves b2 off even though the enable list is unfinished.
            Scene.Set(c, "stopWhenDisableCompleted", true);
        });
        Press(action);
        Press(action);
        Assert.True(b1.activeSelf && !b2.activeSelf);
    }

    [Fact]
    public void ColliderContactModeControllerTogglesModesOnlyDuringTaggedContact()
    {
        Host.Reset();
        var action = Button("Mode");
        var ctl = Scene.Add<ColliderContactModeController>(c =>
        {
            c.gameObject.AddComponent<BoxCollider>(); c.gameObject.AddComponent<Rigidbody>();
            // Only colliders tagged Hand count, and a cooldown of 0 lets contact changes take
            // effect at once.
            Scene.Set(c, "requiredOtherTag", "Hand"); Scene.Set(c, "cooldown", 0f);
            Scene.Set(c, "modeToggleActions", new List<InputActionReference> { InputActionReference.Create(action) });
        });
        var log = new List<string>();
        foreach (var n in new[] { "onContactEnterEvents", "onContactExitEvents", "onWeakModeEvents", "onStrongModeEvents" })
            Host.Get<UnityEvent>(ctl, n).AddListener(() => log.Add(n.Substring(2, 4)));
        // An untagged Foot overlaps the controller but fires no event.
        new GameObject("Foot").AddComponent<BoxCollider>();
        Host.Run(0.1f);
        Assert.Empty(log);
        var hand = new GameObject("Hand") { tag = "Hand" };
        hand.AddComponent<BoxCollider>();
        // The tagged hand's contact enables the action and fires Cont then Weak.
        Host.Run(0.1f);
        Assert.True(action.enabled);
        // Two presses switch Weak to Strong and back, adding Stro and Weak.
        Press(action);
        Assert.Equal(ColliderContactModeController.Mode.Strong, ctl.GetCurrentMode());
        Press(action);
        // Moving the hand away fires the exit Cont and disables the action. ToggleMode without
        // contact leaves the mode Weak and fires Weak once more.
        hand.transform.position = new Vector3(9, 0, 0);
        Host.Run(0.1f);
        Assert.False(action.enabled);
        ctl.ToggleMode();
        Assert.Equal(ColliderContactModeController.Mode.Weak, ctl.GetCurrentMode());
        Assert.Equal(new[] { "Cont", "Weak", "Stro", "Weak", "Cont", "Weak" }, log);
    }

    [Fact]
    public void ColliderContactModeControllerAnnouncesAContactRegainedWithinTheCooldown()
    {
        Host.Reset();
        var action = Button("Mode");
        var ctl = Scene.Add<ColliderContactModeController>(c =>
        {
            c.gameObject.AddComponent<BoxCollider>(); c.gameObject.AddComponent<Rigidbody>();
            Scene.Set(c, "cooldown", 0.5f);
            Scene.Set(c, "modeToggleActions", new List<InputActionReference> { InputActionReference.Create(action) });
        });
        var hand = new GameObject("Hand");
        hand.AddComponent<BoxCollider>();
        Host.Run(0.1f);
        // The hand leaves and returns within the 0.5 s cooldown; once the run is over the action
        // is enabled and a press reaches Strong.
        hand.transform.position = new Vector3(9, 0, 0);
        Host.Run(0.1f);
        hand.transform.position = Vector3.zero;
        Host.Run(0.5f);
        Assert.True(action.enabled);
        Press(action);
        Assert.Equal(ColliderContactModeController.Mode.Strong, ctl.GetCurrentMode());
    }

    [Fact]
    public void AH_GateOwnerBinderLetsOnlyTheGrabbingHandsButtonThrough()
    {
        Host.Reset();
        InputAction left = Button("L"), right = Button("R");
        var go = new GameObject("Gate");
        // The object stays inactive until the gate has both buttons and the binder is added.
        go.SetActive(false);
        var gate = go.AddComponent<AH_HandExclusiveInputGate>();
        Scene.Set(gate, "leftButton", InputActionReference.Create(left));
        Scene.Set(gate, "rightButton", InputActionReference.Create(right));
        var binder = go.AddComponent<AH_GateOwnerBinder>();
        go.SetActive(true);
        int allowed = 0;
        gate.onAllowedButton.AddListener(() => allowed++);
        var leftHand = new GameObject("LeftHand").AddComponent<HandIdentity>();
        leftHand.handType = HandIdentity.HandType.Left;
        var finger = new GameObject("Finger");
        finger.transform.SetParent(leftHand.transform);
        var rightHand = new GameObject("RightHand").AddComponent<HandIdentity>();

        // The finger's collider resolves to the left hand through its parent's HandIdentity, so of
        // the two presses only the left one passes.
        binder.OnGrabStart_ByCollider(finger.AddComponent<BoxCollider>());
        Press(left); Press(right);
        Assert.Equal(1, allowed);
        // After a null grab, a left press still passes.
        binder.OnGrabStart_ByGameObject(null);
        Press(left);
        Assert.Equal(2, allowed);
        // rightHand keeps its default hand type, and exactly one of the two presses passes.
        binder.OnGrabStart_ByComponent(rightHand);
        Press(left); Press(right);
        Assert.Equal(3, allowed);
        // After OnGrabEnd neither button passes.
        binder.OnGrabEnd();
        Press(left); Press(right);
        Assert.Equal(3, allowed);
        // Naming the left hand directly lets the left button through again.
        binder.OnGrabStart_ByHandIdentity(HandIdentity.HandType.Left);
        Press(left);
        Assert.Equal(4, allowed);
    }

    [Fact]
    public void AutoLinkCanvasCameraLinksTheTaggedOrMainCamera()
    {
        Host.Reset();
        var main = new GameObject("Main") { tag = "MainCamera" }.AddComponent<Camera>();
        var uiCam = new GameObject("UICam") { tag = "UICam" }.AddComponent<Camera>();
        // This canvas looks for a camera tagged UICam; the second has no tag set and links the
        // MainCamera one.
        var tagged = Scene.Add<AutoLinkCanvasCamera>(c => Scene.Set(c, "cameraTag", "UICam"));
        var plain = Scene.Add<AutoLinkCanvasCamera>();
        Host.Step();
        Assert.Same(uiCam, tagged.GetComponent<Canvas>().worldCamera);
        Assert.Same(main, plain.GetComponent<Canvas>().worldCamera);
        // With both cameras destroyed, a new one links nothing and logs a warning.
        Object.DestroyImmediate(main.gameObject);
        Object.DestroyImmediate(uiCam.gameObject);
        var none = Scene.Add<AutoLinkCanvasCamera>();
        Host.Step();
        Assert.Null(none.GetComponent<Canvas>().worldCamera);
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Warning && e.text.Contains("AutoLinkCanvasCamera"));
    }

    [Fact]
    public void CanvasAppearanceToggleRelayDrivesEveryChildToggler()
    {
        Host.Reset();
        var images = new List<Image>();
        var relay = Scene.Add<CanvasAppearanceToggleRelay>(c =>
        {
            // The test makes two child panels, each with its own Canvas, Image and
            // CanvasAppearanceToggler.
            for (int i = 0; i < 2; i++)
            {
                var child = new GameObject("Panel" + i);
                child.transform.SetParent(c.transform);
                child.AddComponent<Canvas>();
                images.Add(child.AddComponent<Image>());
                child.AddComponent<CanvasAppearanceToggler>();
            }
        });
        int toggled = 0;
        relay.onToggled.AddListener(() => toggled++);
        Assert.All(images, i => Assert.Equal(1f, i.canvasRenderer.GetAlpha()));
        // ToggleAll hides both panels, and ShowAll shows them again.
        relay.ToggleAll();
        Assert.All(images, i => Assert.Equal(0f, i.canvasRenderer.GetAlpha()));
        relay.ShowAll();
        Assert.All(images, i => Assert.Equal(1f, i.canvasRenderer.GetAlpha()));
        // After SetTargets(null), HideAll changes nothing, and onToggled has fired only for the
        // single ToggleAll.
        relay.SetTargets(null);
        relay.HideAll();
        Assert.All(images, i => Assert.Equal(1f, i.canvasRenderer.GetAlpha()));
        Assert.Equal(1, toggled);
    }

    [Fact]
    public void FBBIKPoseResetHelperStopsIkClearsEffectorsAndRestartsIt()
    {
        Host.Reset();
        var h = Scene.Add<FBBIKPoseResetHelper>(c => c.gameObject.AddComponent<FullBodyBipedIK>());
        var ik = h.GetComponent<FullBodyBipedIK>();
        // Every effector gets nonzero weights so that clearing them is visible.
        foreach (var e in ik.solver.effectors) { e.positionWeight = 1f; e.rotationWeight = 0.5f; }
        Host.Step();
        // DisableIK switches the solver component off and zeroes every position and rotation
        // weight.
        h.DisableIK();
        Assert.False(ik.enabled);
        Assert.All(ik.solver.effectors, e => Assert.Equal(0f, e.positionWeight + e.rotationWeight));
        h.ReEnableIK();
        Assert.True(ik.enabled);
        Assert.Contains(Host.Log, l => l.Contains("ReEnableIK"));
        // Without a FullBodyBipedIK on its object, the helper warns.
        Scene.Add<FBBIKPoseResetHelper>().DisableIK();
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Warning && e.text.Contains("fbbik"));
    }

    [Fact]
    public void GameObjectActiveStateWatcherReportsChangesAndKeepsTenNewest()
    {
        Host.Reset();
        var w = Scene.Add<GameObjectActiveStateWatcher>();
        var seen = new List<bool>();
        string stack = null;
        // The listener gets the new state and a stack string, which names OnDisable when the
        // object is deactivated.
        w.onActiveStateChanged.AddListener((on, s) => { seen.Add(on); stack = s; });
        w.gameObject.SetActive(false);
        Assert.Contains("OnDisable", stack);
        w.gameObject.SetActive(true);
        // Deactivating the object, reactivating it and disabling the component give three changes:
        // false, true, false.
        w.enabled = false;
        Assert.Equal(new[] { false, true, false }, seen);
        // Five more on and off pairs add 10 changes, 13 in all. Only the newest 10 remain, newest
        // first, so history starts OFF then ON.
        for (int i = 0; i < 5; i++) { w.enabled = true; w.enabled = false; }
        var history = w.GetActiveChangeHistory();
        Assert.Equal(10, history.Count);
        Assert.Contains("[OFF]", history[0]);
        Assert.Contains("[ON]", history[1]);
    }
}
