using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using JalraRia.Environment;
using JalraRia.SwarmLogic;
using UnityEngine;

/// <summary>
/// The eyes of a swarm group, on every group (the player's too): at each scan it collects the enemy
/// swarms within sight of the group's live swarms. For a bot it also holds what its behaviour tree
/// decides with: the difficulty, the cooldowns of the AI's actions and the strategy state, and it
/// switches the tree on and off.
/// </summary>
public class AiVision : MonoBehaviour
{
    public enum AiAction
    {
        Split,
    }

    // The same hero skills as HasHeroSkill.AiHeroSkill, for the tree's shared variables.
    public enum AiHeroSkill
    {
        InstantRangeAttack,
        Shield,
        Charge,
    }

    public enum AiVisionStatus
    {
        InsideVision,
        OutsideVision,
    }

    #region Inspector Attributes

    // Distances from the edge of an own swarm to the edge of an enemy swarm.
    [SerializeField]
    private float visibilityRange = 30f;
    [SerializeField]
    private float alertDistance = 15f;
    [SerializeField]
    private float dangerDistance = 7f;

    [SerializeField]
    private float scanInterval = 0.25f;

    // The strongest own swarm must be stronger than this before the AI splits its army.
    [SerializeField]
    private float splitArmyThreshold = 2f;
    [SerializeField]
    private bool onlySplitArmyIfBiggestAround = true;

    // How much BalanceAiDifficulty moves the bot's Smartness (kept between 0 and 1).
    [SerializeField]
    private float smartnessBalanceStep = 0.1f;

    #endregion

    #region Instance Attributes

    public BehaviorTree MainAiBehaviorTree;

    public BotDifficulty BotDifficulty;

    public AiStates AiState = AiStates.Idle;

    private SwarmGroupController swarmGroupController;
    private Dictionary<int, KnownEnemySwarm> knownEnemySwarms = new Dictionary<int, KnownEnemySwarm>();
    private readonly Dictionary<AiAction, float> actionReadyTimes = new Dictionary<AiAction, float>();
    private float nextScanTime;

    #endregion

    #region Properties

    /// <summary>
    /// The enemy swarms seen at the last scan, by swarm id. A new dictionary is made at each scan.
    /// </summary>
    public Dictionary<int, KnownEnemySwarm> KnownEnemySwarms
    {
        get { return knownEnemySwarms; }
    }

    /// <summary>
    /// InsideVision while the last scan saw an enemy. A group with no live swarm is not scanned, so
    /// it keeps what it saw last.
    /// </summary>
    public AiVisionStatus Status { get; private set; }

    public bool IsAiEnabled { get; private set; }

    #endregion

    #region GameObject Callbacks

    private void Awake()
    {
        Status = AiVisionStatus.OutsideVision;
    }

    private void Update()
    {
        if (Time.time < nextScanTime)
            return;

        nextScanTime = Time.time + scanInterval;
        Scan();
    }

    #endregion

    #region Public

    public void EnableAi()
    {
        SetAiEnabled(true);
    }

    public void DisableAi()
    {
        SetAiEnabled(false);
    }

    public float GetVisibilityRange()
    {
        return visibilityRange;
    }

    public float GetAlertDistance()
    {
        return alertDistance;
    }

    public float GetSplitArmyThreshold()
    {
        return splitArmyThreshold;
    }

    public bool OnlySplitArmyIfBiggestAround()
    {
        return onlySplitArmyIfBiggestAround;
    }

    /// <summary>
    /// The action can be taken again once the given seconds have passed from now.
    /// </summary>
    public void SetAiActionCooldown(AiAction action, float cooldownInSeconds)
    {
        actionReadyTimes[action] = Time.time + cooldownInSeconds;
    }

    /// <summary>
    /// The time (Time.time) from which the action is ready; 0 for an action never cooled down.
    /// </summary>
    public float GetReadyTimeOfAiSkill(AiAction action)
    {
        float readyTime;
        return actionReadyTimes.TryGetValue(action, out readyTime) ? readyTime : 0f;
    }

