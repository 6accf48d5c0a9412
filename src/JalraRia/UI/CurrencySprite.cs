/*
 * Pairs a reward type with its sprite; Serializable lets Unity store it.
 */
using System;
using UnityEngine;

namespace JalraRia.UI
{
    [Serializable]
    public class CurrencySprite
    {
        public RewardType CurrencyType;
        public Sprite Sprite;
    }
}
