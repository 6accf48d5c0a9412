/*
 * Holds one nation's heroes and tracks which of them is current. ParseNation builds a Nation from
 * definition JSON and fills Heroes keyed by hero Id. LoadNation then overlays saved player state
 * (gold, level, current hero, per-hero data, timer) and unlocks heroes up to the player level, and
 * SaveNation writes that state back. Browsing steps forward or backward through the heroes ordered
 * by unlock level and wraps at both ends. SetCurrentHero updates the hero timer, raises a static
 * change event and refreshes a OneSignal tag.
 */
#region Using Directives

using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections.Generic;
using JalraRia.Hero;
using UnityEngine;

#endregion Using Directives

namespace JalraRia
{
    public class Nation
    {
        #region Public Events

        public delegate void OnCurrentHeroChangedHandler(Hero.Hero hero);

        /// <summary>
        /// Static, so handlers hear current-hero changes from every Nation instance; it is raised
        /// with null when the current hero is cleared.
        /// </summary>
        public static event OnCurrentHeroChangedHandler OnCurrentHeroChanged;

        #endregion Public Events

        #region Public Fields

        /// <summary>
        /// Keyed by hero Id as filled in ParseNation, where Add throws on a repeated Id.
        /// </summary>
        public Dictionary<int, Hero.Hero> Heroes = new Dictionary<int, Hero.Hero>();

        public HeroTimer HeroTimer = new HeroTimer();

        #endregion Public Fields

        #region Private Fields

        private ObscuredInt nationID;

        private ObscuredString nationName;

        private Enums.NationType nationType;

        #endregion Private Fields

        #region Public Properties

        public ObscuredInt NationID
        {
            get { return nationID; }
            private set { nationID = value; }
        }

        public ObscuredString NationName
        {
            get { return nationName; }
            private set { nationName = value; }
        }

        public bool HasLeveledUp { get; set; }

        #endregion Public Properties

        #region Public Methods

        public Enums.NationType GetNationType()
        {
            return nationType;
        }

