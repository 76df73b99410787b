// Stand-in for Unity's Input on a phone: touches and the back key come from scripts that Phone queues (Tap, Drag,
// Pinch, Swipe, Key); an EngineLoop hook at order 0 plays one scripted frame per engine frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public enum KeyCode { None = 0, Escape = 27 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    public static class Input
    {
        static readonly object _lock = new object();
        static readonly Queue<Vector2[]> _frames = new Queue<Vector2[]>();
        static List<KeyCode> _pendingKeys = new List<KeyCode>();
        static List<KeyCode> _keysDown = new List<KeyCode>();
        static Vector2[] _previous = new Vector2[0];
        static Touch[] _touches = new Touch[0];

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Register()
        {
            EngineLoop.AddHook(0, Tick);
            EngineLoop.OnReset += Clear;
        }

        public static bool GetKeyDown(KeyCode key) => _keysDown.Contains(key);
        public static int touchCount => _touches.Length;
        public static Touch GetTouch(int index) => _touches[index];

        // Stand-in only: the key is down during the next frame.
        public static void QueueKey(KeyCode key) { lock (_lock) _pendingKeys.Add(key); }

        // Stand-in only: one entry per frame, listing the screen positions of fingers 0..n-1 on that frame. A finger
        // that appears begins, one that stays moves, one that is missing on the next frame (or after the last
        // frame) ends there, at its last position.
        public static void QueueFrames(IEnumerable<Vector2[]> frames)
        {
            lock (_lock) { foreach (var f in frames) _frames.Enqueue(f ?? new Vector2[0]); _frames.Enqueue(new Vector2[0]); }
        }

        // Stand-in only: true while queued keys or finger frames have not all been played.
        public static bool Busy { get { lock (_lock) return _frames.Count > 0 || _pendingKeys.Count > 0 || _previous.Length > 0; } }

        static void Tick()
        {
            Vector2[] now;
            lock (_lock)
            {
                _keysDown = _pendingKeys;
                _pendingKeys = new List<KeyCode>();
                now = _frames.Count > 0 ? _frames.Dequeue() : new Vector2[0];
            }
            var list = new List<Touch>();
            for (int i = 0; i < Math.Max(now.Length, _previous.Length); i++)
            {
                bool was = i < _previous.Length, isDown = i < now.Length;
                if (isDown && !was) list.Add(new Touch { fingerId = i, position = now[i], phase = TouchPhase.Began, tapCount = 1 });
                else if (isDown) list.Add(new Touch { fingerId = i, position = now[i], deltaPosition = now[i] - _previous[i], tapCount = 1,
                                                      phase = now[i] == _previous[i] ? TouchPhase.Stationary : TouchPhase.Moved });
                else if (was) list.Add(new Touch { fingerId = i, position = _previous[i], phase = TouchPhase.Ended, tapCount = 1 });
            }
            _previous = now;
            _touches = list.ToArray();
        }

        static void Clear()
        {
            lock (_lock) { _frames.Clear(); _pendingKeys.Clear(); }
            _keysDown = new List<KeyCode>();
            _previous = new Vector2[0];
            _touches = new Touch[0];
        }
    }
}
