using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using JalraRia.SwarmLogic;
using UnityEngine;

namespace JalraRia.ActiveSkills
{
    /// <summary>
    /// The skill cards: the kinds there are (from the skill data file), how many of each the player
    /// owns with their health, and the cards selected for the next battle (at most
    /// Balancing.MaxActiveSkills, one per skill type). A selected card reserves one copy; using it
    /// wears its health down, and when the health is spent one copy breaks. Also holds the heroes'
    /// skill data, one per hero and star count.
    /// </summary>
    public class SkillCardController : MonoBehaviour
    {
        public delegate void OnSkillCardSelectionStateChangedHandler(ActiveSkillData skillData, bool selected);
        public delegate void OnSkillCardAmountChangedHandler(ActiveSkillData skillData);
        public delegate void OnSkillCardBrokenHandler(ActiveSkillData skillData);
        public delegate void OnSkillCardHealthChangedHandler(ActiveSkillData skillData);

        public static event OnSkillCardSelectionStateChangedHandler OnSkillCardSelectionStateChanged;
        public static event OnSkillCardAmountChangedHandler OnSkillCardAmountChanged;
        /// <summary>
        /// A copy of the card broke because its health was spent.
        /// </summary>
        public static event OnSkillCardBrokenHandler OnSkillCardBroken;
        public static event OnSkillCardHealthChangedHandler OnSkillCardHealthChanged;

        public static SkillCardController Instance;

        /// <summary>
        /// {"SkillCards": [skill data ...], "HeroSkills": [skill data with "HeroID" ...]}, each entry
        /// in the form ActiveSkillData.Parse reads.
        /// </summary>
        [SerializeField]
        private TextAsset jsonSkillData;

        private readonly Dictionary<int, ActiveSkillData> skillDatas = new Dictionary<int, ActiveSkillData>();
        private readonly Dictionary<int, ActiveSkillData> heroSkillDatas = new Dictionary<int, ActiveSkillData>();
        private readonly Dictionary<int, List<ActiveSkillData>> heroSkillDatasByHero = new Dictionary<int, List<ActiveSkillData>>();
        private readonly List<int> selectedSkillIds = new List<int>();

        /// <summary>
        /// Copies given for the running live mission only: they can be used, but are not saved.
        /// </summary>
        private readonly Dictionary<int, int> temporaryAmounts = new Dictionary<int, int>();

        private void Awake()
        {
            Instance = this;
            if (jsonSkillData != null && !string.IsNullOrEmpty(jsonSkillData.text))
            {
                ParseSkillData(new JSONObject(jsonSkillData.text));
            }
        }

        /// <summary>
        /// Reads the skill kinds; an ID listed twice keeps its first entry.
        /// </summary>
        public void ParseSkillData(JSONObject json)
        {
            JSONObject cards = json.GetField("SkillCards");
            if (cards != null && cards.list != null)
            {
                foreach (JSONObject jsonCard in cards.list)
                {
                    ActiveSkillData data = ActiveSkillData.Parse(jsonCard);
                    data.Amount = 0;
                    if (!skillDatas.ContainsKey(data.ID))
                    {
                        skillDatas.Add(data.ID, data);
                    }
                }
            }

            JSONObject heroSkills = json.GetField("HeroSkills");
            if (heroSkills != null && heroSkills.list != null)
            {
                foreach (JSONObject jsonHeroSkill in heroSkills.list)
                {
                    ActiveSkillData data = ActiveSkillData.Parse(jsonHeroSkill);
                    int heroId;
                    jsonHeroSkill.GetField(out heroId, "HeroID", 0);
                    if (heroSkillDatas.ContainsKey(data.ID))
                    {
                        continue;
                    }
                    heroSkillDatas.Add(data.ID, data);
                    if (!heroSkillDatasByHero.ContainsKey(heroId))
                    {
                        heroSkillDatasByHero.Add(heroId, new List<ActiveSkillData>());
                    }
                    heroSkillDatasByHero[heroId].Add(data);
                }
            }
        }

