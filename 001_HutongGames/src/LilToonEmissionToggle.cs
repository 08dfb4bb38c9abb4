/*
 * Switches emission on a set of lilToon materials by writing the _UseEmission float and the
 * _EMISSION keyword together. On its first successful enable, OnEnable copies each material's
 * original float and keyword into arrays indexed like targetMaterials, then applies
 * enableEmission. SetEmission, ToggleEmission and the On/Off shortcuts update enableEmission and
 * apply it again. RestoreOriginalStates writes the copied state back, and OnDisable can force
 * emission off. Changes are made on the referenced Material objects, so every renderer using the
 * same material shows them.
 */
using UnityEngine;

/// <summary>
/// lilToon（_UseEmission と _EMISSION キーワード運用）向け Emission トグル。
/// - マテリアルごとに _UseEmission の値と _EMISSION キーワードを退避/復帰できます（対象が非使用/非対応は自動スキップ）。
/// - RequireComponent を付けません（対象外オブジェクトへ自動付与しない）。
/// </summary>
[DisallowMultipleComponent]
public class LilToonEmissionToggle : MonoBehaviour
{
    [Header("対象マテリアル（複数可）")]
    public Material[] targetMaterials;

    [Header("Emissionを有効にするか（現在状態の保持用）")]
    public bool enableEmission = true;

    [Header("OnDisable時にEmissionを強制OFFする")]
    public bool turnOffOnDisable = false;

    [Header("デバッグログ出力")]
    public bool enableDebugLog = false;

    [Header("Play終了時に元の状態へ自動復元（Editor専用）")]
    public bool restoreOnExitPlayMode = true;

    // ===== lilToon 用定数 =====
    private const string KeywordEmission = "_EMISSION";
    private const string PropUseEmission = "_UseEmission"; // lilToon Emission ON/OFF

    // ===== キャッシュ（元状態）=====
    private bool _hasCache = false;
    /// <summary>
    /// _cachedUseEmission[i] and _cachedKeyword[i] hold the original state of targetMaterials[i]; a
    /// value of -1 in the float array marks a material without _UseEmission.
    /// </summary>
    private float[] _cachedUseEmission;
    private bool[] _cachedKeyword;

    private void Awake()
    {
        // Sizing the arrays early keeps them matched to targetMaterials before any caching or
        // restoring uses them.
        EnsureCacheArrays();
    }

    private void OnEnable()
    {
        // 最初の有効化時に元状態を退避（既に退避済みならスキップ）
        CacheOriginalStatesOnce();
        // Applying on every enable brings the materials back to enableEmission, which undoes a
        // forced OFF from OnDisable.
        ApplyEmission(enableEmission);
    }

    private void OnDisable()
    {
        if (turnOffOnDisable)
        {
            // Only turnOffOnDisable changes the materials on disable. enableEmission is left as it
            // is, so the next OnEnable turns emission back on if the flag is set.
            ApplyEmission(false);
        }
    }

    /// <summary>外部（Toggleイベント等）から明示的に切り替え</summary>
    public void SetEmission(bool enable)
    {
        enableEmission = enable;
        ApplyEmission(enableEmission);
    }

    /// <summary>UI ToggleButton の OnClick() に <see cref="ToggleEmission"/> を割り当て可能</summary>
    public void ToggleEmission()
    {
        // 現在状態を取得して反転
        var current = GetCurrentEmissionState();
        // The new state is the inverse of what the materials show now, not of the stored flag, so
        // changes made to the materials elsewhere are respected.
        enableEmission = !current;
        ApplyEmission(enableEmission);
        if (enableDebugLog) Debug.Log("[LilToonEmissionToggle] Toggle → " + (enableEmission ? "ON" : "OFF"), this);
    }

    public void SetEmissionOn() => SetEmission(true);
    public void SetEmissionOff() => SetEmission(false);

    // ===== 内部処理 =====
    private void ApplyEmission(bool enable)
    {
        if (targetMaterials == null) return;

        for (int i = 0; i < targetMaterials.Length; i++)
        {
            var mat = targetMaterials[i];
            if (mat == null) continue;

            // lilToon は _UseEmission と _EMISSION の両方が必要
            if (mat.HasProperty(PropUseEmission))
            {
                // A material without _UseEmission is left untouched, keyword included, and is only
                // logged.
                mat.SetFloat(PropUseEmission, enable ? 1f : 0f);

                if (enable) mat.EnableKeyword(KeywordEmission);
                else mat.DisableKeyword(KeywordEmission);

                if (enableDebugLog)
                    Debug.Log($"[LilToonEmissionToggle] '{mat.name}' Emission {(enable ? "ON" : "OFF")}", this);
            }
            else
            {
                if (enableDebugLog)
                    Debug.LogWarning($"[LilToonEmissionToggle] '{mat?.name}' に '_UseEmission' がありません。", this);
            }
        }
    }

