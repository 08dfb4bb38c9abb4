/*
 * Tests audio components that set volumes on sources or write decibel values to exposed AudioMixer
 * parameters, filling private fields through Scene.Set and stepping host time. The decibel asserts
 * follow 20 × log10(linear), with silence at -80 dB, and several tests check that a component
 * lacking a required reference disables itself.
 */
using StandIn;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

public class AudioFadeTests
{
    /// <summary>
    /// Clips come from the 1000 Hz helper, so seconds map straight to sample count.
    /// </summary>
    static AudioClip Clip(float s) => AudioPlayerTests.Clip("c", s);

    static AudioMixer Mixer(params string[] names)
    {
        var m = new AudioMixer();
        // Only exposed parameters can be read back; Get asserts that GetFloat found the name
        // before returning the value.
        foreach (var n in names) m.HostExposeParameter(n);
        return m;
    }

    static float Get(AudioMixer m, string n) { Assert.True(m.GetFloat(n, out var v)); return v; }

    [Fact]
    public void AudioExclusiveControllerPausesTheLoopWhileTheTargetPlays()
    {
        Host.Reset();
        var target = new GameObject("Voice").AddComponent<AudioSource>();
        target.playOnAwake = false;
        target.clip = Clip(0.5f);
        var ex = Scene.Add<AudioExclusiveController>(c =>
        {
            // The controller's own AudioSource carries the 5 s looping clip; the 0.5 s target sits
            // on another GameObject.
            var s = c.GetComponent<AudioSource>(); s.clip = Clip(5f); s.loop = true;
            Scene.Set(c, "targetSource", target);
        });
        var loop = ex.GetComponent<AudioSource>();
        Host.Run(0.2f);
        // The loop is already playing after 0.2 s without any Play call.
        Assert.True(loop.isPlaying);
        ex.PlayTarget();
        Host.Step();
        Assert.False(loop.isPlaying);
        float paused = loop.time;
        Host.Run(0.3f);
        // While the target plays the loop is paused, not stopped: its time stays where it was.
        Assert.Equal(paused, loop.time);
        Host.Run(0.3f);
        // At 0.6 s in all, the 0.5 s target clip has ended and the loop resumes.
        Assert.True(loop.isPlaying);
        ex.PlayTarget(); Host.Step();
        // StopTarget resumes the loop at once, without waiting for the target clip to end.
        ex.StopTarget(); Host.Step();
        Assert.True(loop.isPlaying);
        // Without a targetSource the controller turns itself off.
        Assert.False(Scene.Add<AudioExclusiveController>().enabled);
    }

    [Fact]
    public void AudioFadeInControllerRaisesVolumeFromStartToTarget()
    {
        Host.Reset();
        var f = Scene.Add<AudioFadeInController>(c =>
        {
            c.GetComponent<AudioSource>().clip = Clip(10f);
            c.GetComponent<AudioSource>().playOnAwake = false;
            Scene.Set(c, "startVolume", 0.2f); Scene.Set(c, "targetVolume", 0.8f); Scene.Set(c, "fadeDuration", 1f);
        });
        var src = f.GetComponent<AudioSource>();
        // startVolume is applied at setup, before any play call.
        Assert.Equal(0.2f, src.volume, 3);
        f.PlayWithFadeIn();
        Host.Run(0.5f);
        Assert.True(src.isPlaying);
        // Halfway through a one-second fade from 0.2 to 0.8 the volume is about 0.2 + 0.6 × 0.5 =
        // 0.5.
        Assert.InRange(src.volume, 0.47f, 0.53f);
        f.PlayWithFadeIn();
        Host.Step();
        // A second PlayWithFadeIn restarts the fade from 0.2 rather than carrying on from 0.5.
        Assert.InRange(src.volume, 0.2f, 0.23f);
        Host.Run(1.1f);
        Assert.Equal(0.8f, src.volume, 3);
    }

    [Fact]
    public void AudioLoopFaderFadesToTargetInFixedSteps()
    {
        Host.Reset();
        var f = Scene.Add<AudioLoopFader>(c => { Scene.Set(c, "targetVolume", 0.2f); Scene.Set(c, "fadeDuration", 1f); });
        var src = f.GetComponent<AudioSource>();
        Assert.Equal(1f, src.volume);
        f.StartFade();
        Host.Run(0.5f);
        // Halfway from 1 to 0.2 gives about 1 − 0.8 × 0.5 = 0.6.
        Assert.InRange(src.volume, 0.57f, 0.63f);
        Host.Run(0.6f);
        Assert.Equal(0.2f, src.volume, 3);
        Scene.Set(f, "targetVolume", 0.9f);
        f.gameObject.SetActive(false);
        // A fade requested while the object is inactive is not carried out later: the volume stays
        // 0.2 after reactivation although the target is now 0.9.
        f.StartFade();
        f.gameObject.SetActive(true);
        Host.Run(1.2f);
        Assert.Equal(0.2f, src.volume, 3);
    }

