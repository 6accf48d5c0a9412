using UnityEngine;
using System;
using JalraRia.SwarmLogic;

namespace JalraRia.ActiveSkills
{
    /// <summary>
    /// Per-skill balancing values plus the player's saved state (health, amount, upgrade timer);
    /// built by Parse, saved by SerializeSaveData, duplicated by CopyValues.
    /// </summary>
    [Serializable]
	public class ActiveSkillData
    {
        public ActiveSkillData()
        {
        }

		public int ID;
        /// <summary>
        /// Max skill health. Default: Balancing.MaxSkillHealth
        /// </summary>
        public int MaxHealth;

        /// <summary>
        /// Current skill health. Default: Balancing.MaxSkillHealth
        /// </summary>
        public int Health;

        /// <summary>
        /// Cool down in seconds
        /// </summary>
        public int CoolDown;

        /// <summary>
        /// How much skill health gets used. Default = 0;
        /// </summary>
        public int UsageCost;

        /// <summary>
        /// Damage is used both as vitality and energy damage by the range attack; Duration is only
        /// set by Parse and copied, never read in these files.
        /// </summary>
        public int Damage;
        public int Duration;

        /// <summary>
        /// Dragon projectile speed
        /// </summary>
        public float Speed;

        public ActiveSkillType SkillType;
        public int Stars;

        /// <summary>
        /// How much skill instances the player owns
        /// </summary>
        public int Amount;

        public int ManaCost;

        /// <summary>
        /// Generic extra value from the skill json (default 0); its meaning depends on the skill
        /// type and is not read here.
        /// </summary>
        public float Optional;

        /// <summary>
        /// price to upgrade the skill
        /// </summary>
        public int UpgradePrice;
        /// <summary>
        /// price to skip the skill upgrade
        /// </summary>
        public int UpgradeSkipPrice;
        /// <summary>
        /// time in sec to upgrade skill
        /// </summary>
        public int UpgradeDurationInSeconds;

        /// <summary>
        /// state whether a player is currently upgrading a skill
        /// </summary>
        public bool IsUpgrading;
        /// <summary>
        /// time in UTC when the upgrade has been started
        /// </summary>
        public DateTime UpgradeStartTime;


        /// <summary>
        /// state whether skill datas have been changed for active mission - needed to reset skill datas
        /// </summary>
        public bool IsTemporaryAdded;

        /// <summary>
        /// Stamps the start with server time when available so the remaining time is computed
        /// against the same clock.
        /// </summary>
        public void StartSkillUpgrade()
        {
            IsUpgrading = true;
            UpgradeStartTime = TimeController.GetServerOrLocalUtcTime();
        }

        /// <summary>
        /// Reaching exactly zero counts as finished; once finished, IsUpgrading is cleared and the
        /// caller gets true.
        /// </summary>
        public bool CheckUpgradeFinished()
        {
            if(GetUpgradeTimeLeft().TotalSeconds <= 0)
            {
                return FinishUpgrade();
            }
            return false;
        }

        public bool FinishUpgrade()
        {
            IsUpgrading = false;
            return true;
        }

        /// <summary>
        /// Can return a negative span once the finish time has passed. Example: a 3600 s upgrade
        /// started 4000 s ago gives -400 s.
        /// </summary>
        public TimeSpan GetUpgradeTimeLeft()
        {
            DateTime now = TimeController.GetServerOrLocalUtcTime();

            // use a fixed upgrade duration in the tutorial
            if(Tutorial.TutorialController.Instance.IsInTutorial)
            {
                // Tutorial upgrades always last 7200 s (2 h), ignoring UpgradeDurationInSeconds.
                DateTime fakeUpgradeFinish = UpgradeStartTime.AddSeconds(2 * 60 * 60);
                return fakeUpgradeFinish.Subtract(now);
            }
            else
            {
                DateTime upgradeFinished = UpgradeStartTime.AddSeconds(UpgradeDurationInSeconds);
                return upgradeFinished.Subtract(now);
            }
        }

        /// <summary>
        /// Reduces the skill health of this instance by the usage cost
        /// if the skill health is not above the usage cost, the skill amount will be reduced by one and the health set to max value
        /// </summary>
        /// <returns><c>true</c> if skill amount reduced, <c>false</c> otherwise.</returns>
        public bool ReduceSkillHealth()
		{
            bool amountDecreased = false;
            // Health equal to the cost also consumes a whole instance instead of dropping health
            // to zero, so health never reaches zero through use.
            if(Health <= UsageCost)
            {
                // Amount is clamped to MaxHealth rather than an instance limit; with Amount 0 it
                // stays 0 yet health is still refilled.
                Amount = Mathf.Clamp(Amount - 1, 0, MaxHealth);
                Health = MaxHealth;
                amountDecreased = true;
            }
            else
            {
                Health -= UsageCost;
            }
            return amountDecreased;
		}

