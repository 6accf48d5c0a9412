/*
 * A serializable record that links a team name to a sprite and a 32-bit color.
 */
using System;
using UnityEngine;

namespace JalraRia.UI
{
    [Serializable]
    public class SinglePlayerLeagueSprite
    {
        public string TeamName;
        public Sprite Sprite;
        public Color32 Color;
    }
}