    [Fact]
    public void AudioLoudnessNormalizerAppliesTheTargetClampedToMaxGain()
    {
        Host.Reset();
        var n = Scene.Add<AudioLoudnessNormalizer>(c => Scene.Set(c, "_targetLoudness", 0.3f));
        var src = n.GetComponent<AudioSource>();
        // The target loudness is written to the source volume at setup.
        Assert.Equal(0.3f, src.volume, 3);
        n.SetTargetLoudness(new AudioLoudnessNormalizer.VolumeAdjustment { scale = 0.7f });
        Assert.Equal(0.7f, src.volume, 3);
        Scene.Set(n, "_maxGainMultiplier", 0.5f);
        src.volume = 1f;
        n.enabled = false;
        n.enabled = true;
        // Re-enabling applies the 0.7 target again, capped by the 0.5 gain limit, overwriting the
        // 1 set by hand.
        Assert.Equal(0.5f, src.volume, 3);
    }

    [Fact]
    public void AudioManagerWritesBgmAndSeVolumesAsDecibels()
    {
        Host.Reset();
        var mixer = Mixer("BGMVolume", "SEVolume");
        var m = Scene.Add<AudioManager>(c => Scene.Set(c, "mixer", mixer));
        m.SetBGMVolume(0.5f);
        m.SetSEVolume(0f);
        // 20 × log10(0.5) ≈ -6.02 dB; a linear 0 goes to -80 dB and 1 to 0 dB.
        Assert.Equal(-6.02f, Get(mixer, "BGMVolume"), 2);
        Assert.Equal(-80f, Get(mixer, "SEVolume"), 2);
        m.SetSEVolume(1f);
        Assert.Equal(0f, Get(mixer, "SEVolume"), 3);
    }

    [Fact]
    public void AudioMixerLimiterCapsRequestsAtTheLimit()
    {
        Host.Reset();
        var mixer = Mixer("Master");
        var l = Scene.Add<AudioMixerLimiter>(c => { Scene.Set(c, "_mixer", mixer); Scene.Set(c, "_parameterName", "Master"); Scene.Set(c, "_maxVolumeLimit", 0.5f); });
        l.UpdateMixerVolume(new AudioMixerLimiter.LimitRequest { targetVolume = 0.8f });
        // 0.8 is first capped to the 0.5 limit, giving -6.02 dB; 0.25 is under the limit and gives
        // 20 × log10(0.25) ≈ -12.04 dB.
        Assert.Equal(-6.02f, Get(mixer, "Master"), 2);
        l.UpdateMixerVolume(new AudioMixerLimiter.LimitRequest { targetVolume = 0.25f });
        Assert.Equal(-12.04f, Get(mixer, "Master"), 2);
        l.UpdateMixerVolume(new AudioMixerLimiter.LimitRequest { targetVolume = 0f });
        // Zero gives -80 dB rather than negative infinity.
        Assert.Equal(-80f, Get(mixer, "Master"));
        Assert.False(Scene.Add<AudioMixerLimiter>().enabled);
    }

    [Fact]
    public void VolumeParamAdjusterConvertsAndClampsDecibels()
    {
        Host.Reset();
        var mixer = Mixer("MasterVolume");
        var v = Scene.Add<VolumeParamAdjuster>(c => Scene.Set(c, "targetMixer", mixer));
        v.SetVolumeLinear(0.1f);
        // Linear 0.1 gives -20 dB and linear 3 ends at 0 dB, never above; -120 dB is raised to -80
        // dB.
        Assert.Equal(-20f, Get(mixer, "MasterVolume"), 2);
        v.SetVolumeLinear(3f);
        Assert.Equal(0f, Get(mixer, "MasterVolume"), 3);
        v.SetVolumeDecibels(-120f);
        Assert.Equal(-80f, Get(mixer, "MasterVolume"));
        Assert.False(Scene.Add<VolumeParamAdjuster>().enabled);
    }

