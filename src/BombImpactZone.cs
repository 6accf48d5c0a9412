/*
 * A networked bomb collects the swarm controllers and other bombs that enter its trigger zone,
 * then detonates after its arming time or when it is triggered remotely. Photon instantiation data
 * supplies its damage, energy damage, radius, arming time and owning group, and a tween grows it
 * to that radius. ApplyDamage hits each active swarm it collected, sets off nearby bombs after one
 * second, raises OnBombExploded, credits kills on the master client, shows a pooled effect and
 * tears the bomb down two seconds later. The isExploded flag makes later calls return early until
 * OnEnable clears it.
 */
using JalraRia.SwarmLogic;
using Photon;
using DG.Tweening;
using DG.Tweening.Core;
using System.Collections.Generic;
using UnityEngine;

public class BombImpactZone : Photon.MonoBehaviour
{
	public delegate void OnBombExplodedHandler(int ownerId, Vector3 origin);

	/// <summary>
	/// Raised once per detonation with the credited group id, which may be an attacker's id if the
	/// bomb was triggered remotely, and the bomb's position.
	/// </summary>
	public static event OnBombExplodedHandler OnBombExploded;

	[SerializeField]
	private GameObject damageAreaGo;

	private GameObject explosionFx;

	[SerializeField]
	private GameObject bombSprite;

	[SerializeField]
	private float fxImpactOffset = 1f;

	private List<SwarmController> targets = new List<SwarmController>();

	private List<BombImpactZone> otherBombs = new List<BombImpactZone>();

	/// <summary>
	/// Only used to set the scale-up tween's length: 2.5 / 2 gives 1.25 seconds.
	/// </summary>
	private float detonationTime = 2.5f;

	private int energyDmg;

	private int damage;

	private float detonationRadius;

	private float armedTime;

	private bool isRemoteTriggered;

	private float spawnTime;

	/// <summary>
	/// The group credited with the hits and kills; it comes from instantiation data and is replaced
	/// by the attacker id when the bomb is triggered remotely.
	/// </summary>
	private int swarmGroupID;

	private string ownerUserId;

	private bool isExploded;

	public void OnColiderEnteredImpactZone(Collider collider)
	{
		if (collider.gameObject.layer != LayerMask.NameToLayer("WholeSwarm") && collider.gameObject.layer != LayerMask.NameToLayer("RangeAttackTarget"))
		{
			return;
		}
		BombTrigger bombTrigger = collider.GetComponent<BombTrigger>();
		// A BombTrigger from a different bomb, compared by Photon view id, is kept for chaining
		// rather than as a target, while the bomb's own trigger falls through to the swarm check.
		if (bombTrigger != null && bombTrigger.bombScript.photonView.viewID != base.photonView.viewID)
		{
			otherBombs.Add(bombTrigger.bombScript);
			return;
		}
		WholeSwarmCollider wholeSwarmCollider = collider.GetComponent<WholeSwarmCollider>();
		if (!(wholeSwarmCollider == null) && !targets.Contains(wholeSwarmCollider.CurrentSwarmController))
		{
			targets.Add(wholeSwarmCollider.CurrentSwarmController);
		}
	}

	public void OnColiderLeftImpactZone(Collider collider)
	{
		if (collider.gameObject.layer != LayerMask.NameToLayer("WholeSwarm"))
		{
			return;
		}
		WholeSwarmCollider wholeSwarmCollider = collider.GetComponent<WholeSwarmCollider>();
		if (!(wholeSwarmCollider == null))
		{
			targets.Remove(wholeSwarmCollider.CurrentSwarmController);
			// When the last swarm leaves, a pending detonation is cancelled unless the bomb was
			// triggered remotely, so remote triggers still go off.
			if (targets.Count == 0 && !isRemoteTriggered)
			{
				CancelInvoke("ApplyDamage");
			}
		}
	}

	public void TriggerBombByAttack(float delay, int attackerId)
	{
		TriggerBombByRemote(delay, attackerId);
	}

	public void TriggerBombByTeleporter(int attackerId)
	{
		TriggerBombByRemote(0f, attackerId);
	}

	public void TriggerBombByTerrorGoat(int attackerId)
	{
		TriggerBombByRemote(0f, attackerId);
	}

	/// <summary>
	/// Delay only counts once the bomb is armed; before that, detonation waits for the remaining
	/// arming time. Example: armedTime 3, spawned at t=10 and triggered at t=11 with delay 0.5, it
	/// detonates at t=13.
	/// </summary>
	public void TriggerBomb(float delay = 0f)
	{
		if (IsArmed())
		{
			if (delay > 0f)
			{
				Invoke("ApplyDamage", delay);
			}
			else
			{
				ApplyDamage();
			}
		}
		else
		{
			Invoke("ApplyDamage", GetTimeTillArmedInSeconds());
		}
	}

	private bool IsArmed()
	{
		return Time.time >= spawnTime + armedTime;
	}

	private void OnEnable()
	{
		// The bomb starts almost invisible until the ScaleUp tween grows it.
		base.transform.localScale = Vector3.one * 0.001f;
		bombSprite.SetActive(true);
		isExploded = false;
	}

