/*
 * Saves the target's world position and rotation in Start, before calling director.Play, and puts
 * them back each time the director raises stopped, so the target ends each timeline run where it
 * began.
 */
using UnityEngine;
using UnityEngine.Playables;

public class TimelineOffsetFix : MonoBehaviour
{
    public PlayableDirector director;   // 指定のTimelineを持つ PlayableDirector
    public Transform target;            // 動かしたくないオブジェクト

    private Vector3 initialPosition;
    private Quaternion initialRotation;

    void Start()
    {
        // 初期姿勢を保存
        initialPosition = target.position;
        initialRotation = target.rotation;

        // Timeline終了時に姿勢を戻す
        director.stopped += OnTimelineStopped;

        // 再生開始
        director.Play();
    }

    private void OnTimelineStopped(PlayableDirector d)
    {
        // 元の位置・回転に戻す
        target.position = initialPosition;
        target.rotation = initialRotation;
    }
}
