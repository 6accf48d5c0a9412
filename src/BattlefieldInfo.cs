/*
 * Scene-wide registry of rune stones, mercenary camps and power-ups that AI swarms query for the
 * nearest target they may take, plus NavMesh helper queries. Awake publishes the static Instance,
 * and Start fills an empty rune stone or camp list by tag lookup and subscribes to live mission
 * events. The three GetClosest methods share one linear scan by squared distance and skip anything
 * IsConquerObjectOccupied reports as taken. When a live mission starts or finishes, camp
 * indicators are toggled, and a camp race start also resets every camp.
 */
using System.Collections.Generic;
using JalraRia;
using JalraRia.ConquerObject;
using JalraRia.LiveMission;
using JalraRia.SwarmLogic;
using UnityEngine;
using UnityEngine.AI;

public class BattlefieldInfo : MonoBehaviour
{
    #region Inspector Attributes

    [SerializeField]
    private List<RuneStone> runeStones = new List<RuneStone>();
    [SerializeField]
    private List<MercenaryCamp> mercenaryCamps = new List<MercenaryCamp>();
    [SerializeField]
    private List<PowerUp> powerUps = new List<PowerUp>();

    #endregion

    #region Instance Attributes

    /// <summary>
    /// Assigned in Awake with no duplicate check, so a later BattlefieldInfo replaces an earlier
    /// one.
    /// </summary>
    public static BattlefieldInfo Instance;

    #endregion

