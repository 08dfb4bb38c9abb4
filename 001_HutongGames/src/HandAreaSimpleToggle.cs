/*
 * Tracks which hand types are inside this trigger and, when Toggle or SetObjectsActive is called
 * from outside, flips or sets the visibility of the target objects. Visibility is changed either
 * by enabling renderers or by activating the objects themselves. Enter and exit are counted only
 * while the component is active and enabled, only for colliders with the tag, and only when a
 * HandIdentity in the parent chain passes the hand filter. EnableToggle and DisableToggle switch
 * the component and raise their events; while it is disabled, triggers and Toggle do nothing, so a
 * hand that leaves during that time stays recorded.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using static HandIdentity;
using System;
using UnityEngine.Events;

/// <summary>
/// 指定エリアに手が入った状態でボタンを押すと、
/// オブジェクトのアクティブ/非アクティブをトグルするスクリプト（シンプル版）
/// </summary>
public class HandAreaSimpleToggle : MonoBehaviour
{
    [Header("手の判定に使うタグ")]
    public string playerTag = "Hand_Trigger";

    [Header("対象とする手の種類")]
    public HandFilter targetHands = HandFilter.Both;

    [Header("トグル対象オブジェクト（複数可）")]
    public GameObject[] targetObjects;

    [Header("表示切替方式")]
    public bool useRendererToggle = true;

    [Header("デバッグログ出力")]
    public bool enableDebugLog = false;

    [Header("機能ON/OFF切替時に呼ぶUnityEvent")]
    public UnityEvent onEnableToggle;
    public UnityEvent onDisableToggle;

    /// <summary>
    /// 手の対象指定
    /// </summary>
    public enum HandFilter
    {
        Left,
        Right,
        Both
    }

    /// <summary>
    /// Keyed by hand type, so two colliders of the same hand count as one entry, and the first exit
    /// of either removes it.
    /// </summary>
    private HashSet<HandIdentity.HandType> handsInside = new HashSet<HandIdentity.HandType>();

    void OnTriggerEnter(Collider other)
    {
        if (!this.isActiveAndEnabled) return; // 無効化中は処理しない

        if (!other.CompareTag(playerTag)) return;

        var hand = other.GetComponentInParent<HandIdentity>();
        // Hands failing the filter are never recorded, so IsHandInside is false for them even
        // while they overlap.
        if (hand != null && IsMatchingHand(hand.handType))
        {
            handsInside.Add(hand.handType);

            if (enableDebugLog)
                Debug.Log($"[HandAreaSimpleToggle] Hand entered: {hand.handType}");
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (!this.isActiveAndEnabled) return; // 無効化中は処理しない

        if (!other.CompareTag(playerTag)) return;

        var hand = other.GetComponentInParent<HandIdentity>();
        // Remove returns false for a hand that was never recorded, so such exits log nothing.
        if (hand != null && handsInside.Remove(hand.handType))
        {
            if (enableDebugLog)
                Debug.Log($"[HandAreaSimpleToggle] Hand exited: {hand.handType}");
        }
    }

    /// <summary>
    /// 指定した手の種類が対象かをチェック
    /// </summary>
    public bool IsMatchingHand(HandIdentity.HandType hand)
    {
        // Both accepts every hand type without checking which one it is.
        if (targetHands == HandFilter.Both) return true;
        if (targetHands == HandFilter.Left && hand == HandIdentity.HandType.Left) return true;
        if (targetHands == HandFilter.Right && hand == HandIdentity.HandType.Right) return true;

        return false;
    }

    /// <summary>
    /// 指定した手がエリア内にいるか確認
    /// </summary>
    public bool IsHandInside(HandIdentity.HandType hand)
    {
        return handsInside.Contains(hand);
    }

    /// <summary>
    /// どの手でもエリア内にいるか
    /// </summary>
    public bool IsAnyHandInside()
    {
        return handsInside.Count > 0;
    }

    /// <summary>
    /// オブジェクトのトグル動作（ON/OFF）
    /// 状態に関わらずスクリプトが有効なら動作
    /// </summary>
    public void Toggle()
    {
        if (!this.isActiveAndEnabled) return; // 無効化中は動作しない

        foreach (var obj in targetObjects)
        {
            if (obj == null) continue;

            if (useRendererToggle)
            {
                // Each renderer is flipped on its own, inactive children included, so mixed states
                // stay mixed: one on and one off become one off and one on.
                foreach (var r in obj.GetComponentsInChildren<Renderer>(true))
                    r.enabled = !r.enabled;
            }
            else
            {
                // Flips the object's own active flag; it can still be hidden by an inactive
                // parent.
                obj.SetActive(!obj.activeSelf);
            }
        }

        if (enableDebugLog)
            Debug.Log("[HandAreaSimpleToggle] Toggle called.");
    }
    /// <summary>
    /// 指定したオブジェクトのアクティブ状態を一括設定（bool版）
    /// </summary>
    /// <param name="isOn">trueでON、falseでOFF</param>
    public void SetObjectsActive(bool isOn)
    {
        if (!this.isActiveAndEnabled) return; // 無効化中は動作しない

        foreach (var obj in targetObjects)
        {
            if (obj == null) continue;

            if (useRendererToggle)
            {
                // Unlike Toggle, every renderer gets the same value, so mixed states become
                // uniform.
                foreach (var r in obj.GetComponentsInChildren<Renderer>(true))
                    r.enabled = isOn;
            }
            else
            {
                obj.SetActive(isOn);
            }
        }
    }

    /// <summary>
    /// コンポーネントを有効化し、OnEnableToggle イベント呼び出し
    /// </summary>
    public void EnableToggle()
    {
        // onEnableToggle is raised on every call, even when the component was already enabled.
        this.enabled = true; // コンポーネントを有効化
        onEnableToggle?.Invoke();

        if (enableDebugLog)
            Debug.Log("[HandAreaSimpleToggle] Component Enabled");
    }

    /// <summary>
    /// コンポーネントを無効化し、OnDisableToggle イベント呼び出し
    /// </summary>
    public void DisableToggle()
    {
        this.enabled = false; // コンポーネントを無効化
        onDisableToggle?.Invoke();

        if (enableDebugLog)
            Debug.Log("[HandAreaSimpleToggle] Component Disabled");
    }

    /// <summary>
    /// bool 値に応じて Enable/Disable 切替（万が一絶対UnityEvent導入できない場合に使用）
    /// </summary>
    public void SetToggleEnabled(bool isOn)
    {
        // Same effect as calling EnableToggle or DisableToggle directly, selected by one bool
        // argument.
        if (isOn)
            EnableToggle();
        else
            DisableToggle();
    }
}
