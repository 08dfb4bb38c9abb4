/*
 * Swaps the texture in lilToon's _ShadowMaskTex property on one material, then finishes in the
 * same frame. The material comes from targetMaterial when it holds a value, otherwise from the
 * renderer on the target object. A missing material or texture logs a warning and changes nothing.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("lilToon")]
    [Tooltip("RendererまたはMaterialでlilToon影マスク(_ShadowMaskTex)を指定のテクスチャに切り替えます")]
    public class PM_ChangeLilToonShadowMask : FsmStateAction
    {
        [Tooltip("Renderer経由でマテリアルを指定したい場合はこちら（優先度低）")]
        public FsmOwnerDefault targetObject;
        [Tooltip("直接マテリアルを指定したい場合はこちら（優先度高）")]
        public FsmMaterial targetMaterial;
        [Tooltip("切り替えたい影マスクテクスチャ(Texture2D)")]
        public FsmTexture newShadowMaskTexture;

        private const string ShadowMaskProperty = "_ShadowMaskTex";

        public override void Reset()
        {
            targetObject = null;
            targetMaterial = null;
            newShadowMaskTexture = null;
        }

        public override void OnEnter()
        {
            DoChangeShadowMask();
            Finish();
        }

        private void DoChangeShadowMask()
        {
            Material mat = null;

            // A material given directly wins even when a target object is also set.
            if (targetMaterial != null && targetMaterial.Value != null)
            {
                mat = targetMaterial.Value;
            }
            else if (targetObject != null)
            {
                GameObject go = Fsm.GetOwnerDefaultTarget(targetObject);
                if (go != null)
                {
                    var renderer = go.GetComponent<Renderer>();
                    if (renderer != null)
                    {
                        // sharedMaterial is the renderer's first material and may be shared, so
                        // every renderer using that material shows the new mask too.
                        mat = renderer.sharedMaterial;
                    }
                }
            }
            if (mat == null)
            {
                Debug.LogWarning("[PM_ChangeLilToonShadowMask] 対象Materialが取得できません。");
                return;
            }

            if (newShadowMaskTexture == null || newShadowMaskTexture.Value == null)
            {
                Debug.LogWarning("[PM_ChangeLilToonShadowMask] newShadowMaskTextureが未設定です。");
                return;
            }

            mat.SetTexture(ShadowMaskProperty, newShadowMaskTexture.Value);
            Debug.Log("[PM_ChangeLilToonShadowMask] 影マスクを切り替えました。");
        }
    }
}