        public void AddSkillHealth(float value)
        {
            // Rounds the fractional gain before clamping. Example: Health 40, value 2.6, MaxHealth
            // 100 gives 43.
            Health = Mathf.Clamp(Mathf.RoundToInt(Health + value), 0, MaxHealth);
        }

        public bool IsSkillHealthFullyRecovered()
        {
            // Rounds to whole percent, so 199 of 200 (99.5 %) already counts as fully recovered.
            return Mathf.RoundToInt(GetCurrentHealthProgress() * 100f) >= 100;
        }

        public float GetCurrentHealthProgress()
        {
            // Divides by zero if MaxHealth is 0; the float division then yields Infinity or NaN
            // rather than throwing.
            return (float)Health / (float)MaxHealth;
        }

        public void RestoreHealth()
        {
            // Adds a fixed gain per kill from Balancing, capped at MaxHealth.
            Health = Mathf.Clamp(Health + Balancing.Instance.SkillHealthGainPerKill, 0, MaxHealth);
        }

        /// <summary>
        /// Parses skill data from json
        /// </summary>
        /// <returns>The parsed skill data.</returns>
        /// <param name="json">Json.</param>
        public static ActiveSkillData Parse(JSONObject json)
        {
            ActiveSkillData _data = new ActiveSkillData();
            json.GetField(out _data.ID, "ID", 0);

            // Missing MaxHealth and Health both fall back to Balancing.MaxSkillHealth, so a fresh
            // skill starts full.
            json.GetField(out _data.MaxHealth, "MaxHealth", Balancing.Instance.MaxSkillHealth);
            json.GetField(out _data.Health, "Health", Balancing.Instance.MaxSkillHealth);
            json.GetField(out _data.CoolDown, "CoolDown", 0);
            json.GetField(out _data.UsageCost, "UsageCost", 0);

            json.GetField(out _data.Damage, "Damage", 0);
            json.GetField(out _data.Duration, "Duration", 0);
            json.GetField(out _data.Stars, "Stars", 0);
            json.GetField(out _data.Speed, "Speed", 0f);
            json.GetField(out _data.ManaCost, "ManaCost", 0);
            json.GetField(out _data.Optional, "Optional", 0f);

            // The json key is "UpgradeDuration" while the field holds seconds.
            json.GetField(out _data.UpgradeDurationInSeconds, "UpgradeDuration", 0);
            // Upgrade and skip prices fall back to 200 and 5 when the json omits them.
            json.GetField(out _data.UpgradePrice, "UpgradePrice", 200);
            json.GetField(out _data.UpgradeSkipPrice, "UpgradeSkipPrice", 5);

            int skillType = 0;
            // The integer is cast to the enum without a range check; an unknown number yields an
            // unnamed enum value.
            json.GetField(out skillType, "Type", 0);
            _data.SkillType = (ActiveSkillType)skillType;

            _data.IsTemporaryAdded = false;

            return _data;
        }

        /// <summary>
        /// Only player state is saved (ID, health, amount, upgrade); balancing values come from
        /// Parse. The upgrade keys are written only while upgrading, so their absence means no
        /// upgrade.
        /// </summary>
        public JSONObject SerializeSaveData()
        {
            JSONObject json = new JSONObject();
            json.AddField("ID", ID);
            json.AddField("Health", Health);
            json.AddField("Amount", Amount);
            if(IsUpgrading)
            {
                json.AddField("IsUpgrading", IsUpgrading);
                // Stored as a Unix timestamp, not as a DateTime.
                json.AddField("UpgradeStartTime", Helpers.UnixTimestampFromDateTime(UpgradeStartTime));
            }

            return json;
        }

        /// <summary>
        /// IsTemporaryAdded is not copied, so a copy always has it false.
        /// </summary>
        public ActiveSkillData CopyValues()
        {
            ActiveSkillData copy = new ActiveSkillData();
            copy.ID = ID;
            copy.MaxHealth = MaxHealth;
            copy.Health = Health;
            copy.CoolDown = CoolDown;
            copy.UsageCost = UsageCost;
            copy.Damage = Damage;
            copy.Duration = Duration;
            copy.Stars = Stars;
            copy.Speed = Speed;
            copy.SkillType = SkillType;
            copy.Amount = Amount;
            copy.ManaCost = ManaCost;
            copy.Optional = Optional;
            copy.UpgradeDurationInSeconds = UpgradeDurationInSeconds;
            copy.UpgradePrice = UpgradePrice;
            copy.UpgradeSkipPrice = UpgradeSkipPrice;
            copy.UpgradeStartTime = UpgradeStartTime;
            copy.IsUpgrading = IsUpgrading;

            return copy;
        }
	}

    
}
