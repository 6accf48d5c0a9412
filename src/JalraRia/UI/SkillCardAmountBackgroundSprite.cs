/*
 * A serializable wrapper around one sprite, so that Unity's inspector can set it.
 */
using System;
using UnityEngine;

namespace JalraRia.UI
{
    [Serializable]
    public class SkillCardAmountBackgroundSprite
    {
        public Sprite Sprite;
    }
}
