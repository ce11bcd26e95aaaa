// Stand-in for the DOTween tweening library (DG.Tweening): tweens, sequences, eases and the shortcuts the scripts call, advanced each frame by a hidden updater object.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum LoopType { Restart, Yoyo, Incremental }

    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce
    }

    public static class DOTween
    {
        public static Ease defaultEaseType = Ease.OutQuad;
        internal static readonly List<Tween> roots = new List<Tween>();
        private static DOTweenUpdater updater;

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Add(new TweenerCore<float>(() => getter(), v => setter(v), endValue, duration, (a, b, t) => a + (b - a) * t));
        }
        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return Add(new TweenerCore<Vector3>(() => getter(), v => setter(v), endValue, duration, LerpVector));
        }
        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return Add(new TweenerCore<Color>(() => getter(), v => setter(v), endValue, duration,
                (a, b, t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t)));
        }
        // Rotation driven by Euler angles: each axis takes the shortest way from the start angles to endValue.
        public static Tweener To(DOGetter<Quaternion> getter, DOSetter<Quaternion> setter, Vector3 endValue, float duration)
        {
            return Add(EulerTween(() => getter().eulerAngles, v => setter(Quaternion.Euler(v)), endValue, duration));
        }

        public static Sequence Sequence()
        {
            var s = new Sequence();
            Add(s);
            return s;
        }

        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (Tween t in roots.ToArray())
                if (t.active && (Equals(targetOrId, t.id) || Equals(targetOrId, t.target))) { t.Kill(complete); n++; }
            roots.RemoveAll(t => !t.active);
            return n;
        }
        public static int KillAll(bool complete = false)
        {
            Tween[] all = roots.ToArray();
            foreach (Tween t in all) t.Kill(complete);
            roots.RemoveAll(t => !t.active);
            return all.Length;
        }

        internal static TweenerCore<Vector3> EulerTween(Func<Vector3> get, Action<Vector3> set, Vector3 endValue, float duration)
        {
            var tw = new TweenerCore<Vector3>(get, set, endValue, duration, LerpVector);
            tw.adjustEnd = (s, e) => new Vector3(s.x + DeltaAngle(s.x, e.x), s.y + DeltaAngle(s.y, e.y), s.z + DeltaAngle(s.z, e.z));
            return tw;
        }

        internal static T Add<T>(T t) where T : Tween
        {
            EnsureUpdater();
            roots.Add(t);
            return t;
        }

        private static void EnsureUpdater()
        {
            if (updater) return;
            // A destroyed updater means the world was reset: tweens of the old world are dropped.
            if ((object)updater != null) roots.Clear();
            var go = new GameObject("[DOTween]");
            go.hideFlags = HideFlags.HideAndDontSave;
            UnityEngine.Object.DontDestroyOnLoad(go);
            updater = go.AddComponent<DOTweenUpdater>();
        }

        internal static void Update(float dt)
        {
            foreach (Tween t in roots.ToArray())
            {
                if (!t.active || !t.playing || t.nested) continue;
                var target = t.target as UnityEngine.Object;
                if ((object)target != null && !target) { t.Kill(); continue; }
                t.elapsed += dt;
                t.Goto(t.elapsed);
            }
            roots.RemoveAll(t => !t.active || t.nested);
        }

        private static Vector3 LerpVector(Vector3 a, Vector3 b, float t) { return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t); }
        private static float DeltaAngle(float from, float to)
        {
            float d = (to - from) % 360f;
            if (d > 180f) d -= 360f;
            if (d < -180f) d += 360f;
            return d;
        }

        internal static float Evaluate(Ease ease, float t)
        {
            const float c1 = 1.70158f, c2 = c1 * 1.525f, c3 = c1 + 1f;
            const float pi = (float)Math.PI, c4 = 2f * pi / 3f, c5 = 2f * pi / 4.5f;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - (float)Math.Cos(t * pi / 2f);
                case Ease.OutSine: return (float)Math.Sin(t * pi / 2f);
                case Ease.InOutSine: return -((float)Math.Cos(pi * t) - 1f) / 2f;
                case Ease.InQuad: return t * t;
                case Ease.Unset:
                case Ease.OutQuad: return 1f - (1f - t) * (1f - t);
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - Pow(-2f * t + 2f, 2) / 2f;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1f - Pow(1f - t, 3);
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - Pow(-2f * t + 2f, 3) / 2f;
                case Ease.InQuart: return Pow(t, 4);
                case Ease.OutQuart: return 1f - Pow(1f - t, 4);
                case Ease.InOutQuart: return t < 0.5f ? 8f * Pow(t, 4) : 1f - Pow(-2f * t + 2f, 4) / 2f;
                case Ease.InQuint: return Pow(t, 5);
                case Ease.OutQuint: return 1f - Pow(1f - t, 5);
                case Ease.InOutQuint: return t < 0.5f ? 16f * Pow(t, 5) : 1f - Pow(-2f * t + 2f, 5) / 2f;
                case Ease.InExpo: return t <= 0f ? 0f : (float)Math.Pow(2, 10 * t - 10);
                case Ease.OutExpo: return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
                case Ease.InOutExpo:
                    if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                    return t < 0.5f ? (float)Math.Pow(2, 20 * t - 10) / 2f : (2f - (float)Math.Pow(2, -20 * t + 10)) / 2f;
                case Ease.InCirc: return 1f - (float)Math.Sqrt(Math.Max(0f, 1f - t * t));
                case Ease.OutCirc: return (float)Math.Sqrt(Math.Max(0f, 1f - (t - 1f) * (t - 1f)));
                case Ease.InOutCirc:
                    return t < 0.5f ? (1f - (float)Math.Sqrt(Math.Max(0f, 1f - 4f * t * t))) / 2f
                                    : ((float)Math.Sqrt(Math.Max(0f, 1f - Pow(-2f * t + 2f, 2))) + 1f) / 2f;
                case Ease.InElastic:
                    if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                    return -(float)(Math.Pow(2, 10 * t - 10) * Math.Sin((t * 10 - 10.75) * c4));
                case Ease.OutElastic:
                    if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                    return (float)(Math.Pow(2, -10 * t) * Math.Sin((t * 10 - 0.75) * c4)) + 1f;
                case Ease.InOutElastic:
                    if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                    return t < 0.5f ? -(float)(Math.Pow(2, 20 * t - 10) * Math.Sin((20 * t - 11.125) * c5)) / 2f
                                    : (float)(Math.Pow(2, -20 * t + 10) * Math.Sin((20 * t - 11.125) * c5)) / 2f + 1f;
                case Ease.InBack: return c3 * t * t * t - c1 * t * t;
                case Ease.OutBack: return 1f + c3 * Pow(t - 1f, 3) + c1 * Pow(t - 1f, 2);
                case Ease.InOutBack:
                    return t < 0.5f ? Pow(2f * t, 2) * ((c2 + 1f) * 2f * t - c2) / 2f
                                    : (Pow(2f * t - 2f, 2) * ((c2 + 1f) * (t * 2f - 2f) + c2) + 2f) / 2f;
                case Ease.InBounce: return 1f - BounceOut(1f - t);
                case Ease.OutBounce: return BounceOut(t);
                case Ease.InOutBounce: return t < 0.5f ? (1f - BounceOut(1f - 2f * t)) / 2f : (1f + BounceOut(2f * t - 1f)) / 2f;
                default: return t;
            }
        }
        private static float Pow(float x, int n) { float r = 1f; for (int i = 0; i < n; i++) r *= x; return r; }
        private static float BounceOut(float t)
        {
            const float n1 = 7.5625f, d1 = 2.75f;
            if (t < 1f / d1) return n1 * t * t;
            if (t < 2f / d1) { t -= 1.5f / d1; return n1 * t * t + 0.75f; }
            if (t < 2.5f / d1) { t -= 2.25f / d1; return n1 * t * t + 0.9375f; }
            t -= 2.625f / d1; return n1 * t * t + 0.984375f;
        }
    }

    // Hidden object kept across scene loads whose Update advances every live tween.
    internal sealed class DOTweenUpdater : MonoBehaviour
    {
        void Update() { DOTween.Update(Time.deltaTime); }
    }

    public abstract class Tween
    {
        public object id;
        public object target;
        internal float delay, elapsed;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease ease;
        internal TweenCallback onComplete, onKill, onStepComplete;
        internal bool active = true, playing = true, nested, started, completeFired;
        internal int completedLoops;
        private const float Eps = 1e-5f;

        internal abstract float Duration { get; }
        internal virtual void Startup() { }
        internal abstract void ApplyLoop(int loop, float position);
        internal virtual void Rewind() { completedLoops = 0; completeFired = false; }
        internal int LoopCount { get { return loops < 0 ? (nested ? 1 : -1) : loops; } }
        internal float FullDuration { get { return delay + Math.Max(0f, Duration) * Math.Max(1, LoopCount); } }

        // Brings the tween to time t since it began (delay included), firing the callbacks it passes.
        internal void Goto(float t)
        {
            if (t < delay - Eps) return;
            if (!started) { started = true; Startup(); if (!active) return; }
            float tt = Math.Max(0f, t - delay), d = Duration;
            int count = LoopCount;
            if (d <= 0f)
            {
                int until = count < 0 ? completedLoops + 1 : count;
                while (completedLoops < until) { if (!EndLoop()) return; }
                if (count >= 0 && !completeFired) Finish();
                return;
            }
            bool done = count >= 0 && tt >= d * count - Eps;
            if (done && completeFired) return;
            int loop = done ? count - 1 : (int)Math.Floor((tt + Eps) / d);
            float pos = done ? d : Math.Max(0f, Math.Min(d, tt - loop * d));
            if (loop < completedLoops) { completedLoops = loop; completeFired = false; }
            while (completedLoops < loop) { if (!EndLoop()) return; }
            if (done) { if (EndLoop()) Finish(); return; }
            ApplyLoop(loop, pos);
        }

        private bool EndLoop()
        {
            ApplyLoop(completedLoops, Math.Max(0f, Duration));
            if (!active) return false;
            completedLoops++;
            if (onStepComplete != null) onStepComplete();
            return active;
        }

        private void Finish()
        {
            completeFired = true;
            playing = false;
            if (onComplete != null) onComplete();
            if (!nested && active) Kill();
        }

        internal void Kill(bool complete = false)
        {
            if (!active || nested) return;
            if (complete && LoopCount >= 0 && !completeFired)
            {
                playing = true;
                Goto(FullDuration + 1f);
                if (!active) return;
            }
            active = false;
            playing = false;
            KillChildren();
            if (onKill != null) onKill();
        }
        internal virtual void KillChildren() { }
    }

    public abstract class Tweener : Tween
    {
        internal Tweener() { ease = DOTween.defaultEaseType; }
    }

    internal sealed class TweenerCore<T> : Tweener
    {
        private readonly Func<T> get;
        private readonly Action<T> set;
        private readonly Func<T, T, float, T> lerp;
        private readonly float duration;
        private readonly T endValue;
        private T from, to;
        internal Func<T, T, T> adjustEnd;

        internal TweenerCore(Func<T> get, Action<T> set, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            this.get = get; this.set = set; this.endValue = endValue; this.duration = duration; this.lerp = lerp;
        }

        internal override float Duration { get { return duration; } }

        internal override void Startup()
        {
            try
            {
                from = get();
                to = adjustEnd != null ? adjustEnd(from, endValue) : endValue;
            }
            catch (Exception e) { Fail(e); }
        }

        internal override void ApplyLoop(int loop, float position)
        {
            float raw = duration > 0f ? position / duration : 1f;
            bool back = loopType == LoopType.Yoyo && loop % 2 == 1;
            float e = DOTween.Evaluate(ease, back ? 1f - raw : raw);
            if (loopType == LoopType.Incremental) e += loop;
            try { set(lerp(from, to, e)); }
            catch (Exception ex) { Fail(ex); }
        }

        // Like DOTween's safe mode: a tween whose target is gone is killed instead of breaking the frame.
        private void Fail(Exception e)
        {
            Debug.LogWarning("DOTween: tween killed, its target failed: " + e.Message);
            nested = false;
            Kill();
        }
    }

    public sealed class Sequence : Tween
    {
        private sealed class Item { public float start, end; public Tween tween; public TweenCallback callback; }
        private readonly List<Item> items = new List<Item>();
        private float duration, lastPos = -1f;
        private int currentLoop = -1;

        internal Sequence() { ease = Ease.Linear; }

        internal override float Duration { get { return duration; } }

        public Sequence Append(Tween t)
        {
            if (t == null || !t.active) return this;
            t.nested = true;
            t.playing = true;
            DOTween.roots.Remove(t);
            float full = t.FullDuration;
            items.Add(new Item { start = duration, end = duration + full, tween = t });
            duration += full;
            return this;
        }
        public Sequence AppendInterval(float interval)
        {
            duration += Math.Max(0f, interval);
            return this;
        }
        public Sequence AppendCallback(TweenCallback callback)
        {
            if (callback != null) items.Add(new Item { start = duration, end = duration, callback = callback });
            return this;
        }

        internal override void ApplyLoop(int loop, float position)
        {
            bool yoyo = loopType == LoopType.Yoyo;
            if (loop != currentLoop)
            {
                if (currentLoop >= 0 && !yoyo) { Rewind(); completedLoops = loop; }
                currentLoop = loop;
            }
            float p = duration > 0f ? DOTween.Evaluate(ease, position / duration) * duration : 0f;
            if (yoyo && loop % 2 == 1) p = duration - p;
            if (p >= lastPos)
            {
                foreach (Item it in items.ToArray())
                {
                    if (it.callback != null) { if (it.start > lastPos && it.start <= p) it.callback(); }
                    else if (p >= it.start && it.tween.active) it.tween.Goto(p >= it.end ? it.end - it.start : p - it.start);
                    if (!active) return;
                }
            }
            else
            {
                for (int i = items.Count - 1; i >= 0; i--)
                {
                    Item it = items[i];
                    if (it.callback != null) { if (it.start >= p && it.start < lastPos) it.callback(); }
                    else if (it.tween.started && it.tween.active) it.tween.Goto(Math.Max(0f, p - it.start));
                    if (!active) return;
                }
            }
            lastPos = p;
        }

        internal override void Rewind()
        {
            base.Rewind();
            for (int i = items.Count - 1; i >= 0; i--)
            {
                Tween t = items[i].tween;
                if (t == null || !t.started) continue;
                t.Rewind();
                t.ApplyLoop(0, 0f);
            }
            lastPos = -1f;
            currentLoop = -1;
        }

        internal override void KillChildren()
        {
            foreach (Item it in items) if (it.tween != null) { it.tween.active = false; it.tween.playing = false; }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        /// <summary>
        /// Takes effect at any time: Goto subtracts the delay on every call, so changing it on a
        /// running tween shifts its position, while DOTween ignores SetDelay once a tween has
        /// started.
        /// </summary>
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = Math.Max(0f, delay); return t; }
        public static T SetId<T>(this T t, object id) where T : Tween { t.id = id; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { return t.SetLoops(loops, t.loopType); }
        /// <summary>
        /// Changes the loops even on a tween that has started, which DOTween ignores.
        /// </summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops < 0 ? -1 : Math.Max(1, loops);
            t.loopType = loopType;
            return t;
        }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { t.onKill = action; return t; }
        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween { t.onStepComplete = action; return t; }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false) { t.Kill(complete); }
        public static T Play<T>(this T t) where T : Tween { if (t.active && !t.nested && !t.completeFired) t.playing = true; return t; }
        public static bool IsPlaying(this Tween t) { return t.active && t.playing && !t.completeFired; }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            var tw = DOTween.To(() => target.position, v => target.position = v, endValue, duration);
            tw.target = target;
            return tw;
        }
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            var tw = DOTween.Add(DOTween.EulerTween(() => target.rotation.eulerAngles, v => target.rotation = Quaternion.Euler(v), endValue, duration));
            tw.target = target;
            return tw;
        }
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            var tw = DOTween.To(() => target.localPosition.y, v => { Vector3 p = target.localPosition; p.y = v; target.localPosition = p; }, endValue, duration);
            tw.target = target;
            return tw;
        }
    }
}
