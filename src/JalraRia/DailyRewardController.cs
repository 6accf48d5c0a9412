using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using JalraRia.ActiveSkills;
using UnityEngine;

namespace JalraRia
{
    /// <summary>
    /// The daily reward (the shop's free item, once per calendar day in UTC) and the payout of
    /// rewards that come from outside a match: finished offers and push notifications.
    /// </summary>
    public static class DailyRewardController
    {
        public delegate void OnDailyRewardReceivedHandler();

        /// <summary>
        /// Raised when today's daily reward was taken; the next one comes the following day.
        /// </summary>
        public static event OnDailyRewardReceivedHandler OnDailyRewardReceived;

        private const string LastDailyRewardKey = "LastDailyRewardUtc";

        /// <summary>
        /// default(DateTime) while no daily reward was ever taken.
        /// </summary>
        public static DateTime LastDailyRewardUtc
        {
            get
            {
                int stamp = ObscuredPrefs.GetInt(LastDailyRewardKey, 0);
                return stamp > 0 ? Helpers.TimeFromUnixTimestamp(stamp) : default(DateTime);
            }
            private set
            {
                ObscuredPrefs.SetInt(LastDailyRewardKey, Helpers.UnixTimestampFromDateTime(value));
            }
        }

        public static bool IsDailyRewardAvailable()
        {
            return Helpers.IsAtLeastOneDayLater(LastDailyRewardUtc, TimeController.GetServerOrLocalUtcTime());
        }

        /// <summary>
        /// Time until the next calendar day after the last daily reward; zero or negative once it
        /// is available.
        /// </summary>
        public static TimeSpan TimeTillNextDailyReward()
        {
            if (LastDailyRewardUtc == default(DateTime))
            {
                return TimeSpan.Zero;
            }
            return LastDailyRewardUtc.Date.AddDays(1) - TimeController.GetServerOrLocalUtcTime();
        }

        /// <summary>
        /// Pays today's daily reward if it is still available and records it as taken. Returns
        /// whether it was paid.
        /// </summary>
        public static bool ReceiveDailyReward(RewardType rewardType, int amount)
        {
            if (!IsDailyRewardAvailable())
            {
                return false;
            }
            LastDailyRewardUtc = TimeController.GetServerOrLocalUtcTime();
            GiveUserReward(rewardType, amount, true);
            if (OnDailyRewardReceived != null)
            {
                OnDailyRewardReceived();
            }
            return true;
        }

        /// <summary>
        /// Gives gold, rubies or globes to the player, or for Skill that many skill cards, each of
        /// a kind drawn at random. showFeedback opens the reward screen with the reward.
        /// </summary>
        public static void GiveUserReward(RewardType rewardType, int amount, bool showFeedback)
        {
            if (amount <= 0 || Player.Instance == null)
            {
                return;
            }

            switch (rewardType)
            {
                case RewardType.Gold:
                case RewardType.Rubies:
                    Player.Instance.AddReward(new Reward(rewardType, amount, string.Empty));
                    break;
                case RewardType.Globes:
                    CurrencyGlobe.AddGlobes(amount);
                    break;
                case RewardType.Skill:
                    GiveRandomSkillCards(amount);
                    break;
                default:
                    DebugController.LogWarning("DailyRewardController: reward type " + rewardType + " is not given out here");
                    return;
            }

            if (showFeedback && UIFeedbackController.Instance != null)
            {
                UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.DailyReward, new Reward(rewardType, amount, string.Empty));
            }
        }

        private static void GiveRandomSkillCards(int amount)
        {
            if (SkillCardController.Instance == null)
            {
                return;
            }
            List<int> ids = new List<int>();
            foreach (ActiveSkillData data in SkillCardController.Instance.GetAllSkillDatas().Values)
            {
                if (data.SkillType != ActiveSkillType.None)
                {
                    ids.Add(data.ID);
                }
            }
            if (ids.Count == 0)
            {
                return;
            }
            for (int i = 0; i < amount; i++)
            {
                SkillCardController.Instance.AddSkillCardToInventory(ids[UnityEngine.Random.Range(0, ids.Count)], 1, false);
            }
        }
    }
}
