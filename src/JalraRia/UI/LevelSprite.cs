using UnityEngine;

namespace JalraRia.UI
{
    /// <summary>
    /// The prestige sprite and level frame that SpritePool picks for a player.
    /// </summary>
    public class LevelSprite
    {
        public Sprite PrestigeSprite;
        public Sprite LevelFrameSprite;
    }
}
