/*
 * Ties an NPC hand rigidbody to the rigidbody of a grabbing Autohand hand with a
 * ConfigurableJoint, whose springs pull the NPC hand toward the VR hand in position and rotation.
 * GrabWithHand locates the hand's rigidbody, builds the joint, optionally adds mass and raises
 * onGrabbedWithHand. ReleaseFromHand destroys the joint, restores the mass and raises onReleased.
 * Only one joint exists at a time, so a grab while linked is ignored until a release.
 */
using UnityEngine;
using RootMotion.Dynamics;

/// <summary>
/// NPC 側のハンド Muscle RigidBody を、掴んだ VR ハンド側 RigidBody に
/// ConfigurableJoint でつなぐ最小実装（位置・回転を引っ張る）。
/// - SyncMovement（代入ベース）を使わず、物理 Joint で追従
/// - 代入エラー（NullReferenceException）対策済み
///
/// 必要な準備:
/// 1) この PuppetMaster 配下の「腕の Muscle」に Rigidbody があり、Colliders が付いていること
/// 2) NPC 手に本スクリプトを付与（npcHandRigidbody に手Muscle の Rigidbody を指定）
/// 3) 掴ませたい対象（武器など）に AutoHand.Grabbable を付与
/// </summary>
[DisallowMultipleComponent]
public class PuppetMasterHandGrabLink : MonoBehaviour
{
    [Header("必須参照")]
    [Tooltip("NPC側のPuppetMaster。腕のMuscleが正しくセットアップされていること")]
    public PuppetMaster puppetMaster;

    [Tooltip("掴ませたい対象に付いている AutoHand.Grabbable")]
    public Autohand.Grabbable grabbable;

    [Tooltip("この手(=NPC手Muscle)のRigidbody。未指定なら自身から取得")]
    public Rigidbody npcHandRigidbody;

    [Header("Joint設定（位置追従）")]
    [Tooltip("位置追従のバネ。大きいほど手を強く引っ張る")]
    public float positionSpring = 2500f;
    [Tooltip("位置追従のダンパー。振動を抑える")]
    public float positionDamper = 80f;
    [Tooltip("位置追従の最大力")]
    public float positionMaxForce = 1000000f;

    [Header("Joint設定（回転追従）")]
    [Tooltip("回転追従（Slerp）のバネ")]
    public float rotationSpring = 1200f;
    [Tooltip("回転追従（Slerp）のダンパー")]
    public float rotationDamper = 40f;
    [Tooltip("回転追従（Slerp）の最大力")]
    public float rotationMaxForce = 1000000f;

    [Header("安全設定")]
    [Tooltip("掴んでいる間、手の質量を増やして安定化（0で無効）")]
    public float massBoostWhileGrab = 0f;

    [Tooltip("接続時に現在の位置/回転を基準にアンカーを自動合わせ（スナップ防止）")]
    public bool alignAnchorsOnGrab = true;

    [Header("デバッグ")]
    [Tooltip("デバッグログ出力（初期OFF）")]
    public bool enableDebugLog = false;

    [Header("コールバック（外部連携用）")]
    public HandEvent onGrabbedWithHand;
    public UnityEngine.Events.UnityEvent onReleased;

    [System.Serializable]
    public class HandEvent : UnityEngine.Events.UnityEvent<Autohand.Hand> { }

    private ConfigurableJoint currentJoint;
    /// <summary>
    /// -1 means no mass boost is in effect; ReleaseFromHand restores the mass only when this holds
    /// a real value.
    /// </summary>
    private float originalMass = -1f;
    private Rigidbody originalConnectedBody;

    /// <summary>
    /// Unity calls Reset in the editor when the component is added or reset, filling the references
    /// from this object and its parents.
    /// </summary>
    private void Reset()
    {
        npcHandRigidbody = GetComponent<Rigidbody>();
        grabbable = GetComponent<Autohand.Grabbable>();
        puppetMaster = GetComponentInParent<PuppetMaster>();
    }

