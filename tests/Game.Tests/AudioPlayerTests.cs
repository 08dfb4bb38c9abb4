/*
 * Tests clip-playing components by adding each to a scene, filling private fields with short clips
 * and stepping host time to see which clip plays, when playback ends and what is logged. Several
 * checks rest on clip length: a source still playing after a given run has the longer clip.
 */
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class AudioPlayerTests
{
    /// <summary>
    /// A 1000 Hz sample rate makes the sample count seconds × 1000, truncated: 0.5 s is 500
    /// samples.
    /// </summary>
    internal static AudioClip Clip(string n, float seconds) => AudioClip.Create(n, (int)(seconds * 1000), 1, 1000, false);

    [Fact]
    public void AlternateAudioPlayerAlternatesClipsOnFreeSources()
    {
        Host.Reset();
        AudioClip a = Clip("a", 0.5f), b = Clip("b", 0.5f);
        var p = Scene.Add<AlternateAudioPlayer>(c =>
        {
            // With this added source the pool holds two, as the two-clip assert below shows.
            c.gameObject.AddComponent<AudioSource>();
            Scene.Set(c, "_settings", new AlternateAudioPlayer.AudioBufferSettings { ClipA = a, ClipB = b, Volume = 0.4f });
        });
        var pool = p.GetComponents<AudioSource>();
        p.PlayAlternate();
        p.PlayAlternate();
        p.PlayAlternate();
        // The third call, made while both sources are busy, leaves the clips as a and b.
        Assert.Equal(new[] { a, b }, pool.Select(s => s.clip));
        Assert.All(pool, s => { Assert.True(s.isPlaying); Assert.Equal(0.4f, s.volume); Assert.False(s.loop); });
        Host.Run(0.6f);
        p.PlayAlternate();
        // Once both 0.5 s clips have ended, the next call plays a on the first source and leaves
        // the second idle.
        Assert.True(pool[0].isPlaying);
        Assert.Equal(a, pool[0].clip);
        Assert.False(pool[1].isPlaying);
    }

    [Fact]
    public void RandomAudioPlayerPlaysAfterTheDelayWithoutRepeatsUntilStopped()
    {
        Host.Reset();
        AudioClip a = Clip("a", 2f), b = Clip("b", 2f);
        var p = Scene.Add<RandomAudioPlayer>(c =>
        {
            Scene.Set(c, "_audioDataList", new[] { new RandomAudioPlayer.AudioWeightData { Clip = a }, new RandomAudioPlayer.AudioWeightData { Clip = b } });
            Scene.Set(c, "_minDelay", 0.5f); Scene.Set(c, "_maxDelay", 0.5f); Scene.Set(c, "_preventRepeatCount", 1);
        });
        var src = p.GetComponent<AudioSource>();
        // The player sets its source fully 3D.
        Assert.Equal(1f, src.spatialBlend);
        p.StartRandomPlay();
        p.StartRandomPlay();
        Host.Run(0.45f);
        // With the delay fixed at 0.5 s nothing has played at 0.45 s.
        Assert.False(src.isPlaying);
        var played = new List<AudioClip>();
        for (int i = 0; i < 4; i++) { Host.Run(0.5f); Assert.True(src.isPlaying); played.Add(src.clip); }
        // A new clip starts every 0.5 s, and with _preventRepeatCount 1 no clip follows itself.
        for (int i = 1; i < 4; i++) Assert.NotEqual(played[i - 1], played[i]);
        p.StopRandomPlay();
        Assert.False(src.isPlaying);
        Host.Run(1f);
        // StopRandomPlay halts the clip and no later play follows.
        Assert.False(src.isPlaying);
    }

    [Fact]
    public void RandomAudioPlayer3DNeverPlaysTheSameClipThreeTimesInARow()
    {
        Host.Reset();
        AudioClip a = Clip("a", 1f), b = Clip("b", 1f);
        var p = Scene.Add<RandomAudioPlayer3D>(c => { c.audioClips = new[] { a, b }; c.volume = 0.6f; c.pitchRange = new Vector2(0.9f, 1.1f); });
        var src = p.GetComponent<AudioSource>();
        var seq = new List<AudioClip>();
        for (int i = 0; i < 40; i++)
        {
            p.PlayRandomAudio();
            Assert.InRange(src.pitch, 0.9f, 1.1f);
            seq.Add(src.clip);
        }
        Assert.True(src.isPlaying);
        Assert.Equal(0.6f, src.volume);
        Assert.Contains(a, seq); Assert.Contains(b, seq);
        // Both clips show up over 40 plays, never the same one three times running, and pitch
        // stays within pitchRange each time.
        for (int i = 2; i < seq.Count; i++) Assert.False(seq[i] == seq[i - 1] && seq[i] == seq[i - 2]);
        p.audioClips = new AudioClip[0];
        p.enableDebugLog = true;
        p.PlayRandomAudio();
        // An empty clip list logs a warning when enableDebugLog is set.
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Warning);
    }

    [Fact]
    public void SceneAudioSourceSEPlayerRestartsItsSourceFromTheStart()
    {
        Host.Reset();
        var src = new GameObject("Se").AddComponent<AudioSource>();
        src.clip = Clip("se", 2f);
        var p = Scene.Add<SceneAudioSourceSEPlayer>(c => c.targetSource = src);
        p.PlaySE();
        Host.Run(0.5f);
        Assert.True(src.isPlaying);
        Assert.True(src.time > 0.4f);
        p.PlaySE();
        // A repeat call rewinds the playing source to 0 rather than being ignored.
        Assert.Equal(0f, src.time);
        Assert.True(src.isPlaying);
        src.clip = null;
        p.enableDebugLog = true;
        p.PlaySE();
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Warning);
    }

    [Fact]
    public void SEListPlayerPlaysOneShotsOnceWithCompletionAndFadesLoops()
    {
        Host.Reset();
        AudioClip hit = Clip("hit", 0.5f), bgm = Clip("bgm", 3f);
        int done = 0;
        var p = Scene.Add<SEListPlayer>(c =>
        {
            // The key hit appears twice; completion at 0.5 s, not 3 s, shows that the first
            // entry's 0.5 s clip is the one played.
            Scene.Set(c, "seList", new List<SEListPlayer.SEEntry> { new() { key = "hit", clip = hit }, new() { key = "bgm", clip = bgm }, new() { key = "hit", clip = bgm } });
            var ev = new UnityEvent(); ev.AddListener(() => done++);
            Scene.Set(c, "completionEvents", new List<SEListPlayer.SECompletionEntry> { new() { key = "hit", onComplete = ev } });
            Scene.Set(c, "defaultVolume", 0.8f);
        });
        var src = p.GetComponent<AudioSource>();
        p.PlayOnce("hit");
        p.PlayOnce("hit");
        // An unknown key leaves the current clip playing.
        p.PlayByName("nope");
        Assert.True(src.isPlaying);
        Host.Run(0.4f);
        Assert.Equal(0, done);
        Host.Run(0.2f);
        // onComplete fires once after the 0.5 s clip ends, although PlayOnce was called twice.
        Assert.Equal(1, done);
        Assert.False(src.isPlaying);

        p.playMode = SEListPlayer.PlayMode.LoopBGM;
        p.PlayByName("bgm");
        Assert.True(src.isPlaying && src.loop);
        Assert.Equal(bgm, src.clip);
        p.FadeOutAndStop(1f);
        Host.Run(0.5f);
        Assert.InRange(src.volume, 0.35f, 0.45f);
        Host.Run(0.6f);
        Assert.False(src.isPlaying);
        // After the one-second fade from 0.8 the source is stopped, its clip cleared and its
        // volume put back to the 0.8 default.
        Assert.Null(src.clip);
        Assert.Equal(0.8f, src.volume);
    }

    [Fact]
    public void SEManagerKeepsTheFirstInstanceAndServesClipsByIndex()
    {
        Host.Reset();
        AudioClip a = Clip("a", 1f), b = Clip("b", 1f);
        var first = Scene.Add<SEManager>(c => Scene.Set(c, "seList", new[] { a, b }));
        var second = Scene.Add<SEManager>(c => Scene.Set(c, "seList", new[] { b }));
        Host.Step();
        Assert.Same(first, SEManager.Instance);
        // The second instance is destroyed within a step; == null is Unity's test for a destroyed
        // object.
        Assert.True(second == null);
        Assert.Equal(2, SEManager.Instance.SECount);
        Assert.Same(b, SEManager.Instance.GetSE(1));
        Assert.Null(SEManager.Instance.GetSE(2));
        // GetSE(2) is past the two clips and returns null with a warning naming the index.
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Warning && e.text.Contains("2"));
    }

    [Fact]
    public void SequentialAudioDispatcherPlaysFirstClipThenLoopClipsEveryNthCall()
    {
        Host.Reset();
        var p = Scene.Add<SequentialAudioDispatcher>(c =>
        {
            Scene.Set(c, "_triggerInterval", 2);
            Scene.Set(c, "_firstClip", new SequentialAudioDispatcher.AudioSetting { Clip = Clip("first", 0.1f), Volume = 1f });
            Scene.Set(c, "_loopClips", new[] {
                new SequentialAudioDispatcher.AudioSetting { Clip = Clip("short", 0.1f), Volume = 1f },
                new SequentialAudioDispatcher.AudioSetting { Clip = Clip("long", 1f), Volume = 1f } });
        });
        var src = p.GetComponent<AudioSource>();
        var heard = new List<string>();
        for (int i = 0; i < 7; i++)
        {
            p.PlayNext();
            bool now = src.isPlaying;
            Host.Run(0.3f);
            // A call that starts nothing records -; otherwise a clip still playing 0.3 s later is
            // the 1 s clip, and one that has ended is a 0.1 s clip.
            heard.Add(!now ? "-" : src.isPlaying ? "long" : "short");
            // The extra second lets every clip end before the next call.
            Host.Run(1f);
        }
        // With _triggerInterval 2 only calls 1, 3, 5 and 7 play: the first clip, then the loop
        // clips in order, wrapping from long back to short.
        Assert.Equal(new[] { "short", "-", "short", "-", "long", "-", "short" }, heard);
    }

    [Fact]
    public void VoicePlayerPlaysTheIndexedVoiceAndRejectsBadIndices()
    {
        Host.Reset();
        AudioClip a = Clip("a", 1f), b = Clip("b", 1f);
        var src = new GameObject("Voice").AddComponent<AudioSource>();
        var p = Scene.Add<VoicePlayer>(c => { Scene.Set(c, "audioSource", src); Scene.Set(c, "voiceClips", new[] { a, b }); });
        p.Play(1);
        Assert.Equal(b, src.clip);
        Assert.True(p.IsPlaying);
        p.Play(2);
        // Index 2 is out of range: the clip stays b and a warning is logged.
        Assert.Equal(b, src.clip);
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Warning);
        p.Stop();
        Assert.False(p.IsPlaying);
    }

    [Fact]
    public void WeightedAudioTriggerAvoidsTheRecentClip()
    {
        Host.Reset();
        AudioClip a = Clip("a", 1f), b = Clip("b", 1f);
        var p = Scene.Add<WeightedAudioTrigger>(c => Scene.Set(c, "_audioDataList", new[] {
            new WeightedAudioTrigger.AudioWeightData { Clip = a, Weight = 50 }, new WeightedAudioTrigger.AudioWeightData { Clip = b, Weight = 50 } }));
        var src = p.GetComponent<AudioSource>();
        // playOnAwake is turned off by the component.
        Assert.False(src.playOnAwake);
        AudioClip last = null;
        for (int i = 0; i < 10; i++)
        {
            p.TriggerPlay();
            Assert.True(src.isPlaying);
            // With equal weights, ten plays never repeat the previous clip.
            Assert.NotEqual(last, src.clip);
            last = src.clip;
        }
        p.StopAudio();
        Assert.False(src.isPlaying);
    }

    /// <summary>
    /// Index 0 is a 0.1 s clip and index 1 a 5 s clip, so a source still playing after 0.3 s has
    /// the long one.
    /// </summary>
    static SfxAudioManager Sfx(float cooldown, int maxRepeats) => Scene.Add<SfxAudioManager>(c =>
    {
        Scene.Set(c, "sfxLibrary", new[] {
            new SfxAudioManager.SfxData { clip = Clip("s", 0.1f), volume = 1f, weight = 1f },
            new SfxAudioManager.SfxData { clip = Clip("l", 5f), volume = 1f, weight = 1f } });
        Scene.Set(c, "globalCooldown", cooldown);
        Scene.Set(c, "maxConsecutivePlays", maxRepeats);
    });

    [Fact]
    public void SfxAudioManagerDropsRequestsDuringCooldownAndLimitsRepeats()
    {
        Host.Reset();
        var m = Sfx(1f, 1);
        var src = m.GetComponent<AudioSource>();
        m.RequestPlay(0);
        Assert.True(src.isPlaying);
        Host.Run(0.2f);
        m.RequestPlay(0);
        // By 0.2 s the short clip has ended, and the second request, inside the 1 s cooldown, was
        // dropped.
        Assert.False(src.isPlaying);
        Host.Run(1f);
        m.RequestPlay(9);
        // Index 9 is out of range and logs an error naming it.
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Error && e.text.Contains("9"));
        m.RequestPlayRandom();
        Host.Run(0.3f);
        // With maxConsecutivePlays 1 after index 0, the random pick can only be index 1, the 5 s
        // clip, still playing at 0.3 s.
        Assert.True(src.isPlaying);
    }

    [Fact]
    public void AudioSfxTriggerForwardsItsIndexToTheManager()
    {
        Host.Reset();
        var m = Sfx(0f, 2);
        var t = Scene.Add<AudioSfxTrigger>(c => { Scene.Set(c, "manager", m); Scene.Set(c, "sfxIndex", 1); });
        t.PlaySfx();
        Host.Run(0.3f);
        // sfxIndex 1 selects the 5 s clip, still playing after 0.3 s.
        Assert.True(m.GetComponent<AudioSource>().isPlaying);
        var lone = Scene.Add<AudioSfxTrigger>();
        // Without a manager the trigger disables itself, and a direct PlaySfx call logs an error.
        Assert.False(lone.enabled);
        lone.PlaySfx();
        Assert.Contains(Host.LogEntries, e => e.type == LogType.Error);
    }

    [Fact]
    public void LipSyncAudioSourceProxyForwardsAudioBuffersToTheHandler()
    {
        Host.Reset();
        var go = new GameObject("Voice");
        go.SetActive(false);
        var handler = go.AddComponent<LipSyncBufferHandler>();
        var proxy = go.AddComponent<LipSyncAudioSourceProxy>();
        Scene.Set(proxy, "_handler", handler);
        var clip = AudioClip.Create("v", 8, 2, 60, false);   // one stereo sample frame a 1/60 s frame
        clip.SetData(new[] { 0.1f, -0.2f, 0.3f, -0.4f, 0.5f, -0.6f }, 0);
        go.GetComponent<AudioSource>().clip = clip;
        go.SetActive(true);
        // After two steps the second sample frame, 0.3 and -0.4, has been forwarded with a channel
        // count of 2 to the uLipSync component on the same object.
        Host.Step(); Host.Step();
        var lip = go.GetComponent<uLipSync.uLipSync>();
        Assert.Equal(new[] { 0.3f, -0.4f }, lip.HostReceivedData);
        Assert.Equal(2, lip.HostReceivedChannels);
        var data = lip.HostReceivedData;
        handler.enabled = false;
        Host.Step();
        // With the handler disabled, a further step forwards nothing new.
        Assert.Equal(data, lip.HostReceivedData);
    }
}
