// Stand-in for DOTween's Ease (DG.Tweening): the eases the game names, with their standard formulas,
// and OutQuad, the default ease of a tweener (a sequence's is Linear).
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Only some of DOTween's eases exist in this stub; DOTween's own Ease also has others, such as
    /// InQuad and InOutExpo.
    /// </summary>
    public enum Ease { Linear, InSine, OutSine, InOutSine, OutQuad, OutQuint, InOutQuint, InBack, OutBack, InOutBack, OutBounce }

    static class Easing
    {
        /// <summary>
        /// Back overshoot is fixed here, unlike DOTween, where SetEase can pass another.
        /// </summary>
        const float Back = 1.70158f;

        /// The eased value of t (0..1); the back eases go outside 0..1 on the way.
        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
                case Ease.OutSine: return Mathf.Sin(t * Mathf.PI / 2f);
                case Ease.InOutSine: return -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f;
                case Ease.OutQuad: return 1f - (1f - t) * (1f - t);
                case Ease.OutQuint: return 1f - Mathf.Pow(1f - t, 5f);
                case Ease.InOutQuint: return t < 0.5f ? 16f * Mathf.Pow(t, 5f) : 1f - Mathf.Pow(-2f * t + 2f, 5f) / 2f;
                case Ease.InBack: return (Back + 1f) * t * t * t - Back * t * t;
                case Ease.OutBack: return 1f + (Back + 1f) * Mathf.Pow(t - 1f, 3f) + Back * Mathf.Pow(t - 1f, 2f);
                case Ease.InOutBack:
                    {
                        const float c = Back * 1.525f;
                        return t < 0.5f
                            ? Mathf.Pow(2f * t, 2f) * ((c + 1f) * 2f * t - c) / 2f
                            : (Mathf.Pow(2f * t - 2f, 2f) * ((c + 1f) * (t * 2f - 2f) + c) + 2f) / 2f;
                    }
                case Ease.OutBounce: return OutBounce(t);
                default: return t;
            }
        }

        static float OutBounce(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1f / d) return n * t * t;
            if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
            if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
            t -= 2.625f / d;
            return n * t * t + 0.984375f;
        }
    }
}
