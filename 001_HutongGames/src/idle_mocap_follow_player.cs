/*
 * Each frame places this object at the Player's position, with y set to cameraHeight and x shifted
 * by cameraDistance, and logs the player's x.
 */
using UnityEngine;

public class idle_mocap_follow_player : MonoBehaviour
{
    public float cameraHeight = 10f;
    public float cameraDistance = 5f ;
    public GameObject Player;

    // Update is called once per frame
    void Update()
    {
       
        Vector3 Pos= Player.transform.position;

        Debug.Log(Pos.x);
        Pos.y = cameraHeight;
        Pos.x = cameraDistance + Pos.x;


        transform.position = Pos ;
    }
}
