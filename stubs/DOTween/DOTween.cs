// Stand-in for the DOTween package (DG.Tweening): a small working tween engine advanced each frame,
// in scaled time, by a hidden behaviour. Tweens, sequences, eases, loops, callbacks, kill and the
// shortcut methods the scripts call. Written from the callers; not DOTween's code.
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Core;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T value);
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Unset, Linear, InQuad, OutQuad, InOutQuad, InQuart }

    public abstract class Tween
    {
        internal float duration;
        internal Ease ease = Ease.OutQuad;
        internal int loops = 1;
        internal bool speedBased;
        internal object target;
        internal GameObject link;
        internal TweenCallback onComplete, onKill;
        internal bool active = true, started, completed;
        internal float elapsed;

        // Captures start values; called when the tween first plays.
        internal abstract void Startup();
        // Puts the tween at local time `to` within one loop, coming from `from`.
        internal abstract void Render(float from, float to, int loop);
        internal virtual float Duration => duration;

        internal bool TargetGone =>
            (link is not null && !link) || (target is Object o && !o);
    }

    public class Tweener : Tween
    {
        internal Action startup;
        internal Action<float> apply;
        internal Func<float> distance;

        internal override void Startup()
        {
            startup?.Invoke();
            if (speedBased && distance != null) duration = duration > 0f ? distance() / duration : 0f;
        }

        internal override void Render(float from, float to, int loop)
        {
            float d = Duration;
            float p = d > 0f ? Mathf.Clamp01(to / d) : 1f;
            apply(DOTween.Evaluate(ease, p));
        }
    }

    public sealed class Sequence : Tween
    {
        internal readonly List<(float at, Tween tween)> items = new List<(float, Tween)>();
        internal readonly List<(float at, TweenCallback cb)> callbacks = new List<(float, TweenCallback)>();
        internal float end;

        public Sequence() { ease = Ease.Linear; }
        internal override float Duration => end;
        internal override void Startup() { }

        internal void Add(float at, Tween t)
        {
            DOTween.tweens.Remove(t);
            items.Add((at, t));
            // Speed-based or not, a nested tween's length is known from its settings here.
            end = Mathf.Max(end, at + t.Duration * Mathf.Max(1, t.loops));
        }

        internal override void Render(float from, float to, int loop)
        {
            if (from <= 0f && loop > 0)
                foreach (var (at, t) in items) if (t.started) t.Render(0f, 0f, 0);
            foreach (var (at, t) in items)
            {
                if (!t.active || to < at) continue;
                if (!t.started) { t.started = true; t.Startup(); }
                float span = t.Duration * Mathf.Max(1, t.loops);
                float local = Mathf.Min(to - at, span);
                float prev = Mathf.Max(0f, from - at);
                DOTween.Drive(t, prev, local);
                if (!t.completed && to - at >= span)
                {
                    t.completed = true;
                    t.onComplete?.Invoke();
                }
            }
            foreach (var (at, cb) in callbacks)
                if ((at > from && at <= to) || (at == 0f && from == 0f && to > 0f)) cb();
        }
    }

    // The hidden behaviour that advances the tweens each frame.
    internal sealed class DOTweenDriver : MonoBehaviour
    {
        void Update() => DOTween.Update(Time.deltaTime);
    }

    public sealed class TweenCompletion : CustomYieldInstruction
    {
        readonly Tween tween;
        internal TweenCompletion(Tween t) { tween = t; }
        public override bool keepWaiting => tween.active && !tween.completed;
    }

    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new List<Tween>();
        static DOTweenDriver driver;

        internal static void ResetStandIn() { tweens.Clear(); driver = null; }

        static T Register<T>(T t) where T : Tween
        {
            if (driver == null)
            {
                var go = new GameObject("[DOTween]") { hideFlags = HideFlags.HideAndDontSave };
                driver = go.AddComponent<DOTweenDriver>();
            }
            tweens.Add(t);
            return t;
        }

        public static Sequence Sequence() => Register(new Sequence());

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            float start = 0f;
            var t = new Tweener { duration = duration };
            t.startup = () => start = getter();
            t.apply = p => setter(Mathf.LerpUnclamped(start, endValue, p));
            t.distance = () => Mathf.Abs(endValue - start);
            return Register(t);
        }

        internal static Tweener Make<T>(object target, Func<T> get, Action<T> set, Func<T, T, float, T> lerp, T end, float duration,
            Func<T, T, float> dist = null)
        {
            T start = default;
            var t = new Tweener { duration = duration, target = target };
            t.startup = () => start = get();
            t.apply = p => set(lerp(start, end, p));
            if (dist != null) t.distance = () => dist(start, end);
            return Register(t);
        }

        /// <summary>
        /// The alsoCheckIfIsPlaying argument is ignored in this stub, which counts every active
        /// tween that has not completed; in DOTween, passing true counts only tweens that are
        /// playing.
        /// </summary>
        public static bool IsTweening(object target, bool alsoCheckIfIsPlaying = false) =>
            All().Any(t => t.active && !t.completed && Equals(t.target, target));

        public static int Kill(object target, bool complete = false)
        {
            var found = tweens.Where(t => t.active && Equals(t.target, target)).ToList();
            foreach (var t in found) t.Kill(complete);
            return found.Count;
        }

        static IEnumerable<Tween> All()
        {
            foreach (var t in tweens)
            {
                yield return t;
                if (t is Sequence s) foreach (var n in Nested(s)) yield return n;
            }
        }

        static IEnumerable<Tween> Nested(Sequence s)
        {
            foreach (var (_, t) in s.items)
            {
                yield return t;
                if (t is Sequence inner) foreach (var n in Nested(inner)) yield return n;
            }
        }

        internal static void Update(float dt)
        {
            foreach (var t in tweens.ToArray())
            {
                if (!t.active) continue;
                if (t.TargetGone) { t.Kill(false); continue; }
                if (!t.started) { t.started = true; t.Startup(); }
                float total = t.loops < 0 ? float.PositiveInfinity : t.Duration * t.loops;
                float next = Mathf.Min(t.elapsed + dt, total);
                Drive(t, t.elapsed, next);
                t.elapsed = next;
                if (t.active && next >= total) Finish(t);
            }
            tweens.RemoveAll(t => !t.active);
        }

        // Renders a tween from `from` to `to` (its own time, loops included), loop by loop.
        internal static void Drive(Tween t, float from, float to)
        {
            float d = t.Duration;
            if (d <= 0f) { t.Render(0f, 0f, 0); return; }
            float total = t.loops < 0 ? float.PositiveInfinity : d * Mathf.Max(1, t.loops);
            to = Mathf.Min(to, total);
            float cur = from;
            do
            {
                int loop = Mathf.FloorToInt(cur / d + 1e-6f);
                if (t.loops >= 0) loop = Mathf.Min(loop, Mathf.Max(1, t.loops) - 1);
                float loopEnd = (loop + 1) * d;
                float seg = Mathf.Min(to, loopEnd);
                t.Render(Mathf.Max(0f, cur - loop * d), seg - loop * d, loop);
                cur = seg;
            } while (cur < to - 1e-6f && t.active);
        }

        static void Finish(Tween t)
        {
            t.completed = true;
            t.onComplete?.Invoke();
            t.active = false;
            t.onKill?.Invoke();
        }

        internal static void KillTween(Tween t, bool complete)
        {
            if (!t.active) return;
            if (complete && !t.completed)
            {
                if (!t.started) { t.started = true; t.Startup(); }
                float d = t.Duration;
                float endTime = t.loops < 0 ? d : d * Mathf.Max(1, t.loops);
                Drive(t, t.elapsed, endTime);
                t.elapsed = endTime;
                t.completed = true;
                t.onComplete?.Invoke();
            }
            t.active = false;
            if (t is Sequence s) foreach (var (_, n) in s.items) n.active = false;
            t.onKill?.Invoke();
        }

        internal static float Evaluate(Ease ease, float p)
        {
            switch (ease)
            {
                case Ease.Linear: return p;
                case Ease.InQuad: return p * p;
                case Ease.InOutQuad: return p < 0.5f ? 2f * p * p : 1f - Mathf.Pow(-2f * p + 2f, 2f) / 2f;
                case Ease.InQuart: return p * p * p * p;
                default: return 1f - (1f - p) * (1f - p); // OutQuad, also for Unset
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops == 0 ? 1 : loops; return t; }
        public static T SetSpeedBased<T>(this T t, bool isSpeedBased = true) where T : Tween { t.speedBased = isSpeedBased; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }
        public static T SetLink<T>(this T t, GameObject gameObject) where T : Tween { t.link = gameObject; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { t.onKill = action; return t; }

        public static Sequence Append(this Sequence s, Tween t) { s.Add(s.end, t); return s; }
        public static Sequence Join(this Sequence s, Tween t)
        {
            float at = s.items.Count > 0 ? s.items[s.items.Count - 1].at : 0f;
            s.Add(at, t);
            return s;
        }
        public static Sequence Insert(this Sequence s, float atPosition, Tween t) { s.Add(atPosition, t); return s; }
        public static Sequence AppendInterval(this Sequence s, float interval) { s.end += interval; return s; }
        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) { s.callbacks.Add((s.end, callback)); return s; }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false) => DOTween.KillTween(t, complete);
        public static bool IsActive(this Tween t) => t.active;
        public static CustomYieldInstruction WaitForCompletion(this Tween t) => new TweenCompletion(t);
    }

    public static class ShortcutExtensions
    {
        /// <summary>
        /// The snapping argument is ignored here and in DOLocalMove and DOLocalMoveY, so positions
        /// are never rounded; in DOTween, snapping set to true rounds the tweened values to whole
        /// numbers.
        /// </summary>
        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) =>
            DOTween.Make(t, () => t.position, v => t.position = v, Vector3.LerpUnclamped, endValue, duration, Vector3.Distance);
        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) =>
            DOTween.Make(t, () => t.localPosition, v => t.localPosition = v, Vector3.LerpUnclamped, endValue, duration, Vector3.Distance);
        public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration, bool snapping = false) =>
            DOTween.Make(t, () => t.localPosition.y, v => t.localPosition = new Vector3(t.localPosition.x, v, t.localPosition.z),
                Mathf.LerpUnclamped, endValue, duration, (a, b) => Mathf.Abs(b - a));
        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) =>
            DOTween.Make(t, () => t.localScale, v => t.localScale = v, Vector3.LerpUnclamped, endValue, duration, Vector3.Distance);
        public static Tweener DOScale(this Transform t, float endValue, float duration) => t.DOScale(Vector3.one * endValue, duration);
        public static Tweener DORotateQuaternion(this Transform t, Quaternion endValue, float duration) =>
            DOTween.Make(t, () => t.rotation, v => t.rotation = v, Quaternion.SlerpUnclamped, endValue, duration, Quaternion.Angle);
        public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration) =>
            DOTween.Make(t, () => t.localRotation, v => t.localRotation = v, Quaternion.SlerpUnclamped, Quaternion.Euler(endValue), duration, Quaternion.Angle);

        // Plain shake: damped sine offsets on the local position with random phases; ends at the start.
        public static Tweener DOShakePosition(this Transform t, float duration, Vector3 strength, int vibrato = 10,
            float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            var phase = new Vector3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value) * (randomness / 90f) * Mathf.PI * 2f;
            Vector3 start = default;
            var tw = DOTween.Make(t, () => 0f, p =>
            {
                float fade = fadeOut ? 1f - p : 1f, w = Mathf.PI * 2f * vibrato * p;
                var o = new Vector3(strength.x * Mathf.Sin(w + phase.x), strength.y * Mathf.Sin(w * 1.3f + phase.y), strength.z * Mathf.Sin(w * 0.7f + phase.z));
                t.localPosition = p >= 1f ? start : start + o * fade;
            }, Mathf.LerpUnclamped, 1f, duration);
            tw.ease = Ease.Linear;
            var baseStartup = tw.startup;
            tw.startup = () => { start = t.localPosition; baseStartup(); };
            return tw;
        }

        // Plain punch: the scale swings toward start + punch and back, damped, ending at the start.
        public static Tweener DOPunchScale(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            Vector3 start = default;
            var tw = DOTween.Make(t, () => 0f, p =>
            {
                float s = Mathf.Sin(p * Mathf.PI * 2f * Mathf.Max(1, vibrato));
                if (s < 0f) s *= elasticity;
                t.localScale = p >= 1f ? start : start + punch * (s * (1f - p));
            }, Mathf.LerpUnclamped, 1f, duration);
            tw.ease = Ease.Linear;
            var baseStartup = tw.startup;
            tw.startup = () => { start = t.localScale; baseStartup(); };
            return tw;
        }

        public static Tweener DOFade(this AudioSource a, float endValue, float duration) =>
            DOTween.Make(a, () => a.volume, v => a.volume = v, Mathf.LerpUnclamped, endValue, duration, (x, y) => Mathf.Abs(y - x));
        public static Tweener DOFade(this UnityEngine.UI.Graphic g, float endValue, float duration) =>
            DOTween.Make(g, () => g.color.a, v => { var c = g.color; c.a = v; g.color = c; }, Mathf.LerpUnclamped, endValue, duration,
                (x, y) => Mathf.Abs(y - x));

        public static int DOKill(this Component c, bool complete = false) => DOTween.Kill(c, complete);
    }
}
