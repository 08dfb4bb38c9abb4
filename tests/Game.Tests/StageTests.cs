/*
 * Exercises the stage flow: the adventure manager's single instance and progress lock, the
 * completion and clear triggers that report to it, stage select buttons, a scene reset key, and
 * the fade bridge kept across a scene load. Each test calls Host.Reset and then Rooms, which
 * registers a hub and three stage scenes and returns a new save key, so saved progress never
 * carries from one test to the next. Mgr builds the manager with that key. Progress is read
 * through GetCurrentIndex, and scene changes are checked by the active scene's name after a few
 * Host.Step calls.
 */
using System;
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

public class StageTests
{
    /// <summary>
    /// Registers the hub at build index 0 and S1 to S3 at 1 to 3, then makes the hub active. The
    /// returned key embeds a new GUID, so every call gets an unused PlayerPrefs entry.
    /// </summary>
    static string Rooms()
    {
        SceneManager.HostRegisterScene("Room", 0);
        for (int i = 1; i <= 3; i++) SceneManager.HostRegisterScene("S" + i, i);
        SceneManager.HostSetActiveScene("Room");
        return "Adv_" + Guid.NewGuid().ToString("N");
    }

    /// <summary>
    /// The optional callback runs inside the same setup callback, after the build index list and
    /// save key are set, so a test can add more fields to the manager.
    /// </summary>
    static AdventureGameManager Mgr(string key, Action<AdventureGameManager> more = null) => Scene.Add<AdventureGameManager>(c =>
    {
        Scene.Set(c, "_stageBuildIndices", new List<int> { 0, 1, 2, 3 });
        Scene.Set(c, "_saveKey", key);
        more?.Invoke(c);
    });

    static string Active => SceneManager.GetActiveScene().name;