    private void Awake()
    {
        if (npcHandRigidbody == null)
        {
            npcHandRigidbody = GetComponent<Rigidbody>();
        }

        if (enableDebugLog)
        {
            Debug.Log($"[PuppetMasterHandGrabLink] Awake: rb={npcHandRigidbody != null} pm={puppetMaster != null}", this);
        }
    }

    /// <summary>手に掴ませる処理（Autohand Grabbable から呼ばれる）</summary>
    public void GrabWithHand(Autohand.Hand hand)
    {
        if (hand == null)
        {
            if (enableDebugLog) Debug.LogWarning("[PuppetMasterHandGrabLink] GrabWithHand: handがnull", this);
            return;
        }
        // A second grab while linked, even from another hand, returns here without changing the
        // joint or raising an event.
        if (currentJoint != null)
        {
            if (enableDebugLog) Debug.Log("[PuppetMasterHandGrabLink] 既にJointあり。再接続スキップ", this);
            return;
        }
        if (npcHandRigidbody == null)
        {
            if (enableDebugLog) Debug.LogError("[PuppetMasterHandGrabLink] 手Rigidbody未設定", this);
            return;
        }

        // VR手側のRigidbodyを見つける
        Rigidbody handRb = FindHandRigidbody(hand);
        if (handRb == null)
        {
            if (enableDebugLog) Debug.LogError("[PuppetMasterHandGrabLink] VR手側Rigidbodyが見つかりません", hand);
            return;
        }

        // --- アンカーの整合（スナップ防止） ---
        Vector3 anchor = Vector3.zero;
        Vector3 connectedAnchor = Vector3.zero;

        // Without alignment both anchors stay at zero, so the drives pull the two bodies'
        // transform origins together.
        if (alignAnchorsOnGrab)
        {
            // Both anchors mark the NPC hand's centre of mass, each in its own body's local space,
            // so the joint starts at rest instead of snapping the two bodies together.
            anchor = npcHandRigidbody.transform.InverseTransformPoint(npcHandRigidbody.worldCenterOfMass);
            // Example: with the NPC centre of mass at world (0,1,0), an NPC hand at the origin and
            // a VR hand at (0,1,0.5), both unrotated and unscaled, anchor is (0,1,0) and
            // connectedAnchor is (0,0,-0.5), the same world point.
            connectedAnchor = handRb.transform.InverseTransformPoint(npcHandRigidbody.worldCenterOfMass);
        }

        // --- Joint生成 ---
        currentJoint = npcHandRigidbody.gameObject.AddComponent<ConfigurableJoint>();
        currentJoint.connectedBody = handRb;
        // Turned off so Unity does not recompute connectedAnchor over the value set on the next
        // line.
        currentJoint.autoConfigureConnectedAnchor = false;
        currentJoint.anchor = anchor;
        currentJoint.connectedAnchor = connectedAnchor;

        // 並進（位置）
        currentJoint.xMotion = ConfigurableJointMotion.Free;
        currentJoint.yMotion = ConfigurableJointMotion.Free;
        currentJoint.zMotion = ConfigurableJointMotion.Free;
        var drive = new JointDrive { positionSpring = positionSpring, positionDamper = positionDamper, maximumForce = positionMaxForce };
        currentJoint.xDrive = drive;
        currentJoint.yDrive = drive;
        currentJoint.zDrive = drive;

        // 角速度（回転）
        currentJoint.angularXMotion = ConfigurableJointMotion.Free;
        currentJoint.angularYMotion = ConfigurableJointMotion.Free;
        currentJoint.angularZMotion = ConfigurableJointMotion.Free;
        var rot = new JointDrive { positionSpring = rotationSpring, positionDamper = rotationDamper, maximumForce = rotationMaxForce };
        // In Slerp mode only slerpDrive acts on rotation; the per-axis angular drives are not
        // used.
        currentJoint.rotationDriveMode = RotationDriveMode.Slerp;
        currentJoint.slerpDrive = rot;

        // 安定化（大きい値で破綻しにくく）
        currentJoint.projectionMode = JointProjectionMode.PositionAndRotation;
        currentJoint.projectionDistance = 0.02f;
        currentJoint.projectionAngle = 10f;

        // 質量を一時増やしたい場合
        if (massBoostWhileGrab > 0f)
        {
            // Example: mass 1 with massBoostWhileGrab 2 becomes 3 while grabbed and returns to 1
            // on release.
            originalMass = npcHandRigidbody.mass;
            npcHandRigidbody.mass = originalMass + massBoostWhileGrab;
        }

        originalConnectedBody = handRb;

        if (enableDebugLog)
        {
            Debug.Log($"[PuppetMasterHandGrabLink] Joint接続: {npcHandRigidbody.name} -> {handRb.name}", this);
        }

        // ▼▼▼ 外部連携用のイベントを発火 ▼▼▼
        onGrabbedWithHand?.Invoke(hand);
        // ▼▼▼ ここまで ▼▼▼
    }

