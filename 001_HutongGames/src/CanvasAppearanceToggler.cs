/*
 * Hides and shows everything under one Canvas. Graphics are hidden either by zeroing their alpha
 * or by disabling them, and Renderers are always disabled. Awake finds the canvas and caches its
 * Graphics and Renderers together with their current alpha and enabled state. ApplyVisibility
 * saves that state only when going from shown to hidden, and restores it on show. An InputAction's
 * performed callback toggles visibility, with _subscribed preventing a double subscription. Every
 * OnEnable reapplies startHidden.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.Events;
using System;

[AddComponentMenu("VR Helpers/Canvas Appearance Toggler")]
public class CanvasAppearanceToggler : MonoBehaviour
{
    #region Serialized Fields

    [Header("Target (省略時はこのオブジェクト上 or 子孫のCanvas)")]
    [SerializeField] private Canvas targetCanvas;

    [Header("Input System")]
    [Tooltip("トグル用のInputAction（例：Button[Press]）。performedで反応します。")]
    [SerializeField] private InputActionReference toggleAction;

    [Header("表示状態")]
    [Tooltip("開始時に非表示にする場合はON")]
    [SerializeField] private bool startHidden = false;

    [Header("UI切替方法")]
    [Tooltip("既定: CanvasRendererのAlphaを0/復元（Raycast可視性は維持）。ONにするとGraphic.enabledでON/OFFします。")]
    [SerializeField] private bool useGraphicEnabledInstead = false;

    [Header("イベント")]
    public UnityEvent onShown;
    public UnityEvent onHidden;

    [Header("デバッグ")]
    [Tooltip("デバッグログ出力。既定OFF")]
    [SerializeField] private bool enableDebugLog = false;

    #endregion

    #region Internal State

    /// <summary>
    /// The alpha and enabled arrays are index-aligned with _graphics, and
    /// _renderersLastEnabledBeforeHide with _renderers; RefreshCache rebuilds all of them together.
    /// </summary>
    private Graphic[] _graphics;
    private float[] _graphicsOriginalAlpha;
    private bool[] _graphicsOriginalEnabled;
    private Renderer[] _renderers;
    private bool[] _renderersLastEnabledBeforeHide;
    private bool _isHidden;
    private bool _subscribed;

    #endregion

    #region Unity Lifecycle

    private void Awake()
    {
        // Looks on this object first, then in children including inactive ones. If no canvas is
        // found, RefreshCache leaves every array empty, and show or hide only raise events.
        if (targetCanvas == null)
        {
            targetCanvas = GetComponent<Canvas>();
            if (targetCanvas == null)
            {
                targetCanvas = GetComponentInChildren<Canvas>(true);
            }
        }
        RefreshCache();
    }

    private void OnEnable()
    {
        SubscribeInput();
        // Applied on every enable, so re-enabling with startHidden off shows a canvas that had
        // been hidden by Toggle.
        ApplyVisibility(startHidden);
    }

    private void OnDisable()
    {
        UnsubscribeInput();
    }

    private void OnDestroy()
    {
        UnsubscribeInput();
    }

    #endregion

    #region Public Methods（Inspectorから登録できる窓口）

    /// <summary>トグル（表示中なら隠す／隠れていたら表示）</summary>
    public void Toggle()
    {
        ApplyVisibility(!_isHidden);
    }

    /// <summary>常に表示</summary>
    public void Show()
    {
        ApplyVisibility(false);
    }

    /// <summary>常に非表示</summary>
    public void Hide()
    {
        ApplyVisibility(true);
    }

    /// <summary>運用中に元に戻しリストが変わった場合は、現在のAlphaを基準にして更新</summary>
    public void RebaselineAlphas()
    {
        // Overwrites the saved values with the current ones. If called while hidden, the recorded
        // values are the hidden ones (alpha 0 or disabled), and Show will restore those.
        if (_graphics == null) return;

        for (int i = 0; i < _graphics.Length; i++)
        {
            var g = _graphics[i];
            if (g != null)
            {
                _graphicsOriginalAlpha[i] = SafeGetAlpha(g);
                _graphicsOriginalEnabled[i] = g.enabled;
            }
        }
        Log("[CanvasAppearanceToggler] Rebaseline 完了");
    }

    #endregion

    #region Input

    private void SubscribeInput()
    {
        // Prevents adding the handler twice, for example after OnEnable runs again without an
        // OnDisable in between.
        if (_subscribed || toggleAction == null || toggleAction.action == null)
            return;

        try
        {
            toggleAction.action.performed += OnTogglePerformed;
            // Enables the action if needed; unsubscribing later does not disable it again.
            if (!toggleAction.action.enabled)
                toggleAction.action.Enable();
            _subscribed = true;
        }
        catch (Exception e)
        {
            Log("[CanvasAppearanceToggler] Input購読失敗: " + e.Message);
        }
    }

    private void UnsubscribeInput()
    {
        if (!_subscribed || toggleAction == null || toggleAction.action == null)
            return;

        try
        {
            toggleAction.action.performed -= OnTogglePerformed;
            _subscribed = false;
        }
        catch (Exception e)
        {
            Log("[CanvasAppearanceToggler] Input購読解除失敗: " + e.Message);
        }
    }

    private void OnTogglePerformed(InputAction.CallbackContext ctx)
    {
        Toggle();
    }

    #endregion

    #region Core Visibility

    /// <summary>対象Canvas配下のGraphic/Rendererを取得し直してキャッシュを更新</summary>
    public void RefreshCache()
    {
        if (targetCanvas == null)
        {
            Log("[CanvasAppearanceToggler] 対象Canvasが見つかりません。");
            _graphics = Array.Empty<Graphic>();
            _graphicsOriginalAlpha = Array.Empty<float>();
            _graphicsOriginalEnabled = Array.Empty<bool>();
            _renderers = Array.Empty<Renderer>();
            _renderersLastEnabledBeforeHide = Array.Empty<bool>();
            return;
        }

        var t = targetCanvas.transform;
        // While hidden, entries already cached keep their pre-hide baseline.
        var oldGraphics = _isHidden ? _graphics : null;
        var oldAlpha = _graphicsOriginalAlpha;
        var oldEnabled = _graphicsOriginalEnabled;
        var oldRenderers = _isHidden ? _renderers : null;
        var oldRenderersEnabled = _renderersLastEnabledBeforeHide;

        // Graphics（UI Image/Textなど）
        _graphics = t.GetComponentsInChildren<Graphic>(true);
        int gCount = _graphics.Length;
        _graphicsOriginalAlpha = new float[gCount];
        _graphicsOriginalEnabled = new bool[gCount];
        for (int i = 0; i < gCount; i++)
        {
            var g = _graphics[i];
            if (g != null)
            {
                // A linear search for each graphic, so refresh cost grows with the old count
                // multiplied by the new count.
                int j = oldGraphics != null ? Array.IndexOf(oldGraphics, g) : -1;
                _graphicsOriginalAlpha[i] = j >= 0 ? oldAlpha[j] : SafeGetAlpha(g);
                _graphicsOriginalEnabled[i] = j >= 0 ? oldEnabled[j] : g.enabled;
            }
        }

        // Renderers（World Space UIでRawImageがSkinned/MeshRendererを使う場合）
        _renderers = t.GetComponentsInChildren<Renderer>(true);
        int rCount = _renderers.Length;
        _renderersLastEnabledBeforeHide = new bool[rCount];
        for (int i = 0; i < rCount; i++)
        {
            var r = _renderers[i];
            if (r != null)
            {
                int j = oldRenderers != null ? Array.IndexOf(oldRenderers, r) : -1;
                _renderersLastEnabledBeforeHide[i] = j >= 0 ? oldRenderersEnabled[j] : r.enabled;
            }
        }

        Log($"[CanvasAppearanceToggler] キャッシュ更新: Graphics={gCount}, Renderers={rCount}");
    }

    private void ApplyVisibility(bool hide)
    {
        // Saved values are written only on a shown-to-hidden transition. Calling Hide twice
        // therefore does not replace a saved alpha of 0.8 with the 0 set by the first call.
        bool wasHidden = _isHidden;
        _isHidden = hide;

        // Graphics（CanvasRendererならAlpha、なければenabled）
        if (_graphics != null)
        {
            for (int i = 0; i < _graphics.Length; i++)
            {
                var g = _graphics[i];
                if (g == null) continue;

                if (useGraphicEnabledInstead)
                {
                    if (hide)
                    {
                        if (!wasHidden)
                            _graphicsOriginalEnabled[i] = g.enabled;
                        g.enabled = false;
                    }
                    else
                    {
                        g.enabled = _graphicsOriginalEnabled[i];
                    }
                }
                else
                {
                    // Alpha方式（Raycastは維持されます）
                    if (hide)
                    {
                        if (!wasHidden)
                            _graphicsOriginalAlpha[i] = SafeGetAlpha(g);
                        // The Graphic stays enabled in this mode, so it can still take raycasts
                        // while invisible.
                        SafeSetAlpha(g, 0f);
                    }
                    else
                    {
                        SafeSetAlpha(g, _graphicsOriginalAlpha[i]);
                    }
                }
            }
        }

        // Renderers（MeshRenderer/SkinnedMeshRenderer等）
        if (_renderers != null)
        {
            for (int i = 0; i < _renderers.Length; i++)
            {
                var r = _renderers[i];
                if (r == null) continue;

                if (hide)
                {
                    if (!wasHidden)
                        _renderersLastEnabledBeforeHide[i] = r.enabled;
                    // Renderers are disabled in both modes; only Graphics depend on
                    // useGraphicEnabledInstead.
                    r.enabled = false;
                }
                else
                {
                    r.enabled = _renderersLastEnabledBeforeHide[i];
                }
            }
        }

        // Events fire on every call, even when the visibility did not change.
        if (hide)
        {
            onHidden?.Invoke();
            Log("[CanvasAppearanceToggler] 非表示にしました");
        }
        else
        {
            onShown?.Invoke();
            Log("[CanvasAppearanceToggler] 表示にしました");
        }
    }

    private static float SafeGetAlpha(Graphic g)
    {
        // Null is treated as fully opaque.
        if (g == null) return 1f;

        // CanvasRendererがあれば優先
        try
        {
            // The CanvasRenderer alpha is preferred; if reading it throws, the Graphic's color
            // alpha is used instead.
            return g.canvasRenderer != null ? g.canvasRenderer.GetAlpha() : g.color.a;
        }
        catch
        {
            return g.color.a;
        }
    }

    private static void SafeSetAlpha(Graphic g, float a)
    {
        if (g == null) return;

        try
        {
            // Setting the CanvasRenderer alpha leaves Graphic.color untouched; the color is
            // written only when there is no renderer or the call throws.
            if (g.canvasRenderer != null)
            {
                g.canvasRenderer.SetAlpha(a);
                return;
            }
        }
        catch { /* fallback below */ }

        var c = g.color;
        c.a = a;
        g.color = c;
    }

    private void Log(string msg)
    {
        if (enableDebugLog) Debug.Log(msg, this);
    }

    #endregion
}
