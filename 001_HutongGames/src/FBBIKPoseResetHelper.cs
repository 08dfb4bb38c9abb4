/*
 * Pauses a FinalIK full-body biped solver around a pose change and restarts it from the new pose.
 * Awake finds the IK component and an optional pin manager, looking on this object first and then
 * on its children. DisableIK switches the solver off and zeroes effector weights. ReEnableIK
 * re-initialises the solver from the current pose and switches it back on. The two calls are meant
 * to bracket the pose change, in that order.
 */
using UnityEngine;
using RootMotion.FinalIK;

/// <summary>
/// FBBIKを停止→ポーズリセット→有効化するヘルパー。
/// 完全メモリ内処理のため、物理AsteroidDestroyDetectorのCallStackには出ない。
///
/// 使い方（Stage4_slide_asteroid Scene用）:
///   mid-bc4 (up-bc4_0 の次アクション) 実行前に DisableIK() を呼ぶ
///   mid-bc4 完了後に ReEnableIK() を呼ぶ
///
/// PlayMakerからの呼び出し: CallMethod ActionでDisableIK/ReEnableIKを実行
/// </summary>
public class FBBIKPoseResetHelper : MonoBehaviour
{
    [Header("必須設定")]
    [Tooltip("対象のFullBodyBipedIK")]
    public FullBodyBipedIK fbbik;

    [Tooltip("エフェクターのリセットに使うPinManager（なければ空でOK）")]
    public FBMultiEffectorPinManager pinManager;

    [Header("デバッグ")]
    public bool enableLog = true;

    void Awake()
    {
        if (fbbik == null)
            fbbik = GetComponent<FullBodyBipedIK>();
        if (fbbik == null)
            fbbik = GetComponentInChildren<FullBodyBipedIK>();

        if (pinManager == null)
            pinManager = GetComponent<FBMultiEffectorPinManager>();
        if (pinManager == null)
            pinManager = GetComponentInChildren<FBMultiEffectorPinManager>();
    }

    /// <summary>
    /// FBBIKを停止し、エフェクターをクリアする。
    /// mid-bc4 の直前に呼ぶ。
    /// </summary>
    public void DisableIK()
    {
        if (fbbik == null) { LogWarn("fbbik が未設定です"); return; }

        // The component is disabled before the weights change, so the solver does not run on a
        // half-cleared set of effectors.
        fbbik.enabled = false;

        // エフェクターウェイトをゼロにしてカジリ残留を防ぐ
        if (pinManager != null)
        {
            pinManager.ResetAllEffectors();
            Log("DisableIK: FBBIK停止 + PinManager リセット完了");
        }
        else
        {
            // PinManagerがない場合は直接ゼロ化
            if (fbbik.solver.effectors != null)
            {
                // Without a pin manager, every effector's position and rotation weights are set to
                // zero directly.
                foreach (var effector in fbbik.solver.effectors)
                {
                    effector.positionWeight = 0f;
                    effector.rotationWeight = 0f;
                }
            }
            Log("DisableIK: FBBIK停止 + 全エフェクターウェイト=0 完了");
        }
    }

    /// <summary>
    /// FBBIKをソルバーリセット後に再有効化する。
    /// mid-bc4 完了後に呼ぶ（新しいポーズで初期化される）。
    /// </summary>
    public void ReEnableIK()
    {
        if (fbbik == null) { LogWarn("fbbik が未設定です"); return; }

        // ソルバーを現在のポーズで再初期化
        fbbik.solver.Initiate(fbbik.transform);
        fbbik.enabled = true;
        Log("ReEnableIK: FBBIK再起動完了（新しいポーズで初期化）");
    }

    void Log(string msg)
    {
        if (enableLog)
            Debug.Log($"<color=#00FF88>[FBBIKPoseResetHelper] {msg}</color>  Frame:{Time.frameCount}", this);
    }

    void LogWarn(string msg)
    {
        // Warnings are logged whatever enableLog is set to.
        Debug.LogWarning($"[FBBIKPoseResetHelper] ⚠ {msg}", this);
    }
}
