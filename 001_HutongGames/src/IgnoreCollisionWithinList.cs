/*
 * At Start, disables physics contacts between each collider under one listed object and each
 * collider under every other listed object. Colliders under the same listed object still collide
 * with each other. With fewer than two entries, only a warning is logged.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// リスト内のオブジェクト同士の衝突を無視するスクリプト
/// </summary>
public class IgnoreCollisionWithinList : MonoBehaviour
{
    [Header("相互衝突無視対象オブジェクトリスト")]
    public List<GameObject> objectsToIgnore = new List<GameObject>();

    private void Start()
    {
        if (objectsToIgnore == null || objectsToIgnore.Count < 2)
        {
            Debug.LogWarning("最低2つ以上のオブジェクトを指定してください！");
            return;
        }

        for (int i = 0; i < objectsToIgnore.Count; i++)
        {
            if (objectsToIgnore[i] == null) continue;
            // Without includeInactive, colliders on inactive children are not collected and so
            // keep colliding.
            Collider[] colliders1 = objectsToIgnore[i].GetComponentsInChildren<Collider>();

            // j starts after i, so each pair is set once: three objects give pairs (0,1), (0,2)
            // and (1,2).
            for (int j = i + 1; j < objectsToIgnore.Count; j++)
            {
                if (objectsToIgnore[j] == null) continue;
                Collider[] colliders2 = objectsToIgnore[j].GetComponentsInChildren<Collider>();

                foreach (var col1 in colliders1)
                {
                    foreach (var col2 in colliders2)
                    {
                        Physics.IgnoreCollision(col1, col2);
                    }
                }
            }
        }

        Debug.Log("[IgnoreCollisionWithinList] リスト内相互無視設定完了");
    }
}
