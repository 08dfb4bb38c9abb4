/*
 * Exposes two parameterless methods that switch a PuppetMaster between its Alive and Dead states
 * and log the state before and after the change. With no PuppetMaster assigned, both only log a
 * warning.
 */
using UnityEngine;
using RootMotion.Dynamics;

public class PuppetStateHandler : MonoBehaviour
{
    [Header("PuppetMaster Reference")]
    public PuppetMaster puppetMaster;

    public void SetAlive()
    {
        if (puppetMaster != null)
        {
            Debug.Log($"[PuppetStateHandler] SetAlive が呼ばれました。現在のState: {puppetMaster.state} -> 変更後: {PuppetMaster.State.Alive}");
            puppetMaster.state = PuppetMaster.State.Alive;
            
            // BehaviourPuppetの干渉チェック
            BehaviourPuppet behaviourPuppet = puppetMaster.GetComponent<BehaviourPuppet>();
            if (behaviourPuppet != null && behaviourPuppet.enabled)
            {
                Debug.LogWarning($"[PuppetStateHandler] 注意: BehaviourPuppet が有効になっています。BehaviourPuppet が PuppetMaster の state を {behaviourPuppet.state} に上書きして Alive に戻らない可能性があります！");
            }
        }
        else
        {
            Debug.LogWarning("[PuppetStateHandler] PuppetMasterがアサインされていません。", this);
        }
    }

    public void SetDead()
    {
        if (puppetMaster != null)
        {
            Debug.Log($"[PuppetStateHandler] SetDead が呼ばれました。現在のState: {puppetMaster.state} -> 変更後: {PuppetMaster.State.Dead}");
            // Unlike SetAlive, no BehaviourPuppet check is made here.
            puppetMaster.state = PuppetMaster.State.Dead;
        }
        else
        {
            Debug.LogWarning("[PuppetStateHandler] PuppetMasterがアサインされていません。", this);
        }
    }
}
