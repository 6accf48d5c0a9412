/*
 * Runs a networked poison cloud. Instantiation data sets the damage, lifetime, radius, arming
 * delay and attacking group. A coroutine then damages every collected swarm once per interval
 * until the lifetime ends. A PoisonCloudEnterZone feeds in enter and exit events that add and
 * remove targets. When the loop finishes, the effect stops and the cloud is removed two seconds
 * later.
 */
using JalraRia.SwarmLogic;
using Photon;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PoisonCloudZone : Photon.MonoBehaviour
{
	[SerializeField]
	private ParticleSystem poisionCloudFx;

	/// <summary>
	/// Each swarm is held once, so re-entering does not add it twice.
	/// </summary>
	private List<SwarmController> targets = new List<SwarmController>();

	private float damageApplyInverval = 1f;

	private int energyDmg;

	private int damage;

	private float timeToActivate;

	private float spawnTime;

	private int swarmGroupID;

	private float lifeTime;

	private float radius;

	private bool isActive = true;

	public void OnColiderEnteredPoisonZone(Collider collider)
	{
		if (collider.gameObject.layer != LayerMask.NameToLayer("WholeSwarm"))
		{
			return;
		}
		WholeSwarmCollider wholeSwarmCollider = collider.GetComponent<WholeSwarmCollider>();
		if (!(wholeSwarmCollider == null) && !targets.Contains(wholeSwarmCollider.CurrentSwarmController))
		{
			targets.Add(wholeSwarmCollider.CurrentSwarmController);
		}
	}

	public void OnColiderLeftPoisonZone(Collider collider)
	{
		if (collider.gameObject.layer != LayerMask.NameToLayer("WholeSwarm"))
		{
			return;
		}
		WholeSwarmCollider wholeSwarmCollider = collider.GetComponent<WholeSwarmCollider>();
		if (!(wholeSwarmCollider == null))
		{
			targets.Remove(wholeSwarmCollider.CurrentSwarmController);
		}
	}

	private bool IsActive()
	{
		// Times are measured with local Time.time from the spawn, not with network time.
		return Time.time >= spawnTime + timeToActivate;
	}

	private bool LifeTimeEnded()
	{
		// With timeToActivate 1 and lifeTime 5, ticks fall near seconds 1, 2, 3 and 4, and the
		// check after the fourth wait ends the loop.
		return isActive && Time.time >= spawnTime + lifeTime;
	}

	private void OnEnable()
	{
		isActive = true;
	}

	private void SetFxActiveState(bool active)
	{
		if (!(poisionCloudFx == null))
		{
			if (!active)
			{
				poisionCloudFx.Stop();
			}
			else
			{
				poisionCloudFx.Play();
			}
		}
	}

	private void OnDisable()
	{
		isActive = false;
		StopCoroutine("ApplyDamage");
	}

	private void OnPhotonInstantiate(PhotonMessageInfo info)
	{
		damage = (int)base.photonView.instantiationData[0];
		energyDmg = (int)base.photonView.instantiationData[1];
		lifeTime = (float)base.photonView.instantiationData[2];
		radius = (float)base.photonView.instantiationData[3];
		timeToActivate = (float)base.photonView.instantiationData[4];
		swarmGroupID = (int)base.photonView.instantiationData[5];
		// The radius is applied as a uniform scale of the transform.
		base.transform.localScale = Vector3.one * radius;
		spawnTime = Time.time;
		StartCoroutine(ApplyDamage());
	}

	private IEnumerator ApplyDamage()
	{
		while (!LifeTimeEnded())
		{
			if (!IsActive())
			{
				// Before arming, the check repeats every frame without dealing damage.
				yield return null;
				continue;
			}
			int scoreAmount = 0;
			for (int i = 0; i < targets.Count; i++)
			{
				if (!(targets[i] == null) && targets[i].gameObject.activeInHierarchy && targets[i].CurrentSubSwarmState != SwarmController.SubSwarmState.Inactive)
				{
					if (targets[i].GetGroupId() != swarmGroupID)
					{
						// Score counts only other groups, capped at damage per swarm per tick,
						// while own-group swarms still receive the hit call.
						scoreAmount = ((targets[i].BoidCount <= damage) ? (scoreAmount + targets[i].BoidCount) : (scoreAmount + damage));
					}
					targets[i].HitByRangeAttack(swarmGroupID, damage, energyDmg, SwarmController.HitByType.PoisonCloud);
				}
			}
			List<int> targetIds = new List<int>();
			foreach (SwarmController target in targets)
			{
				if (!(target == null))
				{
					targetIds.Add(target.photonView.ownerId);
				}
			}
			// Only the master client adds this tick's score to the attacking group's player or
			// bot.
			if (PhotonNetwork.isMasterClient && scoreAmount > 0)
			{
				for (int j = 0; j < SwarmsController.Instance.GetAllSwarmGroups().Count; j++)
				{
					SwarmGroupController swarmGroup = SwarmsController.Instance.GetAllSwarmGroups()[j];
					if (swarmGroup.GetGroupId() == swarmGroupID)
					{
						if (swarmGroup.IsPlayerGroup())
						{
							LeaderboardController.Instance.AddScoreToPlayer(swarmGroup.GetGroupId(), base.photonView.owner.userId, scoreAmount, 0, 0, 0, LeaderboardController.PointIncreaseSource.RangeAttack);
						}
						else
						{
							LeaderboardController.Instance.AddScoreToBot(swarmGroup.GetGroupId(), swarmGroup.GetComponent<SwarmGroupAIController>().BotPlayer, scoreAmount, 0, 0, 0);
						}
						break;
					}
				}
			}
			yield return new WaitForSeconds(damageApplyInverval);
		}
		// The particles stop now, and the object stays for two more seconds before removal.
		SetFxActiveState(false);
		Invoke("DisablePoisonCloud", 2f);
	}

	private void DisablePoisonCloud()
	{
		// The owner destroys the networked object, while other clients deactivate their own copy.
		if (base.photonView.isMine)
		{
			PhotonNetwork.Destroy(base.gameObject);
		}
		else
		{
			base.gameObject.SetActive(false);
		}
	}
}
