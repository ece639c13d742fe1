// Stand-in for DOTween (DG.Tweening): linear tweens that a hidden "[DOTween]" behaviour advances by Time.deltaTime each frame.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public delegate void DOSetter<T>(T pNewValue);

    public enum LoopType
    {
        Restart,
        Yoyo
    }

    public abstract class Tween
    {
        public TweenCallback onComplete;
        internal TweenCallback onStart, begin;
        internal DOSetter<float> apply;
        internal object target;
        internal float duration, delay, elapsed, at;
        internal int loops = 1;
        internal LoopType loopType;
        internal bool alive = true, playing = true, started, begun, done, autoKill = true;

        public bool IsPlaying()
        {
            return alive && playing;
        }

        // Kill(true) jumps to the final state and calls OnComplete; Kill() stops where it is.
        public void Kill(bool complete = false)
        {
            if (alive && complete)
            {
                Finish();
            }
            alive = false;
            DOTween.live.Remove(this);
        }

        internal void Goto(float t)
        {
            if (!begun)
            {
                begun = true;
                begin?.Invoke();
            }
            Apply(t);
        }

        internal virtual void Apply(float t)
        {
            apply(duration > 0 ? t / duration : 1);
        }

        internal void Update(float dt)
        {
            if (!alive || !playing || (elapsed += dt) < delay)
            {
                return;
            }
            if (!started)
            {
                started = true;
                onStart?.Invoke();
            }
            float t = elapsed - delay;
            if (loops >= 0 && t >= duration * loops)
            {
                Finish();
                return;
            }
            int i = duration > 0 ? (int)(t / duration) : 0;
            float l = t - i * duration;
            Goto(loopType == LoopType.Yoyo && i % 2 == 1 ? duration - l : l);
        }

        void Finish()
        {
            playing = false;
            done = true;
            Goto(loopType == LoopType.Yoyo && loops % 2 == 0 ? 0 : duration);
            if (autoKill)
            {
                alive = false;
                DOTween.live.Remove(this);
            }
            onComplete?.Invoke();
        }

        internal void Rewind()
        {
            elapsed = 0;
            playing = done = false;
            if (begun)
            {
                Goto(0);
            }
        }
    }

    public class Tweener : Tween
    {
    }

    public class Sequence : Tween
    {
        readonly List<Tween> items = new List<Tween>();

        // The sequence, not the frame update, plays an appended tween after the ones before it.
        public Sequence Append(Tween t)
        {
            if (alive && t != null && t.alive)
            {
                DOTween.live.Remove(t);
                t.at = duration;
                duration += t.duration;
                items.Add(t);
            }
            return this;
        }

        internal override void Apply(float t)
        {
            for (int i = items.Count - 1; i >= 0; i--)
            {
                if (items[i].at > t && items[i].begun)
                {
                    items[i].Goto(0);
                }
            }
            foreach (Tween c in items)
            {
                if (c.at <= t)
                {
                    c.Goto(Mathf.Min(t - c.at, c.duration));
                }
            }
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> live = new List<Tween>();
        static DOTweenComponent runner;

        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            // The value moves linearly with time, whereas DOTween's default ease is OutQuad, so
            // there the same call starts fast and slows down toward endValue.
            return Add(new Tweener { apply = p => setter(startValue + (endValue - startValue) * p), duration = duration });
        }

        public static Sequence Sequence()
        {
            return Add(new Sequence());
        }

        internal static T Add<T>(T t) where T : Tween
        {
            if (runner == null)
            {
                live.Clear();
                runner = new GameObject("[DOTween]").AddComponent<DOTweenComponent>();
            }
            live.Add(t);
            return t;
        }
    }

    class DOTweenComponent : MonoBehaviour
    {
        void Update()
        {
            foreach (Tween t in DOTween.live.ToArray())
            {
                t.Update(Time.deltaTime);
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            t.loops = loops;
            t.loopType = loopType;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onStart = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            t.playing = false;
            return t;
        }

        public static T Play<T>(this T t) where T : Tween
        {
            t.playing = t.alive && !t.done;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            float s = 0;
            return DOTween.Add(new Tweener
            {
                target = target, duration = duration, begin = () => s = target.alpha, apply = p => target.alpha = s + (endValue - s) * p
            });
        }

        /// <summary>
        /// This returns nothing, while DOTween's DOKill returns the number of tweens it killed.
        /// </summary>
        public static void DOKill(this Component target, bool complete = false)
        {
            foreach (Tween t in DOTween.live.ToArray())
            {
                if (ReferenceEquals(t.target, target))
                {
                    t.Kill(complete);
                }
            }
        }

        // vibrato shakes a second about the start rotation, each turning back 180 degrees +- randomness, fading out.
        public static Tweener DOShakeRotation(this Transform target, float duration, float strength, int vibrato, float randomness)
        {
            int n = (int)Mathf.Max(2, vibrato * duration);
            var pts = new Vector3[n + 1];
            float a = 0;
            for (int i = 1; i < n; i++)
            {
                a += 180 + Random.Range(-randomness, randomness);
                float k = strength * (n - i) / n;
                pts[i] = new Vector3(Random.Range(-k, k), Random.Range(-k, k), k * Mathf.Cos(a * Mathf.PI / 180));
            }
            Quaternion s = Quaternion.identity;
            return DOTween.Add(new Tweener
            {
                target = target, duration = duration, begin = () => s = target.localRotation, apply = p =>
                {
                    float f = p * n;
                    int i = (int)Mathf.Min(f, n - 1);
                    target.localRotation = s * Quaternion.Euler(pts[i] + (pts[i + 1] - pts[i]) * (f - i));
                }
            });
        }

        // Writes endValue over the text at start, one character after another.
        public static Tweener DOText(this Text target, string endValue, float duration)
        {
            string s = "";
            return DOTween.Add(new Tweener
            {
                target = target, duration = duration, begin = () => s = target.text ?? "", apply = p =>
                {
                    int n = (int)(endValue.Length * p + 0.5f);
                    target.text = endValue.Substring(0, n) + (n < endValue.Length && n < s.Length ? s.Substring(n) : "");
                }
            });
        }
    }

    // The scene sets tween; it is kept after completing so it can be rewound and played again.
    public class DOTweenAnimation : MonoBehaviour
    {
        public Tween tween;

        public void DOPlay()
        {
            Kept()?.Play();
        }

        public void DOPause()
        {
            tween?.Pause();
        }

        public void DORewind()
        {
            Kept()?.Rewind();
        }

        Tween Kept()
        {
            if (tween != null)
            {
                tween.autoKill = false;
            }
            return tween;
        }
    }
}

namespace DG.Tweening.Plugins.Options
{
    /// <summary>
    /// The struct is empty here, while DOTween's FloatOptions carries a snapping flag.
    /// </summary>
    public struct FloatOptions
    {
    }
}
