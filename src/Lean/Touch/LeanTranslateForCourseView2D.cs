/*
 * Pans and pinch-zooms a 2D course map with LeanTouch gestures. Each Update gathers the filtered
 * fingers and moves the object by their screen delta, but only while its x scale is above 1. It
 * then scales the object by the pinch factor, optionally shifting it so the pinch centre stays
 * under the fingers. After either change, UpdateAnchorPos clamps the anchored position to a range
 * that is zero at scale 1 and widens as the map is enlarged. RectTransform objects are moved
 * through RectTransformUtility in their parent's rectangle, and other objects through a camera's
 * screen-world conversions.
 */
using Lean.Common;
using UnityEngine;

namespace Lean.Touch
{
    // This component translates the current GameObject so it moves with your fingers
    [HelpURL("http://carloswilkes.github.io/Documentation/LeanTouch#LeanTranslate")]
    public class LeanTranslateForCourseView2D : MonoBehaviour
    {
        [Tooltip("Ignore fingers with StartedOverGui?")]
        public bool IgnoreStartedOverGui = true;
        
        [Tooltip("Ignore fingers with IsOverGui?")]
        public bool IgnoreIsOverGui;
        
        [Tooltip("Ignore fingers if the finger count doesn't match? (0 = any)")]
        public int RequiredFingerCount;
        
        [Tooltip("Does translation require an object to be selected?")]
        public LeanSelectable RequiredSelectable;
        
        /// <summary>
        /// Passed straight to RectTransformUtility on the UI paths, where null means screen-space
        /// overlay coordinates; only the non-UI paths fall back through LeanTouch.GetCamera.
        /// </summary>
        [Tooltip("The camera the translation will be calculated using (None = MainCamera)")]
        public Camera Camera;

        [Tooltip("If you want the mouse wheel to simulate pinching then set the strength of it here")]
        [Range(-1.0f, 1.0f)]
        public float WheelSensitivity;

        [Tooltip("Should the scaling be performanced relative to the finger center?")]
        public bool Relative;
        
        [Tooltip("Should the scale value be clamped?")]
        public bool ScaleClamp;

        /// <summary>
        /// ScaleMin is read only by Scale, and only when ScaleClamp is set.
        /// </summary>
        [Tooltip("The minimum scale value on all axes")]
        public Vector3 ScaleMin;
        
        /// <summary>
        /// ScaleMax.x is also read by Update to stop zooming in, even when ScaleClamp is off.
        /// </summary>
        [Tooltip("The maximum scale value on all axes")]
        public Vector3 ScaleMax;

        float _last_scale;
        /// <summary>
        /// Evaluates to 1810, which UpdateAnchorPos subtracts from UIManager.Width and Height when
        /// sizing the allowed pan range.
        /// </summary>
        float map_size = Mathf.Sqrt(3276100f);

        protected virtual void Start()
        {
            // Falls back to a LeanSelectable on this GameObject when none is assigned in the
            // Inspector.
            if (RequiredSelectable == null)
            {
                RequiredSelectable = GetComponent<LeanSelectable>();
            }
        }

        protected virtual void Update()
        {
            // Get the fingers we want to use
            var fingers = LeanSelectable.GetFingers(IgnoreStartedOverGui, IgnoreIsOverGui, RequiredFingerCount, RequiredSelectable);

            // Calculate the screenDelta value based on these fingers
            var screenDelta = LeanGesture.GetScreenDelta(fingers);

            if (screenDelta != Vector2.zero)
            {
                // Panning works only when zoomed in beyond 1 on x. At scale 1 or below the delta
                // is ignored, but UpdateAnchorPos still runs and re-clamps the map.
                var scale = transform.localScale.x;
                if (scale > 1f)
                {

                    if (transform is RectTransform)
                    {
                        TranslateUI(screenDelta);
                    }
                    else
                    {
                        Translate(screenDelta);
                    }
                }
                UpdateAnchorPos();
            }
            // Get the pinch scale of these fingers
            var pinchScale = LeanGesture.GetPinchScale(fingers, WheelSensitivity);

            if (pinchScale != 1.0f)
            {
                // Zooming in stops once the x scale reaches ScaleMax.x, whatever ScaleClamp says.
                // Zooming out (pinchScale below 1) still continues.
                if (pinchScale > 1f && transform.localScale.x >= ScaleMax.x) return;
                // Should this scaling be relative?
                if (Relative == true)
                {
                    // Make sure the pinch scale doesn't modify the translation
                    var pinchScreenCenter = LeanGesture.GetScreenCenter(fingers);

                    // The object's screen position is pushed away from, or pulled toward, the
                    // finger centre by the pinch factor before scaling, so the point under the
                    // fingers stays put.
                    if (transform is RectTransform)
                    {
                        TranslateUIForScale(pinchScale, pinchScreenCenter);
                    }
                    else
                    {
                        TranslateForScale(pinchScale, pinchScreenCenter);
                    }
                }
                // All three axes are multiplied by the same factor; Scale clamps each axis only
                // when ScaleClamp is set.
                Scale(transform.localScale * pinchScale);
                UpdateAnchorPos();
            }
        }

