/*
 * Builds one multi-section Debug.Log report with the FBBIK solver weights and effectors, the
 * Animator's layer-0 state and the hips bone rotation. It flags hips pitch or roll beyond the
 * configured limits. Awake fills missing references from this object, its children or the FBBIK
 * object. Reports come from public marker methods (immediately), LogDelayed (after a wait) or an
 * optional fixed-interval coroutine started in Start. All reports share _lastHipsRot, so the
 * reported change is measured from the previous report, whatever triggered it.
 */
using System.Collections;
using System.Text;
using RootMotion.FinalIK;
using UnityEngine;

/// <summary>
/// ポーズ切り替え時のIK状態と腰ボーンの回転を監視・記録するデバッグスクリプト。
/// </summary>
public class IKStateLogger : MonoBehaviour
{
    /// <summary>
    /// Auto-filled in Awake when left empty; a report still prints the Animator section if this
    /// stays null.
    /// </summary>
    [Header("監視対象")]
    [Tooltip("FullBodyBipedIKコンポーネント（Shinanoアバターにアタッチされているもの）")]
    public FullBodyBipedIK fbbik;

    [Tooltip("Animatorコンポーネント（腰の回転を取得するために必要）")]
    public Animator targetAnimator;

    /// <summary>
    /// Read only in Start, so changing it later does not start or stop the periodic loop.
    /// </summary>
    [Header("定期監視設定")]
    [Tooltip("チェックを入れると、一定間隔で自動的にIKと腰の回転をログに出力する")]
    public bool enablePeriodicLog = false;

    /// <summary>
    /// Read again before every wait, so a change takes effect on the next interval.
    /// </summary>
    [Tooltip("定期ログの間隔（秒）")]
    public float periodicInterval = 0.5f;

    /// <summary>
    /// Compared against the absolute normalized angle, so 20 flags anything outside -20 to 20
    /// degrees.
    /// </summary>
    [Header("腰の異常検出")]
    [Tooltip("腰のX軸回転がこの値を超えたら警告を出す（曲がりの検出）")]
    public float hipsXRotAnomalyThreshold = 20f;

    [Tooltip("腰のZ軸回転がこの値を超えたら警告を出す（横への傾き検出）")]
    public float hipsZRotAnomalyThreshold = 20f;

    /// <summary>
    /// Holds the hips world rotation from the last report that found a hips bone. The initialized
    /// flag suppresses the change line on the first such report.
    /// </summary>
    private Quaternion _lastHipsRot = Quaternion.identity;
    private bool _lastHipsRotInitialized = false;
    private Coroutine _periodicRoutine;

    // ============================================================
    //  初期化
    // ============================================================
    private void Awake()
    {
        // fbbikが未設定なら自動取得を試みる
        if (fbbik == null)
        {
            // The lookup tries this object first, then descendants; the second call runs only if
            // the first finds nothing.
            fbbik = GetComponent<FullBodyBipedIK>();
        }

        if (fbbik == null)
        {
            fbbik = GetComponentInChildren<FullBodyBipedIK>();
        }

        // targetAnimatorが未設定なら自動取得を試みる
        if (targetAnimator == null && fbbik != null)
        {
            // The Animator is looked up next to the FBBIK, then under it, since the solver and the
            // humanoid rig usually share a hierarchy.
            targetAnimator = fbbik.GetComponent<Animator>();

            if (targetAnimator == null)
            {
                targetAnimator = fbbik.GetComponentInChildren<Animator>();
            }
        }

        // This last fallback also runs when no FBBIK was found, so the hips section can still work
        // without one.
        if (targetAnimator == null)
        {
            targetAnimator = GetComponent<Animator>();
        }
    }

    private void Start()
    {
        Debug.Log(
            "<color=#00FFFF><b>[IKStateLogger] 初期化完了</b></color>\n"
            + "fbbik: " + (fbbik != null ? fbbik.name : "未設定（ログが不完全になります）") + "\n"
            + "Animator: " + (targetAnimator != null ? targetAnimator.name : "未設定（腰の回転ログが出ません）") + "\n"
            + "定期ログ: " + (enablePeriodicLog ? periodicInterval + "秒間隔で有効" : "無効"),
            this
        );

        // The handle is stored only for the periodic loop; delayed logs are not tracked.
        if (enablePeriodicLog)
        {
            _periodicRoutine = StartCoroutine(PeriodicLogRoutine());
        }
    }

    private void OnDestroy()
    {
        // Only the periodic loop is stopped here.
        if (_periodicRoutine != null)
        {
            StopCoroutine(_periodicRoutine);
        }
    }

