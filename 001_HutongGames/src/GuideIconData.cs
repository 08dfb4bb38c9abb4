/*
 * Serializable settings record for one input-button guide icon, its show and hide events, and
 * whether it may appear again; it holds data only and runs no logic itself.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Events;

[System.Serializable]
public class GuideIconData
{
    [Header("ガイド対象ボタンのInputActionReference（AutoHand Playerで割当推奨）")]
    public InputActionReference inputAction;

    [Header("ガイドアイコン（親オブジェクト）※子孫SpriteRendererも全て一括制御")]
    public GameObject guideIconRoot;

    [Header("一度非表示になったら再表示しない（trueで一回だけガイドを出す）")]
    public bool showOnce = false;

    [Header("このガイドの状態を外部発火するUnityEvent")]
    public UnityEvent onGuideHide;
    public UnityEvent onGuideShow;

    [Header("このガイドは外部から再表示制御可（true:再表示許可/false:非表示維持）")]
    public bool enableReappear = true;
}
