// Stand-in for DOTween's extension methods (DG.Tweening): the settings and controls chained on a
// tween (TweenSettingsExtensions, TweenExtensions; a null or killed tween is left alone) and the DO...
// shortcuts the game calls on engine objects (ShortcutExtensions, ShortcutExtensions46 for the UI),
// each a tween whose target is that object.
using System;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null && t.active) t.ease = ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t != null && t.active) t.delay = delay;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            if (t != null && t.active) t.loops = loops == 0 ? 1 : loops;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t != null && t.active) t.loopType = loopType;
            return t.SetLoops(loops);
        }

        public static T SetId<T>(this T t, object id) where T : Tween
        {
            if (t != null && t.active) t.id = id;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active) t.onUpdate = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active) t.onComplete = action;
            return t;
        }

        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            if (s != null && s.active && t != null && t.active) s.Insert(atPosition, t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            if (s != null && s.active) s.AppendInterval(interval);
            return s;
        }

        public static Sequence PrependInterval(this Sequence s, float interval)
        {
            if (s != null && s.active) s.PrependInterval(interval);
            return s;
        }
    }

    public static class TweenExtensions
    {
        /// Kills the tween; with complete, it first jumps to its end (not with infinite loops).
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t != null) t.Kill(complete);
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null && t.active) t.playing = true;
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (t != null && t.active) t.playing = false;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        internal static Tweener Make<T>(object target, Func<T> getter, Action<T> setter, Func<T, T, float, T> lerp, T endValue, float duration)
        {
            return DOTween.Add(new ValueTweener<T>(getter, setter, lerp, default(T), endValue, duration) { target = target });
        }

        internal static float Snap(float value, bool snapping) { return snapping ? Mathf.Round(value) : value; }

        static Vector3 Snap(Vector3 v, bool snapping) { return new Vector3(Snap(v.x, snapping), Snap(v.y, snapping), Snap(v.z, snapping)); }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Make(target, () => target.localScale, v => target.localScale = v, Vector3.LerpUnclamped, endValue, duration);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(Vector3.one * endValue, duration);
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Make(target, () => target.position, v => target.position = Snap(v, snapping), Vector3.LerpUnclamped, endValue, duration);
        }

        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Make(target, () => target.position.x, x => { Vector3 p = target.position; p.x = Snap(x, snapping); target.position = p; },
                Mathf.LerpUnclamped, endValue, duration);
        }

        public static Tweener DOMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Make(target, () => target.position.z, z => { Vector3 p = target.position; p.z = Snap(z, snapping); target.position = p; },
                Mathf.LerpUnclamped, endValue, duration);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Make(target, () => target.localPosition, v => target.localPosition = Snap(v, snapping), Vector3.LerpUnclamped, endValue, duration);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Make(target, () => target.localPosition.x, x => target.localPosition.x = Snap(x, snapping), Mathf.LerpUnclamped, endValue, duration);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Make(target, () => target.localPosition.y, y => target.localPosition.y = Snap(y, snapping), Mathf.LerpUnclamped, endValue, duration);
        }

        public static Tweener DOLocalMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Make(target, () => target.localPosition.z, z => target.localPosition.z = Snap(z, snapping), Mathf.LerpUnclamped, endValue, duration);
        }

        /// Fast turns the shortest way to the end angles; FastBeyond360 runs the angles as given.
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Rotate(target, () => target.eulerAngles, v => target.rotation = Quaternion.Euler(v), endValue, duration, mode);
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Rotate(target, () => target.localEulerAngles, v => target.localRotation = Quaternion.Euler(v), endValue, duration, mode);
        }

        static Tweener Rotate(Transform target, Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration, RotateMode mode)
        {
            var tween = new ValueTweener<Vector3>(getter, setter, Vector3.LerpUnclamped, Vector3.zero, endValue, duration) { target = target };
            if (mode == RotateMode.Fast)
                tween.endFromStart = (s, e) => s + new Vector3(Mathf.DeltaAngle(s.x, e.x), Mathf.DeltaAngle(s.y, e.y), Mathf.DeltaAngle(s.z, e.z));
            return DOTween.Add(tween);
        }

        public static Tweener DOLocalRotateQuaternion(this Transform target, Quaternion endValue, float duration)
        {
            return Make(target, () => target.localRotation, v => target.localRotation = v, Quaternion.LerpUnclamped, endValue, duration);
        }

        /// A plain oscillation of the local rotation around its start, by up to strength degrees (a
        /// float for every axis), vibrato times, fading out to the start (randomness is not used).
        public static Tweener DOShakeRotation(this Transform target, float duration, float strength, int vibrato = 10, float randomness = 90f)
        {
            return target.DOShakeRotation(duration, Vector3.one * strength, vibrato, randomness);
        }

        public static Tweener DOShakeRotation(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f)
        {
            return Oscillate(target, () => target.localRotation, v => target.localRotation = v,
                (start, f) => start * Quaternion.Euler(strength * (Mathf.Sin(f * vibrato * 2f * Mathf.PI) * (1f - f))), duration);
        }

        /// Scale pushed by punch and swinging back vibrato/2 times to the start; elasticity scales
        /// the swings past the start.
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return Oscillate(target, () => target.localScale, v => target.localScale = v,
                (start, f) => start + punch * Punch(f, vibrato, elasticity), duration);
        }

        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return Oscillate(target, () => target.localPosition, v => target.localPosition = v,
                (start, f) => start + punch * Punch(f, vibrato, elasticity), duration);
        }

        static float Punch(float f, int vibrato, float elasticity)
        {
            float swing = Mathf.Sin(f * vibrato * Mathf.PI);
            return (swing < 0f ? swing * elasticity : swing) * (1f - f);
        }

        static Tweener Oscillate<T>(Transform target, Func<T> getter, Action<T> setter, Func<T, float, T> valueAt, float duration)
        {
            var tween = new FunctionTweener<T>(getter, setter, valueAt, duration) { target = target, ease = Ease.Linear };
            return DOTween.Add(tween);
        }

        /// Moves the position from where it is through the waypoints, in straight lines at an even
        /// speed (the curve of a CatmullRom path is not drawn).
        public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType, PathMode pathMode, int resolution = 10)
        {
            var points = (Vector3[])path.Clone();
            // The resolution and pathMode arguments go unread here; DOTween uses resolution for
            // how finely it samples a curved path.
            var tween = new FunctionTweener<Vector3>(() => target.position, v => target.position = v, (start, f) => PointOnPath(start, points, f), duration)
            {
                target = target
            };
            return DOTween.Add(tween);
        }

        static Vector3 PointOnPath(Vector3 start, Vector3[] points, float f)
        {
            float length = 0f;
            Vector3 from = start;
            foreach (Vector3 p in points) { length += Vector3.Distance(from, p); from = p; }
            float left = Mathf.Clamp01(f) * length;
            from = start;
            foreach (Vector3 p in points)
            {
                float segment = Vector3.Distance(from, p);
                if (left <= segment && segment > 0f) return Vector3.LerpUnclamped(from, p, left / segment);
                left -= segment;
                from = p;
            }
            return from;
        }

        public static Tweener DOFieldOfView(this Camera target, float endValue, float duration)
        {
            return Make(target, () => target.fieldOfView, v => target.fieldOfView = v, Mathf.LerpUnclamped, endValue, duration);
        }

        public static Tweener DOFloat(this Material target, float endValue, string property, float duration)
        {
            // This stub does not check whether the material has the property, unlike DOTween,
            // which logs a warning and returns null when the property is missing.
            return Make(target, () => target.GetFloat(property), v => target.SetFloat(property, v), Mathf.LerpUnclamped, endValue, duration);
        }

        /// Kills the tweens whose target (or id) is this component.
        public static int DOKill(this Component target, bool complete = false) { return DOTween.Kill(target, complete); }
    }

    public static class ShortcutExtensions46
    {
        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return ShortcutExtensions.Make(target, () => target.anchoredPosition.x,
                x => target.anchoredPosition.x = ShortcutExtensions.Snap(x, snapping), Mathf.LerpUnclamped, endValue, duration);
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return ShortcutExtensions.Make(target, () => target.anchoredPosition.y,
                y => target.anchoredPosition.y = ShortcutExtensions.Snap(y, snapping), Mathf.LerpUnclamped, endValue, duration);
        }

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return ShortcutExtensions.Make(target, () => target.sizeDelta,
                v => target.sizeDelta = new Vector2(ShortcutExtensions.Snap(v.x, snapping), ShortcutExtensions.Snap(v.y, snapping)),
                (a, b, t) => a + (b - a) * t, endValue, duration);
        }

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            return ShortcutExtensions.Make(target, () => target.color, v => target.color = v, DOTween.ColorLerp, endValue, duration);
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return ShortcutExtensions.Make(target, () => target.color.a, a => { Color c = target.color; c.a = a; target.color = c; },
                Mathf.LerpUnclamped, endValue, duration);
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return ShortcutExtensions.Make(target, () => target.alpha, v => target.alpha = v, Mathf.LerpUnclamped, endValue, duration);
        }

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            return ShortcutExtensions.Make(target, () => target.fillAmount, v => target.fillAmount = v, Mathf.LerpUnclamped,
                Mathf.Clamp01(endValue), duration);
        }

        /// Types endValue over the text, one character after the other.
        public static Tweener DOText(this Text target, string endValue, float duration)
        {
            string end = endValue ?? "";
            var tween = new FunctionTweener<string>(() => target.text, v => target.text = v, (start, f) =>
            {
                // Rich-text tags are typed out one character at a time like any other text, unlike
                // DOTween's DOText, which skips over them by default.
                int shown = Mathf.Clamp((int)Math.Round(f * end.Length), 0, end.Length);
                return end.Substring(0, shown) + (start.Length > shown ? start.Substring(shown) : "");
            }, duration) { target = target };
            return DOTween.Add(tween);
        }
    }
}
