// Stand-in for the DOTween tweening library: tweens advanced by the engine stand-in's frames.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// Only these eases exist here; DOTween also has elastic, bounce, expo, circ and flash eases,
    /// among others.
    /// </summary>
    public enum Ease { Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic, InBack, OutBack, InOutBack }

    public enum LoopType { Restart, Yoyo, Incremental }

    /// <summary>
    /// Only two modes here; DOTween also offers WorldAxisAdd and LocalAxisAdd.
    /// </summary>
    public enum RotateMode { Fast, FastBeyond360 }

    public delegate void TweenCallback();

    public class Tween
    {
        internal object target;
        internal float duration, delay, position;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal AnimationCurve curve;
        internal bool unscaled, started, complete, killed, nested;
        internal TweenCallback onComplete, onUpdate, onKill;
        internal Action startup;
        internal Action<float> apply;

        internal float FullDuration
        {
            get { return delay + duration * Math.Max(loops, 1); }
        }

        public bool IsComplete()
        {
            return complete;
        }

        public void Complete()
        {
            if (killed || complete || nested || loops < 0)
            {
                return;
            }
            Advance(FullDuration);
            TweenManager.Finish(this);
        }

        public void Kill(bool complete = false)
        {
            if (killed)
            {
                return;
            }
            if (complete && !nested && loops >= 0)
            {
                Complete();
                return;
            }
            killed = true;
            TweenManager.Call(onKill);
        }

        // Moves to p seconds after the start (delay included); true when the end is reached.
        internal virtual bool Advance(float p)
        {
            position = p;
            float t = p - delay;
            if (t < 0)
            {
                return false;
            }
            if (!started)
            {
                started = true;
                startup?.Invoke();
            }
            bool end = loops >= 0 && t >= duration * Math.Max(loops, 1);
            int loop = 0;
            float f = 1;
            if (end)
            {
                loop = Math.Max(loops, 1) - 1;
            }
            else if (duration > 0)
            {
                loop = (int)Math.Floor(t / duration);
                f = t / duration - loop;
            }
            float x = loopType == LoopType.Yoyo && loop % 2 == 1 ? Eased(1 - f) : Eased(f);
            apply?.Invoke(loopType == LoopType.Incremental ? loop + x : x);
            TweenManager.Call(onUpdate);
            return end;
        }

        private float Eased(float f)
        {
            const float c1 = 1.70158f, c2 = c1 * 1.525f, c3 = c1 + 1;
            if (curve != null)
            {
                return curve.keys.Length < 2 ? f : curve.Evaluate(f * curve.keys[curve.keys.Length - 1].time);
            }
            float g = 1 - f;
            switch (ease)
            {
                case Ease.InSine: return 1 - (float)Math.Cos(f * Math.PI / 2);
                case Ease.OutSine: return (float)Math.Sin(f * Math.PI / 2);
                case Ease.InOutSine: return (1 - (float)Math.Cos(f * Math.PI)) / 2;
                case Ease.InQuad: return f * f;
                case Ease.Unset:
                case Ease.OutQuad: return 1 - g * g;
                case Ease.InOutQuad: return f < 0.5f ? 2 * f * f : 1 - 2 * g * g;
                case Ease.InCubic: return f * f * f;
                case Ease.OutCubic: return 1 - g * g * g;
                case Ease.InOutCubic: return f < 0.5f ? 4 * f * f * f : 1 - 4 * g * g * g;
                case Ease.InBack: return c3 * f * f * f - c1 * f * f;
                case Ease.OutBack: return 1 - (c3 * g * g * g - c1 * g * g);
                case Ease.InOutBack:
                    return f < 0.5f ? 2 * f * f * ((c2 + 1) * 2 * f - c2)
                        : 1 - 2 * g * g * ((c2 + 1) * 2 * g - c2);
                default: return f;
            }
        }
    }

    public class Tweener : Tween
    {
    }

    /// <summary>
    /// Offers only Append, Insert and AppendInterval; DOTween sequences also have Join, Prepend and
    /// callback steps.
    /// </summary>
    public sealed class Sequence : Tween
    {
        private readonly List<KeyValuePair<float, Tween>> _items = new List<KeyValuePair<float, Tween>>();
        private int _loop;

        public Sequence Append(Tween tween)
        {
            return Insert(duration, tween);
        }

        public Sequence Insert(float atPosition, Tween tween)
        {
            TweenManager.Nest(tween);
            _items.Add(new KeyValuePair<float, Tween>(atPosition, tween));
            duration = Math.Max(duration, atPosition + tween.FullDuration);
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            duration += interval;
            return this;
        }

        internal bool Gone()
        {
            if (TweenManager.Gone(target))
            {
                return true;
            }
            foreach (KeyValuePair<float, Tween> item in _items)
            {
                if (TweenManager.Gone(item.Value.target) || (item.Value is Sequence s && s.Gone()))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sequence time runs linearly whatever ease is set, whereas DOTween applies a sequence's
        /// ease to its whole timeline.
        /// </summary>
        internal override bool Advance(float p)
        {
            position = p;
            float t = p - delay;
            if (t < 0)
            {
                return false;
            }
            started = true;
            bool end = loops >= 0 && t >= duration * Math.Max(loops, 1);
            int loop = 0;
            float local = duration;
            if (end)
            {
                loop = Math.Max(loops, 1) - 1;
            }
            else if (duration > 0)
            {
                loop = (int)Math.Floor(t / duration);
                local = t - loop * duration;
            }
            if (loop > _loop)
            {
                Render(duration);
                foreach (KeyValuePair<float, Tween> item in _items)
                {
                    item.Value.complete = false;
                }
                _loop = loop;
            }
            Render(local);
            TweenManager.Call(onUpdate);
            return end;
        }

        private void Render(float local)
        {
            foreach (KeyValuePair<float, Tween> item in _items)
            {
                Tween tween = item.Value;
                if (tween.killed || tween.complete || local < item.Key)
                {
                    continue;
                }
                if (tween.Advance(local - item.Key))
                {
                    tween.complete = true;
                    TweenManager.Call(tween.onComplete);
                }
            }
        }
    }

    internal static class TweenManager
    {
        private static List<Tween> _active = new List<Tween>();
        private static float _lastTime;

        internal static T Add<T>(T tween) where T : Tween
        {
            CheckReset();
            EngineRunner.onFrame -= Update;
            EngineRunner.onFrame += Update;
            _active.Add(tween);
            return tween;
        }

        internal static void Nest(Tween tween)
        {
            tween.nested = true;
            _active.Remove(tween);
        }

        // A clock that went back means the engine was reset: the old tweens end with it.
        private static void CheckReset()
        {
            if (Time.time < _lastTime)
            {
                _active.Clear();
            }
            _lastTime = Time.time;
        }

        internal static bool Gone(object target)
        {
            return target is UnityEngine.Object o && o == null;
        }

        private static void Update()
        {
            CheckReset();
            foreach (Tween tween in _active.ToArray())
            {
                if (tween.killed)
                {
                    continue;
                }
                if (Gone(tween.target) || (tween is Sequence s && s.Gone()))
                {
                    tween.killed = true;
                    continue;
                }
                try
                {
                    if (tween.Advance(tween.position + (tween.unscaled ? Time.unscaledDeltaTime : Time.deltaTime)))
                    {
                        Finish(tween);
                    }
                }
                catch (Exception e)
                {
                    tween.killed = true;
                    Debug.LogError("DOTween: tween stopped by an error: " + e);
                }
            }
            _active.RemoveAll(t => t.killed);
        }

        internal static void Finish(Tween tween)
        {
            tween.complete = true;
            tween.killed = true;
            Call(tween.onComplete);
            Call(tween.onKill);
        }

        internal static void Call(TweenCallback callback)
        {
            try
            {
                callback?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogError("DOTween: error in a tween callback: " + e);
            }
        }

        internal static int Kill(object target, bool complete)
        {
            int count = 0;
            foreach (Tween tween in _active.ToArray())
            {
                if (!tween.killed && ReferenceEquals(tween.target, target))
                {
                    tween.Kill(complete);
                    count++;
                }
            }
            return count;
        }

        internal static Tweener To(object target, float duration, Action startup, Action<float> apply)
        {
            return Add(new Tweener { target = target, duration = duration, startup = startup, apply = apply });
        }

        internal static Tweener Float(object target, Func<float> get, Action<float> set, float end, float duration)
        {
            float s = 0;
            return To(target, duration, () => s = get(), x => set(s + (end - s) * x));
        }

        internal static Tweener Vector(object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration)
        {
            Vector3 s = Vector3.zero;
            return To(target, duration, () => s = get(), x => set(s + (end - s) * x));
        }

        internal static Tweener Color(object target, Func<Color> get, Action<Color> set, Color end, float duration)
        {
            Color s = default(Color);
            return To(target, duration, () => s = get(), x => set(new Color(s.r + (end.r - s.r) * x,
                s.g + (end.g - s.g) * x, s.b + (end.b - s.b) * x, s.a + (end.a - s.a) * x)));
        }

        // Punches and shakes move around the start value and end back on it.
        internal static Tweener Offset(object target, Func<Vector3> get, Action<Vector3> set, float duration, Func<float, Vector3> offset)
        {
            Vector3 s = Vector3.zero;
            return To(target, duration, () => s = get(), x => set(x <= 0 || x >= 1 ? s : s + offset(x)));
        }

        internal static Vector3 Shake(Vector3 strength, bool fadeOut, float x)
        {
            Vector3 r = new Vector3(UnityEngine.Random.Range(-1f, 1f) * strength.x, UnityEngine.Random.Range(-1f, 1f) * strength.y,
                UnityEngine.Random.Range(-1f, 1f) * strength.z);
            return fadeOut ? r * (1 - x) : r;
        }

        internal static Sequence Jump(Transform target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float power, int numJumps, float duration)
        {
            Vector3 s = Vector3.zero;
            Tweener jump = To(target, duration, () => s = get(), x => set(x >= 1 ? end
                : s + (end - s) * x + Vector3.up * (power * Math.Abs((float)Math.Sin(Math.PI * Math.Max(numJumps, 1) * x)))));
            jump.ease = Ease.Linear;
            Sequence sequence = DOTween.Sequence().Append(jump);
            sequence.target = target;
            return sequence;
        }
    }

    public static class DOTween
    {
        public static Sequence Sequence()
        {
            return TweenManager.Add(new Sequence());
        }
    }

    public static class DOVirtual
    {
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            Tweener tween = TweenManager.To(null, Math.Max(delay, 0), null, null);
            tween.onComplete = callback;
            tween.unscaled = ignoreTimeScale;
            return tween;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            t.curve = null;
            return t;
        }

        public static T SetEase<T>(this T t, AnimationCurve curve) where T : Tween
        {
            t.curve = curve;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            t.loops = loops < 0 ? -1 : Math.Max(loops, 1);
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loopType = loopType;
            return t.SetLoops(loops);
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onUpdate = action;
            return t;
        }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onKill = action;
            return t;
        }

        public static T Play<T>(this T t) where T : Tween
        {
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        public static int DOKill(this Component target, bool complete = false)
        {
            return TweenManager.Kill(target, complete);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return TweenManager.Vector(target, () => target.localScale, v => target.localScale = v, endValue, duration);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        /// <summary>
        /// The snapping argument is ignored here and in the other shortcuts; in DOTween, true
        /// rounds values to whole numbers.
        /// </summary>
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return TweenManager.Vector(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return TweenManager.Float(target, () => target.localPosition.x,
                v => { Vector3 p = target.localPosition; p.x = v; target.localPosition = p; }, endValue, duration);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return TweenManager.Float(target, () => target.localPosition.y,
                v => { Vector3 p = target.localPosition; p.y = v; target.localPosition = p; }, endValue, duration);
        }

        public static Tweener DOLocalMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return TweenManager.Float(target, () => target.localPosition.z,
                v => { Vector3 p = target.localPosition; p.z = v; target.localPosition = p; }, endValue, duration);
        }

        public static Sequence DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            return TweenManager.Jump(target, () => target.position, v => target.position = v, endValue, jumpPower, numJumps, duration);
        }

        public static Sequence DOLocalJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            return TweenManager.Jump(target, () => target.localPosition, v => target.localPosition = v, endValue, jumpPower, numJumps, duration);
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            Vector3 s = Vector3.zero, d = Vector3.zero;
            return TweenManager.To(target, duration, () =>
            {
                s = target.localRotation.eulerAngles;
                d = endValue - s;
                if (mode == RotateMode.Fast)
                {
                    d = new Vector3(Shortest(d.x), Shortest(d.y), Shortest(d.z));
                }
            }, x => target.localRotation = Quaternion.Euler(s + d * x));
        }

        private static float Shortest(float angle)
        {
            angle %= 360;
            return angle > 180 ? angle - 360 : angle <= -180 ? angle + 360 : angle;
        }

        public static Tweener DOBlendableLocalRotateBy(this Transform target, Vector3 byValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            float last = 0;
            return TweenManager.To(target, duration, () => last = 0, x =>
            {
                target.localRotation = target.localRotation * Quaternion.Euler(byValue * (x - last));
                last = x;
            });
        }

        /// <summary>
        /// Elasticity is ignored here, giving an even sine swing that fades; in DOTween it sets how
        /// far the punch swings back past the start.
        /// </summary>
        public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            return TweenManager.Offset(target, () => target.localRotation.eulerAngles, v => target.localRotation = Quaternion.Euler(v),
                duration, x => punch * ((1 - x) * (float)Math.Sin(Math.PI * (vibrato + 1) * x)));
        }

        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            return TweenManager.Offset(target, () => target.localScale, v => target.localScale = v,
                duration, x => punch * ((1 - x) * (float)Math.Sin(Math.PI * (vibrato + 1) * x)));
        }

        /// <summary>
        /// Vibrato and randomness are ignored here: a new random offset is drawn each frame and
        /// shrinks linearly when fadeOut is set, whereas DOTween shakes through a number of points
        /// set by vibrato.
        /// </summary>
        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true)
        {
            return TweenManager.Offset(target, () => target.localPosition, v => target.localPosition = v,
                duration, x => TweenManager.Shake(strength, fadeOut, x));
        }

        public static Tweener DOShakeRotation(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90, bool fadeOut = true)
        {
            return TweenManager.Offset(target, () => target.localRotation.eulerAngles, v => target.localRotation = Quaternion.Euler(v),
                duration, x => TweenManager.Shake(strength, fadeOut, x));
        }

        public static Tweener DOShakeScale(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90, bool fadeOut = true)
        {
            return TweenManager.Offset(target, () => target.localScale, v => target.localScale = v,
                duration, x => TweenManager.Shake(strength, fadeOut, x));
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return TweenManager.Float(target, () => target.anchoredPosition.y,
                v => { Vector2 p = target.anchoredPosition; p.y = v; target.anchoredPosition = p; }, endValue, duration);
        }

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return TweenManager.Vector(target, () => target.sizeDelta, v => target.sizeDelta = v, endValue, duration);
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return TweenManager.Float(target, () => target.color.a,
                v => { Color c = target.color; c.a = v; target.color = c; }, endValue, duration);
        }

        public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration)
        {
            return TweenManager.Color(target, () => target.color, c => target.color = c, endValue, duration);
        }

        public static Tweener DOFade(this Material target, float endValue, float duration)
        {
            return TweenManager.Float(target, () => target.color.a,
                v => { Color c = target.color; c.a = v; target.color = c; }, endValue, duration);
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return TweenManager.Float(target, () => target.color.a,
                v => { Color c = target.color; c.a = v; target.color = c; }, endValue, duration);
        }
    }
}
