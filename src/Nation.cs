/*
 * Holds one nation's progress: gold, level and XP against a per-level XP table, plus its heroes
 * and hero timer. ParseNation builds the static definition (ID, name, type, XP table, max level,
 * heroes). LoadNation must come after it, because it can only match saved heroes and the current
 * hero against the Heroes dictionary that ParseNation filled. Changes reach listeners through
 * static events, which are shared by every Nation instance. Gold and level changes go through
 * property setters that raise those events; loading writes the fields directly so that restoring a
 * save raises only a progress event.
 */
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;


public class Nation {
    private ObscuredInt level;
    private ObscuredInt currentXp;
    /// <summary>
    /// Cache of the XP needed for the current level; GetRequiredXpForLevel overwrites it on every
    /// call.
    /// </summary>
    private ObscuredInt requiredXp;

    private ObscuredInt nationID;
    private ObscuredString nationName;

    private Enums.NationType nationType;

    private ObscuredInt maxLevel;


    private ObscuredInt gold;
    /// <summary>
    /// Keyed by Hero.Id; ParseNation's Add throws on a duplicate ID.
    /// </summary>
    public Dictionary<int, Hero> Heroes = new Dictionary<int, Hero>();
    private Hero currentHero;
    public JalraRia.HeroTimer HeroTimer = new JalraRia.HeroTimer();

    public delegate void OnNationLevelUpHandler(int level);
    public delegate void OnNationProgressChangedHandler(float progress, bool levelUp);
    public delegate void OnPlayerGoldCountChangedHandler(int gold, bool increase);
    public delegate void OnPlayerHasEnoughGoldHandler();
    public delegate void OnCurrentHeroChangedHandler(Hero hero);

    public static event OnNationLevelUpHandler OnNationLevelUp;
    public static event OnNationProgressChangedHandler OnNationProgressChanged;
    public static event OnPlayerGoldCountChangedHandler OnPlayerGoldChanged;
    public static event OnPlayerHasEnoughGoldHandler OnPlayerHasEnoughGold;
    public static event OnCurrentHeroChangedHandler OnCurrentHeroChanged;

    /// <summary>
    /// XP thresholds indexed directly by level number, filled from the "LevelXp" array in
    /// ParseNation.
    /// </summary>
    private List<ObscuredInt> requiredLevelXp = new List<ObscuredInt>();
    #region Properties
    public ObscuredInt Level {
        get { return level; }
        private set {
            level = value;
            // Also fires when TestLevelDownNation lowers the level, so the handler receives
            // decreases too.
            if (OnNationLevelUp != null) {
                OnNationLevelUp((int) level);
            }
        }
    }

    public ObscuredInt NationID {
        get { return nationID; }
        private set { nationID = value; }
    }

    public ObscuredString NationName {
        get { return nationName; }
        private set { nationName = value; }
    }

    public ObscuredInt MaxLevel {
        get { return maxLevel; }
        private set { maxLevel = value; }
    }

    public Enums.NationType GetNationType() {
        return nationType;
    }

    public ObscuredInt Gold {
        get { return gold; }
        private set {
            // Compared before the assignment, so handlers can tell gain from loss; setting an
            // equal value reports false.
            bool increased = value > gold;
            gold = value;
            if (OnPlayerGoldChanged != null) {
                OnPlayerGoldChanged(value, increased);
            }
        }
    }

    public bool HasLeveledUp { get; set; }

    #endregion

    /// <summary>
    /// Raises OnPlayerHasEnoughGold only when the amount is short, then returns the result of the
    /// comparison; gold is not changed.
    /// </summary>
    public bool HasEnoughGold(int amount) {
        if (gold < amount) {
            if (OnPlayerHasEnoughGold != null) {
                OnPlayerHasEnoughGold();
            }
        }
        return gold >= amount;
    }