        #region Skill data

        public Dictionary<int, ActiveSkillData> GetAllSkillDatas()
        {
            return skillDatas;
        }

        public ActiveSkillData GetSkillDataById(int id)
        {
            ActiveSkillData data;
            return skillDatas.TryGetValue(id, out data) ? data : null;
        }

        public ActiveSkillData GetHeroSkillDataById(int id)
        {
            ActiveSkillData data;
            return heroSkillDatas.TryGetValue(id, out data) ? data : null;
        }

        /// <summary>
        /// The hero's skill data with the given star count, or null when the hero has none.
        /// </summary>
        public ActiveSkillData GetHeroSkillDataByHeroId(int heroId, int stars)
        {
            List<ActiveSkillData> datas;
            if (!heroSkillDatasByHero.TryGetValue(heroId, out datas))
            {
                return null;
            }
            return datas.Find(aData => aData.Stars == stars);
        }

        /// <summary>
        /// One random card of a different skill type for each active skill slot, from all kinds of
        /// cards, whatever the player owns. A new list on each call, which the caller may change.
        /// </summary>
        public List<int> GetRandomBotsSkillsIds()
        {
            List<ActiveSkillData> candidates = new List<ActiveSkillData>();
            foreach (ActiveSkillData data in skillDatas.Values)
            {
                if (data.SkillType != ActiveSkillType.None)
                {
                    candidates.Add(data);
                }
            }

            List<int> ids = new List<int>();
            List<ActiveSkillType> usedTypes = new List<ActiveSkillType>();
            while (ids.Count < GetMaxSelectedSkillCards() && candidates.Count > 0)
            {
                ActiveSkillData pick = candidates[Random.Range(0, candidates.Count)];
                candidates.Remove(pick);
                if (!usedTypes.Contains(pick.SkillType))
                {
                    usedTypes.Add(pick.SkillType);
                    ids.Add(pick.ID);
                }
            }
            return ids;
        }

        #endregion Skill data

        #region Inventory

        /// <summary>
        /// Adds copies of a card. Temporary copies (for the running live mission) are not saved.
        /// </summary>
        public void AddSkillCardToInventory(int skillId, int amount, bool isTemporary)
        {
            ActiveSkillData data = GetSkillDataById(skillId);
            if (data == null || amount <= 0)
            {
                DebugController.LogWarning("AddSkillCardToInventory: no skill card " + skillId);
                return;
            }

            data.Amount += amount;
            if (isTemporary)
            {
                data.IsTemporaryAdded = true;
                int temporary;
                temporaryAmounts.TryGetValue(skillId, out temporary);
                temporaryAmounts[skillId] = temporary + amount;
            }
            else
            {
                SaveValues();
            }

            if (OnSkillCardAmountChanged != null)
            {
                OnSkillCardAmountChanged(data);
            }
        }

        /// <summary>
        /// Wears down the health of a card by its usage cost. When the health is spent one copy
        /// breaks (OnSkillCardBroken) and the next one starts at full health; the last copy leaves
        /// the selection.
        /// </summary>
        public void ReduceSkillHealth(int skillId)
        {
            ActiveSkillData data = GetSkillDataById(skillId);
            if (data == null)
            {
                return;
            }

            bool broke = data.ReduceSkillHealth();
            if (broke)
            {
                int temporary;
                if (temporaryAmounts.TryGetValue(skillId, out temporary) && temporary > 0)
                {
                    temporaryAmounts[skillId] = temporary - 1;
                }
            }

            if (OnSkillCardHealthChanged != null)
            {
                OnSkillCardHealthChanged(data);
            }

            if (!broke)
            {
                return;
            }

            if (OnSkillCardAmountChanged != null)
            {
                OnSkillCardAmountChanged(data);
            }
            // Raised while the card still holds its slot: the skill buttons place the break
            // effect by the slot of its type.
            if (OnSkillCardBroken != null)
            {
                OnSkillCardBroken(data);
            }

            if (data.Amount <= 0)
            {
                RemoveFromSelection(data);
            }
            SaveValues();
        }

