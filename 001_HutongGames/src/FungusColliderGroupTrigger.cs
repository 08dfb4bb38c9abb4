/*
 * Runs a named Fungus block when a collider from group A meets a collider from group B. Awake
 * copies both inspector arrays into hash sets. The physics callbacks then decide which role the
 * other collider plays and pair it with this object's own collider. CheckCollision runs the enter
 * or exit block only when both colliders belong to their groups. The detection mode selects
 * whether trigger or collision callbacks are used; the other kind is ignored.
 */
using UnityEngine;
using Fungus;

[DisallowMultipleComponent]
[AddComponentMenu("Fungus/Custom/Fungus Collider Group Trigger")]
public class FungusColliderGroupTrigger : MonoBehaviour
{
    /// <summary>
    /// This object's own collider must appear in one of the two groups, or every contact is
    /// ignored.
    /// </summary>
    [Header("判定するCollider（A側）※複数可")]
    public Collider[] targetAs;

    [Header("接触するCollider（B側）※複数可")]
    public Collider[] targetBs;

    [Header("実行するFungusブロック")]
    public Flowchart flowchart;
    /// <summary>
    /// An empty name disables the enter case without affecting the exit case, and the reverse.
    /// </summary>
    public string enterBlockName;
    public string exitBlockName;

    [Header("衝突検出方式")]
    public DetectionMode detectionMode = DetectionMode.Trigger;
    public enum DetectionMode { Trigger, Collision }

    [Header("デバッグログ出力")]
    public bool enableDebugLog = true;

    /// <summary>
    /// Filled once in Awake, so editing targetAs or targetBs later has no effect; null entries and
    /// duplicates are dropped.
    /// </summary>
    private System.Collections.Generic.HashSet<Collider> aSet;
    private System.Collections.Generic.HashSet<Collider> bSet;

    void Awake()
    {
        aSet = new System.Collections.Generic.HashSet<Collider>();
        bSet = new System.Collections.Generic.HashSet<Collider>();

        if (targetAs != null)
        {
            foreach (var col in targetAs)
            {
                if (col != null)
                {
                    aSet.Add(col);
                }
            }
        }

        if (targetBs != null)
        {
            foreach (var col in targetBs)
            {
                if (col != null)
                {
                    bSet.Add(col);
                }
            }
        }
    }

    /// <summary>
    /// The A check runs first, so a collider listed in both groups is always treated as A.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        if (detectionMode != DetectionMode.Trigger)
        {
            return;
        }

        if (aSet.Contains(other))
        {
            // GetComponent returns the first Collider on this object, which is taken as the B side
            // here. Example: Hand in A and this Cup in B; Hand entering calls CheckCollision(Hand,
            // Cup) and the enter block runs.
            CheckCollision(other, GetComponent<Collider>(), "Trigger", isEnter: true);
        }
        else if (bSet.Contains(other))
        {
            CheckCollision(GetComponent<Collider>(), other, "Trigger", isEnter: true);
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (detectionMode != DetectionMode.Trigger)
        {
            return;
        }

        if (aSet.Contains(other))
        {
            CheckCollision(other, GetComponent<Collider>(), "Trigger", isEnter: false);
        }
        else if (bSet.Contains(other))
        {
            CheckCollision(GetComponent<Collider>(), other, "Trigger", isEnter: false);
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        if (detectionMode != DetectionMode.Collision)
        {
            return;
        }

        // The collider belonging to the other object in the contact.
        Collider other = collision.collider;

        if (aSet.Contains(other))
        {
            CheckCollision(other, GetComponent<Collider>(), "Collision", isEnter: true);
        }
        else if (bSet.Contains(other))
        {
            CheckCollision(GetComponent<Collider>(), other, "Collision", isEnter: true);
        }
    }

    void OnCollisionExit(Collision collision)
    {
        if (detectionMode != DetectionMode.Collision)
        {
            return;
        }

        Collider other = collision.collider;

        if (aSet.Contains(other))
        {
            CheckCollision(other, GetComponent<Collider>(), "Collision", isEnter: false);
        }
        else if (bSet.Contains(other))
        {
            CheckCollision(GetComponent<Collider>(), other, "Collision", isEnter: false);
        }
    }

    /// <summary>
    /// Returns quietly when the flowchart or either collider is missing, or when the block name for
    /// this phase is empty.
    /// </summary>
    private void CheckCollision(Collider a, Collider b, string mode, bool isEnter)
    {
        if (flowchart == null || b == null || a == null)
        {
            return;
        }

        string blockToCall = isEnter ? enterBlockName : exitBlockName;

        if (string.IsNullOrEmpty(blockToCall))
        {
            return;
        }

        // The re-check rejects pairings like two A colliders: if this object is also in A only, a
        // contact from another A collider fails on the B test.
        if (aSet.Contains(a) && bSet.Contains(b))
        {
            if (enableDebugLog)
            {
                Debug.Log("[FungusTrigger:" + mode + ":" + (isEnter ? "Enter" : "Exit") + "] 条件一致 A: " + a.name + ", B: " + b.name + " → Block: " + blockToCall);
            }

            // Runs the block by name on every matching contact, so several colliders entering fire
            // it several times.
            flowchart.ExecuteBlock(blockToCall);
        }
        else
        {
            if (enableDebugLog)
            {
                Debug.Log("[FungusTrigger:" + mode + ":" + (isEnter ? "Enter" : "Exit") + "] 無視された接触: A = " + a?.name + ", B = " + b?.name);
            }
        }
    }
}
