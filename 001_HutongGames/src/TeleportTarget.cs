/*
 * Serializable data for one teleport destination: a target transform, a delay of 0 to 10 seconds,
 * a display name, and an event raised for the request.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class TeleportTarget
{
    [Tooltip("移動先のTransform（この位置に『頭（カメラ）』が来ます）")]
    public Transform targetTransform;

    [Tooltip("このターゲットに移動するまでの遅延秒数（0なら即座に移動）")]
    [Range(0f, 10f)]
    public float delaySeconds = 0f;

    [Tooltip("このターゲットを識別する任意の名前")]
    public string targetName = "Target";

    [Tooltip("移動開始時に発火するイベント")]
    public UnityEvent OnTeleportRequest = new UnityEvent();
}