    // ============================================================
    //  外部から呼ぶマーカーメソッド
    // ============================================================

    /// <summary>汎用マーカーログ（Unity Event / Inspectorから）</summary>
    public void MarkEvent()
    {
        // Uses a default label; like every caller in this class, it runs the hips range check.
        MarkEvent("Event");
    }

    public void MarkEvent(string label)
    {
        LogFullState(label, isWarningCheck: true);
    }

    /// <summary>ポーズ切り替えの「直前」に呼ぶ</summary>
    public void LogBeforePoseChange()
    {
        MarkEvent("【ポーズ切り替え 直前】");
    }

    /// <summary>ポーズ切り替えの「直後（同フレーム）」に呼ぶ</summary>
    public void LogAfterPoseChange()
    {
        MarkEvent("【ポーズ切り替え 直後】");
    }

    /// <summary>指定秒数後にログを取る（FinalIKの非同期処理・LastPoseIK上書きのタイミング確認用）</summary>
    public void LogDelayed(float delaySeconds)
    {
        // Each call starts its own coroutine, so overlapping calls each produce a report. For
        // example, 0.5 gives the label "【0.50秒後ログ】".
        StartCoroutine(DelayedLog("【" + delaySeconds.ToString("F2") + "秒後ログ】", delaySeconds));
    }

