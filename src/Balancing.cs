/*
 * Holds the game's tuning values and loads them from JSON by reflection. Awake publishes the
 * component as Instance and then calls LoadValues. LoadValues reads the settings file when it is
 * given no JSON, hands the root object to Fill and raises OnBalancingUpdated. Fill matches each
 * key to a public instance field, or else to a writable property, and ReadValue converts the node
 * to that member's type, recursing into arrays, lists, curves and nested objects. A missing file
 * or a root that is not an object logs an error and leaves every value untouched.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using JalraRia;
using UnityEngine;
using JalraRia.Inapp_Billing;

/// <summary>
/// The game's tuning values. They ship as one settings file, Data/Balancing.json, next to the
/// game; Awake loads it, and LoadValues can apply newer values (e.g. sent by the server) later.
/// Each JSON key sets the public field of the same name, the way the engine fills serialized
/// fields; keys that name no field are reported and skipped.
/// </summary>
public class Balancing : MonoBehaviour
{
    public enum HitIntensity
    {
        Weak,
        Regular,
        Critical,
    }

    /// <summary>
    /// Which bots a band of player levels meets: from Level on (PlayerLevels is sorted
    /// ascending by Level), bots of these strengths with these chances.
    /// </summary>
    [Serializable]
    public class PlayerLevel
    {
        public int Level;
        /// <summary>
        /// Starts as an empty array, so a PlayerLevel read from JSON without this key has no bots
        /// rather than null; ReadValue creates each array element fresh, which runs this
        /// initializer.
        /// </summary>
        public BotAiLevelProbability[] AvailableAis = new BotAiLevelProbability[0];
    }

    public delegate void OnBalancingUpdatedHandler();

    /// <summary>
    /// Raised after every load of the values, the first one in Awake included.
    /// </summary>
    public static event OnBalancingUpdatedHandler OnBalancingUpdated;

    /// <summary>
    /// Set by each Awake, so a second Balancing waking later takes it over.
    /// </summary>
    public static Balancing Instance;

    public static string DataFilePath
    {
        // Computed from AppContext.BaseDirectory on every read, not from the current working
        // directory.
        get { return Path.Combine(AppContext.BaseDirectory, "Data", "Balancing.json"); }
    }

    // Switches
    public bool isBackendServerOnline;
    public bool ForceUpdate;
    public bool IsAppLicensingCheckEnabled = true;
    public bool IsSignatureCheckEnabled = true;
    public string Signature;
    public bool AreNonEuropeUserBlocked;
    public bool IsNewHeroesEnabled;
    public bool IsSinglePlayerLeagueActive;
    public bool IsEndless;
    public bool UsePlayTime;
    public bool UseDynamicAiDifficulty;
    public bool ValidateOffers;
    public bool XpForKillActive;
    public bool DailyReward7DaysEnabled;
    public bool DailyRubyChestsEnabled;
    public bool HideIndicatorOfSmallerPlayers;
    public bool ShowAiStrategyInEditor;

    // URLs
    public string UrlAboutUs;
    public string UrlDataPrivacy;
    public string UrlHelpCenter;
    public string UrlNewsPage;
    public string UrlTermsOfUse;
    public string UrlInviteLandingPage;
    public string UrlInfluencerLandingPage;

    // Round and rooms
    public uint RoundTimeInSeconds;
    public int PointsNeededToWinRound;
    public float PointsNeededTillRoundIsSetToPrivateFactor;
    public int PointsPerKill;
    public int[] PointsAnnouncement;
    public float ScoreToPointsFactor;
    public byte MaxPlayersPerRoomCount;
    public byte MaxLowLevelPlayersPerRoomCount;
    public int WaitingScreenTimeToWait;
    public float AllowedIdleTime;
    public float GlobalActionFreezeCoolDown;
    public float EndlessPointToGold;
    public float EndlessPointToXp;

    // Player levels and bots
    public int MaxPlayerLevel;
    public int LowLevelPlayer;
    public int MidLevelPlayer;
    public int HighLevelPlayer;
    public int HeroUnlockLevel;
    public PlayerLevel[] PlayerLevels;
    public BotDifficulty[] BotDifficulties;
    public float AiDirectorFirstTickDelay;
    public float AiDirectorTickInSeconds;
    public int BestPlayerScoreLeadToBuffAi;
    public int BestPlayerScoreDeficitToNerfAi;

    // Swarm sizes, one entry per swarm strength (strength = index)
    public List<int> MaxCollectableBoids;
    public int MaxBoidAmount;
    public ushort[] PlayerLegionToBoidSize;
    public int LegionLimitAtStart;
    public int[] VisibleStartBoids;
    public int[] MaxAdditionalVisibleBoids;
    public float[] SwarmRadius;
    public float[] MaxDistanceFromCenter;
    public int[] SwarmSpeedDependingOnSwarmStrength;
    public float[] SwarmDamage;
    public float[] SplitTime;
    public float[] SplitSpeedUp;
    /// <summary>
    /// Built from a JSON array of objects, each filled into a fresh Keyframe by its public member
    /// names; the new curve replaces the old one whole.
    /// </summary>
    public AnimationCurve SplitSpeedUpBehaviour;
    public int[] TreeCountForSpeedDecreaseSwarmStrength;
    public float[] ForestSpeedDecrease;
    public int MaxSwarmStrengthToHideInForest;

    // Turning, by swarm size in boids
    public float RotationSpeedTill20;
    public float RotationSpeedTill40;
    public float RotationSpeedTill80;
    public float RotationSpeedTill120;
    public float RotationSpeedTill200;
    public float RotationSpeedTill300;
    public float RotationSpeedTill400;
    public float RotationSpeedTill500;
    public float RotationSpeedOver500;

    // Fights
    public float DeathAnimationTimeToWait;
    public float SlowDownTimeOnAttack;
    public float SlowDownFactorOnAttack;
    public float SlowDownTimeOnRangeAttackHit;
    public float SlowDownFactorOnRangeAttackHit;
    public float TimeSwarmsStaysInvincibleIfHit;
    public int TimeInInvincibleStateAtRespawn;
    public float FormationBonusAttackCircle;
    public float FormationBonusDefenseCircle;
    public float FormationBonusSpeedCircle;

    // Split
    public int MinSizeForSplit;
    public int MaxSplitAmount;
    public float SplittCoolDown;
    public float SplitWalkSoundPitch;

    // Range attack
    public float BaseRadius;
    public float RadiusSteps;
    public float RangeAttackCoolDown;
    public float RangeAttackDelay;
    public float RangeAttackSlowDown;
    public float[] BaseDamageByLevel;
    public float[] EnergyDamageByLevel;
    public float WeakHitFactor;
    public float CriticalHitFactor;

    // Energy
    public int DefaultStartEnergy;
    public float EnergyRestoreIntervall;
    public int EnergyRestoreInNoEnergyMode;
    public int EnergyRestoreInCircleFormation;
    public int EnergyNeededToLeaveNoEnergyState;
    public int EnergyLowState;
    public int EnergyCostSplit;
    public int EnergyCostArrowShot;
    public int EnergyCostFormationChangeCircle;
    public int EnergyCostPerSecondInFight;

    // Heroes
    public float HeroAttackRadius;
    public float[] HeroRangeAttackDamage;
    public int[] HeroRangeEnergyDamage;
    public int HeroTeleporterAttackBoidDamage;
    public int HeroTeleporterAttackEnergyDamage;
    public float HeroTeleporterAttackRadius;
    public int HeroPoisonCloudDamage;
    public int HeroPoisonCloudEnergyDamage;
    public float HeroPoisonCloudLifetime;
    public float HeroPoisonCloudRadius;
    public float HeroPoisonCloudTimeTillActive;
    public int HeroPoisonCloudSpawnAmount;
    public float HeroPoisonCloudSpawnAmountMultiplier;
    public float HeroPoisonCloudSpawnFrequency;
    public float HeroTerrorGoatActivityTime;
    public int HeroTerrorGoatBoidDamage;
    public int HeroTerrorGoatEnergyDamage;
    public int HeroTerrorGoatBombBoidDamage;
    public int HeroTerrorGoatBombEnergyDamage;
    public float HeroTerrorGoatBombRadius;
    public int HeroTimerDurationInMinutes;
    public int HeroOfferDurationInMinutes;
    /// <summary>
    /// Nested objects like this one are filled in place: a later update that names only some of
    /// their members changes those and keeps the rest, and a null current value is first replaced
    /// by a new instance.
    /// </summary>
    public JalraRia.Reward HeroOfferFixedDiscount;

    // Active skills
    public int MaxActiveSkills;
    public int MaxSkillHealth;
    public int SkillHealthGainPerKill;
    public float SkillSwordAttackRadius;

    // Power-ups
    public float PowerUpAttackDuration;
    public float PowerUpDefenseDuration;
    public float PowerUpSpeedDuration;
    public float PowerUpStarDuration;
    public float PowerUpStarSpeedUpFactor;
    public int PowerUpBombDamage;
    public int PowerUpBombEnergyDamage;
    public float PowerUpBombDamageImpactRadius;
    public float PowerUpBombTimeTillArmed;
    public float PowerUpBoidMagnetDuration;
    public int PowerUpBoidMagnetBoidCount;
    public float PowerUpBoidMagnetDistanceIncreaseFactor;

    // Indicators and sound
    public float MaxIndiciatorDisplayDistance;
    public float IndicatorArmySizeRelativDetectionScale;
    public float IndicatorMinScale;
    public float IndicatorMaxScale;
    public float ArmySoundCutoffDistance;
    public float MinTimeBetweenArmyResponseSounds;

    // Live missions
    public int LiveMissionDelayBetweenMissions;
    public int LiveMissionLastManStandingScannerGroupCount;
    public float LiveMissionMineMarathonCoolDown;
    public int LiveMissionRangeAttackCoolDown;

    // Rewards and economy
    public int GoldAtStart;
    public int RubiesAtStart;
    public int RubiesForShare;
    public int MaxShareRewardCount;
    public int XpKillPlayer;
    public int XpMatchWon;
    public List<int> XpMatchRanking;
    public int FixedBonusXpAtRoundFinished;
    public float UpgradeSecondsPerPriceUnit;
    public int MaxUpgradeTimeInSeconds;
    public float FactorForTapsToCloseForgeVideo;
    public int TapsToOpenChest;
    public float WonMatchSkillOfferDiscount;
    public int InappSaleDurationInHours;
    public int StarterPackageAvailableHours;
    public int StarterPackagePlayerLevelCap;
    public int TargetNationLevelForLovooUser;
    public List<int> PurchaseSkillCardTiers;
    public float MinBonusCardProbIncPerPurchase;
    public float MaxBonusCardProbIncPerPurchase;
    public ChestOffer ChestGold;
    public ChestOffer ChestXp;
    public ChestOffer ChestPowerUp;
    public ChestOffer ChestAd;
    public List<DailyOffer> DailyOffers;

    // Competition and achievements
    public PlayerStats.StatType CompetitionType;
    public int CompetitionTarget;
    public List<int> InviteCountsForAchievement;
    public List<int> BurnedCaloriesCountsForAchievement;
    public List<int> TotalDistanceWalkedKmForAchievement;
    public List<InfluencerFriend> TrackerFriends;

    // Leagues
    public int LeagueSeasonId;
    public int LeagueNewsId;
    public int LeagueJoinStartedUnixTimestamp;
    public int LeaguePlayingStartUnixTimestamp;
    public int LeagueEndedUnixTimestamp;
    public int MaxLeagueTeamSize;
    public List<LeagueTeam> LeagueTeams;
    public List<JalraRia.Reward> LeagueInviteRewards;
    public int LeagueInviteCardCheckingLockedInMinutes;
    public int LeagueJoinTeamLocalDelayInSeconds;
    public int LeagueJoinTeamFirstNotificationDelayInSeconds;
    public int LeagueJoinTeamSecondNotificationDelayInSeconds;

    // Local notifications
    public int NotificationStartDayAfterClose;
    public int NotificationFireDayDistance;
    public int NotificationDuringTheWeekFireTimeHour;
    public int NotificationDuringTheWeekFireTimeMinute;
    public int NotificationWeekendFireTimeHour;
    public int NotificationWeekendFireTimeMinute;

    void Awake()
    {
        // Set before loading, so handlers of OnBalancingUpdated that run during this first load
        // already find Instance.
        Instance = this;
        LoadValues();
    }

    /// <summary>
    /// Applies the given values over the current ones, or, given null, the settings file.
    /// </summary>
    public void LoadValues(JSONObject json = null)
    {
        if (json == null)
        {
            // Without the file nothing is read and OnBalancingUpdated is not raised, so every
            // field keeps its default of zero, false, null or its initializer.
            if (!File.Exists(DataFilePath))
            {
                DebugController.LogError("Balancing: no settings file at " + DataFilePath);
                return;
            }
            json = new JSONObject(File.ReadAllText(DataFilePath));
        }
        // A root that is an array, a number or anything other than an object is rejected before
        // any field changes, again without raising the event.
        if (json.type != JSONObject.Type.OBJECT)
        {
            DebugController.LogError("Balancing: the settings are not a JSON object");
            return;
        }

        // Applied over the current values: keys absent from json keep what they had, so an update
        // can carry only the changed keys, while arrays and lists it names are replaced whole.
        Fill(this, json);

        // Raised only after a fill has completed, never on the early returns above.
        if (OnBalancingUpdated != null)
        {
            OnBalancingUpdated();
        }
    }

    public LeagueTeam GetLeagueTeamById(int teamId)
    {
        // Null when no teams are loaded or none matches; with duplicate ids the first team in the
        // list wins.
        return LeagueTeams == null ? null : LeagueTeams.FirstOrDefault(team => team.TeamId == teamId);
    }

    public string GetInviteLandingPage()
    {
        // Never null, so callers can concatenate or compare without checking.
        return UrlInviteLandingPage ?? string.Empty;
    }

    public string GetInfluencerLandingPage()
    {
        return UrlInfluencerLandingPage ?? string.Empty;
    }

    /// <summary>
    /// Damage a swarm of that strength deals in one fight round; strengths past the table use
    /// its last entry.
    /// </summary>
    public float GetSwarmDamage(int swarmStrength)
    {
        // A missing or empty table deals no damage instead of failing on the index.
        if (SwarmDamage == null || SwarmDamage.Length == 0)
        {
            return 0f;
        }
        // Clamping maps out-of-range strengths to the table's ends: with three entries, strength 7
        // reads index 2 and strength -1 reads index 0.
        return SwarmDamage[Mathf.Clamp(swarmStrength, 0, SwarmDamage.Length - 1)];
    }

    /// <summary>
    /// Upgrade and unlock time in seconds for a price: proportional to it, capped at
    /// MaxUpgradeTimeInSeconds. E.g. 0.6 s per unit makes a price of 500 take 300 s.
    /// </summary>
    public int CalcTimeOnPrice(int price)
    {
        // Negative prices count as a price of 0. For example, 0.6 s per unit and a price of 2000
        // give 1200 s, which a MaxUpgradeTimeInSeconds of 900 cuts down to 900.
        int seconds = Mathf.RoundToInt(Mathf.Max(0, price) * UpgradeSecondsPerPriceUnit);
        // While the cap is 0, no price yields more than 0 seconds.
        return Mathf.Min(seconds, MaxUpgradeTimeInSeconds);
    }

    // Sets each field named by a key of the object to the key's value, read as the field's type.
    static void Fill(object target, JSONObject json)
    {
        Type type = target.GetType();
        // keys and list are parallel, so the i-th key names the i-th value; a key repeated in the
        // JSON is applied each time, and its last value stays.
        for (int i = 0; i < json.keys.Count; i++)
        {
            // Public instance fields only, matched by exact case; a field takes precedence over a
            // property of the same name.
            FieldInfo field = type.GetField(json.keys[i], BindingFlags.Public | BindingFlags.Instance);
            if (field != null)
            {
                // The field's current value is passed along, so nested objects are merged rather
                // than rebuilt.
                field.SetValue(target, ReadValue(json.list[i], field.FieldType, field.GetValue(target)));
                continue;
            }
            PropertyInfo property = type.GetProperty(json.keys[i], BindingFlags.Public | BindingFlags.Instance);
            // Indexers and read-only properties are skipped here and fall through to the warning
            // below.
            if (property != null && property.CanWrite && property.GetIndexParameters().Length == 0)
            {
                object current = property.CanRead ? property.GetValue(target) : null;
                property.SetValue(target, ReadValue(json.list[i], property.PropertyType, current));
                continue;
            }
            // An unknown key only warns, and the loop goes on with the next key.
            DebugController.LogWarning("Balancing: " + type.Name + " has no member '" + json.keys[i] + "'");
        }
    }

    // The value of a JSON node as the given type. Objects are filled into the current value
    // when there is one, so a partial update keeps the members it does not name.
    static object ReadValue(JSONObject json, Type type, object current)
    {
        // A JSON null gives the type's default: 0 or false for value types, null for references.
        if (json.type == JSONObject.Type.NULL)
        {
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }
        if (type == typeof(string))
        {
            // A non-string node becomes its JSON text.
            return json.type == JSONObject.Type.STRING ? json.str : json.ToString();
        }
        if (type == typeof(bool))
        {
            // A number stands for a bool by being non-zero, so 1 reads as true and 0 as false.
            return json.type == JSONObject.Type.BOOL ? json.b : json.i != 0;
        }
        if (type.IsEnum)
        {
            return json.type == JSONObject.Type.STRING ? Enum.Parse(type, json.str) : Enum.ToObject(type, json.i);
        }
        // bool and float are primitive types too, so they must be handled before the IsPrimitive
        // branch, which reads the integer value.
        if (type == typeof(float))
        {
            return json.f;
        }
        if (type == typeof(double) || type == typeof(decimal))
        {
            return Convert.ChangeType(json.f, type);
        }
        // Every remaining primitive, such as int, uint, byte, ushort or long, comes from the
        // integer value. A number outside the target range, such as 300 for a byte, throws
        // OverflowException and stops the load part-way, keeping the fields already set and
        // skipping the event.
        if (type.IsPrimitive)
        {
            return Convert.ChangeType(json.i, type);
        }
        // A curve is built from its keyframes rather than filled member by member, so it is
        // checked before the array and object cases.
        if (type == typeof(AnimationCurve))
        {
            var keys = new Keyframe[json.Count];
            for (int i = 0; i < keys.Length; i++)
            {
                keys[i] = (Keyframe)ReadValue(json.list[i], typeof(Keyframe), null);
            }
            return new AnimationCurve(keys);
        }
        // Arrays are rebuilt to the JSON length, and each element gets a null current value, so
        // elements are never merged with those of the previous array.
        if (type.IsArray)
        {
            Type elementType = type.GetElementType();
            Array array = Array.CreateInstance(elementType, json.Count);
            for (int i = 0; i < array.Length; i++)
            {
                array.SetValue(ReadValue(json.list[i], elementType, null), i);
            }
            return array;
        }
        // Only List<T> is read as a JSON array; other generic collections fall through to the
        // object case.
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
        {
            Type elementType = type.GetGenericArguments()[0];
            var list = (IList)Activator.CreateInstance(type);
            for (int i = 0; i < json.Count; i++)
            {
                list.Add(ReadValue(json.list[i], elementType, null));
            }
            return list;
        }

        object value = current;
        // The cast comparison uses UnityEngine.Object's equality, under which a destroyed engine
        // object counts as null and is also replaced.
        if (value == null || (value is UnityEngine.Object && (UnityEngine.Object)value == null))
        {
            // ScriptableObjects come from CreateInstance; other types use their parameterless
            // constructor, private ones included, and a type without one throws.
            value = typeof(ScriptableObject).IsAssignableFrom(type)
                ? ScriptableObject.CreateInstance(type)
                : Activator.CreateInstance(type, true);
        }
        // A node that is not an object, for example a number given for a class, leaves the value
        // as it was or as freshly constructed.
        if (json.type == JSONObject.Type.OBJECT)
        {
            Fill(value, json);
        }
        return value;
    }
}
