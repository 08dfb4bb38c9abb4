/*
 * Shows and hides two hand hierarchies by enabling or disabling their cached Renderers, without
 * touching the GameObjects. Awake collects the renderers once and derives each hand's next toggle
 * state from its first renderer. The toggle, show and hide methods write all renderers of a hand
 * and keep that next-state flag in step, and the visibility queries read the first renderer again.
 * Renderers added under a hand after Awake are not included.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

/// <summary>
/// AutoHandの手の表示・非表示（左右個別可能）を切り替えるスクリプト
/// （右・左・両方切替）のイベントボタンで使用される想定。
/// 
/// このスクリプトは UnityEvent を使用して、Canvasボタンや他のスクリプトから操作できるように設計されています。
/// 
/// 主な機能：
/// 右手/左手を個別に切り替え ToggleRightHand(), ToggleLeftHand() 両手を同時に切り替え ToggleBothHands()
/// 個別の表示・非表示制御 ShowRightHand(), HideRightHand(), ShowLeftHand(), HideLeftHand()
/// 現在の表示状態の確認 IsRightHandVisible(), IsLeftHandVisible()
/// </summary>
public class AutoHandVisibilityToggler : MonoBehaviour
{
    [Header("AutoHand Hand Roots")]
    [Tooltip("右手のルート GameObject（Hand コンポーネントがついている GameObject）")]
    [SerializeField] private GameObject rightHandRoot;

    [Tooltip("左手のルート GameObject（Hand コンポーネントがついている GameObject）")]
    [SerializeField] private GameObject leftHandRoot;

    [Header("オプション")]
    [Tooltip("子オブジェクトの Renderer も含めてすべて制御する（推奨: ON）")]
    [SerializeField] private bool includeChildRenderers = true;

    [Tooltip("デバッグログを出力する")]
    [SerializeField] private bool logOnToggle = false;

    // ★ インスペクターで設定できるイベント（ボタンや他のスクリプトとの連携を簡単に行えます）
    [Header("イベント")]
    [Tooltip("右手トグル後に発火する追加イベント")]
    public UnityEvent OnRightHandToggled;

    [Tooltip("左手トグル後に発火する追加イベント")]
    public UnityEvent OnLeftHandToggled;

    [Tooltip("両手トグル後に発火する追加イベント")]
    public UnityEvent OnBothHandsToggled;

    // 内部状態（各手が次に何の表示状態になるかを保持）
    private bool _rightNextVisible = true;
    private bool _leftNextVisible = true;

    // キャッシュした Renderer リスト（GC / GetComponentsInChildren のオーバーヘッド防止）
    private List<Renderer> _rightRenderers = new List<Renderer>();
    private List<Renderer> _leftRenderers = new List<Renderer>();

    private void Awake()
    {
        CacheRenderers(rightHandRoot, _rightRenderers);
        CacheRenderers(leftHandRoot, _leftRenderers);

        // 次回トグル時の表示状態を、現在の表示状態の反対にしておく
        if (_rightRenderers.Count > 0)
            _rightNextVisible = !_rightRenderers[0].enabled;

        // A hand with no renderers keeps its next state true; otherwise the first renderer stands
        // for the whole hand.
        if (_leftRenderers.Count > 0)
            _leftNextVisible = !_leftRenderers[0].enabled;
    }

    private void CacheRenderers(GameObject root, List<Renderer> list)
    {
        list.Clear();
        if (root == null) return;

        if (includeChildRenderers)
        {
            // The true argument also gathers renderers on inactive children.
            list.AddRange(root.GetComponentsInChildren<Renderer>(true));
        }
        else
        {
            // Without children only the root's own Renderer is taken, if there is one.
            var r = root.GetComponent<Renderer>();
            if (r != null) list.Add(r);
        }
    }

    // ════════════════════════════════════════════
    // 公開API（インスペクターのUnityEventやボタンから呼び出し可能）
    // ════════════════════════════════════════════

    public void ToggleRightHand()
    {
        // With an empty list nothing changes on screen, but the flag still flips.
        ApplyVisibility(_rightRenderers, _rightNextVisible, "右手");
        _rightNextVisible = !_rightNextVisible;
        OnRightHandToggled?.Invoke();
    }

    public void ToggleLeftHand()
    {
        ApplyVisibility(_leftRenderers, _leftNextVisible, "左手");
        _leftNextVisible = !_leftNextVisible;
        OnLeftHandToggled?.Invoke();
    }

    public void ToggleBothHands()
    {
        // 「両方/どちらかが見えていたら両方隠す」/「両方隠れていたら両方見せる」
        bool bothInvisible = !(IsRightHandVisible() || IsLeftHandVisible());
        
        ApplyVisibility(_rightRenderers, bothInvisible, "右手(両手)");
        ApplyVisibility(_leftRenderers, bothInvisible, "左手(両手)");

        _rightNextVisible = !bothInvisible;
        _leftNextVisible = !bothInvisible;
        OnBothHandsToggled?.Invoke();
    }

    /// <summary>
    /// Each show or hide sets the next toggle to the opposite, so a later Toggle reverses it.
    /// </summary>
    public void ShowRightHand() { ApplyVisibility(_rightRenderers, true, "右手"); _rightNextVisible = false; }
    public void HideRightHand() { ApplyVisibility(_rightRenderers, false, "右手"); _rightNextVisible = true; }
    public void ShowLeftHand() { ApplyVisibility(_leftRenderers, true, "左手"); _leftNextVisible = false; }
    public void HideLeftHand() { ApplyVisibility(_leftRenderers, false, "左手"); _leftNextVisible = true; }
    public void ShowBothHands() { ShowRightHand(); ShowLeftHand(); }
    public void HideBothHands() { HideRightHand(); HideLeftHand(); }

    /// <summary>
    /// False for a hand with no renderers; only the first cached renderer is read.
    /// </summary>
    public bool IsRightHandVisible() => _rightRenderers.Count > 0 && _rightRenderers[0].enabled;
    public bool IsLeftHandVisible() => _leftRenderers.Count > 0 && _leftRenderers[0].enabled;

    // ────────────────────────────────────────────

    private void ApplyVisibility(List<Renderer> renderers, bool visible, string label)
    {
        foreach (var r in renderers)
        {
            // The null check skips renderers destroyed after caching.
            if (r != null)
                r.enabled = visible;
        }

        if (logOnToggle)
            Debug.Log($"[AutoHandVisibilityToggler] {label} → {(visible ? "表示" : "非表示")}");
    }
}
