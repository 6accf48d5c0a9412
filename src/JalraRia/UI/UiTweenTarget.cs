/*
 * Tracks UI elements that serve as reward destinations. Each target adds itself to a shared static
 * list while enabled and removes itself when disabled, and the controller looks up a position by
 * type.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalraRia.UI
{
    public class UiTweenTarget : MonoBehaviour
    {
        public enum TweenTargetType
        {
            Gold,
            Mana,
            Rubies,
            Skill,
            Potion,
            GamePoints,
            PotPoints
        }

        public TweenTargetType CurrentTweenTargetType;

        private void OnEnable()
        {
            UiTweenTargetController.TweenTargets.Add(this);
        }

        private void OnDisable()
        {
            UiTweenTargetController.TweenTargets.Remove(this);
        }
    }

    public class UiTweenTargetController
    {
        public static List<UiTweenTarget> TweenTargets = new List<UiTweenTarget>();

        public static Vector3 GetTweenTargetPosition(UiTweenTarget.TweenTargetType tweenTargetType)
        {
            // Returns the first enabled target of that type. With none, it returns Vector3.zero,
            // which callers cannot tell apart from a real position.
            foreach (UiTweenTarget target in TweenTargets)
            {
                if (target.CurrentTweenTargetType == tweenTargetType)
                {
                    return target.transform.position;
                }
            }

            return Vector3.zero;
        }
    }
}