    // ============================================================
    //  メインのログ出力
    // ============================================================
    private void LogFullState(string label, bool isWarningCheck)
    {
        // Frame count and time are captured at the moment of logging, which lets before, after and
        // delayed reports be matched up.
        var sb = new System.Text.StringBuilder();
        sb.AppendLine($"<color=#00FFFF><b>[IKStateLogger] ===== {label} =====</b></color>");
        sb.AppendLine($"Frame: {Time.frameCount} | Time: {Time.time:F3}s");

        // --- FBBIK ---
        if (fbbik != null)
        {
            sb.AppendLine("<color=#FFFF00>[ FBBIK ]</color>");
            sb.AppendLine($"  enabled: {fbbik.enabled}");
            sb.AppendLine($"  GlobalWeight (IKPositionWeight): {fbbik.solver.IKPositionWeight:F3}");

            // 全エフェクターのウェイトを列挙
            if (fbbik.solver.effectors != null)
            {
                bool anyActive = false;
                foreach (var eff in fbbik.solver.effectors)
                {
                    // An effector is listed if either weight is above 0.001 or it has a target.
                    // For example, posW 0 and rotW 0 with a target assigned is still listed.
                    if (eff.positionWeight > 0.001f || eff.rotationWeight > 0.001f || eff.target != null)
                    {
                        if (!anyActive)
                        {
                            sb.AppendLine("  エフェクター:");
                            anyActive = true;
                        }
                        string boneName = eff.bone != null ? eff.bone.name : "?";
                        string targetName = eff.target != null ? eff.target.name : "null";
                        sb.AppendLine($"    [{boneName}] posW={eff.positionWeight:F3} rotW={eff.rotationWeight:F3} target={targetName}");
                    }
                }
                // This line appears only when no effector passed the filter, which also means none
                // had a target.
                if (!anyActive)
                {
                    sb.AppendLine("  エフェクター: （ウェイトがすべて0）");
                }
            }
        }
        else
        {
            sb.AppendLine("<color=#FF4444>[IKStateLogger] fbbik が未設定です！</color>");
        }

        // --- 腰ボーンの回転 ---
        if (targetAnimator != null)
        {
            sb.AppendLine("<color=#FFFF00>[ Animator / 腰 ]</color>");

            // A missing controller is highlighted because the rig then has no animation driving
            // its pose.
            if (targetAnimator.runtimeAnimatorController != null)
            {
                sb.AppendLine("  Controller: " + targetAnimator.runtimeAnimatorController.name);
            }
            else
            {
                sb.AppendLine("  Controller: <color=#FF4444>NULL</color> ← Tポーズ状態になっている可能性大！");
            }

            // 遷移中かどうか
            bool inTransition = targetAnimator.IsInTransition(0);
            // Only layer 0 is inspected. States are shown by short name hash, not by name.
            var currentState = targetAnimator.GetCurrentAnimatorStateInfo(0);
            sb.AppendLine($"  CurrentState hash: {currentState.shortNameHash} | NormalizedTime: {currentState.normalizedTime:F3}");
            sb.AppendLine($"  IsInTransition(L0): {inTransition}");

            // Next-state and transition info are read only during a transition, when they describe
            // the blend in progress.
            if (inTransition)
            {
                var nextState = targetAnimator.GetNextAnimatorStateInfo(0);
                var transInfo = targetAnimator.GetAnimatorTransitionInfo(0);
                sb.AppendLine($"  <color=#FF8800>  ⚠ まだ遷移中！ NextState={nextState.shortNameHash} TransNormTime={transInfo.normalizedTime:F3}</color>");
            }

            // Hipsボーンの回転
            var hipsBone = targetAnimator.GetBoneTransform(HumanBodyBones.Hips);
            // The Unity object truth test fails for a null bone, which GetBoneTransform returns on
            // non-humanoid rigs.
            if (hipsBone)
            {
                // Raw Euler angles are in the 0–360 range, so a small backward tilt reads as about
                // 350. Normalizing turns that into -10, which is what the thresholds compare.
                Vector3 worldEuler = hipsBone.eulerAngles;
                Quaternion worldRot = hipsBone.rotation;

                // 角度を -180〜180 に正規化して表示
                float normX = NormalizeAngle(worldEuler.x);
                float normY = NormalizeAngle(worldEuler.y);
                float normZ = NormalizeAngle(worldEuler.z);

                sb.AppendLine($"  Hips Position: {hipsBone.position:F3}");
                sb.AppendLine($"  Hips WorldRot (Euler raw): ({worldEuler.x:F1}, {worldEuler.y:F1}, {worldEuler.z:F1})");
                sb.AppendLine($"  Hips WorldRot (正規化 -180〜180): X={normX:F1}°, Y={normY:F1}°, Z={normZ:F1}°");

                // 前回ログからの回転変化量（生のQuaternion差分）
                if (_lastHipsRotInitialized)
                {
                    float angleDiff = Quaternion.Angle(_lastHipsRot, worldRot);
                    // Color bands: above 30 degrees red, above 10 orange, otherwise green. For
                    // example, 15 degrees shows orange.
                    string color = angleDiff > 30f ? "#FF4444" : (angleDiff > 10f ? "#FF8800" : "#00FF88");
                    sb.AppendLine($"  Hips 前回からの変化量: <color={color}>{angleDiff:F1}°</color>");
                }
                // The rotation is stored even when no warning check runs, so the next report's
                // change is always measured from this one.
                _lastHipsRot = worldRot;
                _lastHipsRotInitialized = true;

                // 異常検出
                if (isWarningCheck)
                {
                    bool hasWarning = false;

                    // Only X and Z are checked; Y (facing direction) can take any value.
                    if (Mathf.Abs(normX) > hipsXRotAnomalyThreshold)
                    {
                        sb.AppendLine($"  <color=#FF4444>⚠ 腰X回転が異常値！ X={normX:F1}° (閾値:{hipsXRotAnomalyThreshold}°)</color>");
                        hasWarning = true;
                    }
                    if (Mathf.Abs(normZ) > hipsZRotAnomalyThreshold)
                    {
                        sb.AppendLine($"  <color=#FF4444>⚠ 腰Z回転が異常値！ Z={normZ:F1}° (閾値:{hipsZRotAnomalyThreshold}°)</color>");
                        hasWarning = true;
                    }

                    if (!hasWarning)
                    {
                        sb.AppendLine("  <color=#00FF88>✓ 腰の回転は正常範囲内</color>");
                    }
                }
            }
            else
            {
                sb.AppendLine("  Hips ボーンが見つかりません（Humanoidアバターではない？）");
            }
        }
        else
        {
            sb.AppendLine("<color=#FF8800>[IKStateLogger] targetAnimator が未設定です（腰の情報が取れません）</color>");
        }

        sb.AppendLine($"<color=#00FFFF>===== /{label} =====</color>");

        Debug.Log(sb.ToString(), this);
    }

    // ============================================================
    //  コルーチン
    // ============================================================
    private IEnumerator DelayedLog(string label, float delay)
    {
        // The state is read after the wait, not when LogDelayed was called.
        yield return new WaitForSeconds(delay);
        LogFullState(label, isWarningCheck: true);
    }

    private IEnumerator PeriodicLogRoutine()
    {
        while (true)
        {
            // The loop runs until the component is destroyed, waiting first so the first periodic
            // report comes one interval after Start.
            yield return new WaitForSeconds(periodicInterval);
            LogFullState("定期監視", isWarningCheck: true);
        }
    }

    // ============================================================
    //  ユーティリティ
    // ============================================================
    private static float NormalizeAngle(float angle)
    {
        // C# % keeps the sign, so the result is in (-360, 360) before folding. For example, 190
        // becomes -170 and -370 becomes -10, while exactly 180 stays 180.
        angle %= 360f;
        if (angle > 180f) angle -= 360f;
        if (angle < -180f) angle += 360f;
        return angle;
    }
}
