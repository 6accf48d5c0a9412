// Stand-in for DOTween (DG.Tweening): the static DOTween entry (To, ToAlpha, Sequence, Kill), the
// enums and callback delegate the game names, and the hidden behaviour that advances every running
// tween once per frame of the engine stand-in's loop, by Time.deltaTime.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum LoopType { Restart, Yoyo }

    public enum RotateMode { Fast, FastBeyond360 }

    public enum PathType { CatmullRom }

    public enum PathMode { Full3D }

    public static class DOTween
    {
        static readonly List<Tween> running = new List<Tween>();
        static DOTweenComponent runner;

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Add(new ValueTweener<float>(() => getter(), v => setter(v), Mathf.LerpUnclamped, 0f, endValue, duration));
        }

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return Add(new ValueTweener<Vector3>(() => getter(), v => setter(v), Vector3.LerpUnclamped, Vector3.zero, endValue, duration));
        }

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return Add(new ValueTweener<Color>(() => getter(), v => setter(v), ColorLerp, Color.white, endValue, duration));
        }

        /// A tween with no getter: it runs from startValue to endValue through the setter.
        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            return Add(new ValueTweener<float>(null, v => setter(v), Mathf.LerpUnclamped, startValue, endValue, duration));
        }

        /// Tweens only the alpha of a colour.
        public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
        {
            return Add(new ValueTweener<float>(() => getter().a, a => { Color c = getter(); c.a = a; setter(c); },
                Mathf.LerpUnclamped, 0f, endValue, duration));
        }

        internal static Color ColorLerp(Color a, Color b, float t) { return a + (b - a) * t; }

        public static Sequence Sequence() { return Add(new Sequence()); }

        /// Kills the running tweens whose id or target is the given object; with complete, they
        /// first jump to their end. Returns how many were killed.
        public static int Kill(object targetOrId, bool complete = false)
        {
            int count = 0;
            foreach (Tween tween in running.ToArray())
            {
                if (!tween.active || !(Equals(tween.id, targetOrId) || ReferenceEquals(tween.target, targetOrId))) continue;
                tween.Kill(complete);
                count++;
            }
            return count;
        }

        internal static T Add<T>(T tween) where T : Tween
        {
            if (runner == null)
            {
                var go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<DOTweenComponent>();
            }
            running.Add(tween);
            return tween;
        }

        internal static void Remove(Tween tween) { running.Remove(tween); }

        /// Advances every running tween; a tween whose target was destroyed, or whose setter or
        /// callback throws, is killed, as DOTween's safe mode does.
        internal static void Update(float deltaTime)
        {
            foreach (Tween tween in running.ToArray())
            {
                if (!tween.active || !tween.playing) continue;
                try
                {
                    if (tween.TargetDestroyed()) tween.Kill(false);
                    else tween.Update(deltaTime);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    tween.Kill(false);
                }
            }
        }

        /// The runner went away with its scene objects (EngineLoop.Reset): its tweens go with it.
        internal static void Clear(DOTweenComponent gone)
        {
            if (runner != gone) return;
            foreach (Tween tween in running) tween.active = false;
            running.Clear();
            runner = null;
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    /// The hidden behaviour, kept across scene loads, whose Update advances the tweens.
    sealed class DOTweenComponent : MonoBehaviour
    {
        void Update() { DOTween.Update(Time.deltaTime); }

        void OnDestroy() { DOTween.Clear(this); }
    }
}
