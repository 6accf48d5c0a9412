/*
 * Runs a networked area attack zone. It spawns nearly invisible, then takes damage, size, delay
 * and owning group from the Photon instantiation data and collects the swarms and bombs that enter
 * its trigger. At the scheduled moment it hits enemy swarms, triggers the collected bombs, credits
 * score on the master client, and removes itself two seconds later.
 */
using UnityEngine;
using System.Collections.Generic;

namespace JalraRia.SwarmLogic
{
public class TeleporterAttackTargetZone : Photon.MonoBehaviour
{
	private double startTime;
	private List<SwarmController> swarms = new List<SwarmController>();
	private List<BombImpactZone> bombs = new List<BombImpactZone>();

	private float delay = 2.5f;

	private int damage;
	private float size;
	private int swarmGroupID;
	private bool isActive;

	void Awake()
	{
		transform.localScale = Vector3.one * 0.001f;
	}

	void OnPhotonInstantiate(PhotonMessageInfo info)
	{
		// ApplyDamage is timed from the network start time so all clients fire together: created
		// 0.3 s ago with a delay of 2.5, it runs in 2.2 s. The data order is damage, size, delay,
		// group id.
		startTime = PhotonNetwork.offlineMode ? PhotonNetwork.time : info.timestamp;
		damage = (int)photonView.instantiationData[0];
		size = (float)photonView.instantiationData[1];
		delay = (float)photonView.instantiationData[2];
		swarmGroupID = (int)photonView.instantiationData[3];

		transform.localScale = Vector3.one * size;
		isActive = true;

		this.Invoke("ApplyDamage", (float) (startTime - PhotonNetwork.time) + delay); 
	}
	void OnTriggerEnter(Collider otherCollider)
	{
		if(!isActive){
			return;
		}

		// Only the WholeSwarm and RangeAttackTarget layers count. Bombs are kept separately, and
		// each swarm is listed once.
		if(otherCollider.gameObject.layer != LayerMask.NameToLayer("WholeSwarm") && otherCollider.gameObject.layer != LayerMask.NameToLayer("RangeAttackTarget")){
			return;
		}

		BombTrigger bomb = otherCollider.GetComponent<BombTrigger>();
		if(bomb != null){
			bombs.Add(bomb.bombScript);
			return;
		}

		WholeSwarmCollider wholeSwarmCollider = otherCollider.GetComponent<WholeSwarmCollider>();
		if(wholeSwarmCollider == null){
			return;
		}

		if(!swarms.Contains(wholeSwarmCollider.CurrentSwarmController)){
			swarms.Add(wholeSwarmCollider.CurrentSwarmController);
		}
	}

	private void ApplyDamage(){
		isActive = false;
		int addedScore = 0;
		// Skips missing or inactive swarms, swarms in the Normal sub-state and the zone's own
		// group.
		for (int i = 0; i < swarms.Count; i++) {
			if(swarms[i] == null || !swarms[i].gameObject.activeInHierarchy){
				continue;
			}

			if(swarms[i].CurrentSubSwarmState == SwarmController.SubSwarmState.Normal){
				continue;
			}

			if(swarms[i].GetGroupId() == swarmGroupID){
				continue;
			}

			if(swarms[i].GetGroupId() != swarmGroupID){
				// Score adds the damage capped at each swarm's boid count: damage 5 on swarms of 3
				// and 8 boids adds 3+5=8.
				if(swarms[i].BoidCount > damage){
					addedScore += damage;
				}else{
					addedScore += swarms[i].BoidCount;
				}
			}

			swarms[i].HitByTeleporterAttack(swarmGroupID, damage);
		}

		for (int i = 0; i < bombs.Count; i++) {
			if(bombs[i]!=null){
				bombs[i].TriggerBombByTeleporter(swarmGroupID);
			}
		}

		// Only the master credits the score, either to the owning player or to the group's bot.
		if(addedScore > 0 && PhotonNetwork.isMasterClient) {
			for (int i=0; i<SwarmsController.Instance.GetAllSwarmGroups().Count;i++)
			{
				SwarmGroupController fromGroup = SwarmsController.Instance.GetAllSwarmGroups()[i];
				if(fromGroup.GetGroupId() == swarmGroupID)
				{
					if(fromGroup.IsPlayerGroup())
					{
						LeaderboardController.Instance.AddScoreToPlayer(fromGroup.GetGroupId(),photonView.owner.UserId, addedScore, 0, 0, 0, LeaderboardController.PointIncreaseSource.RangeAttack);
					}
					else
					{ 
						LeaderboardController.Instance.AddScoreToBot(fromGroup.GetGroupId(), fromGroup.GetComponent<SwarmGroupAIController>().BotPlayer, addedScore, 0, 0, 0, LeaderboardController.PointIncreaseSource.Mercenary);
					}
					break;			
				}
			}
		}

		this.Invoke("DestroyTargetZone", 2f);
	}

	/// <summary>
	/// The owning client destroys the zone over the network, and other clients only deactivate
	/// their copy.
	/// </summary>
	private void DestroyTargetZone(){
		if(photonView.isMine){
			PhotonNetwork.Destroy(gameObject);
		}else{
			gameObject.SetActive(false);
		}
	}
}
}
