using System.Collections.Generic;
using JalraRia.ActiveSkills;
using UnityEngine;

namespace JalraRia
{
    /// <summary>
    /// A treasure chest: the rewards it may hold, the one chosen for it (drawn by probability when
    /// the chest is made), its state in the treasure room and whether it pays twice.
    /// </summary>
    public class TreasureChest
    {
        public TreasureChestState State = TreasureChestState.ReadyToOpen;

        public bool IsDoubleChest;

        public List<Inapp_Billing.ChestContent> ChestContents = new List<Inapp_Billing.ChestContent>();

        /// <summary>
        /// Index into ChestContents of the reward this chest gives; -1 while none is chosen.
        /// </summary>
        public int ChosenContentIndex = -1;

        public Inapp_Billing.ChestContent GetChosenChestContent()
        {
            if (ChosenContentIndex < 0 || ChosenContentIndex >= ChestContents.Count)
            {
                return null;
            }
            return ChestContents[ChosenContentIndex];
        }

        /// <summary>
        /// The star count of the chosen skill card, or -1 when the chosen reward is no skill card.
        /// </summary>
        public int GetChosenContentStars()
        {
            Inapp_Billing.ChestContent content = GetChosenChestContent();
            int skillId;
            if (content == null || content.Type != RewardType.Skill || !int.TryParse(content.ProductID, out skillId)
                || SkillCardController.Instance == null)
            {
                return -1;
            }
            ActiveSkillData data = SkillCardController.Instance.GetSkillDataById(skillId);
            return data == null ? -1 : data.Stars;
        }

        /// <summary>
        /// Draws the chest's reward anew, weighted by each content's Probability (a content with 0
        /// or less is never drawn unless all are), rolls its amount and makes it the chosen one.
        /// Null for a chest without contents.
        /// </summary>
        public Inapp_Billing.ChestContent GetRandomChestContent()
        {
            if (ChestContents.Count == 0)
            {
                return null;
            }

            int total = 0;
            foreach (Inapp_Billing.ChestContent content in ChestContents)
            {
                total += Mathf.Max(0, content.Probability);
            }

            int index = 0;
            if (total <= 0)
            {
                index = Random.Range(0, ChestContents.Count);
            }
            else
            {
                int roll = Random.Range(0, total);
                for (index = 0; index < ChestContents.Count; index++)
                {
                    roll -= Mathf.Max(0, ChestContents[index].Probability);
                    if (roll < 0)
                    {
                        break;
                    }
                }
            }

            ChosenContentIndex = index;
            Inapp_Billing.ChestContent chosen = ChestContents[index];
            chosen.SetRandomValue();
            return chosen;
        }

        public JSONObject Save()
        {
            JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
            json.AddField("State", (int)State);
            json.AddField("IsDouble", IsDoubleChest);
            json.AddField("Chosen", ChosenContentIndex);
            JSONObject contents = new JSONObject(JSONObject.Type.ARRAY);
            foreach (Inapp_Billing.ChestContent content in ChestContents)
            {
                JSONObject jsonContent = new JSONObject(JSONObject.Type.OBJECT);
                jsonContent.AddField("name", content.Name);
                jsonContent.AddField("ProductID", content.ProductID);
                jsonContent.AddField("RewardType", (int)content.Type);
                jsonContent.AddField("Probability", content.Probability);
                jsonContent.AddField("MinValue", content.MinValue);
                jsonContent.AddField("MaxValue", content.MaxValue);
                jsonContent.AddField("RndValue", content.RndValue);
                contents.Add(jsonContent);
            }
            json.AddField("Contents", contents);
            return json;
        }

        public static TreasureChest Parse(JSONObject json)
        {
            TreasureChest chest = new TreasureChest();
            int state;
            json.GetField(out state, "State", (int)TreasureChestState.ReadyToOpen);
            chest.State = (TreasureChestState)state;
            json.GetField(out chest.IsDoubleChest, "IsDouble", false);
            json.GetField(out chest.ChosenContentIndex, "Chosen", -1);
            JSONObject contents = json.GetField("Contents");
            if (contents != null && contents.list != null)
            {
                foreach (JSONObject jsonContent in contents.list)
                {
                    chest.ChestContents.Add(Inapp_Billing.ChestContent.ParseJson(jsonContent));
                }
            }
            return chest;
        }
    }
}
