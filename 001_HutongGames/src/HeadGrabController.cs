/*
 * Makes a PuppetMaster ragdoll go limp when its head is grabbed and returns it to animated a set
 * time after release. If a BehaviourPuppet on the PuppetMaster's object is present and enabled,
 * its state switches between Unpinned and Puppet; otherwise PuppetMaster.state is set to Dead or
 * Alive directly. The pending recovery coroutine is kept in aliveCoroutine so a new grab can
 * cancel it before it fires.
 */
using RootMotion.Dynamics;
using System.Collections;
using UnityEngine;

/// <summary>
/// 頭部が掴まれた際やリリースされた際に、PuppetMasterの状態を切り替えるコンポーネント。
/// </summary>
public class HeadGrabController : MonoBehaviour
{
    [Header("References")]
    public PuppetMaster puppetMaster;
    private BehaviourPuppet behaviourPuppet;

    [Header("Recovery Settings")]
    [Tooltip("頭を離してから Alive 状態に切り替えるまでの遅延時間（秒）")]
    public float delayBeforeAlive = 1.0f;

    private Coroutine aliveCoroutine;

    private void Start()
    {
        if (puppetMaster == null)
        {
            Debug.LogError("[HeadGrabController] PuppetMasterがアサインされていません。");
            return;
        }
        behaviourPuppet = puppetMaster.GetComponent<BehaviourPuppet>();
    }

    // GrabEvents.FirstGrabStart などにバインドする（即時反映）
    public void OnGrabHead()
    {
        if (puppetMaster == null) return;

        // もし保留中の Alive 復帰コルーチンがあればキャンセルする
        if (aliveCoroutine != null)
        {
            // Stopping the pending recovery keeps a re-grab within delayBeforeAlive from being
            // undone by the earlier release.
            StopCoroutine(aliveCoroutine);
            aliveCoroutine = null;
        }

        Debug.Log("[HeadGrabController] OnGrabHead: Dead状態にします。");

        if (behaviourPuppet != null && behaviourPuppet.enabled)
        {
            behaviourPuppet.SetState(BehaviourPuppet.State.Unpinned);
        }
        else
        {
            puppetMaster.state = PuppetMaster.State.Dead;
        }
    }

    // GrabEvents.FirstGrabEnd などにバインドする（指定時間後に戻す）
    public void OnReleaseHead()
    {
        if (puppetMaster == null) return;

        Debug.Log($"[HeadGrabController] OnReleaseHead: {delayBeforeAlive}秒後にAlive状態にします。");

        aliveCoroutine = StartCoroutine(DelayedAlive(delayBeforeAlive));
    }

    private IEnumerator DelayedAlive(float delay)
    {
        // WaitForSeconds counts scaled time, so a time scale of 0 holds off the recovery. Whether
        // BehaviourPuppet is enabled is checked again only after the wait.
        yield return new WaitForSeconds(delay);

        Debug.Log("[HeadGrabController] 遅延終了 → Alive状態に切り替えます。");

        if (behaviourPuppet != null && behaviourPuppet.enabled)
        {
            behaviourPuppet.SetState(BehaviourPuppet.State.Puppet);
        }
        else
        {
            puppetMaster.state = PuppetMaster.State.Alive;
        }

        aliveCoroutine = null;
    }
}
