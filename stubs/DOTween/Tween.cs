// Stand-in for DOTween's tweens (DG.Tweening): Tween, Tweener and Sequence. A tween waits out its
// delay, then moves its value from the start (read when it first runs) to the end over its
// duration with its ease, loops (Restart or Yoyo, -1 for ever), and calls OnUpdate and OnComplete;
// a finished tween is killed unless its OnComplete set it going again.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        const float Epsilon = 0.0001f;

        internal object id;
        internal object target;
        internal float delay;
        internal float duration;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease;
        internal TweenCallback onUpdate;
        internal TweenCallback onComplete;
        internal Sequence sequence;
        internal bool active = true;
        internal bool playing = true;
        internal bool complete;
        float delayElapsed;
        float position;

        internal float FullDuration { get { return loops < 0 ? float.PositiveInfinity : duration * loops; } }

        internal bool TargetDestroyed()
        {
            var obj = target as UnityEngine.Object;
            return !ReferenceEquals(obj, null) && obj == null;
        }

        /// One frame of a tween that runs on its own (not inside a sequence).
        internal void Update(float deltaTime)
        {
            if (delayElapsed < delay)
            {
                delayElapsed += deltaTime;
                if (delayElapsed < delay) return;
                deltaTime = delayElapsed - delay;
            }
            Goto(position + deltaTime);
            if (complete) Kill(false);
        }

        /// Sets the tween to the given time past its delay, all loops counted.
        internal void Goto(float time, bool callbacks = true)
        {
            float full = FullDuration;
            time = Mathf.Max(0f, time);
            if (time >= full - Epsilon) time = full;
            bool wasComplete = complete;
            position = time;
            complete = time >= full;
            int loop;
            float fraction;
            if (complete) { loop = loops - 1; fraction = 1f; }
            else if (duration <= 0f) { loop = 0; fraction = 1f; }
            else
            {
                loop = (int)(time / duration);
                fraction = (time - loop * duration) / duration;
            }
            if (loopType == LoopType.Yoyo && loop % 2 == 1) fraction = 1f - fraction;
            Render(loop, fraction);
            if (!callbacks) return;
            if (onUpdate != null) onUpdate();
            if (complete && !wasComplete && onComplete != null) onComplete();
        }

        /// Sets the value for the given loop and fraction (0..1, before easing) of that loop.
        internal abstract void Render(int loop, float fraction);

        internal void Rewind()
        {
            delayElapsed = 0f;
            Goto(0f, false);
            complete = false;
        }

        internal void Kill(bool completeFirst)
        {
            if (!active || sequence != null) return;
            if (completeFirst && loops >= 0 && !complete) Goto(FullDuration);
            Die();
        }

        internal virtual void Die()
        {
            active = false;
            playing = false;
            DOTween.Remove(this);
        }
    }

    public abstract class Tweener : Tween
    {
        bool started;

        internal Tweener() { ease = Ease.OutQuad; }

        /// Reads the start value from the target, unless one was set.
        internal abstract void Startup();
        internal abstract void Apply(float t);
        internal abstract void SetStart(object value);
        internal abstract void SetEnd(object value);

        internal override void Render(int loop, float fraction)
        {
            if (TargetDestroyed()) return;
            if (!started) { started = true; Startup(); }
            Apply(Easing.Evaluate(ease, fraction));
        }

        /// Sets the value the tween starts from (a float stands for a uniform vector) and rewinds it.
        public Tweener ChangeStartValue(object newStartValue, float newDuration = -1f)
        {
            if (!active) return this;
            SetStart(newStartValue);
            started = true;
            if (newDuration > 0f) duration = newDuration;
            Rewind();
            return this;
        }

        /// Sets the value the tween runs to, and rewinds it without pausing it.
        public Tweener ChangeEndValue(object newEndValue, float newDuration = -1f)
        {
            if (!active) return this;
            SetEnd(newEndValue);
            if (newDuration > 0f) duration = newDuration;
            if (started) Rewind();
            return this;
        }
    }

    /// A tweener of one value read by a getter and written by a setter, moved by an unclamped lerp.
    /// Without a getter it starts from the start value given.
    sealed class ValueTweener<T> : Tweener
    {
        readonly Func<T> getter;
        readonly Action<T> setter;
        readonly Func<T, T, float, T> lerp;
        T start;
        T end;

        /// Turns the end value given into the one to reach from the start (a rotation's shortest way).
        internal Func<T, T, T> endFromStart;

        internal ValueTweener(Func<T> getter, Action<T> setter, Func<T, T, float, T> lerp, T start, T end, float duration)
        {
            this.getter = getter;
            this.setter = setter;
            this.lerp = lerp;
            this.start = start;
            this.end = end;
            this.duration = duration;
        }

        internal override void Startup() { SetStart(getter == null ? start : getter()); }

        internal override void Apply(float t) { setter(lerp(start, end, t)); }

        internal override void SetStart(object value)
        {
            start = Convert(value);
            if (endFromStart != null) end = endFromStart(start, end);
        }

        internal override void SetEnd(object value) { end = Convert(value); }

        static T Convert(object value)
        {
            if (value is float && typeof(T) == typeof(Vector3)) return (T)(object)(Vector3.one * (float)value);
            return (T)value;
        }
    }

    /// A tweener that runs a function of the start value and the eased fraction (shake, punch, path, text).
    sealed class FunctionTweener<T> : Tweener
    {
        readonly Func<T> getter;
        readonly Action<T> setter;
        readonly Func<T, float, T> valueAt;
        T start;

        internal FunctionTweener(Func<T> getter, Action<T> setter, Func<T, float, T> valueAt, float duration)
        {
            this.getter = getter;
            this.setter = setter;
            this.valueAt = valueAt;
            this.duration = duration;
        }

        internal override void Startup() { start = getter(); }
        internal override void Apply(float t) { setter(valueAt(start, t)); }
        internal override void SetStart(object value) { start = (T)value; }
        internal override void SetEnd(object value) { throw new InvalidOperationException("This tween has no end value to change."); }
    }

    /// Tweens placed on a timeline (Insert, intervals), run together as one tween.
    public sealed class Sequence : Tween
    {
        struct Entry
        {
            public float at;
            public Tween tween;
            public float End { get { return at + tween.delay + tween.FullDuration; } }
        }

        readonly List<Entry> entries = new List<Entry>();
        float lastTime;
        int lastLoop;

        internal Sequence() { ease = Ease.Linear; }

        internal void Insert(float at, Tween tween)
        {
            DOTween.Remove(tween);
            tween.sequence = this;
            int index = entries.FindLastIndex(e => e.at <= at) + 1;
            var entry = new Entry { at = at, tween = tween };
            entries.Insert(index, entry);
            duration = Mathf.Max(duration, entry.End);
        }

        internal void AppendInterval(float interval) { duration += interval; }

        internal void PrependInterval(float interval)
        {
            for (int i = 0; i < entries.Count; i++) entries[i] = new Entry { at = entries[i].at + interval, tween = entries[i].tween };
            duration += interval;
        }

        internal override void Render(int loop, float fraction)
        {
            float time = Easing.Evaluate(ease, fraction) * duration;
            if (loop != lastLoop)
            {
                bool wasForward = loopType == LoopType.Restart || lastLoop % 2 == 0;
                Move(wasForward ? duration : 0f);
                if (loopType == LoopType.Restart) Move(0f);
                lastLoop = loop;
            }
            Move(time);
        }

        /// Runs the tweens the timeline passes between the last time and this one, in the order met.
        void Move(float time)
        {
            float from = lastTime;
            lastTime = time;
            if (time >= from)
            {
                foreach (Entry e in entries.ToArray())
                    if (e.at + e.tween.delay <= time && e.End >= from) e.tween.Goto(time - e.at - e.tween.delay);
            }
            else
            {
                for (int i = entries.Count - 1; i >= 0; i--)
                {
                    Entry e = entries[i];
                    if (e.at + e.tween.delay <= from && e.End >= time) e.tween.Goto(time - e.at - e.tween.delay);
                }
            }
        }

        internal override void Die()
        {
            base.Die();
            foreach (Entry e in entries) e.tween.active = false;
        }
    }
}
