// Stand-in of the phone and of the parent Android activity that starts the player: the intent extras, the network
// switch, the activity callbacks (setFinishCode, onChangedChCode), and the driver a person or a test uses to play:
// Tap/Type on controls by hierarchy path, Key, Drag/Pinch/Swipe finger scripts, Pause/Resume, and a text Screen dump.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Phone
    {
        public static Dictionary<string, string> Extras = new Dictionary<string, string>();
        public static bool Online = true;
        public static int? FinishCode;
        public static string FinishPackage;
        public static List<string> ChangedChCodes = new List<string>();
        public static event Action<int> Finished;

        static readonly Vector2 Centre = new Vector2(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f);

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Register() => EngineLoop.OnReset += Reset;

        // Back to a phone with no extras, online, nothing finished (EngineLoop.Reset calls it; Finished keeps its handlers).
        public static void Reset()
        {
            Extras = new Dictionary<string, string>();
            Online = true;
            FinishCode = null;
            FinishPackage = null;
            ChangedChCodes = new List<string>();
        }

        // ---- the activity, as AndroidJavaClass/AndroidJavaObject reach it ----
        internal static object JavaGetStatic(string kind, string field)
        {
            if (kind == "com.unity3d.player.UnityPlayer" && field == "currentActivity") return new AndroidJavaObject("activity", true);
            throw new InvalidOperationException($"java.lang.NoSuchFieldError: {kind}.{field}");
        }

        internal static object JavaCall(string kind, string method, object[] args)
        {
            switch (kind + "." + method)
            {
                case "activity.getIntent": return new AndroidJavaObject("intent", true);
                case "intent.getStringExtra": return Extras.TryGetValue((string)args[0], out var v) ? v : null;
                case "activity.runOnUiThread": ((AndroidJavaRunnable)args[0])(); return null;
                case "activity.setFinishCode":
                    int code = Convert.ToInt32(args[0], CultureInfo.InvariantCulture);
                    FinishCode = code;
                    FinishPackage = args.Length > 1 ? args[1] as string : null;
                    Console.WriteLine($"setFinishCode {code} {FinishPackage ?? "null"}");
                    Finished?.Invoke(code);
                    return null;
                case "activity.onChangedChCode":
                    ChangedChCodes.Add(args[0] as string);
                    Console.WriteLine($"onChangedChCode {args[0] ?? "null"}");
                    return null;
            }
            throw new InvalidOperationException($"java.lang.NoSuchMethodError: {kind}.{method}");
        }

        // ---- driver ----
        // The first active live object whose hierarchy path is `path` or ends with "/" + path.
        public static GameObject Find(string path)
        {
            path = (path ?? "").Trim('/');
            foreach (var go in EngineLoop.LiveObjects().SelectMany(Walk))
            {
                if (!go.activeInHierarchy) continue;
                var p = PathOf(go);
                if (p == path || p.EndsWith("/" + path)) return go;
            }
            return null;
        }

        public static string PathOf(GameObject go)
        {
            var parts = new List<string>();
            for (var t = go.transform; t != null; t = t.parent) parts.Insert(0, t.name);
            return string.Join("/", parts);
        }

        static IEnumerable<GameObject> Walk(GameObject go)
        {
            yield return go;
            foreach (Transform ch in go.transform) foreach (var x in Walk(ch.gameObject)) yield return x;
        }

        // Presses the Button (onClick) or Toggle (flips isOn) on the object or, as a click bubbles, its nearest
        // ancestor, if it is active and interactable; the finger also lands there for the next two frames, so touch
        // listeners see the tap. Exceptions from the handlers are logged, as Unity's event system does. What the handlers
        // Destroy is gone when the tap returns, as at the end of the frame that delivers input in Unity.
        public static bool Tap(string path)
        {
            Canvas.ForceUpdateCanvases();
            Selectable target = Handler<Selectable>(Find(path), s => s is Button || s is Toggle);
            var button = target as Button;
            var toggle = target as Toggle;
            if (target == null || !target.IsInteractable()) return false;
            Finger(target.gameObject);
            try { if (button != null) button.onClick.Invoke(); else toggle.isOn = !toggle.isOn; }
            catch (Exception e) { Debug.LogException(e); }
            EngineLoop.RunDestroys();
            return true;
        }

        // Types into an active, interactable InputField: its text becomes `text`, then onEndEdit runs (Destroys as for Tap).
        public static bool Type(string path, string text)
        {
            Canvas.ForceUpdateCanvases();
            var field = Handler<InputField>(Find(path), f => true);
            if (field == null || !field.IsInteractable()) return false;
            Finger(field.gameObject);
            try { field.text = text; field.onEndEdit.Invoke(field.text); }
            catch (Exception e) { Debug.LogException(e); }
            EngineLoop.RunDestroys();
            return true;
        }

        static T Handler<T>(GameObject go, Func<T, bool> accepts) where T : Component
        {
            for (var t = go != null ? go.transform : null; t != null; t = t.parent)
                foreach (var c in t.GetComponents<T>()) if (accepts(c)) return c;
            return null;
        }

        static void Finger(GameObject go)
        {
            var p = go.transform.position;
            Input.QueueFrames(new[] { new[] { new Vector2(p.x, p.y) } });
        }

        public static void Key(KeyCode key) => Input.QueueKey(key);

        // One finger from (x, y) (default: the screen centre) moving by (dx, dy) over 6 frames.
        public static void Drag(float dx, float dy, float x = -1, float y = -1) => Move(Start(x, y), new Vector2(dx, dy), 6);

        // A one-finger horizontal move over 10 frames.
        public static void Swipe(float dx, float x = -1, float y = -1) => Move(Start(x, y), new Vector2(dx, 0f), 10);

        // Two fingers 300 px apart around (x, y) spreading (scale > 1) or closing to `scale` times that over 6 frames.
        public static void Pinch(float scale, float x = -1, float y = -1)
        {
            var c = Start(x, y);
            var frames = new List<Vector2[]>();
            for (int k = 0; k <= 6; k++)
            {
                float half = 150f * Mathf.Lerp(1f, scale, k / 6f);
                frames.Add(new[] { c - new Vector2(half, 0f), c + new Vector2(half, 0f) });
            }
            Input.QueueFrames(frames);
        }

        static Vector2 Start(float x, float y) => x < 0 || y < 0 ? Centre : new Vector2(x, y);

        static void Move(Vector2 from, Vector2 by, int steps)
        {
            var frames = new List<Vector2[]>();
            for (int k = 0; k <= steps; k++) frames.Add(new[] { from + by * (k / (float)steps) });
            Input.QueueFrames(frames);
        }

        // OnApplicationPause(true/false) on every live MonoBehaviour, as when the app goes to the background and back.
        public static void Pause() => EngineLoop.BroadcastPause(true);
        public static void Resume() => EngineLoop.BroadcastPause(false);

        // ---- screen dump ----
        // One line per active object under each root Canvas, indented by depth, with its screen position, its scale where
        // that is not 1 and what its controls show; then the main camera's pose and the world positions of active objects
        // named like "ball" outside the canvases.
        public static string Screen()
        {
            Canvas.ForceUpdateCanvases();
            var sb = new StringBuilder();
            var roots = EngineLoop.LiveObjects();
            foreach (var root in roots)
                foreach (var go in Walk(root))
                {
                    var canvas = go.GetComponent<Canvas>();
                    if (go.activeInHierarchy && canvas != null && canvas.isRootCanvas) Dump(go, 0, sb);
                }
            var cam = Camera.main;
            if (cam != null)
                sb.Append("camera: pos ").Append(V(cam.transform.position)).Append(" rot ").Append(V(cam.transform.eulerAngles)).Append('\n');
            foreach (var root in roots)
                foreach (var go in Walk(root))
                    if (go.activeInHierarchy && go.name.IndexOf("ball", StringComparison.OrdinalIgnoreCase) >= 0 && go.GetComponentInParent<Canvas>() == null)
                        sb.Append("ball ").Append(go.name).Append(": ").Append(V(go.transform.position)).Append('\n');
            return sb.ToString();
        }

        static void Dump(GameObject go, int depth, StringBuilder sb)
        {
            if (!go.activeSelf) return;
            sb.Append(' ', depth * 2).Append(go.name);
            var pos = go.transform.position;
            sb.Append(string.Format(CultureInfo.InvariantCulture, " ({0:0}, {1:0})", pos.x, pos.y));
            var scale = go.transform.localScale;
            if (scale != Vector3.one) sb.Append(" x").Append(scale.x.ToString("0.##", CultureInfo.InvariantCulture));
            var text = go.GetComponent<Text>();
            if (text != null && text.enabled) sb.Append(" [Text] ").Append(Quote(text.text));
            var button = go.GetComponent<Button>();
            if (button != null) sb.Append(" [Button] ").Append(button.IsInteractable() ? "interactable" : "disabled");
            var toggle = go.GetComponent<Toggle>();
            if (toggle != null) sb.Append(" [Toggle] ").Append(toggle.isOn ? "on" : "off");
            var input = go.GetComponent<InputField>();
            if (input != null) sb.Append(" [InputField] ").Append(Quote(input.text));
            var raw = go.GetComponent<RawImage>();
            if (raw != null && raw.enabled) sb.Append(" [RawImage] ").Append(raw.texture != null ? $"texture {raw.texture.width}x{raw.texture.height}" : "no texture");
            sb.Append('\n');
            foreach (Transform ch in go.transform) Dump(ch.gameObject, depth + 1, sb);
        }

        static string Quote(string s) => "\"" + (s ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n") + "\"";
        static string V(Vector3 v) => string.Format(CultureInfo.InvariantCulture, "({0:0.00}, {1:0.00}, {2:0.00})", v.x, v.y, v.z);
    }
}
