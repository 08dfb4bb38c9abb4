/*
 * PlayMaker action that, on entering its state, finds FollowParentAnchor on the owner-default
 * target and passes it a new anchor transform, offset, scale and rotation in one UpdateSettings
 * call. It finishes in the same frame, and when the target or the component is missing it does
 * nothing except Finish.
 */
using UnityEngine;
using HutongGames.PlayMaker;

/// <summary>
/// アタッチされているGameObjectのFollowParentAnchorコンポーネントの設定を更新する。
/// </summary>
[ActionCategory("Custom")]
[HutongGames.PlayMaker.Tooltip("Updates the anchor point, offset, scale, and rotation of a FollowParentAnchor component.")]
public class SetFollowParentAnchorSettings : FsmStateAction
{
    [RequiredField]
    [HutongGames.PlayMaker.Tooltip("The GameObject with the FollowParentAnchor script attached.")]
    public FsmOwnerDefault gameObject;

    [HutongGames.PlayMaker.Tooltip("The new anchor point to follow.")]
    public FsmGameObject newAnchor;

    [HutongGames.PlayMaker.Tooltip("The new offset from the anchor point.")]
    public FsmVector3 newOffset;

    [HutongGames.PlayMaker.Tooltip("The new scale for the parent object.")]
    public FsmVector3 newScale;

    [HutongGames.PlayMaker.Tooltip("The new rotation for the parent object.")]
    public FsmVector3 newRotation;

    public override void OnEnter()
    {
        GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
        if (go != null)
        {
            FollowParentAnchor anchorScript = go.GetComponent<FollowParentAnchor>();
            if (anchorScript != null)
            {
                // An unset newAnchor is passed as a null transform instead of skipping the call,
                // so offset, scale and rotation are still applied.
                anchorScript.UpdateSettings(
                    newAnchor.Value != null ? newAnchor.Value.transform : null,
                    newOffset.Value,
                    newScale.Value,
                    newRotation.Value
                );
            }
        }

        Finish();
    }
}