    public void AddGold(int amount) {
        // Negative amounts are ignored, not turned into the opposite operation; zero still submits
        // an event and raises OnPlayerGoldChanged.
        if (amount < 0) {
            return;
        }
        SA.Pattern.Singleton<GooglePlayEvents>.Instance.SumbitEvent("GOOGLE_PLAY_EVENT_ID_GOLD_EARNED", amount);
        Gold += amount;
    }
    public void RemoveGold(int amount) {
        if (amount < 0) {
            return;
        }
        SA.Pattern.Singleton<GooglePlayEvents>.Instance.SumbitEvent("GOOGLE_PLAY_EVENT_ID_GOLD_SPENT", amount);
        // No floor at zero here; callers check HasEnoughGold first when the balance must not go
        // negative.
        Gold -= amount;
    }

    public int GetXpAmountForLevelUp() {
        // Example: required 200 and current 50 gives 150; GetRequiredXp also refreshes the
        // requiredXp field as a side effect.
        return GetRequiredXp() - currentXp;
    }

    public int GetRequiredXp() {
        return GetRequiredXpForLevel(level);
    }

    public int GetCurrentXp() {
        return currentXp;
    }

    public void AddNationXp(int amount) {

        if (HasMaxLevel()) {
            return;
        }

        currentXp += amount;
        // Called for its side effect: it sets requiredXp, which the loop below compares against.
        GetRequiredXpForLevel(level);

        bool levelUp = false;
        // Several levels can be gained at once. With table [0, 100, 200, 300], level 1 and
        // currentXp 150, adding 100 makes 250. That exceeds the 200 required at level 1, which
        // leaves 50 and reaches level 2. The requirement is then 300, so the loop stops.
        while (currentXp >= requiredXp) {
            currentXp -= requiredXp;
            LevelUp();
            levelUp = true;
            // Past the end of the table the requirement becomes 0, and currentXp >= 0 would loop
            // forever, so leveling stops there.
            if(requiredXp <= 0){
                break;
            }
        }
        
        // The progress event fires once after the loop, not once per level gained.
        SetLevelProgress(levelUp);
    }


    public bool HasMaxLevel() {
        // MaxLevel defaults to the XP table's length when the definition gives none.
        return level >= MaxLevel;
    }

    public bool HasAnyHeroUnlockedSkill(int skillID) {

        foreach (Hero hero in Heroes.Values) {
            HeroSkill skill = hero.GetHeroSkillByID(skillID);
            if (skill != null) {
                // A skill counts as unlocked in the Done, Rented or Premium state; the first
                // matching hero ends the search.
                if (skill.SkillState == SkillState.Done || skill.SkillState == SkillState.Rented
                    || skill.SkillState == SkillState.Premium) {
                    return true;
                }
            }
        }
        return false;
    }

    private void SetLevelProgress(bool levelUp) {
        if (OnNationProgressChanged != null) {
            OnNationProgressChanged(GetLevelProgress(), levelUp);
        }
    }

    /// <summary>
    /// Clamped to 0..1; past the end of the table (max level) the requirement is 0, and the bar is
    /// full.
    /// </summary>
    public float GetLevelProgress() {
        int levelXp = GetRequiredXp();
        return levelXp > 0 ? Mathf.Clamp(currentXp / (float)levelXp, 0, 1) : 1;
    }

