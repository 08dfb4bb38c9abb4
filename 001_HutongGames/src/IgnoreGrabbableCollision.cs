/*
 * Makes every collider on this object and its children ignore collisions with the colliders of
 * each active Autohand.Grabbable in the scene whose layer differs. It is applied once in Start and
 * again whenever R is pressed, so grabbables added later are covered only after a reapply.
 */
using UnityEngine;

public class IgnoreGrabbableCollision : MonoBehaviour
{
    void Start()
    {
        ApplyIgnoreCollision();
    }

    void ApplyIgnoreCollision()
    {
        // このオブジェクトのすべてのCollider
        Collider[] myColliders = GetComponentsInChildren<Collider>();

        // シーン内のすべてのGrabbable
        var grabbables = FindObjectsOfType<Autohand.Grabbable>();

        foreach (var grabbable in grabbables)
        {
            Collider[] targetColliders = grabbable.GetComponentsInChildren<Collider>();

            // layerが異なるGrabbableだけ無視
            int otherLayer = grabbable.gameObject.layer;

            foreach (var myCol in myColliders)
            {
                foreach (var targetCol in targetColliders)
                {
                    // Compares each own collider's GameObject layer with the grabbable root's
                    // layer; the target collider's own layer is not considered.
                    if (myCol.gameObject.layer != otherLayer)
                    {
                        Physics.IgnoreCollision(myCol, targetCol, true);
                    }
                }
            }
        }
    }

    // デバッグ用：Rキーで再適用
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.R))
        {
            ApplyIgnoreCollision();
        }
    }
}
