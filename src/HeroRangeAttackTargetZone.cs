/*
 * Runs a networked hero range-attack marker. Photon instantiation data supplies the damage, size,
 * delay and effect, and the marker bounces up to its size while timed calls first play impact FX
 * and then apply damage. In the meantime, trigger callbacks collect swarm targets and bombs.
 * ApplyDamage hits the targets, detonates the bombs, raises a static event, credits kills on the
 * master client and then removes the zone. Timers count from the network send time, so every
 * client lands the hit together.
 */
using JalraRia.SwarmLogic;
using Photon;
using DG.Tweening;
using DG.Tweening.Core;
using System.Collections.Generic;
using UnityEngine;

public class HeroRangeAttackTargetZone : Photon.MonoBehaviour
{
	public delegate void OnHeroRangeAttackArrowsHitTargetAreaHandler(int attackerOwnerId, List<int> targets, Vector3 origin);

	/// <summary>
	/// Raised once per ApplyDamage with the zone owner's id, the owner ids of the non-null
	/// collected targets and the zone position.
	/// </summary>
	public static event OnHeroRangeAttackArrowsHitTargetAreaHandler OnRangeAttackArrowsHitTargetArea;

	[SerializeField]
	private float fxImpactOffset = 0.75f;

	private List<SwarmController> targets = new List<SwarmController>();

	private List<BombImpactZone> bombs = new List<BombImpactZone>();

	private float delay = 2.5f;

	private double startTime;

	private int energyDmg;

	private int damage;

	private float size;

	private Enums.EffectType effectType;

	private bool isFullUpgrade;

	private int swarmGroupID;

	private void Awake()
	{
		// The zone starts almost invisible, and the tween in OnPhotonInstantiate grows it to full
		// size.
		base.transform.localScale = Vector3.one * 0.001f;
	}

	private void OnPhotonInstantiate(PhotonMessageInfo info)
	{
		// Online, timing counts from the sender's timestamp, so late receivers shorten their
		// waits; offline, it counts from now.
		startTime = ((!PhotonNetwork.offlineMode) ? info.timestamp : PhotonNetwork.time);
		// These casts depend on the sender's array order: damage, energy damage, size, delay,
		// effect byte, full-upgrade flag and group id.
		damage = (int)base.photonView.instantiationData[0];
		energyDmg = (int)base.photonView.instantiationData[1];
		size = (float)base.photonView.instantiationData[2];
		delay = (float)base.photonView.instantiationData[3];
		effectType = (Enums.EffectType)(byte)base.photonView.instantiationData[4];
		isFullUpgrade = (bool)base.photonView.instantiationData[5];
		swarmGroupID = (int)base.photonView.instantiationData[6];
		DOTween.To(ScaleUp, 0f, 1f, delay / 2f).SetEase(Ease.OutBounce);
		// Each wait subtracts the elapsed network time. With delay 2.5 and offset 0.75, a message
		// that is 0.2s old plays the FX after 1.55s and applies damage after 2.3s.
		Invoke("CreateFx", (float)(startTime - PhotonNetwork.time) + delay - fxImpactOffset);
		Invoke("ApplyDamage", (float)(startTime - PhotonNetwork.time) + delay);
	}

	private void ScaleUp(float value)
	{
		base.transform.localScale = Vector3.one * size * value;
	}

	private void CreateFx()
	{
		GameObject fxObject = null;
		if (effectType == Enums.EffectType.LightningStrike)
		{
			// Only LightningStrike picks a pooled FX, and the full upgrade chooses the second
			// variant; other effect types show nothing.
			fxObject = ((!isFullUpgrade) ? FXPool.Instance.GetPooledObject(FXPool.PoolType.HeroFX_LightningStrike_1) : FXPool.Instance.GetPooledObject(FXPool.PoolType.HeroFX_LightningStrike_2));
		}
		if (!(fxObject == null))
		{
			fxObject.transform.position = base.transform.position;
			fxObject.SetActive(true);
		}
	}

	private void OnTriggerEnter(Collider collider)
	{
		if (collider.gameObject.layer != LayerMask.NameToLayer("WholeSwarm") && collider.gameObject.layer != LayerMask.NameToLayer("RangeAttackTarget"))
		{
			return;
		}
		// Bomb colliders are kept apart from swarm targets and return before the swarm lookup.
		BombTrigger bombTrigger = collider.GetComponent<BombTrigger>();
		if (bombTrigger != null)
		{
			bombs.Add(bombTrigger.bombScript);
			return;
		}
		WholeSwarmCollider wholeSwarmCollider = collider.GetComponent<WholeSwarmCollider>();
		if (!(wholeSwarmCollider == null) && !targets.Contains(wholeSwarmCollider.CurrentSwarmController))
		{
			targets.Add(wholeSwarmCollider.CurrentSwarmController);
		}
	}

	private void OnTriggerExit(Collider collider)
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

	private void ApplyDamage()
	{
		int killedBoids = 0;
		for (int i = 0; i < targets.Count; i++)
		{
			if (!(targets[i] == null) && targets[i].gameObject.activeInHierarchy && targets[i].CurrentSubSwarmState != SwarmController.SubSwarmState.Inactive)
			{
				// Kills count only against other groups, at most damage per swarm. With damage 10,
				// a swarm of 4 boids adds 4 and a swarm of 25 adds 10. The hit itself is sent to
				// every valid target.
				if (targets[i].GetGroupId() != swarmGroupID)
				{
					killedBoids = ((targets[i].BoidCount <= damage) ? (killedBoids + targets[i].BoidCount) : (killedBoids + damage));
				}
				targets[i].HitByRangeAttack(swarmGroupID, damage, energyDmg, SwarmController.HitByType.HeroRangeAttack);
			}
		}
		foreach (BombImpactZone bomb in bombs)
		{
			if (!(bomb == null))
			{
				bomb.TriggerBombByAttack(0.5f, swarmGroupID);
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
		if (HeroRangeAttackTargetZone.OnRangeAttackArrowsHitTargetArea != null)
		{
			HeroRangeAttackTargetZone.OnRangeAttackArrowsHitTargetArea(base.photonView.ownerId, targetOwnerIds, base.transform.position);
		}
		// Only the master client credits the kill total, to the attacking group's player or bot
		// entry.
		if (PhotonNetwork.isMasterClient && killedBoids > 0)
		{
			for (int j = 0; j < SwarmsController.Instance.GetAllSwarmGroups().Count; j++)
			{
				SwarmGroupController swarmGroupController = SwarmsController.Instance.GetAllSwarmGroups()[j];
				if (swarmGroupController.GetGroupId() == swarmGroupID)
				{
					if (swarmGroupController.IsPlayerGroup())
					{
						LeaderboardController.Instance.AddScoreToPlayer(swarmGroupController.GetGroupId(), base.photonView.owner.userId, killedBoids, 0, 0, 0, LeaderboardController.PointIncreaseSource.RangeAttack);
					}
					else
					{
						LeaderboardController.Instance.AddScoreToBot(swarmGroupController.GetGroupId(), swarmGroupController.GetComponent<SwarmGroupAIController>().BotPlayer, killedBoids, 0, 0, 0);
					}
					break;
				}
			}
		}
		DestroyTargetZone();
	}

	private void DestroyTargetZone()
	{
		// The owner removes the networked object for everyone, while other clients just hide their
		// own copy.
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
