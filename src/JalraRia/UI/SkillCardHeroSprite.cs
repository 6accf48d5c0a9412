using System;
using UnityEngine;

namespace JalraRia.UI
{
    [Serializable]
    public class SkillCardHeroSprite
    {
        public Hero.Hero.HeroIds heroId;
        public Sprite Sprite;
    }
}
