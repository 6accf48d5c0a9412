/*
 * Pairs a star value with a sprite; being serializable lets Unity's inspector edit it.
 */
using System;
using UnityEngine;

namespace JalraRia.UI
{
    [Serializable]
    public class SkillCardBackgroundSprite
    {
        public int star;
        public Sprite Sprite;
    }
}
