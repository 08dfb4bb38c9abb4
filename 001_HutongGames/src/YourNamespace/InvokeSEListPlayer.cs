/*
 * Fungus command that tells a SEListPlayer to play a sound request, fade out, or stop at once, as
 * chosen by an enum. Stop actions and undelayed plays continue immediately. A play with a positive
 * delay runs PlayRoutine, which waits, plays and then continues, so the block pauses for the
 * delay. With no target the command just continues.
 */
using Fungus;
using UnityEngine;

namespace YourNamespace  // 任意で変更
{
    /// <summary>
    /// SEListPlayer を使って SE を再生、フェード停止、即時停止する Fungus Command。
    /// </summary>
    [CommandInfo("Audio", "Invoke SEListPlayer",
                 "SEListPlayerで音を鳴らします。再生、フェード停止、即時停止が可能です。")]
    public class InvokeSEListPlayer : Command
    {
        public enum ActionType
        {
            Play,
            FadeOutAndStop,
            ForceStop
        }

        [Header("■ Target")]
        [SerializeField] private SEListPlayer targetPlayer;

        [Header("■ Action")]
        [SerializeField] private ActionType action = ActionType.Play;

        // Play 用
        [SerializeField]
        private SEPlayRequest request = new SEPlayRequest("", 1.0f, true);
        [Header("■ Settings (For Play)")]
        [SerializeField] private float delaySeconds = 0f;

        // FadeOutAndStop 用
        [Header("■ Settings (For Fade)")]
        [SerializeField] private float fadeDuration = 0.5f;

        // キャッシュ用フィールド
        private float _lastPreDelay = -1f;
        /// <summary>
        /// Paired with _lastPreDelay, whose starting value of -1 never matches a positive delay, so
        /// the first delayed play always builds this object.
        /// </summary>
        private WaitForSeconds _cachedPreDelay;

        public override void OnEnter()
        {
            if (targetPlayer == null)
            {
                Continue();
                return;
            }

            switch (action)
            {
                case ActionType.Play:
                    // Returns without Continue; PlayRoutine calls it after the wait.
                    if (delaySeconds > 0f)
                    {
                        StartCoroutine(PlayRoutine());
                        return;
                    }
                    targetPlayer.PlayWithRequest(request);
                    Continue();
                    break;

                case ActionType.FadeOutAndStop:
                    targetPlayer.FadeOutAndStop(fadeDuration);
                    Continue();
                    break;

                case ActionType.ForceStop:
                    targetPlayer.ForceStop();
                    Continue();
                    break;
            }
        }

        private System.Collections.IEnumerator PlayRoutine()
        {
            // 再生直前に delaySeconds が変わっていた場合のみ再生成
            if (!Mathf.Approximately(delaySeconds, _lastPreDelay))
            {
                // Example: two runs with a 0.5 s delay build one WaitForSeconds; changing the
                // delay to 1.0 builds a new one.
                _cachedPreDelay = new WaitForSeconds(delaySeconds);
                _lastPreDelay = delaySeconds;
            }

            yield return _cachedPreDelay;
            targetPlayer.PlayWithRequest(request);
            Continue();
        }

        public override string GetSummary()
        {
            if (targetPlayer == null)
                return "Error: TargetPlayer未設定";

            if (action == ActionType.FadeOutAndStop)
                return $"FadeOut ({fadeDuration}s)";

            if (action == ActionType.ForceStop)
                return "Force Stop";

            // Requestの内容に応じて表示を変える場合
            string volStr = request.useDefaultVolume ? "DefaultVol" : $"Vol:{request.volume}";
            // The play summary shows the request key with DefaultVol or the set volume.
            return $"{request.key} ({volStr})";
        }

        public override Color GetButtonColor()
        {
            return new Color32(140, 180, 255, 255);
        }
    }
}
