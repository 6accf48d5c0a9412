/*
 * Pairs a hero id with a sprite; being serializable lets Unity's inspector edit it.
 */
using System;
using UnityEngine;

namespace JalraRia.UI
{
    [Serializable]
    public class SkillCardHeroSprite
    {
        public global::Hero.HeroIds heroId;
        public Sprite Sprite;
    }
}
