using System;
using System.Collections.Generic;
using UnityEngine;

namespace JalraRia.UI
{
    /// <summary>
    /// The sprite of a prestige level and its level frames, sorted by ascending player level.
    /// </summary>
    [Serializable]
    public class PrestigeLevelSprite
    {
        public int Level;
        public Sprite Sprite;
        public List<PlayerLevelSprite> FrameSprites;
    }

    /// <summary>
    /// The level frame shown from the given player level on.
    /// </summary>
    [Serializable]
    public class PlayerLevelSprite
    {
        public int Level;
        public Sprite FrameSprite;
    }
}
