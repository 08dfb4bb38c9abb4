/*
 * Turns grab start and end notifications into owner changes on an AH_HandExclusiveInputGate, so
 * that only the grabbing hand's button gets through. The public entry points take a GameObject,
 * Component, Collider, hand type or no argument at all. Where needed they look up a HandIdentity,
 * then call SetOwnerLeft, SetOwnerRight or ClearOwner on the gate. Each entry point first passes
 * through EnsureGate, so nothing happens while no gate is assigned or found. A grab that finds no
 * HandIdentity leaves the current owner as it was, while OnGrabEnd clears the owner whichever hand
 * held it.
 */
using UnityEngine;

[DisallowMultipleComponent]
public sealed class AH_GateOwnerBinder : MonoBehaviour
{
    [Tooltip("同じオブジェクト上のAH_HandExclusiveInputGate。未設定でも自動取得を試みます。")]
    [SerializeField] private AH_HandExclusiveInputGate gate;

    [Header("Debug")]
    [SerializeField] private bool enableDebugLogs = false;

    private void Awake()
    {
        // The same-object lookup is only a fallback for an empty Inspector field; a gate on
        // another object has to be assigned by hand.
        if (gate == null)
        {
            gate = GetComponent<AH_HandExclusiveInputGate>();
            if (enableDebugLogs && gate == null)
                Debug.LogWarning("[AH_GateOwnerBinder] AH_HandExclusiveInputGate が見つかりません。", this);
        }
    }

    // =========================================================
    // 参照方式A: GameObjectから（掴んだものをそのまま渡す用途）
    // =========================================================
    public void OnGrabStart_ByGameObject(GameObject handOrInteractor)
    {
        if (!EnsureGate()) return;

        // Looks on the object itself first, then up its parents, so passing a child of the hand
        // rig still finds the hand.
        HandIdentity hid = FindHandIdentityFromObject(handOrInteractor);
        ApplyOwner(hid);
    }

    // =========================================================
    // 参照方式B: Componentから（Grab系が Interactor/Object を吐く場合）
    // =========================================================
    public void OnGrabStart_ByComponent(Component handOrInteractor)
    {
        if (!EnsureGate()) return;

        HandIdentity hid = FindHandIdentityFromComponent(handOrInteractor);
        ApplyOwner(hid);
    }

    // =========================================================
    // 参照方式C: Colliderから（掴んだColliderのルート側の手を引く）
    // =========================================================
    public void OnGrabStart_ByCollider(Collider handCollider)
    {
        if (!EnsureGate()) return;

        // A null collider leaves hid null, which ApplyOwner treats as "no change".
        HandIdentity hid = null;
        if (handCollider != null)
            hid = handCollider.GetComponentInParent<HandIdentity>();

        ApplyOwner(hid);
    }

    // =========================================================
    // 参照方式D: 直付け用（他UnityEventがGameObject引数を渡さない時）
    // =========================================================
    public void OnGrabStart_Left()
    {
        if (!EnsureGate()) return;
        gate.SetOwnerLeft();
        if (enableDebugLogs) Debug.Log("[AH_GateOwnerBinder] GrabStart -> Owner=Left", this);
    }

    public void OnGrabStart_Right()
    {
        if (!EnsureGate()) return;
        gate.SetOwnerRight();
        if (enableDebugLogs) Debug.Log("[AH_GateOwnerBinder] GrabStart -> Owner=Right", this);
    }

    // HandIdentity自体へ参照できる場合（例：左右GrabBlockerが同じ参照を使う場合）
    public void OnGrabStart_ByHandIdentity(HandIdentity.HandType handType)
    {
        if (!EnsureGate()) return;

        // Any hand type other than Left is treated as Right.
        if (handType == HandIdentity.HandType.Left) gate.SetOwnerLeft();
        else gate.SetOwnerRight();

        if (enableDebugLogs) Debug.Log("[AH_GateOwnerBinder] GrabStart -> Owner=" + handType, this);
    }

    // =========================================================
    // Release / Cancel
    // =========================================================
    public void OnGrabEnd()
    {
        if (!EnsureGate()) return;
        gate.ClearOwner();
        if (enableDebugLogs) Debug.Log("[AH_GateOwnerBinder] GrabEnd -> Owner=None", this);
    }

    // =========================================================
    // 内部処理
    // =========================================================
    private bool EnsureGate()
    {
        if (gate != null) return true;

        if (enableDebugLogs)
            Debug.LogWarning("[AH_GateOwnerBinder] Gate未設定のため処理できません。", this);
        return false;
    }

    private void ApplyOwner(HandIdentity hid)
    {
        // A missing identity is not treated as an error: the previous owner stays in place, so a
        // failed lookup leaves the earlier hand's button active.
        if (hid == null)
        {
            if (enableDebugLogs)
                Debug.LogWarning("[AH_GateOwnerBinder] HandIdentity が見つかりません。Ownerは変更しません。", this);
            return;
        }

        if (hid.handType == HandIdentity.HandType.Left) gate.SetOwnerLeft();
        else gate.SetOwnerRight();

        if (enableDebugLogs) Debug.Log("[AH_GateOwnerBinder] Owner=" + hid.handType, this);
    }

    /// <summary>
    /// GetComponentInParent also inspects obj itself, so the first lookup only returns early for
    /// the common case where the identity sits on the passed object.
    /// </summary>
    private static HandIdentity FindHandIdentityFromObject(GameObject obj)
    {
        if (obj == null) return null;
        HandIdentity hid = obj.GetComponent<HandIdentity>();
        if (hid != null) return hid;
        return obj.GetComponentInParent<HandIdentity>();
    }

    /// <summary>
    /// Same lookup order as FindHandIdentityFromObject, starting from the component's GameObject.
    /// </summary>
    private static HandIdentity FindHandIdentityFromComponent(Component comp)
    {
        if (comp == null) return null;
        HandIdentity hid = comp.GetComponent<HandIdentity>();
        if (hid != null) return hid;
        return comp.GetComponentInParent<HandIdentity>();
    }
}
