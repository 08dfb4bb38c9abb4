/*
 * Resets an Autohand hand whose types and methods are found by name at run time through
 * reflection. Awake finds the HandAnimator and Hand types and caches both components from the
 * assigned object. ForceResetAndReconstruct then calls their methods by name, toggles both
 * components off and on, re-runs Start and forces a release.
 */
using System;
using System.Reflection;
using UnityEngine;

public class VRHandAnimatorLinker : MonoBehaviour
{
    [Header("AutoHand Target")]
    [SerializeField]
    [Tooltip("HandおよびHandAnimatorがアタッチされているGameObject")]
    private GameObject handAnimatorObject;

    private MonoBehaviour _handAnimatorComponent;
    private MonoBehaviour _handComponent;

    private void Awake()
    {
        if (handAnimatorObject == null)
        {
            Debug.LogError($"[{name}] handAnimatorObject is not assigned.", this);
            enabled = false;
            return;
        }

        CacheComponents();
    }

    private void CacheComponents()
    {
        // The assembly-qualified name is tried first, then the bare name, which Type.GetType
        // resolves only in the calling assembly or mscorlib.
        var animatorType = Type.GetType("Autohand.HandAnimator, Autohand") ?? Type.GetType("Autohand.HandAnimator");
        var handType = Type.GetType("Autohand.Hand, Autohand") ?? Type.GetType("Autohand.Hand");

        if (animatorType == null || handType == null)
        {
            Debug.LogError($"[{name}] AutoHand Classes not found.", this);
            enabled = false;
            return;
        }

        if (!handAnimatorObject.TryGetComponent(animatorType, out var animComponent) ||
            !handAnimatorObject.TryGetComponent(handType, out var hComponent))
        {
            Debug.LogError($"[{name}] AutoHand components missing on target.", this);
            enabled = false;
            return;
        }

        // These casts give null for a component that is not a MonoBehaviour, and the null check in
        // ForceResetAndReconstruct then skips the reset.
        _handAnimatorComponent = animComponent as MonoBehaviour;
        _handComponent = hComponent as MonoBehaviour;
    }

    /// <summary>
    /// ポーズ領域とブレンド状態をリセットし、Hand / HandAnimator を無効化→再有効化して再初期化し、掴んでいる物を強制的に離す。
    /// </summary>
    public void ForceResetAndReconstruct()
    {
        if (!enabled || _handAnimatorComponent == null || _handComponent == null) return;

        try
        {
            // 1. ポーズ領域をクリアし、アニメーションのブレンド状態を完全リセット（CancelPoseを即時デフォルトで実行）
            InvokeMethod(_handAnimatorComponent, "ClearPoseArea");
            InvokeMethod(_handAnimatorComponent, "CancelPose", new object[] { 0f });

            // 2. コンポーネントの完全なライフサイクル再構築（OnDisable -> OnEnable）を強制トリガーする
            _handComponent.enabled = false;
            _handAnimatorComponent.enabled = false;

            // OnDisable / OnEnable の反映
            _handAnimatorComponent.enabled = true;
            _handComponent.enabled = true;

            // HandAnimatorのジョイント初期数値再取得と標準ポーズロジックの再確保
            InvokeMethod(_handAnimatorComponent, "Start");

            // 掴んでいる物を強制的に離す
            InvokeMethod(_handComponent, "ForceRelease");
        }
        catch (Exception e)
        {
            Debug.LogError($"[{name}] Error during forced hand recovery: " + e.Message);
        }
    }

    private void InvokeMethod(MonoBehaviour target, string methodName, object[] parameters = null)
    {
        // A missing method makes this call do nothing; an overloaded name makes GetMethod throw,
        // and the caller's try block catches that.
        var methodInfo = target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        methodInfo?.Invoke(target, parameters);
    }
}