    #region GameObject Callbacks

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        // The list fallback and the event subscription happen here in Start; the subscriptions are
        // removed again in OnDisable.
        CheckAssignments();
    }

    #endregion

    #region Public

    /// <summary>
    /// Returns the nearest rune stone that is not occupied for the given group, or null when the
    /// list is empty, every stone is occupied, or the group is flagged IsGoldenGoat. Squared
    /// distances keep the same order as real distances without a square root, e.g. distances 3 and
    /// 4 compare as 9 and 16.
    /// </summary>
    public RuneStone GetClosestRuneStone(Vector3 requesterPosition, SwarmGroupController mySwarmGroupController = null)
    {
        if (mySwarmGroupController != null && mySwarmGroupController.IsGoldenGoat)
            return null;

        // Starting at infinity lets the first unoccupied stone always win the first comparison.
        float closestDistance = Mathf.Infinity;
        RuneStone closestRuneStone = null;

        for (int i = 0; i < runeStones.Count; ++i)
        {
            // With no group passed, a stone in the Conquering state counts as occupied.
            if (IsConquerObjectOccupied(runeStones[i], mySwarmGroupController))
                continue;

            Vector3 difference = runeStones[i].transform.position - requesterPosition;
            float distanceSquared = difference.sqrMagnitude;
            // Strict less-than keeps the earlier list entry when two stones tie.
            if (distanceSquared < closestDistance)
            {
                closestDistance = distanceSquared;
                closestRuneStone = runeStones[i];
            }
        }

        return closestRuneStone;
    }

    /// <summary>
    /// Builds a new list of each camp's Photon view ID in list order; with no camps it is empty.
    /// </summary>
    public List<int> GetMercenaryCampPhotonViewIDs()
    {
        List<int> mercenaryCampPhotonViewIDs = new List<int>();

        for (int i = 0; i < mercenaryCamps.Count; ++i)
        {
            mercenaryCampPhotonViewIDs.Add(mercenaryCamps[i].photonView.viewID);
        }

        return mercenaryCampPhotonViewIDs;
    }

    /// <summary>
    /// Same scan and null rules as GetClosestRuneStone, applied to mercenary camps.
    /// </summary>
    public MercenaryCamp GetClosestMercenaryCamp(Vector3 requesterPosition, SwarmGroupController mySwarmGroupController = null)
    {
        if (mySwarmGroupController != null && mySwarmGroupController.IsGoldenGoat)
            return null;

        float closestDistance = Mathf.Infinity;
        MercenaryCamp closestMercenaryCamp = null;

        for (int i = 0; i < mercenaryCamps.Count; ++i)
        {
            if (IsConquerObjectOccupied(mercenaryCamps[i], mySwarmGroupController))
                continue;

            float distanceSquared = (mercenaryCamps[i].transform.position - requesterPosition).sqrMagnitude;
            if (distanceSquared < closestDistance)
            {
                closestDistance = distanceSquared;
                closestMercenaryCamp = mercenaryCamps[i];
            }
        }

        return closestMercenaryCamp;
    }

    /// <summary>
    /// Unlike the other two lookups, the group parameter has no default value.
    /// </summary>
    public PowerUp GetClosestPowerUp(Vector3 requesterPosition, SwarmGroupController mySwarmGroupController)
    {
        if (mySwarmGroupController != null && mySwarmGroupController.IsGoldenGoat)
            return null;

        float closestDistance = Mathf.Infinity;
        PowerUp closestPowerUp = null;

        for (int i = 0; i < powerUps.Count; ++i)
        {
            if (IsConquerObjectOccupied(powerUps[i], mySwarmGroupController))
                continue;
            // Cooldown power-ups are skipped even when IsConquerObjectOccupied lets them pass,
            // which it does for under 10 seconds left with no dangerous swarm, so a power-up with
            // 4 seconds of cooldown is never returned.
            if (powerUps[i].ConquerState == ConquerState.CoolDown)
                continue;

            float distanceSquared = (powerUps[i].transform.position - requesterPosition).sqrMagnitude;
            if (distanceSquared < closestDistance)
            {
                closestDistance = distanceSquared;
                closestPowerUp = powerUps[i];
            }
        }

        return closestPowerUp;
    }

    /// <summary>
    /// Decides whether AI should treat a target as taken: null counts as occupied, while Open and
    /// any state not listed count as free.
    /// </summary>
    public bool IsConquerObjectOccupied(ConquerObject conquerObject, SwarmGroupController mySwarmGroupController = null)
    {
        if (conquerObject == null)
            return true;

        switch (conquerObject.ConquerState)
        {
            case ConquerState.Open:
                return false;
            // While the object is being conquered, one owned by the requesting group stays free;
            // for any other group it is occupied only when the biggest swarm in its zone is judged
            // dangerous to that group.
            case ConquerState.Conquering:
                if (mySwarmGroupController == null)
                    return true;
                else if (conquerObject.GetCurrentOwnerId() == mySwarmGroupController.GetGroupId())
                    return false;
                else
                    return mySwarmGroupController.AiVision.IsEnemySwarmDangerous(conquerObject.GetBiggestSwarmInZone(), true);
            // Ten or more seconds of cooldown always blocks. Below that, it blocks only when a
            // group is given and the biggest swarm is dangerous, e.g. 12 s left means occupied,
            // and 4 s left with no group means free.
            case ConquerState.CoolDown:
                if (conquerObject.GetTimeLeftInCooldown() >= 10.0f)
                    return true;

                return mySwarmGroupController != null && mySwarmGroupController.AiVision.IsEnemySwarmDangerous(conquerObject.GetBiggestSwarmInZone(), true);
            default:
                return false;
        }
    }

    /// <summary>
    /// Toggles only the first camp whose view ID matches; an unknown ID changes nothing.
    /// </summary>
    public void SetMercenaryCampIndicatorActivity(int photonViewID, bool setToActive)
    {
        for (int i = 0; i < mercenaryCamps.Count; ++i)
        {
            if (mercenaryCamps[i].photonView.viewID == photonViewID)
            {
                mercenaryCamps[i].SetIndicatorActivity(setToActive);
                break;
            }
        }
    }

    #endregion

    #region Private

    /// <summary>
    /// The tag lookup runs only for a list that is empty, so camps and stones assigned in the
    /// inspector take precedence; power-ups have no fallback and only produce a warning.
    /// </summary>
    private void CheckAssignments()
    {
        if (runeStones.Count == 0)
        {
            DebugController.LogWarning("RuneStones are not assigned to variable 'Rune Stones' of BattleFieldInfo!");

            var runeStoneGameObjects = GameObject.FindGameObjectsWithTag("RuneStone");
            foreach (var runeStoneGameObject in runeStoneGameObjects)
            {
                // Looks at the tagged object itself first, then at its children.
                var runeStone = runeStoneGameObject.GetComponent<RuneStone>() ?? runeStoneGameObject.GetComponentInChildren<RuneStone>();
                if (runeStone != null)
                {
                    runeStones.Add(runeStone);
                }
            }

            if (runeStones.Count == 0)
            {
                DebugController.LogWarning("Unable to find RuneStone-GameObjects in Scene, Ai will not know them, assign them to BattleFieldInfo or tag them as 'RuneStone'!");
            }
        }

        if (mercenaryCamps.Count == 0)
        {
            DebugController.LogWarning("MercenaryCamps are not assigned to variable 'Mercenary Camps' of BattleFieldInfo!");

            var mercenaryCampGameObjects = GameObject.FindGameObjectsWithTag("MercenaryCamp");
            foreach (var mercenaryCampGameObject in mercenaryCampGameObjects)
            {
                var mercenaryCamp = mercenaryCampGameObject.GetComponent<MercenaryCamp>() ?? mercenaryCampGameObject.GetComponentInChildren<MercenaryCamp>();
                if (mercenaryCamp != null)
                {
                    mercenaryCamps.Add(mercenaryCamp);
                }
            }

            if (mercenaryCamps.Count == 0)
            {
                DebugController.LogWarning("Unable to find MercenaryCamp-GameObjects in Scene, Ai will not know them, assign them to BattleFieldInfo or tag them as 'MercenaryCamp'!");
            }
        }

        if (powerUps.Count == 0)
        {
            DebugController.LogWarning("PowerUps are not assigned to variable 'Power Ups' of BattleFieldInfo, assign them manually, or the Ai will not know them!");
        }

        LiveMissionController.OnLiveMissionStarted += HandleOnLiveMissionStarted;
        LiveMissionController.OnLiveMissionFinished += HandleOnLiveMissionFinished;
    }

    private void OnDisable()
    {
        LiveMissionController.OnLiveMissionStarted -= HandleOnLiveMissionStarted;
        LiveMissionController.OnLiveMissionFinished -= HandleOnLiveMissionFinished;
    }

    /// <summary>
    /// Each camp indicator is shown during a camp race and hidden for any other mission type.
    /// </summary>
    private void HandleOnLiveMissionStarted(LiveMissionData liveMissionData)
    {
        bool camRaceStarted = liveMissionData.LiveMissionType == LiveMissionType.CampRace;

        for (int i = 0; i < mercenaryCamps.Count; ++i)
        {
            // Each call looks up the camp again by its view ID, so every camp's first match in the
            // list is the one toggled.
            SetMercenaryCampIndicatorActivity(mercenaryCamps[i].photonView.viewID, camRaceStarted);
        }

        // reset all mercenary camps
        if (camRaceStarted)
        {
            ResetMercenaryCampCooldowns();
        }
    }

    /// <summary>
    /// Hides every camp indicator whoever won; neither argument is read.
    /// </summary>
    private void HandleOnLiveMissionFinished(string winner, int winnerId)
    {
        for (int i = 0; i < mercenaryCamps.Count; ++i)
        {
            SetMercenaryCampIndicatorActivity(mercenaryCamps[i].photonView.viewID, false);
        }
    }

    /// <summary>
    /// Calls Reset on each camp in list order.
    /// </summary>
    private void ResetMercenaryCampCooldowns()
    {
        for (int i = 0; i < mercenaryCamps.Count; ++i)
        {
            mercenaryCamps[i].Reset();
        }
    }

    #endregion

    #region NavMesh

    /// <summary>
    /// Fills the caller's path object across all NavMesh areas; complete and partial paths both
    /// return true, and only an invalid path returns false.
    /// </summary>
    public bool CalcNavMeshPathToTarget(Vector3 position, Vector3 targetPosition, ref NavMeshPath path)
    {
        NavMesh.CalculatePath(position, targetPosition, NavMesh.AllAreas, path);
        return path.status != NavMeshPathStatus.PathInvalid ? true : false;
    }

    /// <summary>
    /// Tries up to 30 random points inside a sphere of the given radius around center and snaps
    /// each one to the NavMesh within 1 unit; the first hit wins. For example, with a range of 5, a
    /// point up to 5 units away is accepted if the mesh lies within 1 unit of it. If every try
    /// fails, the method returns false and Vector3.zero.
    /// </summary>
    public bool GetRandomPointOnNavMesh(Vector3 center, float range, out Vector3 result)
    {
        for (int i = 0; i < 30; ++i)
        {
            Vector3 randomPoint = center + Random.insideUnitSphere * range;

            NavMeshHit hit;
            if (NavMesh.SamplePosition(randomPoint, out hit, 1.0f, NavMesh.AllAreas))
            {
                result = hit.position;
                return true;
            }
        }

        result = Vector3.zero;
        return false;
    }

    /// <summary>
    /// Searches up to twice the swarm radius, e.g. radius 3 gives a reach of 6, and returns
    /// Vector3.zero when no mesh is found.
    /// </summary>
    public Vector3 ClampPointToNavMesh(Vector3 point, float wholeSwarmRadius)
    {
        NavMeshHit hit;
        if (NavMesh.SamplePosition(point, out hit, wholeSwarmRadius * 2.0f, NavMesh.AllAreas))
        {
            return hit.position;
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Uses the radius itself, not doubled, so with radius 3 a point 4 units from the mesh is
    /// clamped by ClampPointToNavMesh yet is not counted as on the mesh here.
    /// </summary>
    public bool IsPointOnNavMesh(Vector3 point, float wholeSwarmRadius)
    {
        NavMeshHit hit;
        if (NavMesh.SamplePosition(point, out hit, wholeSwarmRadius, NavMesh.AllAreas))
        {
            return true;
        }

        return false;
    }
    #endregion

}
