/*
 * Holds one hero skill. ParseSkill reads its definition from static data, and SaveSkill and
 * LoadSkill write and restore its per-player progress (lock and skill state, new-unlock flags,
 * rent count). Hero keeps its own copy of each skill, made by CloneSkill, and drives unlocking and
 * upgrade completion. These changes are announced through the static OnHeroSkillChanged and
 * OnHeroSkillUnlocked events. GetHeroSkillEffects turns the skill's passive effects into an
 * ArmyUpgradeEffect, while GetActiveSkillEffectType picks out its active ability.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

[Serializable]
public class HeroSkill 
{
    
    public int ID;
    public int HeroID;
    public string IconName;
    public string NameKey;
    public string DescriptionKey;
    public Enums.SkillType SkillType;
    public bool IsNew;
    public bool HasSeenUnlock;
    public bool IsActiveFullUpgrade;
    public ObscuredInt UnlockLevel;
    public ObscuredInt UnlockPrice;
    public ObscuredInt UnlockTime;
    public ObscuredInt UnlockSkipPrice;

    public ObscuredInt InstantBuyAndUnlockPrice;
    
    public ObscuredInt CastEnergyCost;
    public ObscuredFloat CastTime;
    public ObscuredFloat CooldownTime;

    /// <summary>
    /// Takes the static MaxMatchAmoutForRenting when the skill is created, and FinishUpgrade resets
    /// it to that value on each rental.
    /// </summary>
    public int RentedForThisAmountOfMatches = MaxMatchAmoutForRenting;
    
    public List<UpgradeCondition> UpgradeConditions;
    public List<SkillEffect> SkillEffects;

    public LockState LockState;
    public SkillState SkillState;

    public static int MaxMatchAmoutForRenting = 1;

    public delegate void OnHeroValuesChangedHandler(HeroSkill skill);
    /// <summary>
    /// Static, so one subscriber hears every skill of every hero.
    /// </summary>
    public static event OnHeroValuesChangedHandler OnHeroSkillChanged;

    private void UpdateSkillInfo() {
        if (OnHeroSkillChanged != null) {
            OnHeroSkillChanged(this);
        }
    }

    public delegate void OnHeroSkillUnlockedHandler(int upgradeID);
    public static event OnHeroSkillUnlockedHandler OnHeroSkillUnlocked;

    /// <summary>
    /// Checks every condition without stopping at the first failure. An empty list yields true.
    /// </summary>
    public bool CanUpgrade(Nation nation = null, Hero hero = null) {
        bool canUpgrade = true;
        foreach(var condition in this.UpgradeConditions) {
            canUpgrade &= condition.CheckCondition(nation, hero);
        }

        return canUpgrade;
    }

    /// <summary>
    /// Returns the first failing condition in list order, or null when all pass.
    /// </summary>
    public UpgradeCondition GetMissingUpgradeConditions(Nation nation = null, Hero hero = null) {
        foreach (var condition in this.UpgradeConditions) {
            if (!condition.CheckCondition(nation, hero)) {
                return condition;
            }
        }

        return null;
    }

    #region Upgrade
    /// <summary>
    /// Does nothing for a skill that is already unlocked, so the events fire once per
    /// lock-to-unlock change. OnHeroSkillChanged listeners run before IsNew and HasSeenUnlock are
    /// set.
    /// </summary>
    public void UnlockSkill(bool fromLevelup) {
        if (this.LockState == LockState.Unlocked) {
            return;
      }
      this.LockState = LockState.Unlocked;
        this.UpdateSkillInfo();
        if (fromLevelup) {
            this.IsNew = true;
            this.HasSeenUnlock = false;
        }

        if (OnHeroSkillUnlocked != null) {
      OnHeroSkillUnlocked(this.ID);
    }
    }

  public void FinishUpgrade(bool isPermanent) {
    // A permanent upgrade ends as Done and any other as Rented; either way the skill becomes
    // unlocked.
    this.SkillState = isPermanent ? SkillState.Done : SkillState.Rented;
    this.LockState = LockState.Unlocked;

        this.UpdateSkillInfo();

    // Only a rental restarts the match count; a permanent upgrade leaves it as it was.
    if(this.SkillState == SkillState.Rented) {
      this.RentedForThisAmountOfMatches = MaxMatchAmoutForRenting;
    }

    // Submitted after the state change and the change event.
    GooglePlayEvents.Instance.SumbitEvent("YOUR_HERO_SKILL_UPGRADE_EVENT_ID");
  }
    #endregion

    public void Cast() {

  }

  #region CloneHero

  /// <summary>
  /// Lock and skill state are copied by value, so they can differ per hero, but the
  /// UpgradeConditions and SkillEffects lists are shared objects. Fields not listed, such as
  /// HeroID, IsNew and the rent count, keep their defaults, and ParseHero sets HeroID afterwards.
  /// </summary>
  public HeroSkill CloneSkill() {
    HeroSkill clone = new HeroSkill{
        ID = this.ID,
        IconName = this.IconName,
        NameKey = this.NameKey,
        DescriptionKey = this.DescriptionKey,
        SkillType = this.SkillType,
        UnlockLevel = this.UnlockLevel,
        UnlockPrice = this.UnlockPrice,
        UnlockTime = this.UnlockTime,
        UnlockSkipPrice = this.UnlockSkipPrice,
        CastEnergyCost = this.CastEnergyCost,
        CastTime = this.CastTime,
        UpgradeConditions = this.UpgradeConditions,
        SkillEffects = this.SkillEffects,
        LockState = this.LockState,
        SkillState = this.SkillState,
        CooldownTime = this.CooldownTime,
        InstantBuyAndUnlockPrice = this.InstantBuyAndUnlockPrice
    };

    return clone;
  }
  #endregion

  #region Save/Load/Parse
  public JSONObject SaveSkill() {

    JSONObject jsonSkill = new JSONObject(JSONObject.Type.OBJECT);
    jsonSkill.AddField("ID", this.ID);
    jsonSkill.AddField("LockState", (int)this.LockState);
    jsonSkill.AddField("SkillState", (int)this.SkillState);
    jsonSkill.AddField("IsNew", this.IsNew);
    jsonSkill.AddField("HasSeenUnlock", this.HasSeenUnlock);
        // Writes this skill's current rent count.
        jsonSkill.AddField("RentedForThisAmountOfMatches", this.RentedForThisAmountOfMatches);

        return jsonSkill;
  }

  /// <summary>
  /// Missing entries default to a raw value of 0 for both states, false for the flags, and
  /// MaxMatchAmoutForRenting for the rent count.
  /// </summary>
  public void LoadSkill(JSONObject jsonSkill) {
    int lockState;
    jsonSkill.GetField(out lockState, "LockState", 0);

    int skillState;
    jsonSkill.GetField(out skillState, "SkillState", 0);

        jsonSkill.GetField(out this.IsNew, "IsNew", false);
        jsonSkill.GetField(out this.HasSeenUnlock, "HasSeenUnlock", false);
        jsonSkill.GetField(out this.RentedForThisAmountOfMatches, "RentedForThisAmountOfMatches", MaxMatchAmoutForRenting);

        // For these six IDs the saved states are replaced by fixed raw values, whatever the save
        // holds.
        if(this.ID == 10003 || this.ID == 20003  
            || this.ID == 30003 || this.ID == 40003 
            || this.ID == 50003 || this.ID == 60003) {

            skillState = 2;
            lockState = 1;

      }
      this.LockState = (LockState)lockState;
        this.SkillState = (SkillState)skillState;
        // A skill saved as Done loads as Premium. GetCurrentActiveHeroSkill accepts both states.
        if (this.SkillState == SkillState.Done) {
            this.SkillState = SkillState.Premium;
        }

  }

  /// <summary>
  /// Enum fields are read by name, and Enum.Parse throws on an unknown name. Missing numbers
  /// default to 0.
  /// </summary>
  public static HeroSkill ParseSkill(JSONObject jsonSkill) {
    HeroSkill skill = new HeroSkill();

    jsonSkill.GetField(out skill.ID, "ID", 0);
    jsonSkill.GetField(out skill.NameKey, "Name", string.Empty);
    jsonSkill.GetField(out skill.IconName, "Icon", string.Empty);
    jsonSkill.GetField(out skill.DescriptionKey, "Description", string.Empty);

    string skillType;
    jsonSkill.GetField(out skillType, "SkillType", "None");
    skill.SkillType = (Enums.SkillType) Enum.Parse(typeof(Enums.SkillType), skillType);
    string lockState;
    jsonSkill.GetField(out lockState, "LockState", "Locked");
    skill.LockState = (LockState) Enum.Parse(typeof(LockState), lockState);
    string skillState;
    jsonSkill.GetField(out skillState, "SkillState", "Open");
    skill.SkillState = (SkillState) Enum.Parse(typeof(SkillState), skillState);

    int unlockLevel;
    jsonSkill.GetField(out unlockLevel, "UnlockLevel", 0);
    skill.UnlockLevel = unlockLevel;
    int unlockPrice;
    jsonSkill.GetField(out unlockPrice, "UnlockPrice", 0);
    skill.UnlockPrice = unlockPrice;
    int unlockTime;
    jsonSkill.GetField(out unlockTime, "UnlockTime", 0);
    skill.UnlockTime = unlockTime;
    int unlockSkipPrice;
    jsonSkill.GetField(out unlockSkipPrice, "UnlockSkipPrice", 0);
    skill.UnlockSkipPrice = unlockSkipPrice;

    int castEnergyCost;
    // The key here is CastEnergyCosts, with a trailing s.
    jsonSkill.GetField(out castEnergyCost, "CastEnergyCosts", 0);
    skill.CastEnergyCost = castEnergyCost;
    float castTime;
    jsonSkill.GetField(out castTime, "CastTime", 0f);
    skill.CastTime = castTime;
    int cooldown;
    // Read as an int, then stored in the float CooldownTime.
    jsonSkill.GetField(out cooldown, "Cooldown", 0);
    skill.CooldownTime = cooldown;

    jsonSkill.GetField(out skill.IsActiveFullUpgrade, "FullUpgrade", false);

    skill.UpgradeConditions = new List<UpgradeCondition>();
    JSONObject upgradeConditions = jsonSkill.GetField("Conditions");
    if(upgradeConditions != null) {
      for (int i = 0; i < upgradeConditions.list.Count; i++) {
        UpgradeCondition upgradeCondition = UpgradeCondition.ParseCondition(upgradeConditions.list[i]);
        // Conditions and effects that come back null from parsing are dropped.
        if(upgradeCondition != null) {
          skill.UpgradeConditions.Add(upgradeCondition);
        }
      }
    }

    skill.SkillEffects = new List<SkillEffect>();
    JSONObject skillEffects = jsonSkill.GetField("Effects");
    if (skillEffects != null) {
      for (int i = 0; i < skillEffects.list.Count; i++) {
        SkillEffect skillEffect = SkillEffect.ParseSkillEffect(skillEffects.list[i]);
        if (skillEffect != null) {
          skill.SkillEffects.Add(skillEffect);
        }
      }
    }

    

    // The UnlockTime parsed above is replaced by a value Balancing derives from UnlockPrice. The
    // instant buy price is set equal to the skip price.
    skill.UnlockTime = Balancing.Instance.CalcTimeOnPrice(skill.UnlockPrice);
    skill.InstantBuyAndUnlockPrice = skill.UnlockSkipPrice;
    return skill;
  }

    /// <summary>
    /// Returns the first effect, in list order, whose type is one of the six active abilities. None
    /// when the skill has no such effect.
    /// </summary>
    public Enums.EffectType GetActiveSkillEffectType() {
      foreach (var effec in SkillEffects) {
        switch (effec.EffectType) {
          case Enums.EffectType.WildStrike:
          case Enums.EffectType.ProtectiveShield:
          case Enums.EffectType.LightningStrike:
          case Enums.EffectType.Teleporter:
          case Enums.EffectType.PoisonCloud:
          case Enums.EffectType.TerrorGoat: {
            return effec.EffectType;
          }
        }
      }
      return Enums.EffectType.None;
    }

  /// <summary>
  /// Each passive boost is EffectValue cast to int and divided by 100, so 15 becomes 0.15. A later
  /// effect of the same type overwrites an earlier one. Active ability types, and any type the
  /// switch doesn't list, leave the result unchanged.
  /// </summary>
  public ArmyUpgradeEffect GetHeroSkillEffects() {
    ArmyUpgradeEffect skillEffect = new ArmyUpgradeEffect(false);
    foreach(var effect in this.SkillEffects) {
      switch (effect.EffectType) {
        case Enums.EffectType.MovementBoost: {
          skillEffect.Speed = (int) effect.EffectValue / 100f;
          break;
        }
        case Enums.EffectType.DefenseBoost: {
          skillEffect.Defense = (int)effect.EffectValue / 100f;
          break;
        }
        case Enums.EffectType.AttackBoost: {
          skillEffect.Attack = (int) effect.EffectValue / 100f;
          break;
        }
        case Enums.EffectType.ArcheryAttackBoost: {
          skillEffect.RangeAttackPower = (int) effect.EffectValue / 100f;
          break;
        }
        case Enums.EffectType.EnergyReduce: {
          skillEffect.EnergyReduce = (int) effect.EffectValue / 100f;
          break;
        }
        case Enums.EffectType.CameraZoom: {
          skillEffect.CameraZoom = (int)effect.EffectValue/ 100f;
          break;
        }
        case Enums.EffectType.GoatDamage: {
          skillEffect.GoatDamage = (int)effect.EffectValue / 100f ;
          break;
        }


        case Enums.EffectType.GoatLifeTime: {
          skillEffect.GoatLifeTime = (int)effect.EffectValue / 100f;
          break;
        }



        case Enums.EffectType.PoisonLifeTime: {
          skillEffect.PoisonLifeTime = (int)effect.EffectValue / 100f;
          break;
        }

        case Enums.EffectType.PoisonSize: {
          skillEffect.PoisonSize = (int)effect.EffectValue / 100f;
          break;
        }

        case Enums.EffectType.PoisonDamage: {
          skillEffect.PoisonDamage = (int)effect.EffectValue / 100f;
          break;
        }

        case Enums.EffectType.WildStrike:
        case Enums.EffectType.ProtectiveShield:
        case Enums.EffectType.LightningStrike:
        case Enums.EffectType.ZoomBoost:
        case Enums.EffectType.Teleporter:
        case Enums.EffectType.PoisonCloud:
        case Enums.EffectType.TerrorGoat:
          break;
      } 
    }
    return skillEffect;
  }
  #endregion

}
