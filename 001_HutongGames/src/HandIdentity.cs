/*
 * Marks an object as the left or right hand; the default is right.
 */
using UnityEngine;

public class HandIdentity : MonoBehaviour
{
    [Tooltip("この手が右手か左手か")]
    public HandType handType = HandType.Right; // ← インスペクターのデフォルト表示ここだけ設定

    public enum HandType
    {
        Left,   // 値0
        Right   // 値1
    }
}
