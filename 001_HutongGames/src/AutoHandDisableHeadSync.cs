/*
 * Turns off bodyFollowsHead on this object's AutoHandPlayer at wake, if one is attached.
 */
using UnityEngine;
using Autohand;

public class AutoHandDisableHeadSync : MonoBehaviour
{
    void Awake()
    {
        AutoHandPlayer player = GetComponent<AutoHandPlayer>();

        if(player != null)
        {
            player.bodyFollowsHead = false;

            Debug.Log("[AutoHandGuard] bodyFollowsHead OFF");
        }
    }
}
