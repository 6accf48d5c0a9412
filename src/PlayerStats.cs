/*
 * Keeps the player's lifetime battle statistics up to date from game events and stores them
 * locally and in the cloud save. While enabled it listens to the swarm and leaderboard events:
 * kills and final ranks are counted directly, and walked distance is summed from the player's own
 * swarm centre positions, with calories weighted by the last reported soldier count.
 * hasLastArmyPosition is shared by the handlers: the player's own death and each game result clear
 * it, so the jump to a new spawn point is never counted as walking. LoadValues restores the totals
 * from ObscuredPrefs or from cloud JSON, and SaveValues writes them back to both.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

/// <summary>
/// The player's lifetime statistics: battles won and lost, enemy armies annihilated and own armies
/// lost, treasures conquered, gold collected, and the distance the army walked with the calories
/// its soldiers burned on the way. They count from the battle's events and persist like the other
/// controllers (ObscuredPrefs and the cloud save's JSON).
/// </summary>
public class PlayerStats : MonoBehaviour
{
    public enum StatType
    {
        BattleVictories,
        BattleDefeats,
        EnemiesAnnihilated,
        OwnArmyAnnihilated,
        TreasuresConquered,
        TotalCollectedGold,
        TotalDistanceWalked,
        BurnedCalories,
    }

    public delegate void OnBattleWonHandler();

    /// <summary>
    /// Raised when a battle ends with the player on rank 1.
    /// </summary>
    public static event OnBattleWonHandler OnBattleWon;

    /// <summary>
    /// Set in Awake, so it holds whichever instance woke last.
    /// </summary>
    public static PlayerStats Instance;

    /// <summary>
    /// Kilocalories one soldier burns per metre walked.
    /// </summary>
    public const float CaloriesPerSoldierAndMetre = 0.05f;

    /// <summary>
    /// A longer step between two reported army positions is a respawn or teleport, not walking.
    /// </summary>
    public const float MaxWalkedStep = 5f;

    public uint BattleVictories;
    public uint BattleDefeats;
    public uint EnemiesAnnihilated;
    public uint OwnArmyAnnihilated;
    public uint TreasuresConquered;
    public uint TotalCollectedGold;

    /// <summary>
    /// In metres.
    /// </summary>
    public uint TotalDistanceWalked;

    /// <summary>
    /// In kilocalories.
    /// </summary>
    public uint BurnedCalories;

    /// <summary>
    /// When false, the next centre update only records the position and adds no distance.
    /// </summary>
    private bool hasLastArmyPosition;
    private Vector3 lastArmyPosition;
    /// <summary>
    /// Updated only by size-change events of the player's own group; it stays 0 until the first one
    /// arrives.
    /// </summary>
    private int armySoldiers;
    /// <summary>
    /// Both pending values stay below 1 after every AddWalkedDistance call.
    /// </summary>
    private float walkedMetresPending;
    private float burnedCaloriesPending;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Events raised while this component is disabled are not counted.
    /// </summary>
    void OnEnable()
    {
        SwarmGroupController.OnPlayerKilled += HandleOnPlayerKilled;
        SwarmGroupController.OnSwarmCenterUpdated += HandleOnSwarmCenterUpdated;
        SwarmGroupController.OnPlayerSwarmGroupSizeChanged += HandleOnPlayerSwarmGroupSizeChanged;
        GuiLeaderboardResult.OnGameResultKnown += HandleOnGameResultKnown;
    }

    void OnDisable()
    {
        SwarmGroupController.OnPlayerKilled -= HandleOnPlayerKilled;
        SwarmGroupController.OnSwarmCenterUpdated -= HandleOnSwarmCenterUpdated;
        SwarmGroupController.OnPlayerSwarmGroupSizeChanged -= HandleOnPlayerSwarmGroupSizeChanged;
        GuiLeaderboardResult.OnGameResultKnown -= HandleOnGameResultKnown;
    }

    public uint GetScore(StatType statType)
    {
        switch (statType)
        {
            case StatType.BattleVictories: return BattleVictories;
            case StatType.BattleDefeats: return BattleDefeats;
            case StatType.EnemiesAnnihilated: return EnemiesAnnihilated;
            case StatType.OwnArmyAnnihilated: return OwnArmyAnnihilated;
            case StatType.TreasuresConquered: return TreasuresConquered;
            case StatType.TotalCollectedGold: return TotalCollectedGold;
            case StatType.TotalDistanceWalked: return TotalDistanceWalked;
            case StatType.BurnedCalories: return BurnedCalories;
            // Covers any value outside the enum.
            default: return 0;
        }
    }

    private static bool IsOwnGroup(int groupId)
    {
        // A swarm group's id is its owner's Photon player id, so this matches only the local
        // player's group.
        return groupId == PhotonNetwork.player.ID;
    }

    private void HandleOnPlayerKilled(int victimId, int killerId, bool victimWasPlayer, SwarmController.HitByType hitByType)
    {
        // The victim check comes first, so a group that destroys itself counts only as an own
        // loss.
        if (IsOwnGroup(victimId))
        {
            OwnArmyAnnihilated++;
            // Stops the distance between the death position and the respawn point from counting as
            // walked.
            hasLastArmyPosition = false;
        }
        else if (IsOwnGroup(killerId))
        {
            EnemiesAnnihilated++;
        }
    }

    private void HandleOnPlayerSwarmGroupSizeChanged(int playerId, int newAmount, Color color)
    {
        if (IsOwnGroup(playerId))
        {
            // Clamps a negative size to 0, so the calorie step can never subtract.
            armySoldiers = Mathf.Max(0, newAmount);
        }
    }

    private void HandleOnSwarmCenterUpdated(int groupId, Vector3 swarmCenterPosition)
    {
        if (!IsOwnGroup(groupId))
        {
            return;
        }

        if (hasLastArmyPosition)
        {
            // For example, a move from (0,0,0) to (3,4,0) is a step of 5 and is counted; a step of
            // 6 is skipped.
            float step = Vector3.Distance(lastArmyPosition, swarmCenterPosition);
            if (step <= MaxWalkedStep)
            {
                AddWalkedDistance(step);
            }
        }
        // Updated even after a skipped step, so walking resumes from the new place.
        lastArmyPosition = swarmCenterPosition;
        hasLastArmyPosition = true;
    }

    // Whole metres and kilocalories go to the totals; the fractions wait for the next steps.
    private void AddWalkedDistance(float metres)
    {
        walkedMetresPending += metres;
        // For example, 3 metres walked with 20 soldiers burns 3 × 20 × 0.05 = 3 kcal.
        burnedCaloriesPending += metres * armySoldiers * CaloriesPerSoldierAndMetre;

        // The cast truncates the value: 2.7 pending metres add 2 to the total and leave 0.7
        // pending.
        uint wholeMetres = (uint)walkedMetresPending;
        TotalDistanceWalked += wholeMetres;
        walkedMetresPending -= wholeMetres;

        uint wholeCalories = (uint)burnedCaloriesPending;
        BurnedCalories += wholeCalories;
        burnedCaloriesPending -= wholeCalories;
    }

    private void HandleOnGameResultKnown(int rank)
    {
        // Cleared before the cancel check, so the next game's first position is never joined to
        // this one.
        hasLastArmyPosition = false;

        if (GameController.Instance != null)
        {
            if (GameController.Instance.GameCanceled)
            {
                // A cancelled game counts neither its treasures nor a victory or defeat.
                return;
            }
            TreasuresConquered += (uint)Mathf.Max(0, GameController.Instance.ConqueredTreasures);
        }

        // Only rank 1 is a victory; every other rank counts as a defeat.
        if (rank == 1)
        {
            BattleVictories++;
            if (OnBattleWon != null)
            {
                OnBattleWon();
            }
        }
        else
        {
            BattleDefeats++;
        }
    }

    public void LoadValues(JSONObject jsonStats = null)
    {
        if (jsonStats == null)
        {
            // The casts undo WriteStat's bit-preserving int storage, so totals above int.MaxValue
            // come back intact.
            BattleVictories = (uint)ObscuredPrefs.GetInt("BattleVictories", 0);
            BattleDefeats = (uint)ObscuredPrefs.GetInt("BattleDefeats", 0);
            EnemiesAnnihilated = (uint)ObscuredPrefs.GetInt("EnemiesAnnihilated", 0);
            OwnArmyAnnihilated = (uint)ObscuredPrefs.GetInt("OwnArmyAnnihilated", 0);
            TreasuresConquered = (uint)ObscuredPrefs.GetInt("TreasuresConquered", 0);
            TotalCollectedGold = (uint)ObscuredPrefs.GetInt("TotalCollectedGold", 0);
            TotalDistanceWalked = (uint)ObscuredPrefs.GetInt("TotalDistanceWalked", 0);
            BurnedCalories = (uint)ObscuredPrefs.GetInt("BurnedCalories", 0);
        }
        else
        {
            // A missing field keeps the current value.
            BattleVictories = ReadStat(jsonStats, "BattleVictories", BattleVictories);
            BattleDefeats = ReadStat(jsonStats, "BattleDefeats", BattleDefeats);
            EnemiesAnnihilated = ReadStat(jsonStats, "EnemiesAnnihilated", EnemiesAnnihilated);
            OwnArmyAnnihilated = ReadStat(jsonStats, "OwnArmyAnnihilated", OwnArmyAnnihilated);
            TreasuresConquered = ReadStat(jsonStats, "TreasuresConquered", TreasuresConquered);
            TotalCollectedGold = ReadStat(jsonStats, "TotalCollectedGold", TotalCollectedGold);
            TotalDistanceWalked = ReadStat(jsonStats, "TotalDistanceWalked", TotalDistanceWalked);
            BurnedCalories = ReadStat(jsonStats, "BurnedCalories", BurnedCalories);
            // Copies the cloud values into ObscuredPrefs; the returned JSON is not used here.
            SaveValues();
        }
    }

    private static uint ReadStat(JSONObject json, string name, uint fallback)
    {
        long value;
        json.GetField(out value, name, fallback);
        // Clamps the long into uint range: -3 becomes 0, and 5000000000 becomes uint.MaxValue.
        return value < 0 ? 0 : value > uint.MaxValue ? uint.MaxValue : (uint)value;
    }

    /// <summary>
    /// Store the statistics in ObscuredPrefs and return them as json for the cloud save.
    /// </summary>
    public JSONObject SaveValues()
    {
        JSONObject jsonStats = new JSONObject();
        WriteStat(jsonStats, "BattleVictories", BattleVictories);
        WriteStat(jsonStats, "BattleDefeats", BattleDefeats);
        WriteStat(jsonStats, "EnemiesAnnihilated", EnemiesAnnihilated);
        WriteStat(jsonStats, "OwnArmyAnnihilated", OwnArmyAnnihilated);
        WriteStat(jsonStats, "TreasuresConquered", TreasuresConquered);
        WriteStat(jsonStats, "TotalCollectedGold", TotalCollectedGold);
        WriteStat(jsonStats, "TotalDistanceWalked", TotalDistanceWalked);
        WriteStat(jsonStats, "BurnedCalories", BurnedCalories);
        return jsonStats;
    }

    // ObscuredPrefs holds ints, so a stat is kept there by its bits and read back the same way.
    private static void WriteStat(JSONObject json, string name, uint value)
    {
        // For example, 3000000000 is stored as a negative int and read back by LoadValues as the
        // same uint.
        ObscuredPrefs.SetInt(name, unchecked((int)value));
        // Widening the value to long keeps it non-negative in the JSON, and ReadStat reads it back
        // as a long.
        json.AddField(name, (long)value);
    }
}
