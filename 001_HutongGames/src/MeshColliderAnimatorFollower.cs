/*
 * Keeps a MeshCollider shaped like an animated skinned mesh. Every LateUpdate it bakes the
 * SkinnedMeshRenderer's current pose into one reusable Mesh and hands that Mesh to the collider.
 * Awake creates the Mesh, or disables the component if no renderer is set, and OnDestroy releases
 * it.
 */
using UnityEngine;

[RequireComponent(typeof(MeshCollider))]
public class MeshColliderAnimatorFollower : MonoBehaviour
{
    [Header("コライダーと連動するSkinnedMeshRenderer")]
    public SkinnedMeshRenderer skinnedMeshRenderer;

    private MeshCollider meshCollider;
    private Mesh bakedMesh;

    void Awake()
    {
        meshCollider = GetComponent<MeshCollider>();

        if (skinnedMeshRenderer == null)
        {
            Debug.LogError("SkinnedMeshRendererが設定されていません", this);
            enabled = false;
            return;
        }

        // メッシュを動的に生成
        bakedMesh = new Mesh();
        bakedMesh.name = "ColliderBakedMesh";
    }

    void LateUpdate()
    {
        // アニメーション反映後のメッシュをBakeする
        skinnedMeshRenderer.BakeMesh(bakedMesh);

        // MeshColliderに設定（一度nullにしてから再設定）
        meshCollider.sharedMesh = null;
        // Assigning the mesh again after null makes the collider take up the re-baked vertices.
        // The same Mesh object is reused, so no new mesh is allocated each frame.
        meshCollider.sharedMesh = bakedMesh;
    }

    void OnDestroy()
    {
        if (bakedMesh != null)
        {
            // A Mesh created at runtime is not freed along with the component, so it is destroyed
            // here.
            Destroy(bakedMesh);
        }
    }
}
