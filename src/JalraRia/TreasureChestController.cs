using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using JalraRia.ActiveSkills;
using UnityEngine;

namespace JalraRia
{
    /// <summary>
    /// The chests of the treasure room, in the order of its slots, and the making of new chests.
    /// A new chest gets every possible reward of the chest content data (tutorial chests only its
    /// skill cards) and has one of them drawn. Opened chests stay in their slots for the session
    /// and are not saved.
    /// </summary>
    public class TreasureChestController : MonoBehaviour
    {
        public static TreasureChestController Instance;

        /// <summary>
        /// {"ChestContents": [content ...]} with each content in the form ChestContent.ParseJson
        /// reads. Without it, a chest may hold any kind of skill card.
        /// </summary>
        [SerializeField]
        private TextAsset jsonChestContents;

        private readonly List<Inapp_Billing.ChestContent> possibleContents = new List<Inapp_Billing.ChestContent>();

        private readonly List<TreasureChest> chests = new List<TreasureChest>();

        private void Awake()
        {
            Instance = this;
            if (jsonChestContents != null && !string.IsNullOrEmpty(jsonChestContents.text))
            {
                JSONObject contents = new JSONObject(jsonChestContents.text).GetField("ChestContents");
                if (contents != null && contents.list != null)
                {
                    foreach (JSONObject jsonContent in contents.list)
                    {
                        possibleContents.Add(Inapp_Billing.ChestContent.ParseJson(jsonContent));
                    }
                }
            }
        }

        /// <summary>
        /// Makes a chest, ready to open, with its reward drawn. addToChests keeps it among the
        /// treasure room's chests; otherwise the caller only takes its reward.
        /// </summary>
        public TreasureChest GetNewChest(bool addToChests, bool isTutorialChest)
        {
            TreasureChest chest = new TreasureChest();
            foreach (Inapp_Billing.ChestContent content in GetPossibleContents(isTutorialChest))
            {
                chest.ChestContents.Add(content.Clone());
            }
            chest.GetRandomChestContent();

            if (addToChests)
            {
                chests.Add(chest);
            }
            return chest;
        }

        private List<Inapp_Billing.ChestContent> GetPossibleContents(bool isTutorialChest)
        {
            List<Inapp_Billing.ChestContent> contents = new List<Inapp_Billing.ChestContent>();
            foreach (Inapp_Billing.ChestContent content in possibleContents)
            {
                if (!isTutorialChest || content.Type == RewardType.Skill)
                {
                    contents.Add(content);
                }
            }

            if (contents.Count == 0 && SkillCardController.Instance != null)
            {
                foreach (ActiveSkillData data in SkillCardController.Instance.GetAllSkillDatas().Values)
                {
                    if (data.SkillType == ActiveSkillType.None)
                    {
                        continue;
                    }
                    contents.Add(new Inapp_Billing.ChestContent
                    {
                        Type = RewardType.Skill,
                        ProductID = data.ID.ToString(),
                        Probability = 1,
                        MinValue = 1,
                        MaxValue = 1
                    });
                }
            }
            return contents;
        }

        /// <summary>
        /// The chests in slot order; the list is a copy.
        /// </summary>
        public List<TreasureChest> GetAvailableChest()
        {
            return new List<TreasureChest>(chests);
        }

        /// <summary>
        /// The chests not opened yet.
        /// </summary>
        public int GetNumberOfChests()
        {
            return chests.FindAll(aChest => aChest.State != TreasureChestState.Opened).Count;
        }

        /// <summary>
        /// The chests ready to open.
        /// </summary>
        public int GetNumberOfUnlockedChests()
        {
            return chests.FindAll(aChest => aChest.State == TreasureChestState.ReadyToOpen).Count;
        }

        public void RemoveChestsWithState(List<TreasureChestState> states)
        {
            chests.RemoveAll(aChest => states.Contains(aChest.State));
        }

        /// <summary>
        /// Keeps at most size chests: opened ones go first, then the newest.
        /// </summary>
        public void TrimChestsToSize(int size)
        {
            for (int i = chests.Count - 1; i >= 0 && chests.Count > size; i--)
            {
                if (chests[i].State == TreasureChestState.Opened)
                {
                    chests.RemoveAt(i);
                }
            }
            if (chests.Count > size)
            {
                chests.RemoveRange(size, chests.Count - size);
            }
        }

        /// <summary>
        /// Restores the chests and the treasure room's purchase counters, from ObscuredPrefs when
        /// json is null.
        /// </summary>
        public void LoadValues(JSONObject json = null)
        {
            bool fromPrefs = json == null;
            if (fromPrefs)
            {
                string saved = ObscuredPrefs.GetString("TreasureChamberData", string.Empty);
                if (string.IsNullOrEmpty(saved))
                {
                    return;
                }
                json = new JSONObject(saved);
            }

            chests.Clear();
            JSONObject jsonChests = json.GetField("Chests");
            if (jsonChests != null && jsonChests.list != null)
            {
                foreach (JSONObject jsonChest in jsonChests.list)
                {
                    chests.Add(TreasureChest.Parse(jsonChest));
                }
            }

            TreasureRoomController.LoadValues(json.GetField("SkillCardPurchases"));

            if (!fromPrefs)
            {
                SaveValues();
            }
        }

        /// <summary>
        /// Stores the unopened chests and the treasure room's purchase counters in ObscuredPrefs and
        /// returns them as JSON.
        /// </summary>
        public JSONObject SaveValues()
        {
            JSONObject json = new JSONObject(JSONObject.Type.OBJECT);

            JSONObject jsonChests = new JSONObject(JSONObject.Type.ARRAY);
            foreach (TreasureChest chest in chests)
            {
                if (chest.State != TreasureChestState.Opened)
                {
                    jsonChests.Add(chest.Save());
                }
            }
            json.AddField("Chests", jsonChests);

            JSONObject purchases = new JSONObject(JSONObject.Type.OBJECT);
            purchases.AddField("BonusItemProbability", TreasureRoomController.BonusItemProbability);
            purchases.AddField("SkillCardsPurchased", TreasureRoomController.SkillCardsPurchased);
            purchases.AddField("VideoCardAvailable", TreasureRoomController.VideoCardAvailable);
            json.AddField("SkillCardPurchases", purchases);

            ObscuredPrefs.SetString("TreasureChamberData", json.ToString());
            return json;
        }
    }
}
