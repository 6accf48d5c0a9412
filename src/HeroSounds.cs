/*
 * Maps hero ids to fixed sets of sound ids for selection, equipping, move orders, skill use and
 * level-up. The six sets are built once as static readonly instances and shared by every caller,
 * so changing a returned set's fields affects all later lookups. The int overload checks the id
 * against Hero.HeroIds before casting and hands off to the enum overload. Both overloads log a
 * warning and return null for a hero without a set, so callers must handle null.
 */
using System;
using UnityEngine;

public class HeroSounds{

    /// <summary>
    /// One hero's voice lines: single sounds for selection, equipping, skill and level-up, and an
    /// array of several sounds for move orders.
    /// </summary>
    public class HeroSoundSet{
        public SoundId Selected;
        public SoundId Equipt;
        public SoundId[] MoveOrders;
        public SoundId Skill;
        public SoundId LevelUp;
    }

    /// <summary>
    /// Each set is built once at type initialization and returned by reference, not copied.
    /// </summary>
    private static readonly HeroSoundSet BjoernSoundSet = new HeroSoundSet{
        Selected = SoundId.HeroBjornSelect,
        Equipt = SoundId.HeroBjornEquip,
        MoveOrders = new[]{SoundId.HeroBjornTap01, SoundId.HeroBjornTap02, SoundId.HeroBjornTap03, SoundId.HeroBjornTap04},
        Skill =	 SoundId.HeroBjornSkill,
        LevelUp = SoundId.HeroBjornLevelUp
    };

    private static readonly HeroSoundSet NurgrimSoundSet = new HeroSoundSet{
        Selected = SoundId.HeroNurgrimSelect,
        Equipt = SoundId.HeroNurgrimEquip,
        MoveOrders = new[]{SoundId.HeroNurgrimTap01, SoundId.HeroNurgrimTap02, SoundId.HeroNurgrimTap03, SoundId.HeroNurgrimTap04},
        Skill =	 SoundId.HeroNurgrimSkill,
        LevelUp = SoundId.HeroNurgrimLevelUp
    };
    
    private static readonly HeroSoundSet MjoelnarSoundSet = new HeroSoundSet{
        Selected = SoundId.HeroMjolnarSelect,
        Equipt = SoundId.HeroMjolnarEquip,
        MoveOrders = new[]{SoundId.HeroMjolnarLevelUp, SoundId.HeroMjolnarTap02, SoundId.HeroMjolnarTap03, SoundId.HeroMjolnarTap04},
        Skill =	 SoundId.HeroMjolnarSkill,
        LevelUp = SoundId.HeroMjolnarLevelUp
    };

    private static readonly HeroSoundSet TeleporterSoundSet = new HeroSoundSet{
        Selected = SoundId.HeroTeleporterSelect,
        Equipt = SoundId.HeroTeleporterEquip,
        MoveOrders = new[]{SoundId.HeroTeleporterLevelUp, SoundId.HeroTeleporterTap01, SoundId.HeroTeleporterTap02, SoundId.HeroTeleporterTap03},
        Skill =	 SoundId.HeroTeleporterSkill,
        LevelUp = SoundId.HeroTeleporterLevelUp
    };

    private static readonly HeroSoundSet VoodooSoundSet = new HeroSoundSet{
        Selected = SoundId.HeroVoodooSelect,
        Equipt = SoundId.HeroVoodooEquip,
        MoveOrders = new[]{SoundId.HeroVoodooLevelUp, SoundId.HeroVoodooTap01, SoundId.HeroVoodooTap02, SoundId.HeroVoodooTap03},
        Skill =	 SoundId.HeroVoodooSkill,
        LevelUp = SoundId.HeroVoodooLevelUp
    };

    private static readonly HeroSoundSet TerrorGoatSoundSet = new HeroSoundSet{
        Selected = SoundId.HeroTerrorGoatSelect,
        Equipt = SoundId.HeroTerrorGoatEquip,
        MoveOrders = new[]{SoundId.HeroTerrorGoatLevelUp, SoundId.HeroTerrorGoatTap01, SoundId.HeroTerrorGoatTap02, SoundId.HeroTerrorGoatTap03},
        Skill =	 SoundId.HeroTerrorGoatSkill,
        LevelUp = SoundId.HeroTerrorGoatLevelUp
    };

    /// <summary>
    /// Enum.IsDefined rejects ints that have no named HeroIds member before the cast, so only
    /// defined ids reach the enum overload.
    /// </summary>
    public static HeroSoundSet GetHeroSoundSet(int id){
        if(!Enum.IsDefined(typeof(Hero.HeroIds), id)){
            DebugController.LogWarning("No HeroSoundSet defined for HeroID " + id);
            return null;
        }

        Hero.HeroIds heroId = (Hero.HeroIds)id;
        return GetHeroSoundSet(heroId);
    }

    /// <summary>
    /// Heroes outside the six Viking cases get a warning and null.
    /// </summary>
    public static HeroSoundSet GetHeroSoundSet(Hero.HeroIds heroId){
        switch(heroId){
            case Hero.HeroIds.Vikings_Nurgrim:		return NurgrimSoundSet;
            case Hero.HeroIds.Vikings_Bjoern:		return BjoernSoundSet;
            case Hero.HeroIds.Vikings_Mjolnar:		return MjoelnarSoundSet;
            case Hero.HeroIds.Vikings_Teleporter:	return TeleporterSoundSet;
            case Hero.HeroIds.Vikings_Voodoo:		return VoodooSoundSet;
            case Hero.HeroIds.Vikings_TerrorGoat:	return TerrorGoatSoundSet;
            default:								
                DebugController.LogWarning("No HeroSoundSet defined for Hero " + heroId);
                return null;
        }
    }
}
