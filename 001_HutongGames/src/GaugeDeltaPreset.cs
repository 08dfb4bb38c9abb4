/*
 * A ScriptableObject asset, created from the editor menu, that holds reusable gauge increment
 * amounts and a speed value; nothing in this class applies them.
 */
using UnityEngine;

/// <summary>
/// よく使うゲージ加算量を、プリセット（ScriptableObject）で一元管理できるようにするクラス
/// </summary>
[CreateAssetMenu(menuName = "VRMassage/GaugeDeltaPreset")]
public class GaugeDeltaPreset : ScriptableObject
{
    [Header("プリセット名（任意）")]
    public string presetName = "Default"; // インスペクターで見やすくするため

    [Header("感度ゲージの加算量（部位別など）")]
    public float sensitivityDelta = 10f;

    [Header("目覚めゲージの加算量（全体共通や部位別も可能）")]
    public float awakeDelta = 5f;

    [Header("ゲージ加算スピード（感度ゲージ向けLerp等）")]
    public float gaugeSpeed = 1f;
}
