// Stand-in for the Lean Touch plug-in (Lean.Touch / Lean.Common): fingers built each frame from the stand-in
// Input's touches (EngineLoop hook at order 10, after Input's at 0), the finger events, gestures (centre, delta,
// pinch), screen-depth conversion and LeanSelectable's finger filter. A finger that goes up within TapThreshold
// seconds of going down, having moved less than the swipe distance, is a tap.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Lean.Touch
{
    public class LeanFinger
    {
        public int Index;
        public float Age;
        public bool Set, LastSet, Tap;
        public int TapCount;
        public Vector2 StartScreenPosition, LastScreenPosition, ScreenPosition;
        public bool StartedOverGui;
        internal float LastTapTime = float.NegativeInfinity;
        internal Vector2 LastTapPosition;

        public bool Down => Set && !LastSet;
        public bool Up => !Set && LastSet;
        public Vector2 ScreenDelta => ScreenPosition - LastScreenPosition;
        public Vector2 SwipeScreenDelta => ScreenPosition - StartScreenPosition;
        public bool IsOverGui => LeanTouch.PointOverGui(ScreenPosition);
    }

    public class LeanTouch : MonoBehaviour
    {
        public static float TapThreshold = 0.2f;
        public static float SwipeThreshold = 50f;   // pixels at ReferenceDpi
        public static int ReferenceDpi = 200;
        public static List<LeanFinger> Fingers = new List<LeanFinger>();
        public static List<LeanFinger> InactiveFingers = new List<LeanFinger>();

        public static event Action<LeanFinger> OnFingerDown, OnFingerUp, OnFingerTap;

        // Tells whether a screen point is over the GUI; by default: over an active, raycast-target Graphic on the
        // UI layer (Lean's default GuiLayers) that sits under an active Canvas.
        public static Func<Vector2, bool> GuiHitTest = DefaultGuiHitTest;

        public static float ScalingFactor => Screen.dpi > 0 ? Screen.dpi / ReferenceDpi : 1f;
        public static float ScaledSwipeThreshold => SwipeThreshold * ScalingFactor;

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Register()
        {
            EngineLoop.AddHook(10, UpdateFingers);
            EngineLoop.OnReset += () =>
            {
                Fingers.Clear(); InactiveFingers.Clear();
                OnFingerDown = OnFingerUp = OnFingerTap = null;
            };
        }

        public static bool PointOverGui(Vector2 screenPosition) => GuiHitTest != null && GuiHitTest(screenPosition);

        public static List<LeanFinger> GetFingers(bool ignoreIfStartedOverGui, bool ignoreIfOverGui, int requiredFingerCount = 0)
        {
            var list = new List<LeanFinger>();
            foreach (var f in Fingers)
            {
                if (ignoreIfStartedOverGui && f.StartedOverGui) continue;
                if (ignoreIfOverGui && f.IsOverGui) continue;
                list.Add(f);
            }
            if (requiredFingerCount > 0 && list.Count != requiredFingerCount) list.Clear();
            return list;
        }

        public static Camera GetCamera(Camera currentCamera, GameObject gameObject = null)
        {
            if (currentCamera != null) return currentCamera;
            if (gameObject != null)
            {
                var own = gameObject.GetComponent<Camera>();
                if (own != null) return own;
            }
            return Camera.main;
        }

        static void UpdateFingers()
        {
            float now = Time.time, dt = Time.deltaTime;
            // Fingers that went up last frame leave; the others start a new frame.
            for (int i = Fingers.Count - 1; i >= 0; i--)
                if (!Fingers[i].Set) { InactiveFingers.Add(Fingers[i]); Fingers.RemoveAt(i); }
            foreach (var f in Fingers)
            {
                f.LastSet = f.Set; f.LastScreenPosition = f.ScreenPosition; f.Tap = false;
                f.Set = false; // set again below while its touch lasts
            }
            for (int i = 0; i < Input.touchCount; i++)
            {
                var t = Input.GetTouch(i);
                var f = Fingers.Find(x => x.Index == t.fingerId);
                bool ended = t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled;
                if (f == null)
                {
                    f = InactiveFingers.Find(x => x.Index == t.fingerId);
                    if (f != null) InactiveFingers.Remove(f); else f = new LeanFinger { Index = t.fingerId };
                    f.Age = 0f; f.LastSet = false; f.Tap = false;
                    f.StartScreenPosition = f.LastScreenPosition = f.ScreenPosition = t.position;
                    f.StartedOverGui = PointOverGui(t.position);
                    f.Set = true; // even a touch first seen as it ends goes down now and up next frame
                    Fingers.Add(f);
                    continue;
                }
                f.ScreenPosition = t.position;
                f.Set = !ended;
            }
            foreach (var f in Fingers)
            {
                if (f.LastSet) f.Age += dt;
                if (!f.Up) continue;
                if (f.Age <= TapThreshold && f.SwipeScreenDelta.magnitude < ScaledSwipeThreshold)
                {
                    f.Tap = true;
                    bool again = now - f.LastTapTime <= TapThreshold * 2f && (f.ScreenPosition - f.LastTapPosition).magnitude < ScaledSwipeThreshold;
                    f.TapCount = again ? f.TapCount + 1 : 1;
                    f.LastTapTime = now; f.LastTapPosition = f.ScreenPosition;
                }
            }
            var snapshot = new List<LeanFinger>(Fingers);
            foreach (var f in snapshot)
            {
                if (f.Down) OnFingerDown?.Invoke(f);
                if (f.Up) OnFingerUp?.Invoke(f);
                if (f.Tap) OnFingerTap?.Invoke(f);
            }
        }

        static bool DefaultGuiHitTest(Vector2 screenPoint)
        {
            int uiLayer = LayerMask.NameToLayer("UI");
            foreach (var g in UnityEngine.Object.FindObjectsOfType<Graphic>())
            {
                if (g == null || !g.isActiveAndEnabled || !g.raycastTarget || g.gameObject.layer != uiLayer) continue;
                var canvas = g.GetComponentInParent<Canvas>();
                if (canvas == null || !canvas.isActiveAndEnabled) continue;
                var cam = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
                if (g.rectTransform != null && RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, screenPoint, cam)) return true;
            }
            return false;
        }
    }

    public static class LeanGesture
    {
        public static Vector2 GetScreenCenter(List<LeanFinger> fingers)
        {
            var sum = Vector2.zero; int n = 0;
            if (fingers != null) foreach (var f in fingers) { sum += f.ScreenPosition; n++; }
            return n > 0 ? sum / n : Vector2.zero;
        }
        public static Vector2 GetLastScreenCenter(List<LeanFinger> fingers)
        {
            var sum = Vector2.zero; int n = 0;
            if (fingers != null) foreach (var f in fingers) { sum += f.LastScreenPosition; n++; }
            return n > 0 ? sum / n : Vector2.zero;
        }

        public static Vector2 GetScreenDelta() => GetScreenDelta(LeanTouch.Fingers);
        public static Vector2 GetScreenDelta(List<LeanFinger> fingers)
        {
            var sum = Vector2.zero; int n = 0;
            if (fingers != null) foreach (var f in fingers) { sum += f.ScreenDelta; n++; }
            return n > 0 ? sum / n : Vector2.zero;
        }

        // The ratio of the fingers' mean distance from their centre now to that of last frame (1 with fewer than
        // two fingers). The phone has no mouse wheel, so wheelSensitivity changes nothing.
        public static float GetPinchScale(float wheelSensitivity = 0f) => GetPinchScale(LeanTouch.Fingers, wheelSensitivity);
        public static float GetPinchScale(List<LeanFinger> fingers, float wheelSensitivity = 0f)
        {
            if (fingers == null || fingers.Count < 2) return 1f;
            Vector2 c = GetScreenCenter(fingers), lc = GetLastScreenCenter(fingers);
            float d = 0f, ld = 0f;
            foreach (var f in fingers) { d += (f.ScreenPosition - c).magnitude; ld += (f.LastScreenPosition - lc).magnitude; }
            return ld > 0f && d > 0f ? d / ld : 1f;
        }
    }

    public struct LeanScreenDepth
    {
        public enum ConversionType { FixedDistance, DepthIntercept }

        public ConversionType Conversion;
        public Camera Camera;
        public float Distance;

        public Vector3 Convert(Vector2 screenPoint, GameObject gameObject = null, Transform ignore = null)
        {
            TryConvert(out var p, screenPoint, gameObject, ignore);
            return p;
        }

        public Vector3 ConvertDelta(Vector2 lastScreenPoint, Vector2 screenPoint, GameObject gameObject = null, Transform ignore = null)
            => Convert(screenPoint, gameObject, ignore) - Convert(lastScreenPoint, gameObject, ignore);

        // FixedDistance: Distance in front of the camera; DepthIntercept: where the ray meets the world plane z = Distance.
        public bool TryConvert(out Vector3 position, Vector2 screenPoint, GameObject gameObject = null, Transform ignore = null)
        {
            position = Vector3.zero;
            var camera = LeanTouch.GetCamera(Camera, gameObject);
            if (camera == null) { Debug.LogError("Failed to find camera. Either tag your camera MainCamera, or set one in this component."); return false; }
            var ray = camera.ScreenPointToRay(screenPoint);
            switch (Conversion)
            {
                case ConversionType.DepthIntercept:
                    if (ray.direction.z == 0f) return false;
                    position = ray.origin + ray.direction * ((Distance - ray.origin.z) / ray.direction.z);
                    return true;
                default:
                    position = camera.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, Distance));
                    return true;
            }
        }
    }
}

namespace Lean.Common
{
    using Lean.Touch;

    public class LeanSelectable : MonoBehaviour
    {
        // Nothing in this app selects objects (no LeanSelect), so IsSelected only changes when set from code.
        public bool IsSelected;

        // All fingers that pass the filters when no selectable is required; none while a required one is unselected.
        public static List<LeanFinger> GetFingers(bool ignoreIfStartedOverGui, bool ignoreIfOverGui, int requiredFingerCount = 0, LeanSelectable requiredSelectable = null)
        {
            if (requiredSelectable != null && !requiredSelectable.IsSelected) return new List<LeanFinger>();
            return LeanTouch.GetFingers(ignoreIfStartedOverGui, ignoreIfOverGui, requiredFingerCount);
        }
    }
}
