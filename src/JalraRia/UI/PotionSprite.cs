/*
 * Pairs a buff effect type with a sprite; being serializable lets Unity's inspector edit it.
 */
using System;
using UnityEngine;

namespace JalraRia.UI
{
    [Serializable]
    public class PotionSprite
    {
        public BuffEffect.BuffEffectType PotionType;
        public Sprite Sprite;
    }
}