    [Fact]
    public void AudioVolumeFaderFadesInWithPlayAndOutWithStop()
    {
        Host.Reset();
        var mixer = Mixer("MasterVolume");
        var f = Scene.Add<AudioVolumeFader>(c =>
        {
            var s = c.GetComponent<AudioSource>(); s.clip = Clip(10f); s.loop = true; s.playOnAwake = false; s.volume = 0f;
            Scene.Set(c, "audioMixer", mixer);
        });
        var src = f.GetComponent<AudioSource>();
        // FadeTo starts the silent, stopped source playing and ramps it up, and the mixer follows
        // the source volume in decibels.
        f.FadeTo(1f, 1f);
        Host.Run(0.5f);
        Assert.True(src.isPlaying);
        Assert.InRange(src.volume, 0.45f, 0.55f);
        Assert.Equal(Mathf.Log10(src.volume) * 20f, Get(mixer, "MasterVolume"), 3);
        f.FadeTo(0f, 0.5f);
        Host.Run(0.6f);
        // Fading to 0 stops the source and puts the mixer at -80 dB.
        Assert.Equal(0f, src.volume);
        Assert.False(src.isPlaying);
        Assert.Equal(-80f, Get(mixer, "MasterVolume"));
    }

    [Fact]
    public void AudioVolumePresetManagerAppliesPresetsAndTogglesPlayback()
    {
        Host.Reset();
        var mixer = Mixer("MasterVolume");
        var p = Scene.Add<AudioVolumePresetManager>(c =>
        {
            var s = c.GetComponent<AudioSource>(); s.clip = Clip(10f); s.playOnAwake = false;
            Scene.Set(c, "audioMixer", mixer);
        });
        var src = p.GetComponent<AudioSource>();
        // SetVolumeByName also starts playback; Low is 0.3, which the mixer gets as 20 ×
        // log10(0.3) ≈ -10.46 dB.
        p.SetVolumeByName("Low");
        Assert.True(src.isPlaying);
        Assert.Equal(0.3f, src.volume, 3);
        Assert.Equal(-10.46f, Get(mixer, "MasterVolume"), 2);
        p.StopAndMute();
        Assert.False(src.isPlaying);
        // After StopAndMute, TogglePlayback resumes at the preset volume of 0.3, and the next call
        // stops again.
        p.TogglePlayback();
        Assert.True(src.isPlaying);
        Assert.Equal(0.3f, src.volume, 3);
        p.TogglePlayback();
        Assert.False(src.isPlaying);
        // Index 3 gives full volume; index 9 and the name Loud are rejected with a warning and
        // leave it at 1.
        p.SetVolumeByIndex(3);
        Assert.Equal(1f, src.volume);
        p.SetVolumeByIndex(9);
        p.SetVolumeByName("Loud");
        Assert.Equal(1f, src.volume);
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Warning);
    }

    [Fact]
    public void KissSoundCrossfadeControllerCrossFadesLoopIntoEndSound()
    {
        Host.Reset();
        var longSrc = new GameObject("A").AddComponent<AudioSource>();
        var endSrc = new GameObject("B").AddComponent<AudioSource>();
        longSrc.clip = Clip(5f); longSrc.loop = true; endSrc.clip = Clip(2f);
        var k = Scene.Add<KissSoundCrossfadeController>(c =>
        {
            Scene.Set(c, "longKissSource", longSrc); Scene.Set(c, "endKissSource", endSrc);
            Scene.Set(c, "targetVolume", 0.8f); Scene.Set(c, "crossFadeDuration", 0.5f);
        });
        k.PlayLongKiss();
        Assert.True(longSrc.isPlaying);
        // PlayLongKiss starts the loop at the target volume straight away.
        Assert.Equal(0.8f, longSrc.volume, 3);
        k.PlayEndKissWithCrossFade();
        Host.Run(0.25f);
        Assert.True(endSrc.isPlaying);
        // A quarter second into the 0.5 s crossfade both sources are near half of 0.8.
        Assert.InRange(longSrc.volume, 0.35f, 0.45f);
        Assert.InRange(endSrc.volume, 0.35f, 0.45f);
        Host.Run(0.3f);
        // When the crossfade ends the loop is stopped at 0 and the end sound keeps playing at the
        // target volume.
        Assert.False(longSrc.isPlaying);
        Assert.Equal(0f, longSrc.volume);
        Assert.Equal(0.8f, endSrc.volume, 3);
        Assert.True(endSrc.isPlaying);
        Assert.False(Scene.Add<KissSoundCrossfadeController>().enabled);
    }
}