    public float GetNextPossibleAiSplitTime()
    {
        return GetReadyTimeOfAiSkill(AiAction.Split);
    }

    /// <summary>
    /// An enemy swarm is dangerous when it is stronger than the group's strongest swarm, or as
    /// strong when equalStrengthIsDangerous is set. No swarm is no danger.
    /// </summary>
    public bool IsEnemySwarmDangerous(SwarmController enemySwarm, bool equalStrengthIsDangerous)
    {
        if (enemySwarm == null || GetGroup() == null)
            return false;

        float enemyStrength = enemySwarm.GetSwarmStrength();
        float ownStrength = GetGroup().GetStrongestSwarmStrength();
        return enemyStrength > ownStrength || (equalStrengthIsDangerous && enemyStrength == ownStrength);
    }

    /// <summary>
    /// The known enemies within the given ring that are dangerous (ties count as dangerous),
    /// nearest first.
    /// </summary>
    public List<KnownEnemySwarm> GetDangerousEnemiesWithinRange(AiVisualDistance range)
    {
        float maxDistance = GetDistance(range);
        List<KnownEnemySwarm> dangerousEnemies = new List<KnownEnemySwarm>();
        foreach (KnownEnemySwarm enemy in knownEnemySwarms.Values)
        {
            if (enemy.Distance <= maxDistance && IsEnemySwarmDangerous(enemy.Swarm, true))
                dangerousEnemies.Add(enemy);
        }
        dangerousEnemies.Sort((a, b) => a.Distance.CompareTo(b.Distance));
        return dangerousEnemies;
    }

    /// <summary>
    /// The strongest known enemy, the nearer one of equal strength; null when none is known.
    /// </summary>
    public KnownEnemySwarm GetBiggestKnownEnemySwarm()
    {
        KnownEnemySwarm biggest = null;
        foreach (KnownEnemySwarm enemy in knownEnemySwarms.Values)
        {
            if (biggest == null)
            {
                biggest = enemy;
                continue;
            }

            int strength = enemy.Swarm.GetSwarmStrength();
            int biggestStrength = biggest.Swarm.GetSwarmStrength();
            if (strength > biggestStrength || (strength == biggestStrength && enemy.Distance < biggest.Distance))
                biggest = enemy;
        }
        return biggest;
    }

    /// <summary>
    /// Called by the director when the players lead (increase) or trail the bots: the bot's
    /// Smartness goes one step up or down, between 0 and 1. Its difficulty is its own copy.
    /// </summary>
    public void BalanceAiDifficulty(bool increase)
    {
        if (BotDifficulty == null || BotDifficulty.SkillSet == null)
            return;

        float step = increase ? smartnessBalanceStep : -smartnessBalanceStep;
        BotDifficulty.SkillSet.Smartness = Mathf.Clamp01(BotDifficulty.SkillSet.Smartness + step);
    }

    /// <summary>
    /// A swarm of the group was pushed off an obstacle: the running tree hears it as the event
    /// "OnObstacleCollision" with the obstacle.
    /// </summary>
    public void OnObstacleCollision(SwarmController swarmController, Obstacle obstacle)
    {
        if (IsAiEnabled && MainAiBehaviorTree != null)
        {
            MainAiBehaviorTree.SendEvent<object>("OnObstacleCollision", obstacle);
        }
    }

    /// <summary>
    /// True when the enemy swarm moves towards this swarm: the angle between its direction and the
    /// way to this swarm is at most maxAngle degrees. A standing swarm faces nothing.
    /// </summary>
    public static bool IsEnemyFacingMe(SwarmController me, SwarmController enemy, float maxAngle)
    {
        return IsFacingEnemy(enemy, me, maxAngle);
    }

