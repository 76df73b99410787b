// Stand-in for Unity's canvas pieces (Canvas, CanvasGroup, RectTransformUtility in UnityEngine; CanvasScaler,
// ScrollRect, LayoutRebuilder, AspectRatioFitter in UnityEngine.UI) for screen-space-overlay canvases on the
// 1080x1920 screen: a root canvas covers the screen, so a RectTransform's world position is its screen position
// in pixels.
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        [SerializeField] RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        [SerializeField] Camera m_Camera;

        public RenderMode renderMode { get => m_RenderMode; set => m_RenderMode = value; }
        public Camera worldCamera { get => m_Camera; set => m_Camera = value; }

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Register() => EngineLoop.AddHook(1, LayoutRoots);

        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;

        /// <summary>
        /// Unity's Canvas.scaleFactor is a settable field that a CanvasScaler writes. Here it is
        /// worked out on each read, and any enabled CanvasScaler is treated as scaling with screen
        /// size by its match value. For example, a 1080x1920 screen against a 540x960 reference
        /// gives log2 of 2 on both axes, which is 1, so the factor is 2 whatever the match.
        /// </summary>
        public float scaleFactor
        {
            get
            {
                var s = GetComponent<CanvasScaler>();
                if (s == null || !s.enabled || s.referenceResolution.x <= 0 || s.referenceResolution.y <= 0) return 1f;
                float w = Mathf.Log(Screen.width / s.referenceResolution.x, 2), h = Mathf.Log(Screen.height / s.referenceResolution.y, 2);
                return Mathf.Pow(2, Mathf.Lerp(w, h, s.matchWidthOrHeight));
            }
        }

        /// <summary>
        /// In Unity this also runs the pending layout and graphic rebuilds. Here it only fits root
        /// overlay canvases to the screen again.
        /// </summary>
        public static void ForceUpdateCanvases() => LayoutRoots();

        // A root overlay canvas is sized to the screen (divided by its scale) and centred on it.
        internal static void LayoutRoots()
        {
            foreach (var c in Object.FindObjectsOfType<Canvas>())
            {
                if (!c.isRootCanvas || c.renderMode != RenderMode.ScreenSpaceOverlay || !(c.transform is RectTransform rt)) continue;
                float s = c.scaleFactor;
                rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.zero; rt.pivot = new Vector2(0.5f, 0.5f);
                rt.sizeDelta = new Vector2(Screen.width / s, Screen.height / s);
                rt.localScale = new Vector3(s, s, s);
                rt.rotation = Quaternion.identity;
                rt.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
            }
        }
    }

    public class CanvasGroup : Behaviour
    {
        [SerializeField] float m_Alpha = 1f;
        [SerializeField] bool m_Interactable = true;

        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
    }

    public static class RectTransformUtility
    {
        // Overlay canvases (cam == null) map screen pixels straight to world x/y; with a camera the screen ray is used.
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
            => cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector2.zero;
            var ray = cam == null ? new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward) : cam.ScreenPointToRay(screenPoint);
            var normal = rect.rotation * Vector3.back;
            float denom = Vector3.Dot(normal, ray.direction);
            if (Mathf.Abs(denom) < 1e-6f) return false;
            float t = Vector3.Dot(rect.position - ray.origin, normal) / denom;
            if (t < 0) return false;
            worldPoint = ray.origin + ray.direction * t;
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out var world)) return false;
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
            => ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var local) && rect.rect.Contains(local);
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : MonoBehaviour
    {
        [SerializeField] Vector2 m_ReferenceResolution = new Vector2(800, 600);
        [SerializeField] float m_MatchWidthOrHeight;

        public Vector2 referenceResolution { get => m_ReferenceResolution; set => m_ReferenceResolution = value; }
        public float matchWidthOrHeight { get => m_MatchWidthOrHeight; set => m_MatchWidthOrHeight = value; }
    }

    public class ScrollRect : MonoBehaviour
    {
        [SerializeField] RectTransform m_Content;

        public RectTransform content { get => m_Content; set => m_Content = value; }

        // 1 shows the top of the content, 0 its bottom (content anchored at the top of the view).
        public float verticalNormalizedPosition
        {
            get
            {
                float hidden = HiddenHeight();
                return hidden <= 0 ? 1f : Mathf.Clamp01(1f - m_Content.anchoredPosition.y / hidden);
            }
            set
            {
                if (m_Content == null) return;
                var p = m_Content.anchoredPosition;
                p.y = (1f - Mathf.Clamp01(value)) * Mathf.Max(0f, HiddenHeight());
                m_Content.anchoredPosition = p;
            }
        }

        float HiddenHeight()
        {
            var view = transform as RectTransform;
            return m_Content == null || view == null ? 0f : m_Content.rect.height - view.rect.height;
        }
    }

    public static class LayoutRebuilder
    {
        // No layout groups are simulated: positions come from the layouts as written.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }

    public class AspectRatioFitter : MonoBehaviour
    {
        public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }

        [SerializeField] AspectMode m_AspectMode;
        [SerializeField] float m_AspectRatio = 1f;

        public AspectMode aspectMode { get => m_AspectMode; set { m_AspectMode = value; UpdateRect(); } }
        public float aspectRatio { get => m_AspectRatio; set { m_AspectRatio = value; UpdateRect(); } }

        void OnEnable() => UpdateRect();

        /// <summary>
        /// This runs only on enable and when the mode or ratio is set, so later size changes of
        /// this rect or its parent are not followed, unlike Unity's fitter. For example,
        /// FitInParent with ratio 1 in a 1080x1920 parent is not wide, so it picks 1080x1080.
        /// </summary>
        void UpdateRect()
        {
            var rt = transform as RectTransform;
            if (rt == null || m_AspectRatio <= 0) return;
            var size = rt.rect.size;
            switch (m_AspectMode)
            {
                case AspectMode.WidthControlsHeight: rt.sizeDelta += new Vector2(0f, size.x / m_AspectRatio - size.y); break;
                case AspectMode.HeightControlsWidth: rt.sizeDelta += new Vector2(size.y * m_AspectRatio - size.x, 0f); break;
                case AspectMode.FitInParent:
                case AspectMode.EnvelopeParent:
                    var parent = rt.parent as RectTransform;
                    if (parent == null) return;
                    var ps = parent.rect.size;
                    bool wide = ps.y * m_AspectRatio < ps.x;
                    var want = (wide ^ (m_AspectMode == AspectMode.FitInParent)) ? new Vector2(ps.x, ps.x / m_AspectRatio) : new Vector2(ps.y * m_AspectRatio, ps.y);
                    rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one; rt.anchoredPosition = Vector2.zero;
                    rt.sizeDelta = want - ps;
                    break;
            }
        }
    }
}
