using System;

namespace JalraRia
{
    /// <summary>
    /// An amount of one kind of reward (gold, rubies, XP, ...) or price; Payload carries what the
    /// amount alone can't name, e.g. the product id of an in-app item. Saved as
    /// {"RewardType": "Gold", "RewardValue": 500, "Payload": ""}.
    /// </summary>
    [Serializable]
    public class Reward
    {
        public RewardType RewardType;
        public int RewardValue;
        public string Payload = string.Empty;

        public Reward()
        {
        }

        public Reward(RewardType rewardType, int rewardValue, string payload = "")
        {
            RewardType = rewardType;
            RewardValue = rewardValue;
            Payload = payload ?? string.Empty;
        }

        public RewardType GetRewardType()
        {
            return RewardType;
        }

        public int GetRewardValue()
        {
            return RewardValue;
        }

        /// <summary>
        /// The reward of the JSON written by Serialize; the type may also be given as its number.
        /// Missing fields keep their defaults (None, 0, empty).
        /// </summary>
        public static Reward Parse(JSONObject json)
        {
            Reward reward = new Reward();
            if (json == null || json.type != JSONObject.Type.OBJECT)
            {
                return reward;
            }

            JSONObject jsonType = json.GetField("RewardType");
            if (jsonType != null)
            {
                if (jsonType.type == JSONObject.Type.STRING)
                {
                    RewardType rewardType;
                    if (Enum.TryParse(jsonType.str, out rewardType))
                    {
                        reward.RewardType = rewardType;
                    }
                }
                else if (jsonType.type == JSONObject.Type.NUMBER)
                {
                    reward.RewardType = (RewardType)jsonType.i;
                }
            }

            json.GetField(out reward.RewardValue, "RewardValue", 0);
            json.GetField(out reward.Payload, "Payload", string.Empty);
            return reward;
        }

        public JSONObject Serialize()
        {
            JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
            json.AddField("RewardType", RewardType.ToString());
            json.AddField("RewardValue", RewardValue);
            json.AddField("Payload", Payload ?? string.Empty);
            return json;
        }
    }
}
