/*
 * Applies each entry's weight to the same-named blend shape on the renderer's shared mesh every
 * Update, skipping names the mesh does not have. SetBlendShapeWeight changes only the first entry
 * with a matching name, then applies all entries at once; an unknown name leaves the list
 * unchanged.
 */
using UnityEngine;

public class BlendShapeController : MonoBehaviour
{
	public SkinnedMeshRenderer skinnedMeshRenderer;

	[System.Serializable]
	public class BlendShapeControl
	{
		public string name;
		[Range(0, 100)] public float weight;
	}

	public BlendShapeControl[] blendShapeControls;

	void Start()
	{
		// SkinnedMeshRendererが未設定の場合、このGameObjectから自動取得
		if (skinnedMeshRenderer == null)
		{
			skinnedMeshRenderer = GetComponent<SkinnedMeshRenderer>();
		}
	}

	void Update()
	{
		UpdateBlendShapes();
	}

	public void UpdateBlendShapes()
	{
		for (int i = 0; i < blendShapeControls.Length; i++)
		{
			int shapeIndex = skinnedMeshRenderer.sharedMesh.GetBlendShapeIndex(blendShapeControls[i].name);
			if (shapeIndex != -1)
			{
				skinnedMeshRenderer.SetBlendShapeWeight(shapeIndex, blendShapeControls[i].weight);
			}
		}
	}

	public void SetBlendShapeWeight(string name, float weight)
	{
		for (int i = 0; i < blendShapeControls.Length; i++)
		{
			if (blendShapeControls[i].name == name)
			{
				blendShapeControls[i].weight = weight;
				break;
			}
		}
		UpdateBlendShapes();
	}
}
