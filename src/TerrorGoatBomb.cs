/*
 * Collects the swarms and other bombs inside the goat's impact zone and damages them when the goat
 * explodes. The zone enter and leave callbacks keep two lists of targets, filtered by layer.
 * StartExplosion hits each tracked swarm and triggers each tracked bomb, raises a static started
 * event, and on the master client adds the hit boids to the leaderboard. Two seconds later it
 * raises a finished event carrying the group id, and TerrorGoat deactivates on that event. Init
 * must run before StartExplosion, because it sets the parent goat and the damage values.
 */
using JalraRia.SwarmLogic;
using System.Collections.Generic;
using UnityEngine;

public class TerrorGoatBomb : MonoBehaviour
{
    public delegate void OnTerrorGoatBombExplosionStartedHandler(int ownerId, Vector3 explosionPosition);
    public static event OnTerrorGoatBombExplosionStartedHandler OnTerrorGoatBombExplosionStarted;

    public delegate void OnTerrorGoatBombExplosionFinishedHandler(int ownerId);
    public static event OnTerrorGoatBombExplosionFinishedHandler OnTerrorGoatBombExplosionFinished;

    [SerializeField] private BombEnterImpactZone bombEnterImpactZoneScript = null;

    private TerrorGoat terrorGoatParentScript;

    private int boidDamage;
    private int energyDamage;

    private bool isExploded;

    /// <summary>
    /// Additions are checked so that no target appears twice; Reset empties both lists.
    /// </summary>
    private List<SwarmController> otherSwarms = new List<SwarmController>();
    private List<BombImpactZone> otherBombs = new List<BombImpactZone>();

#region Collision

    public void OnColliderEnteredImpactZone(Collider otherCollider)
    {
        // Colliders on any other layer are ignored. A collider whose BombTrigger has a bomb script
        // counts as a bomb, and any other collider is looked up as a whole swarm.
        if (otherCollider.gameObject.layer != LayerMask.NameToLayer("WholeSwarm") && otherCollider.gameObject.layer != LayerMask.NameToLayer("RangeAttackTarget")) {
            return;
        }

        var otherBombScript = GetBombColliderScript(otherCollider);
        if (otherBombScript != null && otherBombScript.bombScript != null && !otherBombs.Contains(otherBombScript.bombScript)) {
            otherBombs.Add(otherBombScript.bombScript);
        } else {
            var otherSwarmScript = GetSwarmColliderScript(otherCollider);

            if (otherSwarmScript == null) {
                return;
            }

            if (!otherSwarms.Contains(otherSwarmScript.CurrentSwarmController)) {
                otherSwarms.Add(otherSwarmScript.CurrentSwarmController);
            }
        }
    }

    public void OnColliderLeftImpactZone(Collider otherCollider)
    {
        if (otherCollider.gameObject.layer != LayerMask.NameToLayer("WholeSwarm") && otherCollider.gameObject.layer != LayerMask.NameToLayer("RangeAttackTarget")) {
            return;
        }

        var otherBombScript = GetBombColliderScript(otherCollider);
        if (otherBombScript != null && otherBombScript.bombScript != null) {
            otherBombs.Remove(otherBombScript.bombScript);
        } else {
            var otherSwarmScript = GetSwarmColliderScript(otherCollider);

            if (otherSwarmScript == null) {
                return;
            }

            otherSwarms.Remove(otherSwarmScript.CurrentSwarmController);
        }
    }

#endregion

#region Public methods

    /// <summary>
    /// Reads the damage values and scales the impact zone uniformly by the bomb radius, then clears
    /// any earlier state.
    /// </summary>
    public void Init(TerrorGoat terrorGoatParent)
    {
        terrorGoatParentScript = terrorGoatParent;

        boidDamage = Balancing.Instance.HeroTerrorGoatBombBoidDamage;
        energyDamage = Balancing.Instance.HeroTerrorGoatBombEnergyDamage;

        bombEnterImpactZoneScript.transform.localScale = Vector3.one * Balancing.Instance.HeroTerrorGoatBombRadius;

        Reset();
    }

