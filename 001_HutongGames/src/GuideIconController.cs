/*
 * Shows and hides groups of guide icons by toggling every SpriteRenderer under each entry's root,
 * with one InputAction per entry. A hide can come from two places: the action's performed
 * callback, subscribed in OnEnable, hides at once, and a per-entry coroutine polls the action each
 * frame, hiding while it is pressed and showing the icons again after reappearDelaySeconds without
 * input. Both paths and the public Show/Hide API share two pieces of state: the renderers' enabled
 * flags, which the coroutine reads back every frame, and isGuidePermanentlyHidden, which showOnce
 * sets to block reshowing. OnEnable clears that flag, so disabling and re-enabling the component
 * resets showOnce.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Autohand;

/// <summary>
/// AutoHand VR GuideIcon制御（device依存なし、InputAction方式、複数アイコン管理対応、ガイド外部制御・外部API対応）
/// </summary>
public class GuideIconController : MonoBehaviour
{
    [Header("デバッグログを有効にする（開発時のみON推奨）")]
    [SerializeField]
    private bool enableDebugLog = false;

    [Header("AutoHand Player (必須)")]
    [SerializeField]
    private AutoHandPlayer autoHandPlayer;

    [Header("管理するガイドアイコンセット（最大8個推奨）")]
    [SerializeField]
    private GuideIconData[] guideIcons = new GuideIconData[1];

    [Header("ガイド再表示までの待機秒数（全アイコン共通）")]
    [Range(0.1f, 60f)]
    [SerializeField]
    private float reappearDelaySeconds = 3f;

    // 各ガイドの処理状態を管理する配列（コルーチン・showOnce制御用）
    private Coroutine[] iconCoroutines;
    /// <summary>
    /// Set only when the entry has showOnce. It is cleared by OnEnable and ResetGuideOnceState.
    /// </summary>
    private bool[] isGuidePermanentlyHidden;
    /// <summary>
    /// The exact delegates added to performed, kept so OnDisable can remove the same instances.
    /// </summary>
    private System.Action<InputAction.CallbackContext>[] inputHandlers;

    private void Awake()
    {
        if (autoHandPlayer == null)
        {
            DebugLogError("AutoHand Playerが割り当てられていません。");
        }
        if (guideIcons == null || guideIcons.Length == 0)
        {
            DebugLogError("guideIconsが未設定です。Inspectorで設定してください。");
        }
        // These three arrays run parallel to guideIcons by index, so they must stay the same
        // length as guideIcons after Awake.
        iconCoroutines = new Coroutine[guideIcons.Length];
        isGuidePermanentlyHidden = new bool[guideIcons.Length];
        inputHandlers = new System.Action<InputAction.CallbackContext>[guideIcons.Length];
    }

    private void OnEnable()
    {
        for (int i = 0; i < guideIcons.Length; i++)
        {
            var iconData = guideIcons[i];
            isGuidePermanentlyHidden[i] = false;

            // InputAction購読
            if (iconData != null && iconData.inputAction != null)
            {
                // A C# for loop shares one variable across iterations, so the lambda captures this
                // per-iteration copy. Capturing i would leave every handler holding the final
                // value.
                int closureIndex = i;
                inputHandlers[i] = ctx => HideGuideOnInput(closureIndex);
                // Nothing here enables the action, so both this callback and the coroutine's
                // ReadValue depend on it being enabled elsewhere.
                iconData.inputAction.action.performed += inputHandlers[i];
            }
            // ここでガイドを表示状態にする（初期表示）
            if (iconData != null && iconData.guideIconRoot != null)
            {
                SetIconGroupActive(iconData.guideIconRoot, true);
            }
            // StartGuideCoroutine stops any earlier routine for this index first, so repeated
            // enables never leave two routines on one entry.
            StartGuideCoroutine(i);
        }
    }

    private void OnDisable()
    {
        for (int i = 0; i < guideIcons.Length; i++)
        {
            StopGuideCoroutine(i);

            var iconData = guideIcons[i];
            if (iconData != null && iconData.inputAction != null && inputHandlers[i] != null)
            {
                iconData.inputAction.action.performed -= inputHandlers[i];
                inputHandlers[i] = null;
            }
        }
    }

    private void StartGuideCoroutine(int index)
    {
        StopGuideCoroutine(index);
        iconCoroutines[index] = StartCoroutine(GuideIconRoutine(index));
    }
    private void StopGuideCoroutine(int index)
    {
        if (iconCoroutines != null && iconCoroutines.Length > index && iconCoroutines[index] != null)
        {
            StopCoroutine(iconCoroutines[index]);
            iconCoroutines[index] = null;
        }
    }

    /// <summary>
    /// ガイドアイコンの表示・非表示管理コルーチン
    /// enableReappear==falseなら外部制御優先（再表示しない）
    /// showOnce機能対応
    /// </summary>
    private System.Collections.IEnumerator GuideIconRoutine(int index)
    {
        var data = guideIcons[index];
        // An entry with no inputAction ends its routine here. Its icons stay as OnEnable left
        // them, and only the public API changes them.
        if (data == null || data.guideIconRoot == null || data.inputAction == null)
        {
            yield break;
        }

        // 初期表示を保障（期待どおり表示状態でスタート）
        SetIconGroupActive(data.guideIconRoot, true);

        // HideGuideOnInput and the public API toggle the renderers too, so the loop reads this flag
        // back from them each frame.
        bool isGuideActive = true;
        // While an entry is permanently hidden or has enableReappear off, this timer is not
        // refreshed. When either state ends, the icons can reappear on the very next frame if the
        // delay has already passed since the last press.
        float lastInputTime = Time.unscaledTime;

        while (true)
        {
            isGuideActive = IsIconGroupActive(data.guideIconRoot);
            // --- 永久非表示（showOnce経由含む）のときは頑なに非表示・何もしない ---
            if (isGuidePermanentlyHidden[index])
            {
                // 強制非表示状態を担保
                if (isGuideActive)
                {
                    SetIconGroupActive(data.guideIconRoot, false);
                    isGuideActive = false;

                    data.onGuideHide?.Invoke();
                    DebugLog($"ガイド[{index}]はshowOnce指定で永久非表示");
                }
                yield return null;
                continue;
            }
            
            // --- 外部制御優先判定 ---
            if (!data.enableReappear)
            {
                // 非表示強制・再表示は外部API制御のみ。内部コルーチンからは触らない。
                if (isGuideActive)
                {
                    SetIconGroupActive(data.guideIconRoot, false);
                    isGuideActive = false;
                    data.onGuideHide?.Invoke();
                    DebugLog($"ガイド[{index}]を外部制御で非表示");
                }
                yield return null;
                continue;
            }

            bool isPressed = false;
            try
            {
                if (data.inputAction != null && data.inputAction.action != null)
                {
                    // A value above 0.5 counts as pressed; a button reads 1 while held.
                    // ReadValue<float> throws if the bound control does not produce a float, in
                    // which case the catch logs it every frame and the frame counts as not
                    // pressed.
                    isPressed = data.inputAction.action.ReadValue<float>() > 0.5f;
                }
            }
            catch (System.Exception e)
            {
                DebugLogError("InputAction取得エラー: " + e.Message);
            }

            if (isPressed)
            {
                // 入力時に非表示（内部制御分のみ）
                if (isGuideActive)
                {
                    SetIconGroupActive(data.guideIconRoot, false);
                    isGuideActive = false;

                    data.onGuideHide?.Invoke();
                    DebugLog($"ガイド[{index}]を非表示 (ボタン押下)");

                    // showOnceフラグ判定で永久に非表示にする
                    if (data.showOnce)
                    {
                        isGuidePermanentlyHidden[index] = true;
                        DebugLog($"ガイド[{index}]はshowOnce有効のため再表示しません");
                    }
                }
                // The timer restarts on every held frame, so the delay counts from release.
                // HideGuideOnInput does not touch it. Example: release at 10.0 with a delay of 3
                // shows the icons on the first frame after 13.0, because the test is strictly
                // greater.
                lastInputTime = Time.unscaledTime;
            }
            else
            {
                // 入力なし時は一定時間後に再表示（showOnceの場合は再表示しない）
                if (!isGuideActive && (Time.unscaledTime - lastInputTime > reappearDelaySeconds))
                {
                    if (!data.showOnce || !isGuidePermanentlyHidden[index])
                    {
                        SetIconGroupActive(data.guideIconRoot, true);
                        isGuideActive = true;

                        data.onGuideShow?.Invoke();
                        DebugLog($"ガイド[{index}]を再表示 (非入力継続)");
                    }
                }
            }

            yield return null; // 毎Update判定で確実に更新
        }
    }

    /// <summary>
    /// 入力で強制的に非表示にする処理
    /// </summary>
    private void HideGuideOnInput(int index)
    {
        var data = guideIcons[index];
        if (data == null || data.guideIconRoot == null)
        {
            return;
        }
        if (!IsIconGroupActive(data.guideIconRoot))
        {
            return;
        }

        // Hiding here makes the coroutine read the group as hidden on its next frame, so it does
        // not raise onGuideHide a second time.
        SetIconGroupActive(data.guideIconRoot, false);
        data.onGuideHide?.Invoke();
        DebugLog($"ガイド[{index}]はボタン押下で非表示");

        // showOnceの場合は永久非表示にする
        if (data.showOnce)
        {
            isGuidePermanentlyHidden[index] = true;
            DebugLog($"ガイド[{index}]はshowOnce指定のため再表示しません");
        }
    }

    /// <summary>
    /// ガイドSpriteのRendererを一括で有効/無効化する
    /// </summary>
    private void SetIconGroupActive(GameObject root, bool enabled)
    {
        if (root == null) return;
        // The true argument includes renderers on inactive children. Only renderer.enabled
        // changes; GameObjects stay active and other renderer types are untouched.
        var sprites = root.GetComponentsInChildren<SpriteRenderer>(true);
        foreach (var sr in sprites)
        {
            sr.enabled = enabled;
        }
    }

    /// <summary>
    /// The group counts as visible if any one SpriteRenderer is enabled. A root with no
    /// SpriteRenderer always reads as hidden.
    /// </summary>
    private bool IsIconGroupActive(GameObject root)
    {
        if (root == null) return false;
        var sprites = root.GetComponentsInChildren<SpriteRenderer>(true);
        foreach (var sr in sprites)
        {
            if (sr.enabled) return true;
        }
        return false;
    }

    // ==========================================================
    //    外部API
    // ==========================================================

    /// <summary>
    /// 指定ガイドの再表示制御フラグ（enableReappear）を動的に変更
    /// false：再表示禁止・true：制御可能
    /// </summary>
    public void SetGuideEnableReappear(int index, bool enable)
    {
        if (guideIcons == null || index < 0 || index >= guideIcons.Length) return;
        // The routine reads this flag every frame, so a change takes effect on the next frame.
        guideIcons[index].enableReappear = enable;
        DebugLog($"ガイド[{index}]の再表示制御を{enable}に設定");
    }

    /// <summary>
    /// ガイドアイコンを強制的に表示する
    /// showOnceで禁止されている場合は処理しない
    /// </summary>
    public void ShowGuideIcon(int index)
    {
        if (guideIcons == null || index < 0 || index >= guideIcons.Length) return;
        var data = guideIcons[index];
        if (data == null || data.guideIconRoot == null) return;
        if (data.showOnce && isGuidePermanentlyHidden[index])
        {
            DebugLog($"ガイド[{index}]はshowOnceで永久非表示中のため強制表示されません");
            return;
        }
        // onGuideShow fires even when the icons were already visible.
        SetIconGroupActive(data.guideIconRoot, true);
        data.onGuideShow?.Invoke();
        DebugLog($"ガイド[{index}]を強制表示");
    }

    /// <summary>
    /// ガイドアイコンを強制的に非表示にする
    /// </summary>
    public void HideGuideIcon(int index)
    {
        if (guideIcons == null || index < 0 || index >= guideIcons.Length) return;
        var data = guideIcons[index];
        if (data == null || data.guideIconRoot == null) return;
        // Hides the icons regardless of enableReappear. With showOnce set, this also blocks
        // reshowing until ResetGuideOnceState.
        SetIconGroupActive(data.guideIconRoot, false);
        data.onGuideHide?.Invoke();
        DebugLog($"ガイド[{index}]を強制非表示");
        // showOnce指定時は永久非表示化する
        if (data.showOnce)
        {
            isGuidePermanentlyHidden[index] = true;
            DebugLog($"ガイド[{index}]はshowOnce有効のため再表示しません");
        }
    }

    /// <summary>
    /// showOnceで永久非表示になったガイドの状態をリセットする（テスト用など）
    /// </summary>
    public void ResetGuideOnceState(int index)
    {
        if (guideIcons == null || index < 0 || index >= guideIcons.Length) return;
        // The routine does not show the icons at once. It shows them once reappearDelaySeconds
        // have passed since the last polled press, which may already be true on the next frame.
        isGuidePermanentlyHidden[index] = false;
        DebugLog($"ガイド[{index}]のshowOnce状態をリセット");
    }

    // デバッグログ出力
    private void DebugLog(string msg)
    {
        if (enableDebugLog)
        {
            Debug.Log("[GuideIconController] " + msg);
        }
    }
    private void DebugLogError(string msg)
    {
        // Errors bypass enableDebugLog and always log.
        Debug.LogError("[GuideIconController] " + msg);
    }
}
