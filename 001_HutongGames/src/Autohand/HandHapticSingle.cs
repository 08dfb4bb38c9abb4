/*
 * Plays a single haptic pulse on the sibling Hand from a list of named presets, each holding a
 * strength and a duration. PlayHapticPreset checks isEnabled, the Hand and the index, then makes
 * one PlayHapticVibration call. PlayHapticPresetByName resolves a name to an index and reuses that
 * path. There are no coroutines and no state beyond the cached Hand, so each call is independent
 * and hands its pulse straight to Hand.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Autohand
{
    /// <summary>
    /// HandHapticLoopを単発振動専用に簡略化したスクリプト
    /// ループ制御やピンポン機能は削除し、プリセットを直接Playする
    /// </summary>
    [RequireComponent(typeof(Hand))]
    public class HandHapticSingle : MonoBehaviour
    {
        /// <summary>
        /// Gates both play methods; a disabled call returns silently unless debugMode is on.
        /// </summary>
        [Header("共通設定")]
        [Tooltip("機能全体の有効/無効")]
        public bool isEnabled = true;

        [Tooltip("デバッグログを出力するか")]
        public bool debugMode = false;

        /// <summary>
        /// The defaults are 0.05, 0.1 and 0.2 s pulses at strengths 0.2, 0.5 and 1, and
        /// PlayHapticPresetByName matches these names exactly.
        /// </summary>
        [Header("プリセット設定")]
        [Tooltip("弱・中・強などのプリセット")]
        public List<HapticPreset> presets = new List<HapticPreset>
        {
            new HapticPreset("Weak",   0.2f, 0.05f),
            new HapticPreset("Medium", 0.5f, 0.1f),
            new HapticPreset("Strong", 1f,   0.2f)
        };

        /// <summary>
        /// Awake replaces a null value with an empty event, so listeners can be added to it safely.
        /// </summary>
        [Header("UnityEvent: プリセット指定で呼び出し")]
        public UnityEventInt onPlayPreset;

        [Header("UnityEvent: プリセット名指定で呼び出し")]
        public UnityEventString onPlayPresetByName;

        private Hand hand;

        /// <summary>
        /// RequireComponent normally provides the Hand; the play methods still check for null and
        /// warn when it is missing.
        /// </summary>
        private void Awake()
        {
            hand = GetComponent<Hand>();
            if (hand == null)
            {
                Debug.LogError("[HandHapticSingle] Handコンポーネントが見つかりません。");
            }

            if (onPlayPreset == null) onPlayPreset = new UnityEventInt();
            if (onPlayPresetByName == null) onPlayPresetByName = new UnityEventString();
        }

        /// <summary>
        /// 指定プリセットインデックスの単発振動を再生
        /// </summary>
        public void PlayHapticPreset(int index)
        {
            // Checks run in order: disabled, then missing Hand, then null list or out-of-range
            // index. Any failure returns without vibrating.
            if (!isEnabled)
            {
                if (debugMode) Debug.Log("[HandHapticSingle] 機能が無効化されています。");
                return;
            }
            if (hand == null)
            {
                Debug.LogWarning("[HandHapticSingle] Handコンポーネントが設定されていません。");
                return;
            }
            if (presets == null || index < 0 || index >= presets.Count)
            {
                Debug.LogWarning($"[HandHapticSingle] 無効なプリセットインデックス: {index}");
                return;
            }

            // p is a struct copy. Its values pass straight to Hand without clamping, because Range
            // and Min only limit the inspector. Example: index 1 with the defaults calls
            // PlayHapticVibration(0.1, 0.5).
            var p = presets[index];
            hand.PlayHapticVibration(p.duration, p.strength);

            if (debugMode)
            {
                Debug.Log($"[HandHapticSingle] PlayPreset: {p.name} (dur={p.duration}, str={p.strength})");
            }
        }

        /// <summary>
        /// プリセット名を指定して単発振動を再生
        /// </summary>
        public void PlayHapticPresetByName(string presetName)
        {
            if (!isEnabled)
            {
                if (debugMode) Debug.Log("[HandHapticSingle] 機能が無効化されています（ByName）。");
                return;
            }
            if (hand == null)
            {
                Debug.LogWarning("[HandHapticSingle] Handコンポーネントが設定されていません。");
                return;
            }
            if (presets == null)
            {
                Debug.LogWarning("[HandHapticSingle] プリセットリストが未設定です。");
                return;
            }

            // The == comparison is ordinal and case-sensitive, and the first match wins, so a
            // later duplicate name is never played by name.
            for (int i = 0; i < presets.Count; i++)
            {
                if (presets[i].name == presetName)
                {
                    // PlayHapticPreset checks everything again before playing.
                    PlayHapticPreset(i);
                    if (debugMode)
                    {
                        Debug.Log($"[HandHapticSingle] PlayHapticPresetByName: {presetName} (Index:{i})");
                    }
                    return;
                }
            }

            // An unknown name makes no vibration and logs only when debugMode is on.
            if (debugMode) Debug.LogWarning("[HandHapticSingle] 指定プリセット名が見つかりません: " + presetName);
        }

        // ==========================================
        // デバッグ用：インスペクターで右クリックして実行可能
        // ==========================================
        [ContextMenu("▶ Debug: Play Preset 0")]
        private void DebugPlay0() => PlayHapticPreset(0);

        /// <summary>
        /// Index entries assume at least three presets; with fewer, they only log the index
        /// warning.
        /// </summary>
        [ContextMenu("▶ Debug: Play Preset 1")]
        private void DebugPlay1() => PlayHapticPreset(1);

        [ContextMenu("▶ Debug: Play Preset 2")]
        private void DebugPlay2() => PlayHapticPreset(2);

        /// <summary>
        /// Name entries match the default names; after presets are renamed they do nothing.
        /// </summary>
        [ContextMenu("▶ Debug: Play 'Weak'")]
        private void DebugPlayWeak() => PlayHapticPresetByName("Weak");

        [ContextMenu("▶ Debug: Play 'Medium'")]
        private void DebugPlayMedium() => PlayHapticPresetByName("Medium");

        [ContextMenu("▶ Debug: Play 'Strong'")]
        private void DebugPlayStrong() => PlayHapticPresetByName("Strong");

        /// <summary>
        /// 単発振動用の構造体
        /// </summary>
        [System.Serializable]
        public struct HapticPreset
        {
            public string name;
            [Range(0f, 1f)]
            public float strength;
            [Min(0f)]
            public float duration;

            public HapticPreset(string name, float strength, float duration)
            {
                this.name = name;
                this.strength = strength;
                this.duration = duration;
            }
        }

        /// <summary>
        /// UnityEvent用 int 専用
        /// </summary>
        [System.Serializable]
        public class UnityEventInt : UnityEvent<int> { }

        /// <summary>
        /// UnityEvent用 string 専用
        /// </summary>
        [System.Serializable]
        public class UnityEventString : UnityEvent<string> { }
    }
}