        protected virtual void TranslateUI(Vector2 screenDelta)
        {
            // With a null Camera this works in overlay screen space. The shifted point is then
            // projected back onto the parent's rectangle plane.
            Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(Camera, transform.position);
            screenPoint += screenDelta;
            Vector3 worldPosition;
            // If the parent is not a RectTransform or the point can't be projected, the position
            // is left unchanged for this frame.
            if (RectTransformUtility.ScreenPointToWorldPointInRectangle(transform.parent as RectTransform, screenPoint, Camera, out worldPosition))
            {
                transform.position = worldPosition;
            }
        }

        void UpdateAnchorPos()
        {
            float scale = transform.localScale.x;
            // scale_value turns negative once zoomed in; for example, scale 1.5 gives -0.5. At
            // exactly 1 both limits become 0, which pins the map at its anchor.
            float scale_value = 1.0f - scale;
            RectTransform rt = transform.RectTransform();
            Vector2 pos = rt.anchoredPosition;
            float x = pos.x;
            float y = pos.y;

            // For example, with a Width of 2810 and scale 1.5, max_x = (2810 - 1810) * 2 * -0.5 =
            // -1000.
            float max_x = (UIManager.Width - map_size) * 2f * scale_value;   //맵이미지 이동반경 ( 왼쪽<- ->오른쪽 )
            float max_y = (UIManager.Height - map_size) * 0.2f * scale_value;    //맵이미지 이동반경 ( 위<- ->아래 )

            // Min and Max order the pair because max_x and max_y flip sign with both scale and the
            // size difference, so the clamp range stays valid; the example above gives [-1000,
            // 1000].
            x = Mathf.Clamp(x, Mathf.Min(-max_x, max_x), Mathf.Max(-max_x, max_x));
            pos.x = x;
            y = Mathf.Clamp(y, Mathf.Min(-max_y, max_y), Mathf.Max(-max_y, max_y));
            pos.y = y;
            // Kills any DOTween tweens on rt without completing them, so a running tween does not
            // overwrite the clamped position afterwards.
            DG.Tweening.DOTween.Kill(rt,false);
            rt.anchoredPosition = pos;
        }

        protected virtual void Translate(Vector2 screenDelta)
        {
            // Make sure the camera exists
            var camera = LeanTouch.GetCamera(Camera, gameObject);

            if (camera != null)
            {
                // WorldToScreenPoint keeps depth in z, so ScreenToWorldPoint puts the object back
                // at the same distance from the camera.
                var screenPoint = camera.WorldToScreenPoint(transform.position);
                screenPoint += (Vector3)screenDelta;
                transform.position = camera.ScreenToWorldPoint(screenPoint);
            }
            else
            {
                Debug.LogError("Failed to find camera. Either tag your cameras MainCamera, or set one in this component.", this);
            }
        }

        protected virtual void TranslateUIForScale(float pinchScale, Vector2 pinchScreenCenter)
        {
            Vector2 screenpoint = RectTransformUtility.WorldToScreenPoint(Camera, transform.position);
            // Scales the offset from the pinch centre: with centre x 100, object x 150 and pinch
            // 2, the result is 100 + 50 * 2 = 200.
            screenpoint.x = pinchScreenCenter.x + (screenpoint.x - pinchScreenCenter.x) * pinchScale;
            screenpoint.y = pinchScreenCenter.y + (screenpoint.y - pinchScreenCenter.y) * pinchScale;
            Vector3 worldPosition;
            if (RectTransformUtility.ScreenPointToWorldPointInRectangle(transform.parent as RectTransform, screenpoint, Camera, out worldPosition))
            {
                transform.position = worldPosition;
            }
        }

        protected virtual void TranslateForScale(float pinchScale, Vector2 screenCenter)
        {
            var camera = LeanTouch.GetCamera(Camera, gameObject);

            if (camera != null)
            {
                // This is the same centre-relative offset as TranslateUIForScale, done through the
                // camera; z depth is kept, so the object stays at its distance.
                var screenPoint = camera.WorldToScreenPoint(transform.position);
                screenPoint.x = screenCenter.x + (screenPoint.x - screenCenter.x) * pinchScale;
                screenPoint.y = screenCenter.y + (screenPoint.y - screenCenter.y) * pinchScale;
                transform.position = camera.ScreenToWorldPoint(screenPoint);
            }
            else
            {
                Debug.LogError("Failed to find camera. Either tag your cameras MainCamera, or set one in this component.", this);
            }
        }

        protected virtual void Scale(Vector3 scale)
        {
            if (ScaleClamp == true)
            {
                // Each axis is clamped separately, so unequal min and max values can leave the
                // scale non-uniform.
                scale.x = Mathf.Clamp(scale.x, ScaleMin.x, ScaleMax.x);
                scale.y = Mathf.Clamp(scale.y, ScaleMin.y, ScaleMax.y);
                scale.z = Mathf.Clamp(scale.z, ScaleMin.z, ScaleMax.z);
            }

            transform.localScale = scale;
        }
    }
}