    private void LevelUp() {
        // Goes through the property so OnNationLevelUp fires before requiredXp is refreshed for
        // the new level.
        Level++;
        requiredXp = GetRequiredXpForLevel(Level);

        // Set here but never cleared in this class; whoever reads it is expected to reset it.
        HasLeveledUp = true;

        // Unlocks every hero whose UnlockLevel is at or below the new level, including ones
        // unlocked at earlier levels.
        StartUnlock(level);

        // The checks are cumulative: reaching level 6 requests achievements 4, 5 and 6 again, so
        // every reached threshold up to 15 is re-submitted on each level-up.
        if (Level >= 4) {
                SA.Pattern.Singleton<GooglePlayManager>.Instance.UnlockAchievementById("GOOGLE_PLAY_ACHIEVEMENT_ID_LEVEL_4");
            }

            if (Level >= 5) {
                SA.Pattern.Singleton<GooglePlayManager>.Instance.UnlockAchievementById("GOOGLE_PLAY_ACHIEVEMENT_ID_LEVEL_5");
            }

            if (Level >= 6) {
                SA.Pattern.Singleton<GooglePlayManager>.Instance.UnlockAchievementById("GOOGLE_PLAY_ACHIEVEMENT_ID_LEVEL_6");
            }

            if (Level >= 7) {
                SA.Pattern.Singleton<GooglePlayManager>.Instance.UnlockAchievementById("GOOGLE_PLAY_ACHIEVEMENT_ID_LEVEL_7");
            }

            if (Level >= 8) {
                SA.Pattern.Singleton<GooglePlayManager>.Instance.UnlockAchievementById("GOOGLE_PLAY_ACHIEVEMENT_ID_LEVEL_8");
            }

            if (Level >= 9) {
                SA.Pattern.Singleton<GooglePlayManager>.Instance.UnlockAchievementById("GOOGLE_PLAY_ACHIEVEMENT_ID_LEVEL_9");
            }

            if (Level >= 10) {
                SA.Pattern.Singleton<GooglePlayManager>.Instance.UnlockAchievementById("GOOGLE_PLAY_ACHIEVEMENT_ID_LEVEL_10");
            }

            if (Level >= 11) {
                SA.Pattern.Singleton<GooglePlayManager>.Instance.UnlockAchievementById("GOOGLE_PLAY_ACHIEVEMENT_ID_LEVEL_11");
            }

            if (Level >= 12) {
                SA.Pattern.Singleton<GooglePlayManager>.Instance.UnlockAchievementById("GOOGLE_PLAY_ACHIEVEMENT_ID_LEVEL_12");
            }

            if (Level >= 13) {
                SA.Pattern.Singleton<GooglePlayManager>.Instance.UnlockAchievementById("GOOGLE_PLAY_ACHIEVEMENT_ID_LEVEL_13");
            }

            if (Level >= 14) {
                SA.Pattern.Singleton<GooglePlayManager>.Instance.UnlockAchievementById("GOOGLE_PLAY_ACHIEVEMENT_ID_LEVEL_14");
            }


            if (Level >= 15) {
                SA.Pattern.Singleton<GooglePlayManager>.Instance.UnlockAchievementById("GOOGLE_PLAY_ACHIEVEMENT_ID_LEVEL_15");
            }

        SA.Pattern.Singleton<GooglePlayEvents>.Instance.SumbitEvent("GOOGLE_PLAY_EVENT_ID_LEVEL_UP", 1);
    }

    public int GetRequiredXpForLevel(int lv) {
        // Writes the shared requiredXp field as well as returning it; the bound check reads the
        // level field while the lookup uses lv.
        requiredXp = 0;
        if (level < requiredLevelXp.Count) {
            requiredXp = requiredLevelXp[lv];
        }
        return requiredXp;
    }

    private void StartUnlock(int lv) {
        foreach (Hero hero in Heroes.Values) {
            // Calls UnlockHero on already-unlocked heroes too, so it is used both on level-up and
            // after loading.
            if (hero.UnlockLevel <= lv) {
                hero.UnlockHero();
            }
        }
    }

    public Hero GetCurrentHero() {
        return currentHero;
    }

    public void SetCurrentHero(Hero hero) {
        currentHero = hero;
        // Summoning a hero starts (or, for the same skill, keeps) the nation's hero timer.
        if (hero != null) {
            HeroTimer.SetOrUpdateTimer(hero.GetActiveHeroSkillDataId());
        }
        if (OnCurrentHeroChanged != null) {
            OnCurrentHeroChanged(hero);
        }
    }

    public Hero GetHeroByID(int id) {
        // Returns null for an unknown ID instead of throwing.
        if (Heroes.ContainsKey(id)) {
            return Heroes[id];
        }
        return null;
    }