        #endregion Inventory

        #region Selection

        public int GetMaxSelectedSkillCards()
        {
            return (Balancing.Instance != null && Balancing.Instance.MaxActiveSkills > 0) ? Balancing.Instance.MaxActiveSkills : 2;
        }

        public List<int> GetCurrentSelectedSkillIds()
        {
            return new List<int>(selectedSkillIds);
        }

        public List<ActiveSkillData> GetCurrentSelectedSkillCards()
        {
            List<ActiveSkillData> cards = new List<ActiveSkillData>();
            foreach (int id in selectedSkillIds)
            {
                cards.Add(GetSkillDataById(id));
            }
            return cards;
        }

        public List<ActiveSkillType> GetCurrentSelectedSkillTypes()
        {
            List<ActiveSkillType> types = new List<ActiveSkillType>();
            foreach (int id in selectedSkillIds)
            {
                types.Add(GetSkillDataById(id).SkillType);
            }
            return types;
        }

        public bool IsSkillCardSelected(ActiveSkillData skillData)
        {
            return skillData != null && selectedSkillIds.Contains(skillData.ID);
        }

        /// <summary>
        /// Selects an owned card. A selected card of the same skill type is replaced; with every
        /// slot taken and no card of that type, nothing changes. Returns whether it is selected.
        /// </summary>
        public bool AddSkillToSelection(int skillId)
        {
            ActiveSkillData data = GetSkillDataById(skillId);
            if (data == null || data.SkillType == ActiveSkillType.None || data.Amount <= 0)
            {
                return false;
            }
            if (selectedSkillIds.Contains(skillId))
            {
                return true;
            }

            ActiveSkillData sameType = GetCurrentSelectedSkillCards().Find(aCard => aCard.SkillType == data.SkillType);
            if (sameType != null)
            {
                RemoveFromSelection(sameType);
            }
            else if (selectedSkillIds.Count >= GetMaxSelectedSkillCards())
            {
                return false;
            }

            selectedSkillIds.Add(skillId);
            SaveValues();
            if (OnSkillCardSelectionStateChanged != null)
            {
                OnSkillCardSelectionStateChanged(data, true);
            }
            return true;
        }

        public void RemoveSkillFromSelection(ActiveSkillData skillData)
        {
            if (skillData == null)
            {
                return;
            }
            ActiveSkillData data = GetSkillDataById(skillData.ID);
            if (data != null && RemoveFromSelection(data))
            {
                SaveValues();
            }
        }

        /// <summary>
        /// Puts the card newSkillId in the place of the selected card of the given type (or in a
        /// free slot when none of that type is selected).
        /// </summary>
        public void ReplaceSkillFromSelection(ActiveSkillType skillTypeToReplace, int newSkillId)
        {
            ActiveSkillData replaced = GetCurrentSelectedSkillCards().Find(aCard => aCard.SkillType == skillTypeToReplace);
            int index = replaced == null ? -1 : selectedSkillIds.IndexOf(replaced.ID);
            if (replaced != null)
            {
                RemoveFromSelection(replaced);
            }

            if (AddSkillToSelection(newSkillId) && index >= 0 && index < selectedSkillIds.Count - 1)
            {
                // Keeps the new card on the side of the one it replaced.
                selectedSkillIds.Remove(newSkillId);
                selectedSkillIds.Insert(index, newSkillId);
            }
            SaveValues();
        }

        private bool RemoveFromSelection(ActiveSkillData data)
        {
            if (!selectedSkillIds.Remove(data.ID))
            {
                return false;
            }
            if (OnSkillCardSelectionStateChanged != null)
            {
                OnSkillCardSelectionStateChanged(data, false);
            }
            return true;
        }

