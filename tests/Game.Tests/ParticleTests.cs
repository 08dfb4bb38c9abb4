/*
 * Checks the particle components against particle systems built in code. Fx makes a system with no
 * rate emission, so particle counts come only from the components' bursts or from Emit. Assertions
 * read isPlaying, emission.enabled, particleCount and renderer property blocks. Time moves through
 * Host.Run and Host.Step, and private fields are set with Host.Set and read with Host.Get. Some
 * tests add components to an inactive object and activate it afterwards, so the components start
 * with their systems already set up.
 */
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class ParticleTests
{
    static ParticleSystem Fx(string name = "Fx")
    {
        var ps = new GameObject(name).AddComponent<ParticleSystem>();
        var em = ps.emission;
        em.rateOverTime = 0f;
        return ps;
    }

    [Fact]
    public void LilToonParticleSystemFader_FadesColorAlphaThroughThePropertyBlock()
    {
        Host.Reset();
        ParticleSystemRenderer r = null;
        var f = Scene.Add<LilToonParticleSystemFader>(x =>
        {
            r = x.GetComponent<ParticleSystemRenderer>();
            // A material without a shader still holds the _Color the fader reads, starting at
            // alpha 0.8.
            r.sharedMaterial = new Material((Shader)null);
            r.sharedMaterial.SetColor("_Color", new Color(1f, 0f, 0f, 0.8f));
            Host.Set(x, "fadeDuration", 1f);
        });
        var ps = f.GetComponent<ParticleSystem>();
        Assert.True(f.enabled);
        var mpb = new MaterialPropertyBlock();
        // Reads alpha from the renderer's property block, where the fade is expected, rather than
        // from the shared material.
        float Alpha() { r.GetPropertyBlock(mpb); return mpb.GetColor("_Color").a; }
        f.PlayWithFade();
        Assert.True(ps.isPlaying);
        // Halfway through a 1 s fade alpha is 0.8 × 0.5 = 0.4.
        Host.Run(0.5f);
        Assert.Equal(0.4f, Alpha(), 2);
        // At 1.1 s the fade is over and alpha rests at 0.
        Host.Run(0.6f);
        Assert.Equal(0f, Alpha());
        // Playing again restores the material's 0.8.
        f.PlayWithFade();
        Assert.Equal(0.8f, Alpha(), 4);
    }

    [Fact]
    public void ParticleFader_SetsAnAlphaFadeAndLifetimeOnEachEnable()
    {
        Host.Reset();
        var f = Scene.Add<ParticleFader>(x => Host.Set(x, "fadeDuration", 2f));
        var ps = f.GetComponent<ParticleSystem>();
        Assert.True(ps.colorOverLifetime.enabled);
        var keys = ps.colorOverLifetime.color.gradient.alphaKeys;
        // The gradient fades alpha from 1 to 0, and the start lifetime equals fadeDuration, 2 s.
        Assert.Equal((1f, 0f), (keys[0].alpha, keys[1].alpha));
        Assert.Equal(2f, ps.main.startLifetime.constant);
        Host.Set(f, "fadeDuration", 1f);
        // Cycling the object re-enables the component, which applies the new 1 s duration.
        f.gameObject.SetActive(false);
        f.gameObject.SetActive(true);
        Assert.Equal(1f, ps.main.startLifetime.constant);
    }

    [Fact]
    public void ParticleIntervalHighSpeed_TogglesEmissionOnAndOffUntilStopped()
    {
        Host.Reset();
        var c = Scene.Add<ParticleIntervalHighSpeed>();
        var ps = c.GetComponent<ParticleSystem>();
        // The system plays at start with emission on; emission is off by 0.25 s and back on by
        // 0.45 s.
        Assert.True(ps.isPlaying);
        Assert.True(ps.emission.enabled);
        Host.Run(0.25f);
        Assert.False(ps.emission.enabled);
        Host.Run(0.2f);
        Assert.True(ps.emission.enabled);
        // After StopInterval emission stays off.
        c.StopInterval();
        Host.Run(0.5f);
        Assert.False(ps.emission.enabled);
    }

    [Fact]
    public void ParticleLauncher_PlaysOnlyOnRequestFromTheLaunchPoint()
    {
        Host.Reset();
        var l = Scene.Add<ParticleLauncher>(x => Host.Set(x, "fadeDuration", 1f));
        var ps = l.GetComponent<ParticleSystem>();
        // One frame later it still isn't playing, and a null launch point is ignored.
        Host.Step();
        Assert.False(ps.isPlaying);
        l.PlayAndFade(null);
        Assert.False(ps.isPlaying);
        // Five leftover particles are emitted so the launch can be seen clearing them.
        ps.Emit(5);
        var at = new GameObject("Muzzle").transform;
        at.position = new Vector3(1f, 2f, 3f);
        at.rotation = Quaternion.Euler(0f, 90f, 0f);
        // Launching moves the object to the point's position and yaw, clears old particles, plays,
        // and sets lifetime to fadeDuration.
        l.PlayAndFade(at);
        Assert.True(ps.isPlaying);
        Assert.Equal(0, ps.particleCount);
        Assert.Equal(at.position, l.transform.position);
        Assert.Equal(90f, l.transform.eulerAngles.y, 3);
        Assert.Equal(1f, ps.main.startLifetime.constant);
    }

    [Fact]
    public void ParticleLifetimeController_EmitsABurstEachRhythmUntilStopped()
    {
        Host.Reset();
        var go = new GameObject("Swallow");
        // Components go on while the object is inactive, so the controller sees the prepared
        // system when it activates.
        go.SetActive(false);
        var ps = go.AddComponent<ParticleSystem>();
        var em = ps.emission;
        em.rateOverTime = 0f;
        var c = go.AddComponent<ParticleLifetimeController>();
        go.SetActive(true);
        Assert.False(ps.main.loop);
        // Activation turns looping off and emits a first burst of 10 at once.
        Assert.Equal(10, ps.particleCount);
        Assert.True(ps.isPlaying);
        // By 0.25 s the system has stopped playing; by 0.45 s a second burst has brought the count
        // to 20.
        Host.Run(0.25f);
        Assert.False(ps.isPlaying);
        Host.Run(0.2f);
        Assert.Equal(20, ps.particleCount);
        Host.Run(0.1f);
        Assert.Equal(10, ps.particleCount);   // first burst outlived its 0.5 s
        // After StopLoop no further bursts come, and within 1 s every particle has died.
        c.StopLoop();
        Host.Run(1f);
        Assert.Equal(0, ps.particleCount);
    }

    [Fact]
    public void ParticleSequencePlayer_RunsFireStepsInOrderThenCompletes()
    {
        Host.Reset();
        var log = new List<string>();
        // Builds a step that logs "s" and "e" with its index when it starts and ends.
        ParticleSequencePlayer.FireStep S(int i, float on, float off)
        {
            var s = new ParticleSequencePlayer.FireStep { activeDuration = on, inactiveDuration = off, onFireStart = new UnityEvent(), onFireEnd = new UnityEvent() };
            s.onFireStart.AddListener(() => log.Add("s" + i));
            s.onFireEnd.AddListener(() => log.Add("e" + i));
            return s;
        }
        var go = new GameObject("Seq");
        go.SetActive(false);
        var p = go.AddComponent<ParticleSequencePlayer>();
        Host.Set(p, "_steps", new List<ParticleSequencePlayer.FireStep> { S(0, 0.1f, 0.2f), S(1, 0.3f, 0.1f) });
        Host.Get<UnityEvent>(p, "_onSequenceComplete").AddListener(() => log.Add("done"));
        var ps = go.GetComponent<ParticleSystem>();
        p.StartSequence();            // activates its own object first
        Assert.True(go.activeSelf);
        Assert.True(ps.isPlaying && ps.emission.enabled);
        // Step 0 is active from 0 to 0.1 s, so by 0.2 s it has started and ended, and emission is
        // off during its 0.2 s pause.
        Host.Run(0.2f);
        Assert.Equal(new[] { "s0", "e0" }, log);
        Assert.False(ps.emission.enabled);
        // Step 1 runs from 0.3 to 0.6 s and its pause ends at 0.7 s, so by 0.8 s the sequence has
        // completed and the system has stopped.
        Host.Run(0.6f);
        Assert.Equal(new[] { "s0", "e0", "s1", "e1", "done" }, log);
        Assert.False(ps.isPlaying);

        var parent = new GameObject("Hidden");
        parent.SetActive(false);
        var child = Scene.Add<ParticleSequencePlayer>(x => Host.Set(x, "_steps", new List<ParticleSequencePlayer.FireStep> { S(9, 1f, 1f) }));
        // Under an inactive parent, activating its own object does not make the player active in
        // the hierarchy.
        child.transform.SetParent(parent.transform);
        child.StartSequence();        // waits for the parent
        Assert.DoesNotContain("s9", log);
        // The sequence begins once the parent becomes active.
        parent.SetActive(true);
        Assert.Contains("s9", log);
    }

    [Fact]
    public void ParticleThresholdEmitter_PlaysOnUpwardCrossingAndStopsEmissionLater()
    {
        Host.Reset();
        var a = Animators.Anim("BlendValue1", "BlendValue2");
        var p1 = Fx("P1");
        var p2 = Fx("P2");
        int played = 0, stopped = 0;
        Scene.Add<ParticleThresholdEmitter>(x =>
        {
            // The null entry between the two systems must be skipped.
            x.animator = a; x.particleSystems = new[] { p1, null, p2 }; x.autoStopTime = 0.5f;
            // A parameter name the animator lacks, which must not break the emitter.
            x.parameterNames.Add("Ghost");
            x.onParticlesPlayed.AddListener(() => played++);
            x.onEmissionStopped.AddListener(() => stopped++);
        });
        Host.Step();
        Assert.False(p1.emission.enabled);
        // Rising to 0.6 and then to 0.7 counts as one upward crossing, which plays both systems
        // with emission on.
        foreach (var v in new[] { 0.6f, 0.7f }) { a.SetFloat("BlendValue1", v); Host.Step(); }
        Assert.Equal(1, played);
        Assert.True(p1.isPlaying && p1.emission.enabled && p2.emission.enabled);
        // After the 0.5 s autoStopTime both systems' emission is off, and onEmissionStopped has
        // been raised twice.
        Host.Run(0.6f);
        Assert.False(p1.emission.enabled || p2.emission.enabled);
        Assert.Equal(2, stopped);
        // Dropping to 0.2 and rising to 0.8 is a fresh upward crossing.
        foreach (var v in new[] { 0.2f, 0.8f }) { a.SetFloat("BlendValue1", v); Host.Step(); }
        Assert.Equal(2, played);
    }

    [Fact]
    public void TouchParticlesByAccumulatorSimple_PlaysWhileAnUnlockedTagIsTouched()
    {
        Host.Reset();
        var acc = Scene.Add<MultiTagOverlapPointAccumulatorSimple>(x =>
        {
            x.tagConfigs = new[] { new MultiTagOverlapPointAccumulatorSimple.TagPointConfig { targetTag = "A" } };
            // A mask of -1 includes every layer.
            Host.Set(x, "targetLayer", (LayerMask)(-1));
        });
        var ps = Fx();
        Assert.True(ps.isPlaying);    // play on awake, from activation
        var seen = new List<bool>();
        Scene.Add<TouchParticlesByAccumulatorSimple>(x =>
        {
            Host.Set(x, "accumulator", acc);
            // The null entry must be skipped, and an interval of 0 evaluates on every step.
            Host.Set(x, "particlesToPlay", new List<ParticleSystem> { ps, null });
            Host.Set(x, "evaluateInterval", 0f);
            Host.Get<UnityEvent<bool>>(x, "onAnyTouchingActiveChanged").AddListener(seen.Add);
        });
        var finger = new GameObject("Finger") { tag = "A" };
        finger.AddComponent<SphereCollider>().radius = 0.05f;
        finger.transform.position = new Vector3(5f, 0f, 0f);
        // With the finger away from the accumulator, evaluation stops the system.
        Host.Step();
        Assert.False(ps.isPlaying);
        finger.transform.position = Vector3.zero;
        // Moved to the origin, the touching tag is found within two steps and the system plays
        // again.
        Host.Step(); Host.Step();
        Assert.True(ps.isPlaying);
        // Locking the tag makes it count as not touching.
        acc.tagConfigs[0].isLocked = true;
        Host.Step(); Host.Step();
        Assert.False(ps.isPlaying);
        // The event fires only on changes, so the first stop, before any touch, raises nothing.
        Assert.Equal(new[] { true, false }, seen);
    }

    [Fact]
    public void BonusAreaTrigger_AddsPointsPlaysParticlesAndHonoursLocks()
    {
        Host.Reset();
        var acc = Scene.Add<MultiTagOverlapPointAccumulator>(x => x.tagConfigs = new List<MultiTagOverlapPointAccumulator.TagPointConfig>
            { new MultiTagOverlapPointAccumulator.TagPointConfig { targetTag = "P" } });
        var ps = Fx();
        var e = new UnityEvent();
        int fired = 0;
        e.AddListener(() => fired++);
        var area = Scene.Add<BonusAreaTrigger>(x =>
        {
            x.gameObject.AddComponent<BoxCollider>().isTrigger = true;
            Host.Set(x, "particleDuration", 0.5f);
            // The null accumulator must be skipped.
            Host.Set(x, "accumulators", new List<MultiTagOverlapPointAccumulator> { acc, null });
            // Both configs react to Brush; the Q config has no pointIncrease, so Q stays at 0.
            Host.Set(x, "tagConfigs", new List<BonusAreaTrigger.TagPointConfig>
            {
                new BonusAreaTrigger.TagPointConfig { triggerTag = "Brush", pointTag = "P", pointIncrease = 40f, associatedParticle = ps, onTriggerEvent = e },
                new BonusAreaTrigger.TagPointConfig { triggerTag = "Brush", pointTag = "Q" },
            });
        });
        var brush = new GameObject("Brush") { tag = "Brush" };
        brush.AddComponent<SphereCollider>().radius = 0.1f;
        brush.AddComponent<Rigidbody>().isKinematic = true;
        // Moves the brush out of the box and back in, so each call is a new entry into the
        // trigger.
        void Touch() { brush.transform.position = new Vector3(9f, 0f, 0f); Host.Run(0.05f); brush.transform.position = Vector3.zero; Host.Run(0.05f); }
        // One touch adds 40 to P both here and in the accumulator, plays the particle and raises
        // the event.
        Touch();
        Assert.Equal(40f, area.GetPoint("P"));
        Assert.Equal(40f, acc.GetCurrentPoint("P"));
        Assert.Equal(0f, area.GetPoint("Q"));
        Assert.True(ps.isPlaying);
        Touch();
        Touch();
        // Three touches would make 120, and the test expects P to stop at 100.
        Assert.Equal(100f, area.GetPoint("P"));
        Assert.Equal(3, fired);
        // particleDuration 0.5 has stopped the particle by 0.6 s.
        Host.Run(0.6f);
        Assert.False(ps.isPlaying);
        // With P locked, the reset value 0 stays, and a touch neither adds points nor raises the
        // event.
        area.LockPointByTag("P", true);
        area.ResetPoint("P");
        Touch();
        Assert.Equal(0f, area.GetPoint("P"));
        Assert.Equal(3, fired);
    }
}
