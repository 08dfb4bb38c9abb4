/*
 * Asset made from the Fade menu holding four UnityEvents, one each for fade-in and fade-out start
 * and completion.
 */
using UnityEngine;
using UnityEngine.Events;

[CreateAssetMenu(menuName = "Fade/UnityEventSet")]
public class FadeEventSet : ScriptableObject
{
    // フェードイン開始時のイベント
    public UnityEvent onFadeInStart;

    // フェードイン完了時のイベント
    public UnityEvent onFadeInComplete;

    // フェードアウト開始時のイベント
    public UnityEvent onFadeOutStart;

    // フェードアウト完了時のイベント
    public UnityEvent onFadeOutComplete;
}