        #endregion Selection

        #region Save / Load

        /// <summary>
        /// Restores the owned cards (amount, health, upgrade) and the selection, from ObscuredPrefs
        /// when json is null. Cards not in the save are owned 0 times; selected cards no longer
        /// owned are dropped.
        /// </summary>
        public void LoadValues(JSONObject json = null)
        {
            bool fromPrefs = json == null;
            if (fromPrefs)
            {
                string saved = ObscuredPrefs.GetString("SkillCardsData", string.Empty);
                if (string.IsNullOrEmpty(saved))
                {
                    return;
                }
                json = new JSONObject(saved);
            }

            temporaryAmounts.Clear();
            foreach (ActiveSkillData data in skillDatas.Values)
            {
                data.Amount = 0;
                data.Health = data.MaxHealth;
                data.IsUpgrading = false;
                data.IsTemporaryAdded = false;
            }

            JSONObject cards = json.GetField("SkillCards");
            if (cards != null && cards.list != null)
            {
                foreach (JSONObject jsonCard in cards.list)
                {
                    int id;
                    jsonCard.GetField(out id, "ID", 0);
                    ActiveSkillData data = GetSkillDataById(id);
                    if (data == null)
                    {
                        continue;
                    }
                    jsonCard.GetField(out data.Amount, "Amount", 0);
                    jsonCard.GetField(out data.Health, "Health", data.MaxHealth);
                    jsonCard.GetField(out data.IsUpgrading, "IsUpgrading", false);
                    if (data.IsUpgrading)
                    {
                        int startTime;
                        jsonCard.GetField(out startTime, "UpgradeStartTime", 0);
                        data.UpgradeStartTime = Helpers.TimeFromUnixTimestamp(startTime);
                    }
                }
            }

            selectedSkillIds.Clear();
            JSONObject selected = json.GetField("Selected");
            if (selected != null && selected.list != null)
            {
                foreach (JSONObject jsonId in selected.list)
                {
                    int id = (int)jsonId.i;
                    ActiveSkillData data = GetSkillDataById(id);
                    if (data != null && data.Amount > 0 && !selectedSkillIds.Contains(id) && selectedSkillIds.Count < GetMaxSelectedSkillCards())
                    {
                        selectedSkillIds.Add(id);
                    }
                }
            }

            if (!fromPrefs)
            {
                SaveValues();
            }
        }

        /// <summary>
        /// Stores the owned cards (without temporary copies) and the selection in ObscuredPrefs and
        /// returns them as JSON.
        /// </summary>
        public JSONObject SaveValues()
        {
            JSONObject json = new JSONObject(JSONObject.Type.OBJECT);

            JSONObject cards = new JSONObject(JSONObject.Type.ARRAY);
            foreach (ActiveSkillData data in skillDatas.Values)
            {
                int temporary;
                temporaryAmounts.TryGetValue(data.ID, out temporary);
                if (data.Amount - temporary <= 0 && !data.IsUpgrading)
                {
                    continue;
                }
                JSONObject jsonCard = new JSONObject(JSONObject.Type.OBJECT);
                jsonCard.AddField("ID", data.ID);
                jsonCard.AddField("Health", data.Health);
                jsonCard.AddField("Amount", data.Amount - temporary);
                if (data.IsUpgrading)
                {
                    jsonCard.AddField("IsUpgrading", true);
                    jsonCard.AddField("UpgradeStartTime", Helpers.UnixTimestampFromDateTime(data.UpgradeStartTime));
                }
                cards.Add(jsonCard);
            }
            json.AddField("SkillCards", cards);

            JSONObject selected = new JSONObject(JSONObject.Type.ARRAY);
            foreach (int id in selectedSkillIds)
            {
                selected.Add(id);
            }
            json.AddField("Selected", selected);

            ObscuredPrefs.SetString("SkillCardsData", json.ToString());
            return json;
        }

        #endregion Save / Load
    }
}
