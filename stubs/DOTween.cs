// Stand-in for DOTween (DG.Tweening): tweens, sequences and delayed calls stepped by the engine
// stand-in's frames. Start values are read when a tween first plays; a tween whose target is
// destroyed stops.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public enum Ease { Linear, InOutQuad, OutQuad, OutExpo, OutBack, InBack }

    public abstract class Tween
    {
        internal object target;
        internal float duration, elapsed;
        /// <summary>
        /// A tween without SetEase is linear in this stub, while DOTween's default ease is OutQuad.
        /// </summary>
        internal Ease ease = Ease.Linear;
        internal Action onComplete;
        internal bool complete, killed;

        // Moves this tween to time t of its own duration; true once it has reached the end.
        internal bool Goto(float t)
        {
            elapsed = Math.Min(t, duration);
            bool end = t >= duration - 1e-5f;
            Apply(end ? 1f : elapsed / duration);
            if (end && !complete)
            {
                complete = true;
                onComplete?.Invoke();
            }
            return end;
        }

        internal abstract void Apply(float progress);

        public void Kill(bool complete = false)
        {
            if (killed) return;
            if (complete && !this.complete) Goto(duration);
            killed = true;
            DOTween.active.Remove(this);
        }

        public IEnumerator WaitForCompletion()
        {
            while (!complete && !killed) yield return null;
        }

        internal float Eased(float p)
        {
            const float s = 1.70158f;
            switch (ease)
            {
                case Ease.InOutQuad: return p < 0.5f ? 2 * p * p : 1 - 2 * (1 - p) * (1 - p);
                case Ease.OutQuad: return 1 - (1 - p) * (1 - p);
                case Ease.OutExpo: return p >= 1 ? 1 : 1 - MathF.Pow(2, -10 * p);
                case Ease.OutBack: return 1 + (s + 1) * MathF.Pow(p - 1, 3) + s * MathF.Pow(p - 1, 2);
                case Ease.InBack: return (s + 1) * p * p * p - s * p * p;
                default: return p;
            }
        }
    }

    // One value tweened from its value at start-up to an end value, or punched and settled back.
    public class Tweener : Tween
    {
        readonly Func<Vector3> getter;
        readonly Action<Vector3> setter;
        readonly Vector3 end;
        readonly int vibrato;
        readonly bool punch;
        Vector3 start;
        bool started;

        internal Tweener(object target, float duration, Func<Vector3> getter, Action<Vector3> setter, Vector3 end, bool punch = false, int vibrato = 0)
        {
            this.target = target;
            this.duration = duration;
            this.getter = getter;
            this.setter = setter;
            this.end = end;
            this.punch = punch;
            this.vibrato = vibrato;
        }

        internal override void Apply(float p)
        {
            if (!started) { start = getter(); started = true; }
            if (punch) setter(start + end * ((1 - p) * MathF.Sin(p * vibrato * MathF.PI)));
            else setter(start + (end - start) * Eased(p));
        }
    }

    public class Sequence : Tween
    {
        readonly List<(float at, Tween tween)> items = new List<(float, Tween)>();
        float lastStart;

        public Sequence Append(Tween t) { lastStart = duration; return Insert(duration, t); }
        public Sequence Join(Tween t) => Insert(lastStart, t);
        public Sequence AppendInterval(float interval) { duration += interval; return this; }

        Sequence Insert(float at, Tween t)
        {
            DOTween.active.Remove(t);
            items.Add((at, t));
            duration = Math.Max(duration, at + t.duration);
            return this;
        }

        internal override void Apply(float p)
        {
            float now = p >= 1f ? duration : p * duration;
            foreach (var (at, t) in items)
                if (now >= at && !t.complete) t.Goto(now - at);
        }
    }

    sealed class Delay : Tween
    {
        internal override void Apply(float progress) { }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> active = new List<Tween>();

        public static Sequence Sequence() => Add(new Sequence());

        internal static T Add<T>(T tween) where T : Tween
        {
            active.Add(tween);
            return tween;
        }

        internal static void Step(float dt)
        {
            foreach (Tween t in active.ToList())
            {
                if (t.killed) continue;
                if (t.target is UnityEngine.Object o && o == null) { t.Kill(); continue; }
                if (t.Goto(t.elapsed + dt)) t.Kill();
            }
        }
    }

    public static class DOVirtual
    {
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true) =>
            DOTween.Add(new Delay { duration = delay, onComplete = () => callback() });
    }

    public delegate void TweenCallback();

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        // No time scale here: independent update and the default one run alike.
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween => t;
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = () => action(); return t; }
    }

    public static class ShortcutExtensions
    {
        static Tweener Tween(Component target, float duration, Func<Vector3> get, Action<Vector3> set, Vector3 end) =>
            DOTween.Add(new Tweener(target, duration, get, set, end));

        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration) =>
            Tween(t, duration, () => t.position, v => t.position = v, endValue);

        public static Tweener DOScale(this Transform t, float endValue, float duration) =>
            Tween(t, duration, () => t.localScale, v => t.localScale = v, Vector3.one * endValue);

        /// <summary>
        /// elasticity is ignored here and in DOPunchRotation below; in DOTween it sets how far a
        /// punch swings back past its start.
        /// </summary>
        public static Tweener DOPunchScale(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f) =>
            DOTween.Add(new Tweener(t, duration, () => t.localScale, v => t.localScale = v, punch, true, vibrato));

        public static Tweener DOPunchRotation(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            Quaternion start = t.rotation;
            return DOTween.Add(new Tweener(t, duration, () => Vector3.zero, v => t.rotation = Quaternion.Rotate(start, Quaternion.Euler(v)), punch, true, vibrato));
        }

        public static Tweener DOFade(this Image image, float endValue, float duration) =>
            Tween(image, duration, () => new Vector3(image.color.a, 0, 0), v => image.color = new Color(image.color.r, image.color.g, image.color.b, v.x), new Vector3(endValue, 0, 0));

        public static Tweener DOFade(this TextMeshProUGUI text, float endValue, float duration) =>
            Tween(text, duration, () => new Vector3(text.alpha, 0, 0), v => text.alpha = v.x, new Vector3(endValue, 0, 0));

        public static Tweener DOFade(this CanvasGroup group, float endValue, float duration) =>
            Tween(group, duration, () => new Vector3(group.alpha, 0, 0), v => group.alpha = v.x, new Vector3(endValue, 0, 0));

        public static int DOKill(this Component target, bool complete = false)
        {
            var mine = DOTween.active.Where(t => ReferenceEquals(t.target, target)).ToList();
            foreach (Tween t in mine) t.Kill(complete);
            return mine.Count;
        }
    }
}
