// Stand-in for Unity's UI graphics (Graphic, MaskableGraphic, Text, Image, RawImage): the state scripts read and
// write (colour, text, fill, texture) with no drawing; sizes come from the RectTransform.
namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;

        public virtual Color color { get => m_Color; set { m_Color = value; SetVerticesDirty(); } }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public virtual Texture mainTexture => Texture2D.whiteTexture;
        public RectTransform rectTransform => transform as RectTransform;

        // Nothing is drawn, so a dirty mark has nothing to rebuild; subclasses may hook these.
        public virtual void SetAllDirty() => SetVerticesDirty();
        public virtual void SetVerticesDirty() { }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";
        [SerializeField] TextAnchor m_Alignment = TextAnchor.UpperLeft;

        public string text { get => m_Text; set { m_Text = value ?? ""; SetVerticesDirty(); } }
        public TextAnchor alignment { get => m_Alignment; set => m_Alignment = value; }
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] float m_FillAmount = 1f;
        [SerializeField] bool m_FillClockwise = true;
        public float fillAmount { get => m_FillAmount; set { m_FillAmount = Mathf.Clamp01(value); SetVerticesDirty(); } }
        public bool fillClockwise { get => m_FillClockwise; set { m_FillClockwise = value; SetVerticesDirty(); } }
        public override Texture mainTexture => m_Sprite != null && m_Sprite.texture != null ? m_Sprite.texture : Texture2D.whiteTexture;
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;

        public Texture texture { get => m_Texture; set { m_Texture = value; SetVerticesDirty(); } }
        public override Texture mainTexture => m_Texture != null ? m_Texture : Texture2D.whiteTexture;

        public void SetNativeSize()
        {
            var tex = mainTexture;
            // Unity first sets anchorMax to anchorMin and scales the size by uvRect. Here the
            // anchors are kept as they are, so the rect matches the texture size only when the
            // anchors already coincide.
            if (tex != null && rectTransform != null) rectTransform.sizeDelta = new Vector2(tex.width, tex.height);
        }
    }
}
