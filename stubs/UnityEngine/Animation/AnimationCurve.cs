// Stand-in for Unity's AnimationCurve and Keyframe (UnityEngine): a curve of keys evaluated by cubic
// Hermite interpolation over the keys' tangents, held at the first and last value outside them.
using System;

namespace UnityEngine
{
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;
    }

    [Serializable]
    public class AnimationCurve
    {
        Keyframe[] keyframes;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public Keyframe[] keys
        {
            get { return (Keyframe[])keyframes.Clone(); }
            set
            {
                keyframes = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                Array.Sort(keyframes, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public float Evaluate(float time)
        {
            if (keyframes.Length == 0) return 0f;
            if (time <= keyframes[0].time) return keyframes[0].value;
            Keyframe last = keyframes[keyframes.Length - 1];
            if (time >= last.time) return last.value;

            int i = 1;
            while (keyframes[i].time < time) i++;
            Keyframe a = keyframes[i - 1];
            Keyframe b = keyframes[i];
            float span = b.time - a.time;
            if (span <= 0f) return b.value;

            float t = (time - a.time) / span;
            float t2 = t * t;
            float t3 = t2 * t;
            // Unity treats an infinite tangent as a step and holds the earlier key's value, but
            // this stub multiplies it into the sum like any other tangent.
            return (2f * t3 - 3f * t2 + 1f) * a.value
                + (t3 - 2f * t2 + t) * span * a.outTangent
                + (-2f * t3 + 3f * t2) * b.value
                + (t3 - t2) * span * b.inTangent;
        }
    }
}