    /// <summary>現在のマテリアル群の状態から「ON/OFF見なし値」を返す（_UseEmission > 0.5 または キーワード有効 な場合は ON）</summary>
    private bool GetCurrentEmissionState()
    {
        // With no materials, or a null first slot, the stored enableEmission flag is returned
        // instead.
        if (targetMaterials == null || targetMaterials.Length == 0) return enableEmission;

        // 先頭マテリアルを基準に判定（シェアマテの場合は全部同じ挙動になるはず）
        var mat = targetMaterials[0];
        if (mat == null) return enableEmission;

        bool usesUseEmission = false;
        if (mat.HasProperty(PropUseEmission))
        {
            // _UseEmission が 0.5 より大きければ有効扱い
            usesUseEmission = mat.GetFloat(PropUseEmission) > 0.5f;
        }

        // The keyword is read even when the property is missing, so a material with _EMISSION
        // enabled but no _UseEmission still counts as ON.
        bool keywordOn = mat.IsKeywordEnabled(KeywordEmission);
        // どちらか一方でも ON なら「ON相当」
        return (usesUseEmission || keywordOn);
    }

    // ===== 元状態（_UseEmission と _EMISSION キーワード）キャッシュ =====
    private void CacheOriginalStatesOnce()
    {
        // The copy is taken once per component lifetime, and later enables reuse it, so the
        // restore target stays the state seen before the first apply. A null targetMaterials
        // leaves _hasCache false, so the copy is tried again on the next enable.
        if (_hasCache) return;

        var mats = targetMaterials;
        EnsureCacheArrays();
        if (mats == null) return;

        for (int i = 0; i < mats.Length; i++)
        {
            _cachedUseEmission[i] = -1f; // -1 は「プロパティが無かった」
            _cachedKeyword[i] = false;

            var mat = mats[i];
            if (mat == null) continue;

            if (mat.HasProperty(PropUseEmission))
            {
                _cachedUseEmission[i] = mat.GetFloat(PropUseEmission);
            }

            _cachedKeyword[i] = mat.IsKeywordEnabled(KeywordEmission);
        }

        _hasCache = true;
        if (enableDebugLog) Debug.Log("[LilToonEmissionToggle] 元状態をキャッシュしました。", this);
    }

    /// <summary>キャッシュ済みの元状態へ復元</summary>
    public void RestoreOriginalStates()
    {
        // Without a cached copy there is nothing to restore, so the call does nothing.
        if (!_hasCache) return;

        var mats = targetMaterials;
        if (mats == null) return;

        for (int i = 0; i < mats.Length; i++)
        {
            var mat = mats[i];
            if (mat == null) continue;

            // _UseEmission を復元（プロパティが存在した場合のみ）
            if (_cachedUseEmission != null && i < _cachedUseEmission.Length)
            {
                // The bounds checks cover a targetMaterials array that grew after caching; the
                // extra slots keep their current state. A stored -1 means the material had no
                // _UseEmission, so the float is not written.
                float orig = _cachedUseEmission[i];
                if (orig >= 0f && mat.HasProperty(PropUseEmission))
                {
                    mat.SetFloat(PropUseEmission, orig);
                }
            }

            // _EMISSION キーワードを復元
            if (_cachedKeyword != null && i < _cachedKeyword.Length)
            {
                // The keyword is restored for every cached slot, including slots whose material
                // had no _UseEmission.
                bool kw = _cachedKeyword[i];
                if (kw) mat.EnableKeyword(KeywordEmission);
                else mat.DisableKeyword(KeywordEmission);
            }
        }

        if (enableDebugLog) Debug.Log("[LilToonEmissionToggle] 元状態へ復元しました。", this);
    }

    private void EnsureCacheArrays()
    {
        // A length mismatch reallocates an array with zeroed entries; a matching length keeps the
        // values already stored.
        int n = targetMaterials != null ? targetMaterials.Length : 0;
        if (_cachedUseEmission == null || _cachedUseEmission.Length != n)
            _cachedUseEmission = new float[n];
        if (_cachedKeyword == null || _cachedKeyword.Length != n)
            _cachedKeyword = new bool[n];
    }
}
