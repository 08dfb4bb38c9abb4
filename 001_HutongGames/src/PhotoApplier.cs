/*
 * Sets a given photo as the main texture of the quad's material, ignoring null input.
 */
using UnityEngine;

public class PhotoApplier : MonoBehaviour
{
    public VRPhotoSelectorUI photoSelector;
    public Renderer quadRenderer;

    public void ApplyPhotoToQuad(Texture2D photo)
    {
        if (quadRenderer != null && photo != null)
        {
            quadRenderer.material.mainTexture = photo;
        }
    }
}