    public void StartExplosion()
    {
        // Only one explosion can happen until the next Reset, which runs through Init or OnEnable.
        if (isExploded) {
            return;
        }

        var totalHitBoids = 0;

        for (int i = 0; i < otherSwarms.Count; i++) {
            if (otherSwarms[i] == null || !(otherSwarms[i].gameObject.activeInHierarchy)) {
                continue;
            }

            // Swarms whose sub-swarm state is WholeSwarm are skipped completely and receive no
            // hit.
            if (otherSwarms[i].CurrentSubSwarmState == SwarmController.SubSwarmState.WholeSwarm) {
                continue;
            }

            // The score counts only swarms of other groups, capped at boidDamage per swarm: with
            // boidDamage 5, a swarm of 3 boids adds 3 and a swarm of 12 adds 5. Swarms of the
            // goat's own group are still passed to HitByTerrorGoatBomb.
            if (otherSwarms[i].GetGroupId() != terrorGoatParentScript.GroupId) {
                if (otherSwarms[i].BoidCount > boidDamage) {
                    totalHitBoids += boidDamage;
                } else {
                    totalHitBoids += otherSwarms[i].BoidCount;
                }
            }

            otherSwarms[i].HitByTerrorGoatBomb(terrorGoatParentScript.GroupId, boidDamage, energyDamage);
        }
        
        for (int i = 0; i < otherBombs.Count; i++) {
            if (otherBombs[i] != null) {
                otherBombs[i].TriggerBombByTerrorGoat(terrorGoatParentScript.GroupId);
            }
        }

        if (OnTerrorGoatBombExplosionStarted != null) {
            OnTerrorGoatBombExplosionStarted(terrorGoatParentScript.GroupId, transform.position);
        }

        // Score is added only on the master client and only when at least one boid of another
        // group was hit; a player group is credited through its user id, while a bot is credited
        // through its SwarmGroupAIController.
        if (PhotonNetwork.isMasterClient && totalHitBoids > 0) {
            for (int i = 0; i < SwarmsController.Instance.GetAllSwarmGroups().Count; i++) {
                SwarmGroupController swarmGroupController = SwarmsController.Instance.GetAllSwarmGroups()[i];

                if (swarmGroupController.GetGroupId() == terrorGoatParentScript.GroupId) {
                    if (swarmGroupController.IsPlayerGroup()) {
                        LeaderboardController.Instance.AddScoreToPlayer(swarmGroupController.GetGroupId(), terrorGoatParentScript.GetUserId(), totalHitBoids, 0, 0, 0, LeaderboardController.PointIncreaseSource.RangeAttack);
                    } else {
                        LeaderboardController.Instance.AddScoreToBot(swarmGroupController.GetGroupId(), swarmGroupController.GetComponent<SwarmGroupAIController>().BotPlayer, totalHitBoids, 0, 0, 0);
                    }

                    break;
                }
            }
        }

        isExploded = true;

        // The finished event fires two seconds later, and that event is what makes TerrorGoat
        // deactivate.
        Invoke("FinishExplosion", 2.0f);
    }

#endregion

#region Lifecycle methods

    /// <summary>
    /// A reused object starts with empty lists and can explode again.
    /// </summary>
    private void OnEnable()
    {
        Reset();
    }

#endregion

#region Private methods

    private void Reset()
    {
        isExploded = false;

        otherSwarms.Clear();
        otherBombs.Clear();
    }

    private void FinishExplosion()
    {
        if (OnTerrorGoatBombExplosionFinished != null) {
            OnTerrorGoatBombExplosionFinished(terrorGoatParentScript.GroupId);
        }
    }

    private BombTrigger GetBombColliderScript(Collider otherCollider)
    {
        return otherCollider.GetComponent<BombTrigger>();
    }

    private WholeSwarmCollider GetSwarmColliderScript(Collider otherCollider)
    {
        return otherCollider.GetComponent<WholeSwarmCollider>();
    }

#endregion
}
