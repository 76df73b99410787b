// Stand-in for the DOTween plug-in (namespace DG.Tweening): tweeners driven by getter/setter pairs, sequences,
// loops, the easing curves src/ names, delayed calls, kill by target. Tweens advance by Time.deltaTime from an
// EngineLoop hook (order 20); a tween whose Unity-object target has been destroyed stops.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Tweens change a value through a getter and setter pair. DOTween keeps a list of running
    /// tweens and, once a frame, moves each forward by Time.deltaTime through GotoTotal. GotoTotal
    /// waits out the delay, runs Startup once (a tweener reads its start value there), replays any
    /// loops already passed and fires onComplete at the end. A Sequence takes its children out of
    /// that list, drives them from its own position and rewinds them on each new loop. Tweens that
    /// are killed or complete leave the list after each pass, as do those whose Unity-object target
    /// was destroyed.
    /// </summary>
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public enum Ease { Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InBack, OutBack, InOutBack }

    public abstract class Tween
    {
        public object target;
        internal float duration, delay, elapsed;
        internal int loops = 1, curLoop;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onComplete;
        internal Sequence parent;
        internal bool started, complete, killed;

        internal float FullDuration => loops < 0 ? float.PositiveInfinity : delay + duration * loops;

        internal abstract void Startup();
        internal abstract void Apply(int loop, float pos);
        internal virtual void OnLoopRestart() { }

        internal bool TargetDestroyed => target is UnityEngine.Object o && o == null;

        // Moves the tween to `total` seconds since its start (delay included), firing callbacks on the way.
        internal void GotoTotal(float total)
        {
            if (killed || complete) return;
            elapsed = total;
            if (total < delay) return;
            if (!started) { started = true; Startup(); }
            float t = total - delay;
            bool finished = duration <= 0f || (loops >= 0 && t >= duration * loops);
            int loop = duration <= 0f ? 0 : finished ? Math.Max(loops, 1) - 1 : (int)(t / duration);
            float pos = finished ? duration : t - loop * duration;
            while (curLoop < loop)
            {
                Apply(curLoop, duration);
                curLoop++;
                OnLoopRestart();
            }
            Apply(loop, pos);
            if (finished)
            {
                complete = true;
                Invoke(onComplete);
            }
        }

        internal void Rewind()
        {
            if (started) Apply(0, 0f);
            complete = false; curLoop = 0; elapsed = 0f;
        }

        public void Kill(bool complete = false)
        {
            if (killed) return;
            if (complete && !this.complete && loops >= 0) GotoTotal(FullDuration);
            killed = true;
        }

        internal static void Invoke(TweenCallback cb)
        {
            if (cb == null) return;
            try { cb(); }
            catch (Exception e) { Debug.LogError("DOTween: exception in a tween callback: " + e); }
        }
    }

    public abstract class Tweener : Tween { }

    public sealed class TweenerCore<T> : Tweener
    {
        readonly DOGetter<T> getter;
        readonly DOSetter<T> setter;
        readonly Func<T, T, float, T> lerp;
        internal T startValue, endValue;

        internal TweenerCore(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            this.getter = getter; this.setter = setter; this.endValue = endValue; this.duration = duration; this.lerp = lerp;
        }

        internal override void Startup() => startValue = getter();

        internal override void Apply(int loop, float pos)
        {
            float f = duration <= 0f ? 1f : pos / duration;
            setter(lerp(startValue, endValue, EaseCurve.Evaluate(ease, f)));
        }
    }

    public sealed class Sequence : Tween
    {
        readonly List<KeyValuePair<float, Tween>> items = new List<KeyValuePair<float, Tween>>();

        internal Sequence() { ease = Ease.Linear; }

        public Sequence Append(Tween t) => Insert(duration, t);

        internal Sequence Insert(float atPosition, Tween t)
        {
            if (t == null) return this;
            DOTween.Tweens.Remove(t);
            t.parent = this;
            if (t.loops < 0) t.loops = 1;
            items.Add(new KeyValuePair<float, Tween>(atPosition, t));
            duration = Math.Max(duration, atPosition + t.FullDuration);
            return this;
        }

        internal override void Startup() { }

        internal override void Apply(int loop, float pos)
        {
            foreach (var it in items)
            {
                var child = it.Value;
                if (child.killed) continue;
                if (child.TargetDestroyed) { child.killed = true; continue; }
                float local = pos - it.Key;
                if (local < 0f) continue; // not reached yet in this loop
                child.GotoTotal(Math.Min(local, child.FullDuration));
            }
        }

        internal override void OnLoopRestart()
        {
            for (int i = items.Count - 1; i >= 0; i--) items[i].Value.Rewind();
        }
    }

    internal static class EaseCurve
    {
        const float Overshoot = 1.70158f;

        public static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - (float)Math.Cos(t * Math.PI / 2);
                case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
                case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
                case Ease.InQuad: return t * t;
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
                case Ease.InBack: return t * t * ((Overshoot + 1f) * t - Overshoot);
                case Ease.OutBack: { float u = t - 1f; return u * u * ((Overshoot + 1f) * u + Overshoot) + 1f; }
                case Ease.InOutBack:
                {
                    float s = Overshoot * 1.525f;
                    if (t < 0.5f) { float u = 2f * t; return 0.5f * (u * u * ((s + 1f) * u - s)); }
                    else { float u = 2f * t - 2f; return 0.5f * (u * u * ((s + 1f) * u + s) + 2f); }
                }
                default: return t * (2f - t); // OutQuad, DOTween's default ease
            }
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> Tweens = new List<Tween>();

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            EngineLoop.AddHook(20, Update);
            EngineLoop.OnReset += () => Tweens.Clear();
        }

        static void Update()
        {
            float dt = Time.deltaTime;
            foreach (var t in Tweens.ToArray())
            {
                if (t.killed || t.complete) continue;
                if (t.TargetDestroyed) { t.killed = true; continue; }
                try { t.GotoTotal(t.elapsed + dt); }
                catch (Exception e) { t.killed = true; Debug.LogWarning("DOTween: tween stopped after an exception: " + e.Message); }
            }
            Tweens.RemoveAll(t => t.killed || t.complete);
        }

        internal static T Add<T>(T t) where T : Tween { Tweens.Add(t); return t; }

        public static Sequence Sequence() => Add(new Sequence());

        public static TweenerCore<float> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => Add(new TweenerCore<float>(getter, setter, endValue, duration, (a, b, f) => a + (b - a) * f));

        public static TweenerCore<Vector3> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
            => Add(new TweenerCore<Vector3>(getter, setter, endValue, duration,
                (a, b, f) => new Vector3(a.x + (b.x - a.x) * f, a.y + (b.y - a.y) * f, a.z + (b.z - a.z) * f)));

        public static TweenerCore<Color> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
            => Add(new TweenerCore<Color>(getter, setter, endValue, duration,
                (a, b, f) => new Color(a.r + (b.r - a.r) * f, a.g + (b.g - a.g) * f, a.b + (b.b - a.b) * f, a.a + (b.a - a.a) * f)));

        // Kills every running tween (or sequence) whose target is `targetOrId`; returns how many.
        public static int Kill(object targetOrId, bool complete = false)
        {
            if (targetOrId == null) return 0;
            int n = 0;
            foreach (var t in Tweens.ToArray())
                if (!t.killed && Equals(t.target, targetOrId)) { t.Kill(complete); n++; }
            Tweens.RemoveAll(t => t.killed);
            return n;
        }
    }

    public static class DOVirtual
    {
        /// <summary>
        /// The delay always counts Time.deltaTime, whatever ignoreTimeScale says, whereas DOTween
        /// counts unscaled time for a DelayedCall when ignoreTimeScale is true.
        /// </summary>
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            var s = DOTween.Sequence();
            s.delay = Math.Max(0f, delay);
            s.onComplete = callback;
            return s;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease == Ease.Unset ? Ease.OutQuad : ease; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops == 0 ? 1 : loops; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }

    public static class ShortcutExtensions
    {
        public static TweenerCore<Vector3> DOScale(this Transform target, Vector3 endValue, float duration)
        {
            var t = DOTween.To(() => target.localScale, v => target.localScale = v, endValue, duration);
            t.target = target;
            return t;
        }

        public static TweenerCore<Vector3> DOScale(this Transform target, float endValue, float duration)
            => target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static TweenerCore<Color> DOColor(this Material target, Color endValue, float duration)
        {
            var t = DOTween.To(() => target.color, c => target.color = c, endValue, duration);
            t.target = target;
            return t;
        }
    }
}