    [Fact]
    public void AdventureGameManager_locks_loads_completes_and_takes_the_secret_command()
    {
        Host.Reset();
        var key = Rooms();
        var r = InputRefs.Ref(out var secret);
        var m = Mgr(key, c => Scene.Set(c, "_secretCommandAction", r));
        // A second manager added while one exists is expected to be gone after one step, and the
        // first stays as Instance.
        var dup = Scene.Add<AdventureGameManager>();
        Host.Step();
        Assert.True(dup == null);
        Assert.Same(m, AdventureGameManager.Instance);
        // With no saved progress, stage 1 is refused with the lock warning. Stage 0 is open, and
        // two steps later S1 is the active scene.
        m.LoadSpecificStage(1);
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Warning && e.text.Contains("進行度ロック"));
        m.LoadSpecificStage(0);
        Host.Step(); Host.Step();
        Assert.Equal("S1", Active);
        // This object is created while S1 is active, so returning to the hub is expected to
        // destroy it.
        var prop = new GameObject("InStage");
        // Completing stage 0 twice advances progress only once, from 0 to 1. It also raises
        // IsNewClearTriggered and stores 1 under the save key.
        m.CompleteStageAndReturn(0);
        m.CompleteStageAndReturn(0);
        Assert.Equal((1, true), (m.GetCurrentIndex(), m.IsNewClearTriggered));
        Assert.Equal(1, PlayerPrefs.GetInt(key));
        Host.Step(); Host.Step();
        Assert.Equal("Room", Active);
        Assert.True(prop == null && m != null);
        // Ten press and release cycles of the secret command action are expected to open every
        // stage and mark the opening as seen.
        for (int i = 0; i < 10; i++) { secret.HostPress(); secret.HostRelease(); }
        Assert.Equal(3, m.GetCurrentIndex());
        Assert.True(m.HasSeenOpening());
    }

    [Fact]
    public void StageCompletionTrigger_plays_local_feedback_and_reports_once()
    {
        Host.Reset();
        var key = Rooms();
        int local = 0;
        StageCompletionTrigger T(bool once) => Scene.Add<StageCompletionTrigger>(c =>
        {
            Scene.Set(c, "_oneShot", once);
            Host.Get<UnityEvent>(c, "_onCompleteLocal").AddListener(() => local++);
        });
        // With no manager present, a trigger that is not one-shot still plays its local event on
        // every call, so local reaches 2, and an error is recorded.
        var free = T(false);
        free.CompleteStage(); free.CompleteStage();
        Assert.Equal(2, local);
        Assert.True(InputRefs.Errored());
        var m = Mgr(key);
        // One-shot with a manager present: only the first call counts. Local goes from 2 to 3,
        // progress goes from 0 to 1, and the trigger object is destroyed after two steps.
        var done = T(true);
        done.CompleteStage(); done.CompleteStage();
        Assert.Equal((3, 1), (local, m.GetCurrentIndex()));
        Host.Step(); Host.Step();
        Assert.True(done == null);
    }

    [Fact]
    public void StageClearTrigger_reports_to_the_manager_and_last_stage_clears_all()
    {
        Host.Reset();
        var key = Rooms();
        // The trigger is for stage 2. Its first call happens before any manager exists and only
        // records an error.
        var t = Scene.Add<StageClearTrigger>(c => Scene.Set(c, "_thisStageIndex", 2));
        t.TriggerClearAndReturn();
        Assert.True(InputRefs.Errored());
        var m = Mgr(key);
        // Clearing stage 2 while progress is still 0 logs a warning but still sets progress to 3,
        // the last stage. It also marks stage 3's pre-conversation as seen and leaves
        // IsReturnedFromStage false.
        t.TriggerClearAndReturn();
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Warning && e.text.Contains("StageClearTrigger"));
        Assert.Equal(3, m.GetCurrentIndex());
        Assert.True(m.HasSeenPreConversation(3));
        Assert.False(m.IsReturnedFromStage);
        Host.Step(); Host.Step();
        Assert.True(t == null);
        Assert.Equal("Room", Active);
    }

    [Fact]
    public void StageSelectButton_picks_locked_new_or_cleared_and_loads_after_delay()
    {
        Host.Reset();
        var key = Rooms();
        // Saved progress of 1 makes stage 0 cleared, stage 1 new and stage 2 locked. Each button
        // logs its index followed by the event field name.
        PlayerPrefs.SetInt(key, 1);
        Mgr(key);
        var log = new List<string>();
        StageSelectButton Btn(int i) => Scene.Add<StageSelectButton>(c =>
        {
            Scene.Set(c, "_stageIndex", i);
            foreach (var f in new[] { "_onSelectLocked", "_onSelectNew", "_onSelectCleared", "_onTransitionStart" })
                Host.Get<UnityEvent>(c, f).AddListener(() => log.Add(i + f));
        });
        // Only the cleared stage starts a transition. The hub is still active at 1.5 s and S1 is
        // active after 2.1 s plus one step, so the load happens between those two times.
        Btn(2).OnSelect();
        Btn(1).OnSelect();
        Btn(0).OnSelect();
        Assert.Equal(new[] { "2_onSelectLocked", "1_onSelectNew", "0_onSelectCleared", "0_onTransitionStart" }, log);
        Host.Run(1.5f);
        Assert.Equal("Room", Active);
        Host.Run(0.6f);
        Host.Step();
        Assert.Equal("S1", Active);
    }

    [Fact]
    public void SceneResetter_reloads_the_active_scene_once_per_press()
    {
        Host.Reset();
        Rooms();
        var prop = new GameObject("Prop");
        int loads = 0;
        // Counts every scene load, so a double reload would show up here.
        SceneManager.sceneLoaded += (s, mode) => loads++;
        new GameObject("R").AddComponent<SceneResetter>();
        // PageDown is pressed through both the Input System keyboard and the legacy key path, yet
        // exactly one reload is expected.
        Keyboard.current.pageDownKey.HostPress();
        Host.PressKey(KeyCode.PageDown);
        Host.Step();
        Host.Step();
        Assert.Equal(1, loads);
        Assert.True(prop == null);
        Assert.Equal("Room", Active);
    }

    [Fact]
    public void SceneTransitionFade_keeps_a_black_bridge_until_frames_after_load()
    {
        Host.Reset();
        Rooms();
        var f = Scene.Add<SceneTransitionFade>();
        // With no CameraFadeInOut in the scene, PrepareTransition creates no bridge object and
        // logs a warning.
        f.PrepareTransition();
        Assert.Null(GameObject.Find("[SceneTransitionBridge]"));
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Warning);
        Scene.Add<CameraFadeInOut>();
        // Once a CameraFadeInOut exists, the bridge appears at alpha 1. It survives the load of S2
        // and is expected to be destroyed three steps after that.
        f.PrepareTransition();
        var bridge = GameObject.Find("[SceneTransitionBridge]");
        Assert.Equal(1f, bridge.GetComponent<CanvasGroup>().alpha);
        SceneManager.LoadScene("S2");
        Host.Step();
        Assert.Equal("S2", Active);
        Assert.True(bridge != null);
        Host.Step(); Host.Step(); Host.Step();
        Assert.True(bridge == null);
    }
}
