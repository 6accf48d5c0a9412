/*
 * Models one hero. ParseHero builds its definition from static data. SaveHero writes its saved
 * progress (level, XP, ownership, lock state, skill stars, per-skill state) and LoadHero restores
 * it. The hero owns a dictionary of HeroSkill objects keyed by skill ID. ParseHero has to run
 * first, because LoadHero only restores skills already present and relies on the XP table
 * ParseHero fills. AddXp walks that table, and each level-up unlocks every skill whose UnlockLevel
 * has been reached. Changes are announced through the static OnHeroValuesChanged event, which all
 * heroes share.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;

[Serializable]
public class Hero {
  #region CloneHero

  /// <summary>
  /// Copies fields one by one and clones each skill, so skill state changes on the copy do not
  /// reach the original; the XP table is copied too, so the clone levels up as the original does.
  /// </summary>
  public Hero Clone() {
    // The new hero starts with its own empty collections, and both are replaced below, so the
    // clone shares neither the XP list nor the skill dictionary with this hero.
    Hero clone = new Hero();
    
    clone.id = this.id;
    clone.heroSoundSet = this.heroSoundSet;
    clone.nameKey = this.nameKey;
    clone.descriptionKey = this.descriptionKey;
    clone.icon = this.icon;
    clone.lockState = this.lockState;
    clone.ownership = this.ownership;
    clone.unlockLevel = this.unlockLevel;
    clone.price = this.price;
    clone.unlockPrice = this.unlockPrice;
    clone.level = this.level;
    clone.currentXp = this.currentXp;
    clone.requiredXp = this.requiredXp;
    clone.maxLevel = this.maxLevel;
    clone.requiredLevelXp = new List<int>(this.requiredLevelXp);
    clone.iapUnlocked = this.iapUnlocked;
    clone.skillStars = this.skillStars;
    Dictionary<int, HeroSkill> heroClone = new Dictionary<int, HeroSkill> ();
    foreach (var pair in this.heroSkills)
    {
        HeroSkill newSkill = pair.Value.CloneSkill();
            // Keys come from the cloned skill's ID, which CloneSkill copies, so they match the
            // original keys.
            heroClone.Add(newSkill.ID, newSkill);
    }
    clone.heroSkills = heroClone;
    // The audio reference is shared rather than cloned. It may still be null, in which case the
    // clone fetches its own on its first sound.
    clone.audioSystem = audioSystem;

    return clone;
  }
  #endregion 
  #region attributes
  /// <summary>
  /// Looked up by hero id in ParseHero. While null, every PlayHero sound method returns without
  /// playing anything.
  /// </summary>
  private HeroSounds.HeroSoundSet heroSoundSet;
  
  private int id;
  private string nameKey;
  private string descriptionKey;
  private string icon;
  private LockState lockState;
  private Ownership ownership;
  
  private ObscuredInt unlockLevel;
  private ObscuredInt price;
  private ObscuredInt unlockPrice;
  private ObscuredBool iapUnlocked;
  /// <summary>
  /// Stays within 1 to 3 once written through SkillStars. The initializer gives 1 before any load.
  /// </summary>
  private int skillStars = 1;
  
        private ObscuredInt level;
        private ObscuredInt currentXp;
        private ObscuredInt requiredXp;
        private ObscuredInt maxLevel;

  private Audio audioSystem;
  /// <summary>
  /// XP needed to leave each level, indexed by level: entry n is the cost from level n to n+1.
  /// ParseHero fills it from the LevelXp array.
  /// </summary>
  private List<int> requiredLevelXp = new List<int>();
  /// <summary>
  /// Filled only by ParseHero, so LoadHero and FinishSkillUpgrade ignore any skill ID not already
  /// present here.
  /// </summary>
  private Dictionary<int, HeroSkill> heroSkills = new Dictionary<int, HeroSkill>();

  /// <summary>
  /// None marks an empty slot or a swarm without hero.
  /// </summary>
  public enum HeroIds {
        None = 0,
        Vikings_Nurgrim = 100,
        Vikings_Mjolnar = 101,
        Vikings_Bjoern = 102,
        Vikings_Teleporter = 103,
        Vikings_Voodoo = 104,
        Vikings_TerrorGoat = 105
  }
  #endregion 

  #region Accessors
  public int Id {
    get { return this.id; }
    private set { this.id = value; }
  }

  public string NameKey {
    get { return this.nameKey; }
    private set { this.nameKey = value; }
  }

  public string DescriptionKey {
    get { return this.descriptionKey; }
    private set { this.descriptionKey = value; }
  }

  public string Icon {
    get { return this.icon; }
    private set { this.icon = value; }
  }

  public LockState LockState {
    get { return this.lockState; }
    private set { this.lockState = value; }
  }

  public Ownership Ownership {
    get { return this.ownership; }
    private set { this.ownership = value; }
  }

  public ObscuredInt UnlockLevel {
    get { return this.unlockLevel; }
    private set { this.unlockLevel = value; }
  }

  public ObscuredInt Price {
    get { return this.price; }
    private set { this.price = value; }
  }

  public ObscuredInt UnlockPrice {
    get { return this.unlockPrice; }
    private set { this.unlockPrice = value; }
  }

  /// <summary>
  /// True once the hero was bought in the store: its skill then always has 3 stars.
  /// </summary>
  public ObscuredBool IapUnlocked {
    get { return this.iapUnlocked; }
    private set { this.iapUnlocked = value; }
  }

  /// <summary>
  /// The star count (1 to 3) chosen for the hero's active skill when it was summoned; a hero
  /// bought in the store uses 3 whatever is stored here.
  /// </summary>
  public int SkillStars {
    get { return this.skillStars; }
    // Clamps into 1..3: 5 becomes 3, and 0 or a negative value becomes 1.
    set { this.skillStars = Math.Max(1, Math.Min(3, value)); }
  }

	public ObscuredInt Level {
		get { return this.level; }
		private set { this.level = value; }
	}

	public ObscuredInt CurrentXp {
		get { return this.currentXp; }
		private set { this.currentXp = value; }
	}

	public ObscuredInt RequiredXp {
		get { return this.requiredXp; }
		private set { this.requiredXp = value; }
	}

	public ObscuredInt MaxLevel {
		get { return this.maxLevel; }
		private set { this.maxLevel = value; }
	}

	/// <summary>
	/// Set by each level-up in AddXp. Nothing in this class clears it.
	/// </summary>
	public bool HasLeveledUp { get; set; }
  #endregion

  #region HeroMethods

  /// <summary>
  /// Static, so a subscriber hears every hero. The bool is true only when AddXp crossed at least
  /// one level.
  /// </summary>
  public static event OnHeroValuesChangedHandler OnHeroValuesChanged;
  public delegate void OnHeroValuesChangedHandler(Hero hero, bool levelUp);

	/// <summary>
	/// Example with table [100, 200, 300], MaxLevel 3, level 1 and 50 XP: AddXp(300) gives 350 XP
	/// against a need of 200 (entry 1). That leaves 150 and reaches level 2, whose need of 300
	/// stops the loop, and the event reports a level-up.
	/// </summary>
	public void AddXp(int amount) {
    // At max level the XP is dropped and no event is raised.
    if (this.HasMaxLevel()) {
      return;
    }
		this.CurrentXp += amount;
		this.RequiredXp = this.GetRequiredXpForLevel(this.level);

    bool hasLeveledUp = false;
	  while (this.CurrentXp >= this.RequiredXp) {
      // Stops at MaxLevel even with XP left over, which then stays in CurrentXp.
      if (this.HasMaxLevel()) break;

	    this.CurrentXp -= this.RequiredXp;
		this.LevelUp();

      hasLeveledUp = true;
	  }
    // Raised once per call, however many levels were gained.
    this.UpdateHeroValue(hasLeveledUp);
	}

	/// <summary>
	/// Uses the stored RequiredXp as last computed. The result is negative when CurrentXp exceeds
	/// it, as after the max-level break in AddXp.
	/// </summary>
	public int GetXpAmountForLevelUp() {
    return this.RequiredXp - this.CurrentXp;
	}

  public bool HasMaxLevel() {
    return this.Level >= this.MaxLevel;
  }

  private void UpdateHeroValue(bool levelUp) {
    if (OnHeroValuesChanged != null) {
      OnHeroValuesChanged(this, levelUp);
    }
  }

  /// <summary>
  /// The level rises before the new requirement is read and before skills of the new level unlock.
  /// Passing true marks those skills as new.
  /// </summary>
  private void LevelUp() {
    this.Level++;
    this.HasLeveledUp = true;
    this.RequiredXp = this.GetRequiredXpForLevel(this.Level);
    this.UnlockSkill(this.level, true);
  }

    /// <summary>
    /// Writes RequiredXp as a side effect, so every call, including from GetLevelProgress,
    /// refreshes the stored requirement. The bound is checked on the hero's own level while the
    /// index is lv; every caller in this class passes the current level. Past the table's end the
    /// result is 0.
    /// </summary>
    public int GetRequiredXpForLevel(int lv) {
        this.RequiredXp = 0;

        if (this.level < requiredLevelXp.Count) {
            this.RequiredXp = this.requiredLevelXp[lv];
        }

        return this.requiredXp;
    }

    /// <summary>
    /// Divides by the required XP; past the end of the table (max level) that is 0, and the bar is
    /// full.
    /// </summary>
    public float GetLevelProgress() {
        int levelXp = this.GetRequiredXpForLevel(this.level);
        return levelXp > 0 ? Mathf.Clamp(this.CurrentXp / (float)levelXp, 0, 1) : 1;
    }

    public List<HeroSkill> GetHeroSkills() {
        // A new list, so callers can reorder it without touching the dictionary. The skills in it
        // are the same objects.
        return new List<HeroSkill>(this.heroSkills.Values);
    }

    public List<HeroSkill> GetHeroSkillsOfType(Enums.SkillType skillType) {
        List<HeroSkill> battlefieldSkills = new List<HeroSkill>();
        foreach (var skill in this.heroSkills.Values) {
            if (skill.SkillType == skillType)
                battlefieldSkills.Add(skill);
        }
        return battlefieldSkills;
    }

  /// <summary>
  /// Keeps overwriting, so the result is the last active skill in dictionary enumeration order,
  /// whatever its level or lock state. Null if no skill is active.
  /// </summary>
  public HeroSkill GetHighestActiveHeroSkill() {
    HeroSkill highestSkill = null;
    var skills = this.GetHeroSkills();
    foreach (var skill in skills) {
      if (skill.SkillType == Enums.SkillType.Active) {
        highestSkill = skill;
      }
    }

    return highestSkill;
  }

  /// <summary>
  /// Gets the current active hero skill. Null if none is active
  /// </summary>
  /// <returns>The current active hero skill.</returns>
  public HeroSkill GetCurrentActiveHeroSkill() {
    // A blank skill serves as the floor for the comparison. Its UnlockLevel is the default 0, so
    // any qualifying skill with UnlockLevel 0 or more replaces it.
    HeroSkill currentSkill = new HeroSkill();

    List<HeroSkill> skills = this.GetHeroSkills();
    bool foundSkillInSkillList = false;
    foreach (HeroSkill skill in skills) {
      if (skill.SkillType == Enums.SkillType.Active)
        if (
          skill.LockState == LockState.Unlocked &&
          (skill.SkillState == SkillState.Done || skill.SkillState == SkillState.Rented || skill.SkillState == SkillState.Premium)
        ) {
          // Using >= lets a later skill with an equal UnlockLevel win the tie. The result is the
          // highest unlocked active skill in state Done, Rented or Premium.
          if (skill.UnlockLevel >= currentSkill.UnlockLevel) {
            currentSkill = skill;
            foundSkillInSkillList = true;
          }
        }
    }

    return foundSkillInSkillList ? currentSkill : null;
  }

  /// <summary>
  /// Gives the name of the first effect type of the first active skill found. It is empty if there
  /// is no active skill or that skill has no effects, since the outer loop ends at the first active
  /// skill either way.
  /// </summary>
  public string GetHeroAbilityName() {
    string activeAbilityName = string.Empty;
    var skills = this.GetHeroSkills();
    foreach (var skill in skills) {
      if (skill.SkillType == Enums.SkillType.Active) {
        foreach (var effect in skill.SkillEffects) {
          activeAbilityName = effect.EffectType.ToString();
          break;
        }
        break;
      }
    }

    return activeAbilityName;
  }

	public HeroSkill GetHeroSkillByID(int id) {
		if (this.heroSkills.ContainsKey(id)) {
			return this.heroSkills[id];
		}

		return null;
	}

  /// <summary>
  /// Returns the first skill with exactly this unlock level in dictionary order, or null.
  /// </summary>
  public HeroSkill GetHeroSkillByLevel(int lv) {
    foreach(var skill in this.heroSkills.Values) {
      if(skill.UnlockLevel == lv) {
        return skill;
      }
    }

    return null;
  }

  /// <summary>
  /// Sorted by UnlockLevel ascending: with unlock levels 1, 3 and 5 and lv 3, the level-5 skill is
  /// returned. Null when no skill unlocks above lv.
  /// </summary>
  public HeroSkill GetNextHeroSkill(int lv) {
    var orderedSkills = this.GetHeroSkills().OrderBy(o => o.UnlockLevel).ToList();

    foreach (var skill in orderedSkills) {
      if(skill.UnlockLevel > lv) {
        return skill;
      }
    }

    return null;
  }

  /// <summary>
  /// The id of the skill card data of this hero's active skill at its star count (3 when bought
  /// in the store), or 0 (no skill, as for a swarm without hero) when SkillCardController has none
  /// for it.
  /// </summary>
  public int GetActiveHeroSkillDataId() {
    if (JalraRia.ActiveSkills.SkillCardController.Instance == null) {
      return 0;
    }
    JalraRia.ActiveSkills.ActiveSkillData data = JalraRia.ActiveSkills.SkillCardController.Instance.GetHeroSkillDataByHeroId(this.Id, this.IapUnlocked ? 3 : this.SkillStars);
    return data == null ? 0 : data.ID;
  }

  /// <summary>
  /// Unlocks the hero and marks it owned. Unlike the two-argument overload, it always raises
  /// OnHeroValuesChanged through SetBought.
  /// </summary>
  public void UnlockHero() {
    LockState = LockState.Unlocked;
    SetBought();
  }

  /// <summary>
  /// Unlocks the hero for summoning. A store purchase (isIapUnlock) also makes it owned. While
  /// loading (isInit) no change event is raised.
  /// </summary>
  public void UnlockHero(bool isInit, bool isIapUnlock) {
    this.LockState = LockState.Unlocked;
    if (isIapUnlock) {
      this.IapUnlocked = true;
      this.Ownership = Ownership.Owning;
    }
    if (!isInit) {
      this.UpdateHeroValue(false);
    }
  }

  public void SetBought() {
    this.Ownership = Ownership.Owning;
    this.LockState = LockState.Unlocked;
    this.UpdateHeroValue(false);
  }

  #region Upgrade
  /// <summary>
  /// Unlocks every skill at or below lv, not just those of exactly lv, so a multi-level jump
  /// unlocks all the skipped skills. HeroSkill.UnlockSkill ignores skills that are already
  /// unlocked, so repeated calls raise no extra events.
  /// </summary>
  private void UnlockSkill(int lv, bool fromLevelup) {
    foreach(var skill in this.heroSkills.Values) {
      if(skill.UnlockLevel <= lv) {
        skill.UnlockSkill(fromLevelup);
      }
    }
  }

  /// <summary>
  /// The change event fires even when skillID is not one of this hero's skills.
  /// </summary>
  public void FinishSkillUpgrade(int skillID, bool isPermanent) {
    if (this.heroSkills.ContainsKey(skillID)) {
      this.heroSkills[skillID].FinishUpgrade(isPermanent);
    }
      UpdateHeroValue(false);
  }
  #endregion

  #region Save/Load/Parse
  /// <summary>
  /// Writes progress only; names, prices and the XP table come from ParseHero. Ownership and lock
  /// state are written as integers, the form LoadHero reads back, not the names ParseHero expects.
  /// </summary>
  public JSONObject SaveHero() {
    JSONObject jsonHero = new JSONObject(JSONObject.Type.OBJECT);
    jsonHero.AddField("ID", this.Id);
    jsonHero.AddField("Lv", this.Level);
    jsonHero.AddField("XP", this.CurrentXp);
    jsonHero.AddField("Ownership", (int)this.Ownership);
    jsonHero.AddField("Locked", (int)this.LockState);
    jsonHero.AddField("IapUnlocked", (bool)this.IapUnlocked);
    jsonHero.AddField("Stars", this.SkillStars);
    JSONObject jsonSkills = new JSONObject(JSONObject.Type.ARRAY);
    foreach (var pair in this.heroSkills) {
      jsonSkills.Add(pair.Value.SaveSkill());
    }
    jsonHero.AddField("Skills", jsonSkills);
    
    return jsonHero;
  }

  /// <summary>
  /// Defaults fill in a missing entry: level 1, 0 XP, ownership and lock value 0, not bought in
  /// the store, 1 skill star. Saved skills whose ID this hero does not have are ignored.
  /// </summary>
  public void LoadHero(JSONObject jsonHero) {
    int level;
    jsonHero.GetField(out level, "Lv", 1);
    this.level = level;
    int xp;
    jsonHero.GetField(out xp, "XP", 0);
    this.currentXp = xp;
    int ownership;
    jsonHero.GetField(out ownership, "Ownership", 0);
    this.Ownership = (Ownership)ownership;
    int locked;
    jsonHero.GetField(out locked, "Locked", 0);
    this.LockState = (LockState)locked;
    bool iapUnlocked;
    jsonHero.GetField(out iapUnlocked, "IapUnlocked", false);
    this.IapUnlocked = iapUnlocked;
    int stars;
    jsonHero.GetField(out stars, "Stars", 1);
    this.SkillStars = stars;

    // Each saved skill is matched by ID to a skill ParseHero already created.
    JSONObject skills = jsonHero.GetField("Skills");
    if(skills != null) {
      for (int k = 0; k < skills.list.Count; k++) {
        JSONObject skill = skills.list[k];
        int id;
        skill.GetField(out id, "ID", 0);
        if (this.heroSkills.ContainsKey(id)) {
          HeroSkill heroSkill = this.heroSkills[id];
          heroSkill.LoadSkill(skill);
        }
      }
    }

    // Runs after LoadSkill, so every skill up to the restored level ends unlocked whatever lock
    // state was saved. Passing false keeps those skills from being flagged as new.
    this.RequiredXp = this.GetRequiredXpForLevel(this.Level);
    this.UnlockSkill(level, false);
  }


  /// <summary>
  /// Builds the definition with default progress. Enum.Parse throws if LockState or Ownership names
  /// no member of its enum.
  /// </summary>
  public static Hero ParseHero(JSONObject jsonHero) {
    Hero hero = new Hero();

    int id;
    jsonHero.GetField(out id, "ID", 0);
    hero.Id = id;

    jsonHero.GetField(out hero.nameKey, "Name", string.Empty);
    jsonHero.GetField(out hero.descriptionKey, "Description", string.Empty);
    jsonHero.GetField(out hero.icon, "Icon", string.Empty);

    string lockState;
    jsonHero.GetField(out lockState, "LockState", "Locked");
    hero.LockState = (LockState)Enum.Parse(typeof(LockState), lockState);

    string ownership;
    jsonHero.GetField(out ownership, "Ownership", "Open");
    hero.Ownership = (Ownership) Enum.Parse(typeof (Ownership), ownership);

    int unlockLevel;
    jsonHero.GetField(out unlockLevel, "UnlockLevel", 0);
    hero.UnlockLevel = unlockLevel;

    int price;
    jsonHero.GetField(out price, "Price", 0);
    hero.Price = price;
    
    int unlockPrice;
    jsonHero.GetField(out unlockPrice, "UnlockPrice", 0);
    hero.UnlockPrice = unlockPrice;

    JSONObject xpData = jsonHero.GetField("LevelXp");
    if (xpData != null) {
      for (int i = 0; i < xpData.list.Count; i++) {
        // Each entry's number field n is cast to int.
        hero.requiredLevelXp.Add((int)xpData.list[i].n);
      }
    }

    int maxLevel;
    // Without a MaxLevel entry the max level equals the table length, so 3 entries give max level
    // 3.
    jsonHero.GetField(out maxLevel, "MaxLevel", hero.requiredLevelXp.Count);
    hero.MaxLevel = maxLevel;
      
    JSONObject skills = jsonHero.GetField("HeroSkills");
    if(skills != null) {
      for (int i = 0; i < skills.list.Count; i++) {
        int skillId = (int) skills.list[i].n;
        // Each hero gets its own copy of the skill, so skill state is kept per hero. Unknown IDs
        // return null and are skipped, while a repeated ID makes Dictionary.Add throw.
        HeroSkill heroSkill =HeroSkillController.Instance.GetClonedSkillByID(skillId);
        if(heroSkill != null) {
          heroSkill.HeroID = hero.Id;
          hero.heroSkills.Add((int)skillId, heroSkill);
        }
      }
    }

    hero.heroSoundSet = HeroSounds.GetHeroSoundSet(hero.id);
    // The level is still its default here, so a newly parsed hero starts at level 1.
    hero.level = Mathf.Max(hero.level, 1);

    return hero;
  }
	#endregion
	#endregion

  #region HeroSounds
  public void PlayHeroSkillSound() {
    if (this.heroSoundSet == null) {
      return;
    }
    this.PlaySound(this.heroSoundSet.Skill);
  }

  public void PlayHeroEquiptSound() {
    if (this.heroSoundSet == null) {
      return;
    }
    this.PlaySound(this.heroSoundSet.Equipt);
  }

  public void PlayHeroSelectedSound() {
    if (this.heroSoundSet == null) {
      return;
    }
    this.PlaySound(this.heroSoundSet.Selected);
  }

  public void PlayHeroLevelUpSound() {
    if (this.heroSoundSet == null) {
      return;
    }
    this.PlaySound(this.heroSoundSet.LevelUp);
  }

  public void PlayHeroMoveOrderSound(){
    if (this.heroSoundSet == null || this.heroSoundSet.MoveOrders.Length == 0) {
      return;
    }
    // Random.Range with int bounds excludes the upper bound, so any index of MoveOrders can be
    // picked.
    this.PlaySound(this.heroSoundSet.MoveOrders[UnityEngine.Random.Range(0, this.heroSoundSet.MoveOrders.Length)]);
  }

  /// <summary>
  /// The audio system is fetched from AudioLocator on first use and kept for later calls.
  /// </summary>
  private void PlaySound(SoundId soundId) {
    if(this.audioSystem == null) {
      this.audioSystem = AudioLocator.GetAudio();
    }
    this.audioSystem.PlaySound(soundId);
  }

  #endregion

    #region AI
    /// <summary>
    /// Skills up to levelMax become unlocked and rented, and the rest locked and open. No change
    /// events are raised.
    /// </summary>
    public void SetSkillsForAiLevel(int levelMax) {
        foreach (var skill in this.heroSkills.Values) {
            skill.LockState = skill.UnlockLevel <= levelMax ? LockState.Unlocked : LockState.Locked;
            skill.SkillState = skill.UnlockLevel <= levelMax ? SkillState.Rented : SkillState.Open;
        }
    }

    /// <summary>
    /// Changes at most one skill: the first, in dictionary order, that is active or has one of the
    /// six listed IDs. LoadSkill treats the same IDs specially.
    /// </summary>
    public void UnlockHeroSkillForAi() {
        foreach(var pair in this.heroSkills) {
            if (pair.Value.SkillType == Enums.SkillType.Active) {
                pair.Value.LockState = LockState.Unlocked;
                pair.Value.SkillState = SkillState.Rented;
            return;
            } 
            else {
                switch(pair.Value.ID) {
                    case 10003:
                    case 20003:
                    case 30003:
                    case 40003:
                    case 50003:
                    case 60003:{
                            pair.Value.LockState = LockState.Unlocked;
                            pair.Value.SkillState = SkillState.Rented;
                        return;
                    }
                    default:
                    break;
                }
            }
        }
    }
    #endregion

  #region TEST
  /// <summary>
  /// Clears XP and drops one level, stopping at 1. RequiredXp keeps its old value until the next
  /// AddXp recomputes it, and unlocked skills stay unlocked.
  /// </summary>
  public void TestLevelDownHero() {
    if(this.Level <= 1) {
      return;
    }

    this.CurrentXp = 0;
    this.Level--;

  }
  #endregion
}