	private void OnDisable()
	{
		CancelInvoke();
	}

	private float GetTimeTillArmedInSeconds()
	{
		return (!IsArmed()) ? (spawnTime + armedTime - Time.time) : 0f;
	}

	private void OnPhotonInstantiate(PhotonMessageInfo info)
	{
		// The instantiation data order is damage, energy damage, radius, arming time and group id,
		// and each cast must match the sent type.
		damage = (int)base.photonView.instantiationData[0];
		energyDmg = (int)base.photonView.instantiationData[1];
		detonationRadius = (float)base.photonView.instantiationData[2];
		armedTime = (float)base.photonView.instantiationData[3];
		swarmGroupID = (int)base.photonView.instantiationData[4];
		if (damageAreaGo != null)
		{
			damageAreaGo.transform.localScale = Vector3.one * detonationRadius;
		}
		DOTween.To(ScaleUp, 0f, 1f, detonationTime / 2f).SetEase(Ease.OutBounce);
		spawnTime = Time.time;
	}

	private void TriggerBombByRemote(float delay, int attackerId)
	{
		swarmGroupID = attackerId;
		isRemoteTriggered = true;
		TriggerBomb(delay);
	}

	private void ScaleUp(float value)
	{
		// Value goes from 0 to 1 with a bounce ease, so the scale ends at detonationRadius.
		base.transform.localScale = Vector3.one * detonationRadius * value;
	}

	private void ApplyDamage()
	{
		// Cancelling first drops any other scheduled ApplyDamage from repeated triggers.
		CancelInvoke("ApplyDamage");
		if (isExploded)
		{
			return;
		}
		int killedBoids = 0;
		for (int i = 0; i < targets.Count; i++)
		{
			if (!(targets[i] == null) && targets[i].gameObject.activeInHierarchy && targets[i].CurrentSubSwarmState != SwarmController.SubSwarmState.Inactive)
			{
				if (targets[i].GetGroupId() != swarmGroupID)
				{
					// Kills are counted only for other groups and are capped by damage per swarm:
					// 7 boids with damage 5 adds 5, and 3 boids adds 3.
					killedBoids = ((targets[i].BoidCount <= damage) ? (killedBoids + targets[i].BoidCount) : (killedBoids + damage));
				}
				targets[i].HitByRangeAttack(swarmGroupID, damage, energyDmg, (!isRemoteTriggered) ? SwarmController.HitByType.Bomb : SwarmController.HitByType.BombExplodedByRemote);
			}
		}
		foreach (BombImpactZone otherBomb in otherBombs)
		{
			if (!(otherBomb == null))
			{
				// Each chained bomb goes off one second later, or later still if it is not yet
				// armed.
				otherBomb.TriggerBomb(1f);
			}
		}
		List<int> targetOwnerIds = new List<int>();
		foreach (SwarmController target in targets)
		{
			if (!(target == null))
			{
				targetOwnerIds.Add(target.photonView.ownerId);
			}
		}
		if (BombImpactZone.OnBombExploded != null)
		{
			BombImpactZone.OnBombExploded(swarmGroupID, base.transform.position);
		}
		// Score is awarded only on the master client, so it is added once.
		if (PhotonNetwork.isMasterClient && killedBoids > 0)
		{
			for (int j = 0; j < SwarmsController.Instance.GetAllSwarmGroups().Count; j++)
			{
				SwarmGroupController swarmGroupController = SwarmsController.Instance.GetAllSwarmGroups()[j];
				if (swarmGroupController.GetGroupId() == swarmGroupID)
				{
					if (swarmGroupController.IsPlayerGroup())
					{
						LeaderboardController.Instance.AddScoreToPlayer(swarmGroupController.GetGroupId(), swarmGroupController.photonView.owner.userId, killedBoids, 0, 0, 0, LeaderboardController.PointIncreaseSource.RangeAttack);
					}
					else
					{
						LeaderboardController.Instance.AddScoreToBot(swarmGroupController.GetGroupId(), swarmGroupController.GetComponent<SwarmGroupAIController>().BotPlayer, killedBoids, 0, 0, 0);
					}
					break;
				}
			}
		}
		explosionFx = FXPool.Instance.GetPooledObject(FXPool.PoolType.BombFx);
		if (explosionFx != null)
		{
			explosionFx.transform.SetParent(damageAreaGo.transform);
			explosionFx.transform.position = base.transform.position;
			explosionFx.transform.localScale = Vector3.one;
			explosionFx.SetActive(true);
		}
		isExploded = true;
		// Because isExploded is already set, chain triggers that arrive during these two seconds
		// return early.
		Invoke("DestroyBombPowerUp", 2f);
		bombSprite.SetActive(false);
	}

	private void DestroyBombPowerUp()
	{
		if (explosionFx != null)
		{
			FXPool.Instance.FreePooledObject(explosionFx);
		}
		// Only the owning client destroys the object over the network, and the others just
		// deactivate their local copy.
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
