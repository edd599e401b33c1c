// Stand-in for DOTween (DG.Tweening): the tweens the game starts, advanced by the frame loop.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public enum LoopType { Restart, Yoyo }
    public enum Ease { Linear, OutQuad, Flash }
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }

    public abstract class Tween
    {
        internal object target;
        internal float delay, elapsed;
        internal int loops = 1, loopsDone;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal Action onPlay, onComplete;
        internal bool killed, started;

        public void Kill(bool complete = false)
        {
            if (killed) return;
            if (complete) Finish();
            killed = true;
            (this as Sequence)?.KillAll();
        }

        internal void Finish()
        {
            if (!started) Begin();
            Apply(loopType == LoopType.Yoyo && loops > 0 && loops % 2 == 0 ? 0f : 1f);
            killed = true;
            onComplete?.Invoke();
        }

        internal virtual void Begin()
        {
            started = true;
            onPlay?.Invoke();
        }

        internal abstract float Duration { get; }
        internal abstract void Apply(float progress);

        /// <summary>Moves the tween on by dt; returns the time left over once it has completed, or -1.</summary>
        internal virtual float Advance(float dt)
        {
            if (killed) return -1f;
            if (!started)
            {
                if (delay > dt) { delay -= dt; return -1f; }
                dt -= delay;
                delay = 0;
                Begin();
            }
            elapsed += dt;
            while (!killed && elapsed >= Duration)
            {
                loopsDone++;
                if (loops >= 0 && loopsDone >= loops)
                {
                    float left = elapsed - Duration;
                    Finish();
                    return left;
                }
                elapsed -= Duration;
                if (Duration <= 0) break;
            }
            if (!killed)
            {
                float p = Duration <= 0 ? 1f : elapsed / Duration;
                if (loopType == LoopType.Yoyo && loopsDone % 2 == 1) p = 1f - p;
                Apply(p);
            }
            return -1f;
        }

        /// <summary>
        /// Every ease other than OutQuad, Flash included, is applied as plain linear progress here,
        /// whereas DOTween gives Flash its own flashing curve.
        /// </summary>
        internal float Eased(float p) => ease == Ease.OutQuad ? -p * (p - 2f) : p;
    }

    public class Tweener : Tween
    {
        private readonly float duration;
        private readonly Func<Action<float>> setup;
        private Action<float> apply;

        internal Tweener(object target, float duration, Func<Action<float>> setup)
        {
            this.target = target;
            this.duration = duration;
            this.setup = setup;
            DOTween.running.Add(this);
        }

        internal override float Duration => duration;

        internal override void Begin()
        {
            apply = setup();
            base.Begin();
        }

        internal override void Apply(float progress) => apply?.Invoke(Eased(progress));
    }

    public class Sequence : Tween
    {
        private readonly List<Tween> tweens = new List<Tween>();
        private int current;

        internal Sequence()
        {
            ease = Ease.Linear;
            DOTween.running.Add(this);
        }

        internal override float Duration => 0f;

        public Sequence Append(Tween tween)
        {
            if (killed || started) return this;
            DOTween.running.Remove(tween);
            tweens.Add(tween);
            return this;
        }

        public Sequence Play() => this;

        internal override void Apply(float progress) { }

        /// <summary>
        /// Loops and delay set on a sequence are never read by this override, so its tweens play
        /// once, back to back, whereas DOTween repeats and delays whole sequences.
        /// </summary>
        internal override float Advance(float dt)
        {
            if (killed) return -1f;
            if (!started) Begin();
            while (current < tweens.Count)
            {
                float left = tweens[current].Advance(dt);
                if (left < 0 && !tweens[current].killed) return -1f;
                dt = Math.Max(left, 0);
                current++;
            }
            killed = true;
            onComplete?.Invoke();
            return dt;
        }

        internal void KillAll()
        {
            foreach (var tween in tweens) tween.Kill();
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> running = new List<Tween>();

        public static Sequence Sequence() => new Sequence();

        internal static void Update(float dt)
        {
            foreach (var tween in running.ToList())
            {
                if (tween.target is UnityEngine.Object o && !o) tween.Kill();
                tween.Advance(dt);
            }
            running.RemoveAll(t => t.killed);
        }

        internal static void KillAll() => running.Clear();

        internal static int Kill(object target) => running.Where(t => ReferenceEquals(t.target, target)).Count(t => { t.Kill(); return true; });
    }

    public static class TweenSettingsExtensions
    {
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.loops = loops; t.loopType = loopType; return t; }
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T OnPlay<T>(this T t, Action action) where T : Tween { t.onPlay = action; return t; }
        public static T OnComplete<T>(this T t, Action action) where T : Tween { t.onComplete = action; return t; }
    }

    public static class ShortcutExtensions
    {
        private static Tweener To(object target, float duration, Func<Action<float>> setup) => new Tweener(target, duration, setup);

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return To(target, duration, () =>
            {
                var start = target.position;
                return p =>
                {
                    var v = Vector3.Lerp(start, endValue, p);
                    target.position = snapping ? new Vector3(MathF.Round(v.x), MathF.Round(v.y), MathF.Round(v.z)) : v;
                };
            });
        }

        public static Tweener DOMoveX(this Transform target, float endValue, float duration)
        {
            return To(target, duration, () =>
            {
                var start = target.position.x;
                return p => { var v = target.position; v.x = start + (endValue - start) * p; target.position = v; };
            });
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return To(target, duration, () =>
            {
                var start = target.localScale;
                return p => target.localScale = Vector3.Lerp(start, Vector3.one * endValue, p);
            });
        }

        /// <summary>
        /// The mode argument is ignored and the Euler angles are interpolated directly, unlike
        /// DOTween, where modes such as FastBeyond360 change the path of the rotation.
        /// </summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return To(target, duration, () =>
            {
                var start = target.eulerAngles;
                return p => target.rotation = Quaternion.Euler(Vector3.Lerp(start, endValue, p));
            });
        }

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration)
        {
            return To(target, duration, () =>
            {
                var start = target.anchoredPosition.x;
                return p => target.anchoredPosition = new Vector2(start + (endValue - start) * p, target.anchoredPosition.y);
            });
        }

        private static Tweener Fade(object target, float duration, Func<float> get, Action<float> set, float endValue)
        {
            return To(target, duration, () =>
            {
                var start = get();
                return p => set(start + (endValue - start) * p);
            });
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) => Fade(target, duration, () => target.alpha, a => target.alpha = a, endValue);
        public static Tweener DOFade(this AudioSource target, float endValue, float duration) => Fade(target, duration, () => target.volume, v => target.volume = v, endValue);
        public static Tweener DOFade(this Graphic target, float endValue, float duration) => Fade(target, duration, () => target.color.a, a => { var c = target.color; c.a = a; target.color = c; }, endValue);

        /// <summary>
        /// complete is ignored, so tweens are killed without jumping to their end or calling
        /// OnComplete, unlike DOTween's DOKill(true).
        /// </summary>
        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target);
    }
}
