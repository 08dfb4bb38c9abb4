// Stand-in for Unity UI's Graphic, MaskableGraphic, Image, RawImage and Text: colors, textures and
// text are stored; CrossFadeAlpha moves the CanvasRenderer's alpha over time. Nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;
        [SerializeField] Material m_Material;

        CanvasRenderer m_CanvasRenderer;
        float m_FadeFrom, m_FadeTo, m_FadeDuration, m_FadeElapsed;
        bool m_Fading, m_FadeIgnoreTimeScale;

        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }

        // Only a material that was set; there is no default UI material.
        public virtual Material material { get => m_Material; set => m_Material = value; }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                if (m_CanvasRenderer == null) m_CanvasRenderer = GetComponent<CanvasRenderer>();
                return m_CanvasRenderer;
            }
        }

        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            var cr = canvasRenderer;
            if (cr == null) return;
            m_Fading = false;
            if (duration <= 0f) { cr.SetAlpha(alpha); return; }
            m_FadeFrom = cr.GetAlpha();
            m_FadeTo = alpha;
            m_FadeDuration = duration;
            m_FadeElapsed = 0f;
            m_FadeIgnoreTimeScale = ignoreTimeScale;
            m_Fading = true;
        }

        protected internal override void HostAdvance(float dt)
        {
            base.HostAdvance(dt);
            if (!m_Fading || canvasRenderer == null) return;
            m_FadeElapsed += m_FadeIgnoreTimeScale ? Time.unscaledDeltaTime : dt;
            float t = Mathf.Clamp01(m_FadeElapsed / m_FadeDuration);
            canvasRenderer.SetAlpha(Mathf.Lerp(m_FadeFrom, m_FadeTo, t));
            if (t >= 1f) m_Fading = false;
        }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic { }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;
        public Texture texture { get => m_Texture; set => m_Texture = value; }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
    }
}
