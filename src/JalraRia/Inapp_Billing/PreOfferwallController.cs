using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

namespace JalraRia.Inapp_Billing
{
    /// <summary>
    /// The free offers shown before the offer wall: a task the player does once for a reward.
    /// </summary>
    public enum PreOfferwallType
    {
        FacebookConnect,
    }

    /// <summary>
    /// The rewards of the pre-offerwall tasks (set in the scene) and which of them were already
    /// given. Connecting to Facebook (its friends arriving while logged in) earns the FacebookConnect
    /// reward once.
    /// </summary>
    public class PreOfferwallController : MonoBehaviour
    {
        [Serializable]
        public class PreOfferwallReward
        {
            public PreOfferwallType Type;
            public Reward Reward = new Reward();
        }

        public static PreOfferwallController Instance;

        private const string SaveKey = "PreOfferwallData";

        [SerializeField]
        private List<PreOfferwallReward> rewards = new List<PreOfferwallReward>();

        private readonly List<PreOfferwallType> rewardedTypes = new List<PreOfferwallType>();

        void Awake()
        {
            Instance = this;
        }

        void OnEnable()
        {
            FacebookController.OnFriendsLoaded += HandleOnFriendsLoaded;
        }

        void OnDisable()
        {
            FacebookController.OnFriendsLoaded -= HandleOnFriendsLoaded;
        }

        /// <summary>
        /// The reward of a task; a task without one set rewards nothing (None, 0).
        /// </summary>
        public Reward GetRewardByType(PreOfferwallType type)
        {
            foreach (PreOfferwallReward entry in rewards)
            {
                if (entry != null && entry.Type == type && entry.Reward != null)
                {
                    return entry.Reward;
                }
            }
            return new Reward(RewardType.None, 0);
        }

        public bool IsRewarded(PreOfferwallType type)
        {
            return rewardedTypes.Contains(type);
        }

        private void HandleOnFriendsLoaded()
        {
            if (FacebookController.Instance != null && FacebookController.Instance.IsLoggedInFacebook())
            {
                GiveReward(PreOfferwallType.FacebookConnect);
            }
        }

        private void GiveReward(PreOfferwallType type)
        {
            if (IsRewarded(type))
            {
                return;
            }

            rewardedTypes.Add(type);
            Reward reward = GetRewardByType(type);
            if (reward.GetRewardValue() > 0 && Player.Instance != null)
            {
                Player.Instance.AddReward(reward);
            }
        }

        /// <summary>
        /// Reads the rewarded tasks from the save game, or, given null, from ObscuredPrefs.
        /// </summary>
        public void LoadValues(JSONObject jsonPreOfferwall = null)
        {
            if (jsonPreOfferwall == null)
            {
                string saved = ObscuredPrefs.GetString(SaveKey, string.Empty);
                jsonPreOfferwall = string.IsNullOrEmpty(saved) ? new JSONObject(JSONObject.Type.OBJECT) : new JSONObject(saved);
            }

            rewardedTypes.Clear();
            JSONObject jsonRewarded = jsonPreOfferwall.GetField("Rewarded");
            if (jsonRewarded == null || !jsonRewarded.IsArray)
            {
                return;
            }
            foreach (JSONObject jsonType in jsonRewarded.list)
            {
                PreOfferwallType type;
                if (jsonType.type == JSONObject.Type.STRING && Enum.TryParse(jsonType.str, out type) && !rewardedTypes.Contains(type))
                {
                    rewardedTypes.Add(type);
                }
            }
        }

        public JSONObject SaveValues()
        {
            JSONObject jsonPreOfferwall = new JSONObject(JSONObject.Type.OBJECT);
            JSONObject jsonRewarded = new JSONObject(JSONObject.Type.ARRAY);
            foreach (PreOfferwallType type in rewardedTypes)
            {
                jsonRewarded.Add(type.ToString());
            }
            jsonPreOfferwall.AddField("Rewarded", jsonRewarded);

            ObscuredPrefs.SetString(SaveKey, jsonPreOfferwall.ToString());
            return jsonPreOfferwall;
        }
    }
}