        /// <summary>
        /// Returns true as soon as any hero has the skill in the Done, Rented or Premium state;
        /// heroes lacking the skill are skipped, and an empty dictionary gives false.
        /// </summary>
        public bool HasAnyHeroUnlockedSkill(int skillID)
        {
            foreach (Hero.Hero hero in Heroes.Values)
            {
                HeroSkill heroSkill = hero.GetHeroSkillByID(skillID);
                if (heroSkill != null)
                {
                    if (heroSkill.SkillState == UpgradeSystem.SkillState.Done
                        || heroSkill.SkillState == UpgradeSystem.SkillState.Rented
                        || heroSkill.SkillState == UpgradeSystem.SkillState.Premium)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Unlocks each hero whose unlock level is at or below lv, then calls UnlockSkill with lv.
        /// Levels 3 and below do nothing: at lv 4 a hero with unlock level 4 is unlocked, while at
        /// lv 3 none are. The hero with Id 105 is passed over while new heroes are disabled in the
        /// balancing settings.
        /// </summary>
        private void StartUnlock(int lv, bool isInit)
        {
            if (lv <= 3) { return; }

            foreach (Hero.Hero hero in Heroes.Values)
            {
                if (!SwarmLogic.Balancing.Instance.IsNewHeroesEnabled && hero.Id == 105)
                {
                    continue;
                }

                if ((int)hero.UnlockLevel <= lv)
                {
                    hero.UnlockHero(isInit, false);
                    hero.UnlockSkill(lv, true);
                }
            }
        }

        #endregion Private Methods

        #region CurrentHero functions

        private Hero.Hero currentHero = null;

        public Hero.Hero GetCurrentHero()
        {
            return currentHero;
        }

        /// <summary>
        /// The field is set before the timer, event and tag, so handlers that call GetCurrentHero
        /// see the new hero. A null hero skips the timer but still raises the event.
        /// </summary>
        public void SetCurrentHero(Hero.Hero hero)
        {
            currentHero = hero;
            if (HeroTimer != null && hero != null)
            {
                HeroTimer.SetOrUpdateTimer(hero.GetActiveHeroSkillDataId());
            }

            if (OnCurrentHeroChanged != null)
            {
                OnCurrentHeroChanged(hero);
            }

            // The tag is deleted and then sent again; with no current hero its value is "0".
            if (OneSignalController.Instance != null && OneSignalController.Instance.IsOneSignalInit)
            {
                OneSignal.DeleteTag("ActiveHero");
                if (currentHero != null)
                {
                    OneSignal.SendTag("ActiveHero", hero.NameKey);
                }
                else
                {
                    OneSignal.SendTag("ActiveHero", "0");
                }
            }
        }

        #endregion CurrentHero functions

        #region Heroes handling

        public Hero.Hero GetHeroByID(int id)
        {
            if (Heroes.ContainsKey(id))
            {
                return Heroes[id];
            }
            return null;
        }

        /// <summary>
        /// Unlike StartUnlock, this has no level floor, does not unlock heroes and does not skip Id
        /// 105; it only calls UnlockSkill on heroes whose unlock level is at or below the given
        /// level.
        /// </summary>
        public void UnlockHeroSkills(int level)
        {
            foreach (Hero.Hero hero in Heroes.Values)
            {
                if ((int)hero.UnlockLevel <= level)
                {
                    hero.UnlockSkill(level, true);
                }
            }
        }

        /// <summary>
        /// Copy of a hero's Id and unlock level, used only to build and sort the browsing order.
        /// </summary>
        private struct HeroInfo
        {
            public int Id;
            public int UnlockLevel;
        }

        public Hero.Hero GetNextHeroInList(Hero.Hero hero)
        {
            if (hero == null)
            {
                return null;
            }
            return GetNextHeroInList(hero.Id);
        }

        public Hero.Hero GetPreviousHeroInList(Hero.Hero hero)
        {
            if (hero == null)
            {
                return null;
            }

            return GetPreviousHeroInList(hero.Id);
        }

        public Hero.Hero GetNextHeroInList(int heroId)
        {
            return GetNextOffsetHeroFormList(heroId, 1);
        }

        public Hero.Hero GetPreviousHeroInList(int heroId)
        {
            return GetNextOffsetHeroFormList(heroId, -1);
        }

        /// <summary>
        /// Offsets beyond one step are clamped to -1 or 1. The hero with Id 105 is left out while
        /// new heroes are disabled. If heroId is not in the list, for example that excluded hero,
        /// the method returns that hero itself, or null if no hero has that Id.
        /// </summary>
        private Hero.Hero GetNextOffsetHeroFormList(int heroId, int offset)
        {
            if (offset < -1)
            {
                offset = -1;
            }
            else if (offset > 1)
            {
                offset = 1;
            }

            List<HeroInfo> heroIds = new List<HeroInfo>();

            foreach (KeyValuePair<int, Hero.Hero> pair in Heroes)
            {
                HeroInfo heroInfo = new HeroInfo
                {
                    Id = pair.Key,
                    UnlockLevel = (int)pair.Value.UnlockLevel
                };

                if (!heroIds.Contains(heroInfo))
                {
                    if (SwarmLogic.Balancing.Instance.IsNewHeroesEnabled || pair.Value.Id != 105)
                    {
                        heroIds.Add(heroInfo);
                    }
                }
            }

            // Sorts by unlock level ascending. List.Sort is not stable, so heroes that share an
            // unlock level have no fixed relative order.
            heroIds.Sort((HeroInfo hero1, HeroInfo hero2) =>
            {
                return hero1.UnlockLevel.CompareTo(hero2.UnlockLevel);
            });

            for (int index = 0; index < heroIds.Count; index++)
            {
                HeroInfo heroInfo = heroIds[index];
                if (heroInfo.Id == heroId)
                {
                    int newIndex = 0;

                    if (offset < 0)
                    {
                        // Wraps around: with four heroes, stepping back from index 0 gives index
                        // 3, and stepping forward from index 3 gives (3 + 1) % 4 = 0.
                        newIndex = index - 1 <= -1 ? heroIds.Count - 1 : index - 1;
                    }
                    else
                    {
                        newIndex = (index + offset) % heroIds.Count;
                    }
                    return GetHeroByID(heroIds[newIndex].Id);
                }
            }

            return GetHeroByID(heroId);
        }

        #endregion Heroes handling

        #region Save Logic

        /// <summary>
        /// Expects a Nation already built by ParseNation, because saved heroes are matched against
        /// the existing Heroes keys and unknown IDs are ignored. Gold is loaded only when present,
        /// while level is always loaded.
        /// </summary>
        public void LoadNation(JSONObject jsonNation)
        {
            if (jsonNation.HasField("Gold"))
            {
                CurrencyGold.LoadFromCloud(jsonNation);
            }

            Level.LoadFromCloud(jsonNation);

            int heroId = 0;
            // Sets the field directly, so no timer update, event or tag change happens here. A
            // missing CurrentHero reads as 0 and leaves the current hero unchanged unless a hero
            // is keyed 0.
            jsonNation.GetField(out heroId, "CurrentHero", 0);

            if (Heroes.ContainsKey(heroId))
            {
                currentHero = Heroes[heroId];
            }

            JSONObject heros = jsonNation.GetField("Heros");
            if (heros != null)
            {
                for (int i = 0; i < heros.list.Count; ++i)
                {
                    JSONObject heroJson = heros.list[i];
                    int heroId1 = 0;
                    heroJson.GetField(out heroId1, "ID", 0);
                    if (Heroes.ContainsKey(heroId1))
                    {
                        Hero.Hero heroClass = Heroes[heroId1];
                        heroClass.LoadHero(heroJson);
                    }
                }
            }

            // Runs after hero data is restored so that unlocking works on the loaded state,
            // passing isInit as true.
            StartUnlock((int)Level.PlayerLevel, true);

            JSONObject jsonHeroTimer = jsonNation.GetField("HeroTimer");
            HeroTimer.Deserialize(jsonHeroTimer);
        }

        /// <summary>
        /// Writes only player state; ID, name and type come from the definition read by
        /// ParseNation. CurrentHero is omitted when no hero is set, which LoadNation then reads as
        /// 0.
        /// </summary>
        public JSONObject SaveNation()
        {
            JSONObject ret = new JSONObject(JSONObject.Type.OBJECT);

            if (currentHero != null)
            {
                ret.AddField("CurrentHero", currentHero.Id);
            }

            JSONObject heros = new JSONObject(JSONObject.Type.ARRAY);
            foreach (Hero.Hero hero in Heroes.Values)
            {
                heros.Add(hero.SaveHero());
            }
            ret.AddField("Heros", heros);

            ret.AddField("HeroTimer", HeroTimer.Serialize());
            return ret;
        }

        /// <summary>
        /// A missing Type falls back to "None", and Enum.Parse throws if the string names no
        /// NationType value. Heroes that ParseHero returns as null are skipped.
        /// </summary>
        public static Nation ParseNation(JSONObject jsonNation)
        {
            Nation nation = new Nation();

            int id = 0;
            jsonNation.GetField(out id, "ID", 0);
            nation.nationID = id;
            string name = string.Empty;
            jsonNation.GetField(out name, "Name", string.Empty);
            nation.nationName = name;
            string type = "None";
            jsonNation.GetField(out type, "Type", "None");
            nation.nationType = (Enums.NationType)Enum.Parse(typeof(Enums.NationType), type);

            JSONObject heros = jsonNation.GetField("Heros");
            if (heros != null)
            {
                for (int i = 0; i < heros.list.Count; ++i)
                {
                    Hero.Hero hero = Hero.Hero.ParseHero(heros.list[i]);
                    if (hero != null)
                    {
                        nation.Heroes.Add(hero.Id, hero);
                    }
                }
            }

            return nation;
        }

        #endregion Save Logic
    }
}
