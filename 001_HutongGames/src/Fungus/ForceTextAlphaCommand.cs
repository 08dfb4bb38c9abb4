/*
 * Keeps a chosen TextMeshPro or legacy UI Text at full opacity while a Fungus command runs.
 * OnEnter picks the target and forces alpha to 1 once. If forceEveryFrame is set, OnEnter never
 * calls Continue, so the command stays executing and Update reapplies the alpha each frame until
 * OnStopExecuting clears isRunning. Otherwise the command continues right after that single write.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Fungus;

namespace Fungus
{
    [CommandInfo("UI",
                 "Force Text Alpha",
                 "指定したText / TMP_TextのカラーAlphaを100%に強制します。\n他スクリプトやフェード処理の影響を毎フレーム上書きします。")]
    [AddComponentMenu("")]
    public class ForceTextAlphaCommand : Command
    {
        [Header("■ 対象（どちらか一方を指定）")]
        [SerializeField] private TMP_Text targetTMPText;
        [SerializeField] private Text targetLegacyText;

        [Header("■ 設定")]
        [Tooltip("trueの場合、このコマンド実行中は毎フレームAlphaを上書きします")]
        [SerializeField] private bool forceEveryFrame = true;

        [Header("■ デバッグ")]
        [SerializeField] private bool enableDebugLog = false;

        /// <summary>
        /// Shared by ForceAlpha and GetSummary. It is only assigned in OnEnter, where the TMP field
        /// wins when both text fields are set because it is checked first.
        /// </summary>
        private MaskableGraphic targetGraphic;
        /// <summary>
        /// Gates Update. It is true only from an OnEnter with forceEveryFrame set until
        /// OnStopExecuting.
        /// </summary>
        private bool isRunning;

        public override void OnEnter()
        {
            if (targetTMPText != null)
            {
                targetGraphic = targetTMPText;
            }
            else if (targetLegacyText != null)
            {
                targetGraphic = targetLegacyText;
            }
            else
            {
                // With no target, this warning only appears when enableDebugLog is on, and the
                // block moves on at once.
                LogW("[ForceTextAlphaCommand] Target Text is not assigned.");
                Continue();
                return;
            }

            isRunning = true;

            // 1回は即強制
            ForceAlpha();

            if (!forceEveryFrame)
            {
                isRunning = false;
                Continue();
                return;
            }
        }

        /// <summary>
        /// Unity calls this every frame while the component is enabled, so the isRunning flag is
        /// what keeps it idle outside the command's run.
        /// </summary>
        void Update()
        {
            if (!isRunning) return;
            ForceAlpha();
        }

        public override void OnStopExecuting()
        {
            isRunning = false;
            // 明示的に0にするコマンドを実行していない限り、
            // 他の演出を邪魔しないためにここでリセットなどはしない
        }

        private void ForceAlpha()
        {
            if (targetGraphic == null) return;

            Color c = targetGraphic.color;

            // すでに 1f なら無駄な設定を行わない
            if (c.a < 1f)
            {
                // Only the alpha changes; the text's RGB is kept. The log therefore fires only on
                // frames where something had lowered the alpha.
                c.a = 1f;
                targetGraphic.color = c;

                Log("[ForceTextAlphaCommand] Alpha forced to 1.0");
            }
        }

        private void Log(string msg)
        {
            if (!enableDebugLog) return;
            Debug.Log(msg);
        }

        private void LogW(string msg)
        {
            if (!enableDebugLog) return;
            Debug.LogWarning(msg);
        }

        public override string GetSummary()
        {
            // Before the first run targetGraphic is unset, so the editor summary reads No Target
            // even when a text field is assigned.
            if (targetGraphic == null)
                return "Force Text Alpha (No Target)";

            return $"Force Alpha 100% : {targetGraphic.name}";
        }

        public override Color GetButtonColor()
        {
            return new Color32(255, 200, 120, 255);
        }
    }
}
