using System;
using UnityEngine;

namespace JalraRia.UI
{
    /// <summary>
    /// A sprite for a star count; the health bar lists use star as the lowest health percent
    /// the sprite stands for.
    /// </summary>
    [Serializable]
    public class SkillCardSlotBackgroundSprite
    {
        public int star;
        public Sprite Sprite;
    }
}
