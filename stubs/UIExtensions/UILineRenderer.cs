// Stand-in for the Unity UI Extensions UILineRenderer: a MaskableGraphic holding a polyline (Points in the
// rect's local space) and its drawing settings. Nothing is drawn; callers read and write the data.
using UnityEngine;

namespace UnityEngine.UI.Extensions
{
    public enum ResolutionMode { None, PerSegment, PerLine }

    public class UILineRenderer : MaskableGraphic
    {
        public enum BezierType { None, Quick, Basic, Improved, Catenary }

        [SerializeField] Vector2[] m_points = new Vector2[0];
        [SerializeField] float lineThickness = 2f;
        [SerializeField] Sprite m_Sprite;
        [SerializeField] float m_Resolution;
        [SerializeField] ResolutionMode m_ResolutionMode = ResolutionMode.None;

        public BezierType BezierMode = BezierType.None;
        public int BezierSegmentsPerCurve = 10;

        // The array itself is handed out, so callers may change single points and then call SetAllDirty.
        public Vector2[] Points { get => m_points; set { m_points = value ?? new Vector2[0]; SetAllDirty(); } }
        public float LineThickness { get => lineThickness; set { lineThickness = value; SetAllDirty(); } }
        public Sprite sprite { get => m_Sprite; set { m_Sprite = value; SetAllDirty(); } }
        public float Resoloution { get => m_Resolution; set { m_Resolution = value; SetAllDirty(); } }
        public ResolutionMode ImproveResolution { get => m_ResolutionMode; set { m_ResolutionMode = value; SetAllDirty(); } }

        public override Texture mainTexture => m_Sprite != null && m_Sprite.texture != null ? m_Sprite.texture : base.mainTexture;
    }
}
