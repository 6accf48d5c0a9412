/*
 * Collects swarms and bombs that enter this trigger zone, then after a delay synchronised across
 * clients damages each collected swarm outside the caster's group and sets off each collected
 * bomb. Photon instantiation data supplies damage, energy damage, size, delay and the caster's
 * group id, and arms the zone. The master client adds the boids removed to the caster's
 * leaderboard score. Two seconds after the hit the zone is removed.
 */
using JalraRia.SwarmLogic;
using System.Collections.Generic;
using UnityEngine;

public class TeleporterAttackTargetZone : Photon.MonoBehaviour {

    private double startTime;
    private int energyDmg;
    private int damage;
    private float size;
    private int swarmGroupID;

    private bool isActive;

    private float delay = 2.5f;

    private List<SwarmController> swarms = new List<SwarmController>();
    private List<BombImpactZone> bombs   = new List<BombImpactZone>();

    private void Awake() {
        transform.localScale = Vector3.one * 0.001f;
    }

    private void OnPhotonInstantiate(PhotonMessageInfo info) {
        // Online, the sender's timestamp is used so every client measures the delay from the same
        // moment.
        startTime = PhotonNetwork.offlineMode ? PhotonNetwork.time : info.timestamp;

        damage = (int) photonView.instantiationData[0];
        energyDmg = (int)photonView.instantiationData[1];
        size =    (float) photonView.instantiationData[2];
        delay =    (float) photonView.instantiationData[3];
        swarmGroupID =  (int) photonView.instantiationData[4];

        transform.localScale = Vector3.one * size;

        isActive = true;

        // Subtracting the time already elapsed keeps the hit simultaneous: with a 2.5 s delay and
        // a message arriving 0.3 s late, ApplyDamage runs after 2.2 s.
        Invoke("ApplyDamage", (float)(startTime - PhotonNetwork.time) + delay);
    }

    private void OnTriggerEnter(Collider otherCollider) {
        if(!isActive)
            return;

        if (otherCollider.gameObject.layer != LayerMask.NameToLayer("WholeSwarm")
            && otherCollider.gameObject.layer != LayerMask.NameToLayer("RangeAttackTarget") )
            return;

        var bts = otherCollider.GetComponent<BombTrigger>();

        if(bts != null) {
            bombs.Add(bts.bombScript);
            return;
        }

        var wsc = otherCollider.GetComponent<WholeSwarmCollider>();

        if (wsc == null)
            return;

        // Contains keeps a swarm that enters more than once from being hit twice.
        if(!swarms.Contains( wsc.CurrentSwarmController))
            swarms.Add(wsc.CurrentSwarmController);

    }

    
    private void ApplyDamage() {

        // Clearing the flag first stops any later trigger entries from being collected.
        isActive = false;
        int netDmg = 0;

        for(int i=0;i<swarms.Count;i++) {
            if(swarms[i] == null || !swarms[i].gameObject.activeInHierarchy)
                continue;

            if(swarms[i].CurrentSubSwarmState == SwarmController.SubSwarmState.Inactive)
                continue;

            if(swarms[i].GetGroupId() == swarmGroupID)
                continue;

            if(swarms[i].GetGroupId() != swarmGroupID) {
                // Credit is capped by the boids the swarm has: damage 10 against 4 boids adds 4,
                // against 20 adds 10.
                if(swarms[i].BoidCount > damage) {
                    netDmg += damage;
                } else {
                    netDmg += swarms[i].BoidCount;
                }
            }

            swarms[i].HitByTeleporterAttack(swarmGroupID, damage,energyDmg);
        }

        for(int i =0;i<bombs.Count;i++) {
            if(bombs[i] != null)
                bombs[i].TriggerBombByTeleporter(swarmGroupID);    
        }

        // Only the master client writes scores, so they are added once.
        if(PhotonNetwork.isMasterClient) {
            if(netDmg>0) {

                for(int i=0 ; i<SwarmsController.Instance.GetAllSwarmGroups().Count;i++) {
                    var g = SwarmsController.Instance.GetAllSwarmGroups()[i];

                    if( g.GetGroupId() == swarmGroupID) {
                        if(g.IsPlayerGroup()) {
                            LeaderboardController.Instance.AddScoreToPlayer(g.GetGroupId(),photonView.owner.userId,netDmg,0,0,0,LeaderboardController.PointIncreaseSource.RangeAttack);
                        } else {
                            LeaderboardController.Instance.AddScoreToBot(g.GetGroupId(),g.GetComponent<SwarmGroupAIController>().BotPlayer ,netDmg,0,0,0);
                        }
                        break;
                    }
                }

            }
        }

        Invoke("DestroyTargetZone",2);
    }

    private void DestroyTargetZone() {
        // Only the owner can network-destroy the object; other clients deactivate their copy.
        if(photonView.isMine)
            PhotonNetwork.Destroy(gameObject);
        else
            gameObject.SetActive(false);
    }
}
