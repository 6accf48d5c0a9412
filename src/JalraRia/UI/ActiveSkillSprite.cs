/*
 * Pairs an active skill type with its sprite; Serializable lets Unity store it.
 */
using System;
using JalraRia.ActiveSkills;
using UnityEngine;

namespace JalraRia.UI
{
    [Serializable]
    public class ActiveSkillSprite
    {
        public ActiveSkillType SkillType;
        public Sprite Sprite;
    }
}
