/*
 * Crossfades from a looping long sound on one AudioSource to a short closing sound on a second
 * AudioSource, using a coroutine that steps once per frame. PlayLongKiss starts the first source
 * at the target volume, or restores that volume if it is already playing. PlayEndKissWithCrossFade
 * fades the first source out while fading the second in over crossFadeDuration, then stops the
 * first. Both paths share one coroutine handle, so calling either cancels any crossfade still
 * running.
 */
using UnityEngine;

/// <summary>
/// 2つの AudioSource を用いてクロスフェード再生を制御するコントローラ。
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class KissSoundCrossfadeController : MonoBehaviour
{
    [Header("Audio Sources")]
    [Tooltip("長尺キス音A用 AudioSource（ループ再生想定）")]
    [SerializeField] private AudioSource longKissSource = null;

    [Tooltip("短い「ちゅ」音B用 AudioSource")]
    [SerializeField] private AudioSource endKissSource = null;

    [Header("Settings")]
    [Tooltip("再生時の最大音量（マスター音量）")]
    [SerializeField, Range(0f, 1f)] private float targetVolume = 1f;

    [Tooltip("クロスフェード時間（秒）")]
    [SerializeField, Range(0.01f, 2f)] private float crossFadeDuration = 0.2f;

    /// <summary>
    /// Handle of the running crossfade. It is null when no crossfade is active, and every path that
    /// stops or finishes the fade clears it.
    /// </summary>
    private Coroutine _crossFadeCoroutine;
    private WaitForEndOfFrame _waitForEndOfFrame;

    /// <summary>
    /// 初期化処理。必須コンポーネントの検証とキャッシュ。
    /// </summary>
    private void Awake()
    {
        // Null参照チェック
        if (longKissSource == null || endKissSource == null)
        {
            Debug.LogError($"[{name}] AudioSource references are missing.");
            enabled = false;
            return;
        }

        // メモリアロケーション削減のためのCaching
        _waitForEndOfFrame = new WaitForEndOfFrame();
    }

    /// <summary>
    /// GC保護: 無効化時にはコルーチンを停止し参照解放。
    /// </summary>
    private void OnDisable()
    {
        // In Unity, disabling only the behaviour does not stop its coroutines, so the fade is
        // halted here explicitly.
        if (_crossFadeCoroutine != null)
        {
            StopCoroutine(_crossFadeCoroutine);
            _crossFadeCoroutine = null;
        }
    }

    /// <summary>
    /// 外部から目標音量を更新するAPI
    /// </summary>
    public void SetTargetVolume(float volume)
    {
        targetVolume = Mathf.Clamp01(volume);
    }

    /// <summary>
    /// A音源を即座に再生（ループ）
    /// </summary>
    public void PlayLongKiss()
    {
        if (_crossFadeCoroutine != null)
        {
            StopCoroutine(_crossFadeCoroutine);
            _crossFadeCoroutine = null;
        }

        // Restores a level that an interrupted crossfade may have lowered. A source that is
        // already playing keeps its position instead of restarting.
        longKissSource.volume = targetVolume;

        if (!longKissSource.isPlaying)
        {
            longKissSource.Play();
        }
    }

    /// <summary>
    /// トリガーにより呼び出される、クロスフェード処理の開始
    /// </summary>
    public void PlayEndKissWithCrossFade()
    {
        // 無効時は実行しない（Active状態チェック）
        if (!gameObject.activeInHierarchy) return;

        if (_crossFadeCoroutine != null)
        {
            StopCoroutine(_crossFadeCoroutine);
        }
        _crossFadeCoroutine = StartCoroutine(CrossFadeRoutine());
    }

    private System.Collections.IEnumerator CrossFadeRoutine()
    {
        float time = 0f;
        // Read when the fade starts, so a crossfade restarted midway continues from A's partly
        // faded level instead of jumping back to full.
        float startVolumeA = longKissSource.volume;

        // B音源の開始準備
        endKissSource.volume = 0f;
        endKissSource.Play();

        // フェード実行
        while (time < crossFadeDuration)
        {
            // Example with crossFadeDuration 0.2 and 0.05 s frames: after the first frame ratio is
            // 0.25, so A drops from 1 to 0.75 and B rises to 0.25 at targetVolume 1. The last
            // frame can push ratio past 1, which Mathf.Lerp clamps.
            time += Time.deltaTime;
            float ratio = time / crossFadeDuration;

            // A: startVolumeA -> 0
            longKissSource.volume = Mathf.Lerp(startVolumeA, 0f, ratio);

            // B: 0 -> targetVolume
            endKissSource.volume = Mathf.Lerp(0f, targetVolume, ratio);

            yield return _waitForEndOfFrame;
        }

        // 最終値の確定と停止
        longKissSource.volume = 0f;
        longKissSource.Stop();
        // These lines set the exact end levels. B keeps playing at targetVolume after A is
        // stopped. Because targetVolume is read every frame, a SetTargetVolume call during the
        // fade changes where B ends.
        endKissSource.volume = targetVolume;

        _crossFadeCoroutine = null;
    }
}