    /// <summary>
    /// True when the enemy swarm moves towards any live swarm of the group.
    /// </summary>
    public static bool IsEnemyFacingMe(SwarmGroupController myGroup, SwarmController enemy, float maxAngle)
    {
        if (myGroup == null)
            return false;

        List<SwarmController> swarms = myGroup.GetSwarms();
        for (int i = 0; i < swarms.Count; i++)
        {
            if (swarms[i] != null && swarms[i].IsAlive() && IsEnemyFacingMe(swarms[i], enemy, maxAngle))
                return true;
        }
        return false;
    }

    /// <summary>
    /// True when this swarm moves towards the enemy swarm within maxAngle degrees (on the ground
    /// plane). A standing swarm faces nothing.
    /// </summary>
    public static bool IsFacingEnemy(SwarmController me, SwarmController enemy, float maxAngle)
    {
        if (me == null || enemy == null)
            return false;

        Vector3 direction = me.GetSwarmDirection();
        direction.y = 0f;
        Vector3 toEnemy = enemy.GetSwarmPosition() - me.GetSwarmPosition();
        toEnemy.y = 0f;
        if (direction.sqrMagnitude < 1E-06f || toEnemy.sqrMagnitude < 1E-06f)
            return false;

        return Vector3.Angle(direction, toEnemy) <= maxAngle;
    }

    #endregion

    #region Private

    private void SetAiEnabled(bool isEnabled)
    {
        IsAiEnabled = isEnabled;
        if (MainAiBehaviorTree != null)
        {
            MainAiBehaviorTree.enabled = isEnabled;
        }
    }

    private SwarmGroupController GetGroup()
    {
        if (swarmGroupController == null)
        {
            swarmGroupController = GetComponentInParent<SwarmGroupController>();
        }
        return swarmGroupController;
    }

    private float GetDistance(AiVisualDistance range)
    {
        switch (range)
        {
            case AiVisualDistance.Danger:
                return dangerDistance;
            case AiVisualDistance.Alert:
                return alertDistance;
            default:
                return visibilityRange;
        }
    }

    /// <summary>
    /// Each live enemy swarm not hidden in trees whose edge is within sight of the edge of a live
    /// own swarm becomes known, with the smallest such edge distance.
    /// </summary>
    private void Scan()
    {
        SwarmGroupController myGroup = GetGroup();
        if (myGroup == null || SwarmsController.Instance == null)
            return;

        List<SwarmController> ownSwarms = new List<SwarmController>();
        foreach (SwarmController swarm in myGroup.GetSwarms())
        {
            if (swarm != null && swarm.IsAlive())
                ownSwarms.Add(swarm);
        }

        if (ownSwarms.Count == 0)
            return;

        Dictionary<int, KnownEnemySwarm> seen = new Dictionary<int, KnownEnemySwarm>();
        foreach (SwarmGroupController group in SwarmsController.Instance.GetAllSwarmGroups())
        {
            if (group == null || group == myGroup || group.GetGroupId() == myGroup.GetGroupId())
                continue;

            List<SwarmController> enemySwarms = group.GetSwarms();
            for (int i = 0; i < enemySwarms.Count; i++)
            {
                SwarmController enemy = enemySwarms[i];
                if (enemy == null || !enemy.IsAlive() || enemy.IsHiddenInTrees)
                    continue;

                float distance = float.PositiveInfinity;
                for (int j = 0; j < ownSwarms.Count; j++)
                {
                    Vector3 difference = enemy.GetSwarmPosition() - ownSwarms[j].GetSwarmPosition();
                    difference.y = 0f;
                    float edgeDistance = Mathf.Max(0f, difference.magnitude - ownSwarms[j].GetRadius() - enemy.GetRadius());
                    if (edgeDistance <= visibilityRange && edgeDistance < distance)
                        distance = edgeDistance;
                }

                if (!float.IsPositiveInfinity(distance))
                {
                    int id = enemy.GetSwarmId();
                    seen[id] = new KnownEnemySwarm() { Id = id, Swarm = enemy, Distance = distance };
                }
            }
        }

        knownEnemySwarms = seen;
        Status = seen.Count > 0 ? AiVisionStatus.InsideVision : AiVisionStatus.OutsideVision;
    }

    #endregion
}