    public void LoadNation(JSONObject jsonNation) {

        int gold;
        // Missing fields fall back to defaults: starting gold from Balancing, level 1, 0 XP.
        jsonNation.GetField(out gold, "Gold", Balancing.Instance.GoldAtStart);

        int level;
        jsonNation.GetField(out level, "Level", 1);

        int xp;
        jsonNation.GetField(out xp, "XP", 0);

        int currentHeroID;
        jsonNation.GetField(out currentHeroID, "CurrentHero", 0);
        // Assigned directly rather than through SetCurrentHero, so loading neither touches
        // HeroTimer nor raises OnCurrentHeroChanged; an unknown ID leaves the current hero
        // unchanged.
        if (Heroes.ContainsKey(currentHeroID)) {
            currentHero = Heroes[currentHeroID];
        }

        JSONObject jsonHeros = jsonNation.GetField("Heros");
        if (jsonHeros != null) {
            for (int i = 0; i < jsonHeros.list.Count; i++) {
                JSONObject jsonHero = jsonHeros.list[i];

                int id;
                jsonHero.GetField(out id, "ID", 0);

                // Saved heroes whose ID is not in the parsed definition are skipped.
                if (Heroes.ContainsKey(id)) {
                    Hero hero = Heroes[id];
                    hero.LoadHero(jsonHero);
                }

            }
        }

        StartUnlock(level);

        // Fields are set directly to avoid gold and level-up events; level must be set before the
        // next line because GetRequiredXpForLevel reads it.
        this.gold = gold;
        this.level = level;
        requiredXp = GetRequiredXpForLevel(Level);
        currentXp = xp;
        HeroTimer.Deserialize(jsonNation.GetField("HeroTimer"));
        // The only event raised by loading, so the UI can show the restored progress without a
        // level-up flag.
        SetLevelProgress(false);
    }

    public JSONObject SaveNation() {
        JSONObject jsonNation = new JSONObject(JSONObject.Type.OBJECT);

        jsonNation.AddField("Gold", gold);
        jsonNation.AddField("Level", level);
        jsonNation.AddField("XP", currentXp);

        // A missing current hero is simply omitted; on load the default ID 0 restores one only if
        // a hero with ID 0 exists.
        if (currentHero != null) {
            jsonNation.AddField("CurrentHero", currentHero.Id);
        }
        JSONObject jsonHeros = new JSONObject(JSONObject.Type.ARRAY);
        foreach (Hero hero in Heroes.Values) {
            jsonHeros.Add(hero.SaveHero());
        }
        jsonNation.AddField("Heros", jsonHeros);
        jsonNation.AddField("HeroTimer", HeroTimer.Serialize());

        return jsonNation;
    }

    public static Nation ParseNation(JSONObject jsonNation) {
        Nation nation = new Nation();

        int id;
        jsonNation.GetField(out id, "ID", 0);
        nation.nationID = id;

        string name;
        jsonNation.GetField(out name, "Name", string.Empty);
        nation.nationName = name;


        string type;
        jsonNation.GetField(out type, "Type", "None");
        // A Type string that names no NationType member makes Enum.Parse throw.
        nation.nationType = (Enums.NationType) System.Enum.Parse(typeof (Enums.NationType), type);

        JSONObject jsonLevelXP = jsonNation.GetField("LevelXp");
        if (jsonLevelXP != null) {
            for (int i = 0; i < jsonLevelXP.list.Count; i++) {
                // The numeric JSON value is cast to int, so fractional entries are truncated.
                nation.requiredLevelXp.Add((int) jsonLevelXP.list[i].n);
            }
        }

        int maxLevel;
        jsonNation.GetField(out maxLevel, "MaxLevel", nation.requiredLevelXp.Count);
        nation.maxLevel = maxLevel;

        JSONObject jsonHeros = jsonNation.GetField("Heros");
        if (jsonHeros != null) {
            for (int i = 0; i < jsonHeros.list.Count; i++) {
                Hero hero = Hero.ParseHero(jsonHeros.list[i]);
                if (hero != null) {
                    nation.Heroes.Add(hero.Id, hero);
                }
            }
        }

        return nation;
    }

    public void TestLevelDownNation() {
        // Level 1 is the floor; XP is reset to 0, and the level drop raises OnNationLevelUp
        // through the property.
        if (level <= 1) {
            return;
        }

        currentXp = 0;
        Level--;
    }

}
