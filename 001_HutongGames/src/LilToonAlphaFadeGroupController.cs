/*
 * Fades the alpha of a group of materials out and back in as a coroutine, and fires the chosen
 * preset's UnityEvent while they are transparent. PlayPreset or PlayPresetByName checks the
 * request, fills an empty material list from child renderers, drops null slots and starts
 * FadeOutInRoutine. That routine records each material's _Color and _OutlineColor once. Each cycle
 * then clears the alpha-mask properties, eases alpha down, waits, invokes the event, waits, eases
 * alpha back up, restores the masks and waits again, repeating while loop is true. isFading and
 * fadeCoroutine are shared with StopAlphaFadeGroup, which halts the routine and restores the
 * masks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 複数のlilToonマテリアルの透明度を同時制御する透明→不透明フェードアウト・イン演出（UnityEventプリセット&スクリプトから制御可）
/// </summary>
public class LilToonAlphaFadeGroupController : MonoBehaviour
{
    /// <summary>
    /// Entries found by auto-detection come from Renderer.sharedMaterials, so their changes reach
    /// every renderer using the same material. The list index also indexes the colour lists built
    /// in FadeOutInRoutine, so the list must not change while a fade runs.
    /// </summary>
    [Header("▼ 管理するマテリアル（複数指定可・liltoon以外もOK）")]
    [Tooltip("フェード対象のMaterialを複数セット（自動検出可）")]
    [SerializeField]
    private List<Material> materials = new List<Material>();

    /// <summary>
    /// Alpha reached at the end of fade-out and the starting point of fade-in.
    /// </summary>
    [Header("【共通パラメータ】")]
    [Header("フェードアウト時の透明度 (0: 完全透明, 1: 完全不透明)")]
    [Range(0f, 1f)]
    public float fadeOutTargetAlpha = 0f;

    /// <summary>
    /// At zero or less the per-frame loop is skipped and alpha jumps straight to
    /// fadeOutTargetAlpha.
    /// </summary>
    [Header("透明度フェードアウト時間（秒）")]
    public float fadeOutDuration = 1.0f;

    /// <summary>
    /// Only waited on when greater than zero; otherwise the event fires in the same frame the
    /// fade-out ends.
    /// </summary>
    [Header("透明状態になってからUnityEventを発火するまでの待機時間（秒）")]
    public float delayAfterFadeOut = 0.5f;

    [Header("UnityEvent発火後、透明状態を維持する時間（秒）")]
    public float transparentWaitDuration = 1.0f;

    [Header("フェードインの透明度（0:完全透明, 1:完全不透明）")]
    [Range(0f, 1f)]
    public float fadeInTargetAlpha = 1f;

    [Header("透明度フェードイン時間（秒）")]
    public float fadeInDuration = 1.0f;

    /// <summary>
    /// This wait runs at the end of every cycle, including the last one when loop is false, so
    /// isFading stays true through it.
    /// </summary>
    [Header("フェードイン後に透明でいない状態を維持する待機時間（秒）")]
    public float waitBeforeFadeOutAgain = 1.0f;

    /// <summary>
    /// Read only at the end of each cycle, so clearing it mid-run lets the current cycle finish.
    /// </summary>
    [Header("ループ再生（消えて再出現し続ける）")]
    public bool loop = false;

    [Header("デバッグログを出力する")]
    public bool enableDebugLog = false;

    /// <summary>
    /// Presets differ only in their event; every timing and alpha value is shared by all of them.
    /// </summary>
    [Header("UnityEventプリセット（透明状態で発火するイベントのみ個別化）")]
    public List<UnityEventPreset> unityEventPresets = new List<UnityEventPreset>();

    /// <summary>
    /// 【Inspector用プリセット】透明時イベント
    /// </summary>
    [System.Serializable]
    public class UnityEventPreset
    {
        [Header("【プリセット名】")]
        public string presetName = "NewPreset";
        [Header("透明状態ディレイ後に発火するUnityEvent")]
        public UnityEvent onTransparentDelayEvent;
    }

    // アルファマスク退避用（マテリアルごとに1つ）
    private readonly string[] alphaMaskProps = new string[] { "_AlphaMask", "_AlphaMaskEnable", "_ALPHAMASK" };
    /// <summary>
    /// Holds, per material, a map from each alpha-mask property to its saved value. Restore writes
    /// each value back into its own property.
    /// </summary>
    private Dictionary<Material, Dictionary<string, object>> alphaMaskBackup = new Dictionary<Material, Dictionary<string, object>>();

    /// <summary>
    /// Kept so StopAlphaFadeGroup can stop the routine. It is not cleared when the routine ends by
    /// itself.
    /// </summary>
    private Coroutine fadeCoroutine = null;
    /// <summary>
    /// Guards against overlapping runs. It is set on the routine's first step and cleared at its
    /// end or by StopAlphaFadeGroup.
    /// </summary>
    private bool isFading = false;

    /// <summary>プリセット名で再生（Inspector/Animator等からも可）</summary>
    public void PlayPresetByName(string presetName)
    {
        // The first preset whose name matches exactly wins, so any later preset with a duplicate
        // name is unreachable by name.
        int idx = unityEventPresets.FindIndex(p => p.presetName == presetName);
        if (idx >= 0)
        {
            PlayPreset(idx);
            return;
        }
        if (enableDebugLog) Debug.LogWarning($"[LilToonAlphaFadeGroupController] プリセット名 '{presetName}' が見つかりません。");
    }

    /// <summary>プリセット番号で再生</summary>
    public void PlayPreset(int presetIndex)
    {
        if (presetIndex < 0 || presetIndex >= unityEventPresets.Count)
        {
            if (enableDebugLog) Debug.LogWarning("[LilToonAlphaFadeGroupController] 指定プリセット番号が不正です");
            return;
        }
        // A request made while a fade is running is dropped, not queued.
        if (isFading)
        {
            if (enableDebugLog) Debug.Log("[LilToonAlphaFadeGroupController] すでにフェード中です");
            return;
        }
        // Detection only happens when the list is empty; a filled list is used as given.
        if (materials == null || materials.Count == 0)
        {
            // 自動検出を試みる
            DetectMaterialsFromRenderers();
            if (materials.Count == 0)
            {
                if (enableDebugLog) Debug.LogWarning("[LilToonAlphaFadeGroupController] マテリアルがセットされていません");
                return;
            }
        }
        // 空スロットは処理対象から外す
        materials.RemoveAll(m => m == null);
        // StartCoroutine runs the routine up to its first yield immediately, so isFading is
        // already true when this call returns.
        fadeCoroutine = StartCoroutine(FadeOutInRoutine(unityEventPresets[presetIndex]));
    }

    /// <summary>フェードを途中で止める（透明のまま固定になる場合は要注意）</summary>
    public void StopAlphaFadeGroup()
    {
        if (fadeCoroutine != null)
        {
            // Colours keep whatever alpha the fade had reached; only the alpha masks are put back.
            StopCoroutine(fadeCoroutine);
            fadeCoroutine = null;
            isFading = false;
            // 中断時：アルファマスクを元に戻して終わる（念押し）
            RestoreAlphaMasks();
            if (enableDebugLog) Debug.Log("[LilToonAlphaFadeGroupController] フェードを中断＆アルファマスク復元");
        }
    }

    // -------- Inspector右クリックで自動検出 ---------
    [ContextMenu("Rendererからマテリアル自動検出")]
    public void EditorDetectMaterials()
    {
        DetectMaterialsFromRenderers();
    }

    // 配下のRendererからマテリアルを自動検出
    private void DetectMaterialsFromRenderers()
    {
        if (materials == null) materials = new List<Material>();
        // Clearing first means detection replaces manually assigned entries instead of merging
        // with them.
        materials.Clear();
        var renderers = GetComponentsInChildren<Renderer>(true);
        foreach (var rend in renderers)
        {
            foreach (var mat in rend.sharedMaterials)
            {
                // A material shared by several renderers or slots is added once, so it is not
                // faded twice per frame.
                if (mat != null && !materials.Contains(mat))
                    materials.Add(mat);
            }
        }
        if (enableDebugLog) Debug.Log($"[LilToonAlphaFadeGroupController] 自動検出マテリアル数: {materials.Count}");
    }

    // ---- フェードコルーチン：複数マテリアル対応＆安定版UnityEvent発火 ----
    private IEnumerator FadeOutInRoutine(UnityEventPreset preset)
    {
        isFading = true;

        // 初期化時にマテリアルのすべてのカラーをキー保存しておく
        List<Color> mainColors = new List<Color>(materials.Count);
        List<Color> outlineColors = new List<Color>(materials.Count);
        for (int i = 0; i < materials.Count; ++i)
        {
            var mat = materials[i];
            mainColors.Add(mat.HasProperty("_Color") ? mat.GetColor("_Color") : Color.white);
            outlineColors.Add(mat.HasProperty("_OutlineColor") ? mat.GetColor("_OutlineColor") : Color.black);

            // 可視初期値（扱いやすくしたいマテリアル個別で違っても可）
            if (mat.HasProperty("_Color"))
            {
                // Alpha is snapped to fadeInTargetAlpha before the first fade, so fade-out always
                // starts from that value whatever alpha the material held before.
                Color c = mainColors[i];
                c.a = fadeInTargetAlpha;
                mat.SetColor("_Color", c);
            }
            if (mat.HasProperty("_OutlineColor"))
            {
                Color c = outlineColors[i];
                c.a = fadeInTargetAlpha;
                mat.SetColor("_OutlineColor", c);
            }
        }

        // A do-while always runs at least one cycle, even when loop is false.
        do
        {
            // 透明化前：各マテリアルのアルファマスクを一時解除
            BackupAndDisableAlphaMasks();

            // 透明度フェードアウト
            float elapsedOut = 0f;
            while (elapsedOut < fadeOutDuration)
            {
                elapsedOut += Time.deltaTime;
                float t = Mathf.Clamp01(elapsedOut / fadeOutDuration);
                // Example: from 1 to 0 with t = 0.25, SmoothStep's eased weight is 3·0.0625 −
                // 2·0.015625 = 0.15625, which gives alpha 0.84375. At t = 0.5 it gives exactly
                // 0.5.
                float alpha = Mathf.SmoothStep(fadeInTargetAlpha, fadeOutTargetAlpha, t);
                for (int i = 0; i < materials.Count; ++i)
                {
                    var mat = materials[i];
                    if (mat.HasProperty("_Color"))
                    {
                        Color c = mainColors[i];
                        c.a = alpha;
                        mat.SetColor("_Color", c);
                    }
                    if (mat.HasProperty("_OutlineColor"))
                    {
                        Color c = outlineColors[i];
                        c.a = alpha;
                        mat.SetColor("_OutlineColor", c);
                    }
                }
                // Yields one frame so that Time.deltaTime advances elapsedOut.
                yield return null;
            }

            // 念のため最終値は明示的に透明
            for (int i = 0; i < materials.Count; ++i)
            {
                var mat = materials[i];
                if (mat.HasProperty("_Color"))
                {
                    Color c = mainColors[i];
                    c.a = fadeOutTargetAlpha;
                    mat.SetColor("_Color", c);
                }
                if (mat.HasProperty("_OutlineColor"))
                {
                    Color c = outlineColors[i];
                    c.a = fadeOutTargetAlpha;
                    mat.SetColor("_OutlineColor", c);
                }
            }

            // 透明状態ディレイ後指定イベント発火
            if (delayAfterFadeOut > 0f)
                yield return new WaitForSeconds(delayAfterFadeOut);

            // Fires once per cycle, so with loop on the event repeats every time the group goes
            // transparent.
            if (preset.onTransparentDelayEvent != null)
                preset.onTransparentDelayEvent.Invoke();

            if (enableDebugLog) Debug.Log("[LilToonAlphaFadeGroupController] 透明維持→UnityEvent発火");

            // 発火後も一定時間透明維持
            if (transparentWaitDuration > 0f)
                yield return new WaitForSeconds(transparentWaitDuration);

            // フェードイン
            float elapsedIn = 0f;
            // Mirrors the fade-out, with from and to swapped.
            while (elapsedIn < fadeInDuration)
            {
                elapsedIn += Time.deltaTime;
                float t = Mathf.Clamp01(elapsedIn / fadeInDuration);
                float alpha = Mathf.SmoothStep(fadeOutTargetAlpha, fadeInTargetAlpha, t);
                for (int i = 0; i < materials.Count; ++i)
                {
                    var mat = materials[i];
                    if (mat.HasProperty("_Color"))
                    {
                        Color c = mainColors[i];
                        c.a = alpha;
                        mat.SetColor("_Color", c);
                    }
                    if (mat.HasProperty("_OutlineColor"))
                    {
                        Color c = outlineColors[i];
                        c.a = alpha;
                        mat.SetColor("_OutlineColor", c);
                    }
                }
                yield return null;
            }

            // 明示的に指定アルファに戻す
            for (int i = 0; i < materials.Count; ++i)
            {
                var mat = materials[i];
                if (mat.HasProperty("_Color"))
                {
                    Color c = mainColors[i];
                    c.a = fadeInTargetAlpha;
                    mat.SetColor("_Color", c);
                }
                if (mat.HasProperty("_OutlineColor"))
                {
                    Color c = outlineColors[i];
                    c.a = fadeInTargetAlpha;
                    mat.SetColor("_OutlineColor", c);
                }
            }

            // フェードイン直後にアルファマスクを復元
            RestoreAlphaMasks();

            if (enableDebugLog) Debug.Log("[LilToonAlphaFadeGroupController] フェードイン完了＆アルファマスク復元");

            // 不透明状態のまま指定時間待機
            if (waitBeforeFadeOutAgain > 0f)
                yield return new WaitForSeconds(waitBeforeFadeOutAgain);

        } while (loop);

        // Reached only when loop is false. A looping run keeps isFading true until
        // StopAlphaFadeGroup.
        isFading = false;
    }

    /// <summary>
    /// アルファマスクプロパティを退避して、ゼロまたは無しにして透明化可能とする
    /// </summary>
    private void BackupAndDisableAlphaMasks()
    {
        // One backup set is kept per material. A fresh call throws away anything an earlier pass
        // had not restored.
        alphaMaskBackup.Clear();
        // Every listed material is checked against each of the three mask property names.
        foreach (var mat in materials)
        {
            foreach (var prop in alphaMaskProps)
            {
                if (mat.HasProperty(prop))
                {
                    // Textureかfloat、どちらでもOKなようにObject型で退避
                    // Texture
                    try
                    {
                        // A texture is tried first. When it is null, the code falls through to the
                        // float attempt for the same property.
                        var tex = mat.GetTexture(prop);
                        if (tex != null)
                        {
                            // Each mask property's value is kept separately per material.
                            SaveAlphaMask(mat, prop, tex);
                            // Clearing the texture turns that mask off until RestoreAlphaMasks
                            // puts it back.
                            mat.SetTexture(prop, null);
                            if (enableDebugLog) Debug.Log($"[LilToonAlphaFadeGroupController] アルファマスク(Texture)一時解除: {prop}");
                            // Skips the float branch, so a texture property is never also saved as
                            // a float.
                            continue;
                        }
                    }
                    catch { }

                    // float等
                    try
                    {
                        // The float value is saved and then set to 0. Any exception is swallowed,
                        // which leaves that property unsaved and unchanged.
                        var val = mat.GetFloat(prop);
                        SaveAlphaMask(mat, prop, val);
                        mat.SetFloat(prop, 0f);
                        if (enableDebugLog) Debug.Log($"[LilToonAlphaFadeGroupController] アルファマスク(float)一時解除: {prop}");
                    }
                    catch { }
                }
            }
        }
    }

    /// <summary>
    /// Creates the inner map for a material on first use. A second save of the same property
    /// replaces the earlier value.
    /// </summary>
    private void SaveAlphaMask(Material mat, string prop, object value)
    {
        if (!alphaMaskBackup.TryGetValue(mat, out var values))
            alphaMaskBackup[mat] = values = new Dictionary<string, object>();
        values[prop] = value;
    }

    /// <summary>
    /// アルファマスクを退避値（Texture/float等）に復元
    /// </summary>
    private void RestoreAlphaMasks()
    {
        foreach (var mat in materials)
        {
            // Only materials still in the list and holding a backup are restored.
            if (alphaMaskBackup.TryGetValue(mat, out var values))
            {
                foreach (var prop in alphaMaskProps)
                {
                    if (mat.HasProperty(prop) && values.TryGetValue(prop, out var backup))
                    {
                        // Each mask property gets back its own saved value. A texture backup goes
                        // through SetTexture, a float through SetFloat.
                        if (backup is Texture tex)
                        {
                            mat.SetTexture(prop, tex);
                            if (enableDebugLog) Debug.Log($"[LilToonAlphaFadeGroupController] アルファマスク(Texture)復元: {prop}");
                        }
                        else if (backup is float valf)
                        {
                            mat.SetFloat(prop, valf);
                            if (enableDebugLog) Debug.Log($"[LilToonAlphaFadeGroupController] アルファマスク(float)復元: {prop}");
                        }
                    }
                }
            }
        }
        // Clearing makes a second restore, such as StopAlphaFadeGroup after a finished run, do
        // nothing.
        alphaMaskBackup.Clear();
    }
}