    /// <summary>手を離したとき（Autohand Releaseイベントから呼ばれる）</summary>
    public void ReleaseFromHand()
    {
        // Also runs with no joint present: the mass and connected body are reset and onReleased is
        // raised regardless.
        if (currentJoint != null)
        {
            Destroy(currentJoint);
            currentJoint = null;

            if (enableDebugLog)
            {
                Debug.Log("[PuppetMasterHandGrabLink] Joint解除", this);
            }
        }

        // 質量を戻す
        if (originalMass >= 0f && npcHandRigidbody != null)
        {
            npcHandRigidbody.mass = originalMass;
            originalMass = -1f;
        }

        originalConnectedBody = null;

        // ▼▼▼ 外部連携用のイベントを発火 ▼▼▼
        onReleased?.Invoke();
        // ▼▼▼ ここまで ▼▼▼
    }

    /// <summary>強制解除（Embodyモード切替時用）</summary>
    public void ForceSafeRelease()
    {
        // Same as ReleaseFromHand, including raising onReleased.
        ReleaseFromHand();
    }

    /// <summary>
    /// 掴んだAutohandから物理Rigidbodyをできるだけ迅速に特定
    /// </summary>
    private Rigidbody FindHandRigidbody(Autohand.Hand hand)
    {
        // 1) ハンド自身を優先
        Rigidbody rb = hand.GetComponent<Rigidbody>();
        if (rb != null) return rb;

        // 2) 親方向へ数段（ハンドがモデルの子階層にある場合）
        Transform t = hand.transform;
        // The first pass checks the hand itself again, so besides it only the parent and
        // grandparent are examined.
        for (int up = 0; up < 3 && t != null; ++up, t = t.parent)
        {
            rb = t.GetComponent<Rigidbody>();
            if (rb != null) return rb;
        }

        // 3) 子階層から Rigidbody を探す
        //    速度重視：最初に見つかったもの
        rb = FindChildRigidbodyNonAlloc(hand.transform, 2 /*depth limit*/);
        return rb;
    }

    /// <summary>
    /// Depth-first, not level by level: each child is checked, then its subtree, before the next
    /// sibling, so a grandchild of the first child wins over the second child. With maxDepth 2 it
    /// looks at children, grandchildren and great-grandchildren.
    /// </summary>
    private Rigidbody FindChildRigidbodyNonAlloc(Transform root, int maxDepth)
    {
        // 浅い子孫を優先走査
        for (int i = 0; i < root.childCount; i++)
        {
            var c = root.GetChild(i);
            var rb = c.GetComponent<Rigidbody>();
            if (rb != null) return rb;

            if (maxDepth > 0)
            {
                var deeper = FindChildRigidbodyNonAlloc(c, maxDepth - 1);
                if (deeper != null) return deeper;
            }
        }

        return null;
    }
}
