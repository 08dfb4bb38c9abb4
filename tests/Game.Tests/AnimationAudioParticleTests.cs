/*
 * Each test builds its GameObject inactive, adds and configures components, then activates it so
 * their startup runs with the settings in place, and checks state after host steps or timed runs.
 * They cover an animator state behaviour raising enter, frame and exit events, a one-second
 * fade-out that stops its source, and a particle controller that emits only on request.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

// Jobs that rest on the Animator, AudioSource and ParticleSystem stand-ins, run through the host's frames.
public class AnimationAudioParticleTests
{
    [Fact]
    public void AnimatorMultiFrameEventInvoker_FiresEnterFrameAndExitAsTheStateRuns()
    {
        StandIn.Host.Reset();
        var controller = new RuntimeAnimatorController { name = "Npc" };
        controller.AddState("Idle", length: 1f, loop: true);
        controller.AddState("Attack", length: 0.5f);
        // The invoker is attached to the Attack state only, so Idle raises none of its events.
        var invoker = ScriptableObject.CreateInstance<AnimatorMultiFrameEventInvoker>();
        var log = new List<string>();
        invoker.onEnter.AddListener(() => log.Add("enter"));
        invoker.onExit.AddListener(() => log.Add("exit"));
        var third = new FrameEvent { frame = 3, events = new UnityEvent() };
        third.events.AddListener(() => log.Add("frame3"));
        invoker.frameEvents.Add(third);
        controller.AddStateBehaviour("Attack", invoker);

        var go = new GameObject("Npc");
        go.SetActive(false);
        var animator = go.AddComponent<Animator>();
        animator.runtimeAnimatorController = controller;
        var states = go.AddComponent<AnimatorStateController>();
        go.SetActive(true);
        StandIn.Host.Step();
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"));

        states.PlayState("Attack");
        StandIn.Host.Step();
        Assert.Equal(new[] { "enter" }, log);
        StandIn.Host.Step();
        StandIn.Host.Step();     // third update of the state
        Assert.Equal(new[] { "enter", "frame3" }, log);
        var info = animator.GetCurrentAnimatorStateInfo(0);
        Assert.True(info.IsName("Attack"));
        // Three steps of 1/60 s into a 0.5 s state give 3 / 60 / 0.5 = 0.1 normalized time.
        Assert.Equal(3f / 60f / 0.5f, info.normalizedTime, 3);

        states.PlayState("Idle");
        StandIn.Host.Step();
        // Leaving Attack raises exit on the first step in Idle.
        Assert.Equal(new[] { "enter", "frame3", "exit" }, log);
    }

    [Fact]
    public void AudioFader_FadesAPlayingSourceToSilenceThenStopsIt()
    {
        StandIn.Host.Reset();
        var go = new GameObject("Bgm");
        go.SetActive(false);
        var source = go.AddComponent<AudioSource>();
        source.playOnAwake = false;
        source.clip = AudioClip.Create("bgm", 44100 * 10, 1, 44100, false);
        var fader = go.AddComponent<AudioFader>();
        // fadeDuration is a private field, so it is written through the host before activation.
        StandIn.Host.Set(fader, "fadeDuration", 1f);
        int completed = 0;
        StandIn.Host.Get<UnityEvent>(fader, "onFadeComplete").AddListener(() => completed++);
        go.SetActive(true);

        source.volume = 0.8f;
        source.Play();
        StandIn.Host.Run(0.5f);
        Assert.True(source.isPlaying);
        Assert.Equal(0.5f, source.time, 1);

        fader.StartFadeOut();
        StandIn.Host.Run(0.5f);
        // Half of the one-second fade takes 0.8 down to 0.4, a linear drop.
        Assert.Equal(0.4f, source.volume, 1);
        StandIn.Host.Run(0.6f);
        Assert.Equal(0f, source.volume);
        // When the fade ends the source is stopped as well as silent, and onFadeComplete fires
        // once.
        Assert.False(source.isPlaying);
        Assert.Equal(1, completed);

        fader.StartFadeOut();    // nothing playing: ignored
        StandIn.Host.Run(1.2f);
        Assert.Equal(1, completed);
    }

    [Fact]
    public void ParticleBurstController_EmitsOnlyOnRequestAndParticlesDieAfterTheirLifetime()
    {
        StandIn.Host.Reset();
        var go = new GameObject("Sparks");
        go.SetActive(false);
        var particles = go.AddComponent<ParticleSystem>();
        var main = particles.main;
        main.startLifetime = 1f;
        var burst = go.AddComponent<ParticleBurstController>();
        go.SetActive(true);

        StandIn.Host.Run(0.5f);  // auto-play and rate emission were turned off in Awake
        Assert.False(particles.isPlaying);
        Assert.Equal(0, particles.particleCount);

        burst.FireBurst();
        // FireBurst emits 20 at once; a request for 500 adds only 200, giving 220.
        Assert.Equal(20, particles.particleCount);
        burst.FireBurstWithCount(500);
        Assert.Equal(220, particles.particleCount);
        // With a 1 s start lifetime every particle is gone 1.1 s later.
        StandIn.Host.Run(1.1f);
        Assert.Equal(0, particles.particleCount);
    }
}
