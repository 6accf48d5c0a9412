/*
 * A networked target area for a ranged attack. When Photon instantiates it, it reads damage,
 * energy damage, size, delay, upgrade level, firing group and direction from the instantiation
 * data. It then grows from near-zero scale to its full size over half the delay. It schedules the
 * impact effects, a hit event and the damage against the network start time, so each client
 * resolves near the same moment. Until then, trigger callbacks collect the swarms and bombs that
 * overlap the area; ApplyDamage hits them, credits the firing group's score on the master client
 * and removes the zone.
 */
using JalraRia.SwarmLogic;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class RangeAttackTargetZone : Photon.MonoBehaviour
{
	double startTime;
	int energyDmg;
	int damage;
	float size;
	byte rangeAttackUpgradeState;

	Enums.Direction direction;

	public delegate void OnRangeAttackArrowsHitTargetAreaHandler(int ownerId, Vector3 origin);
	public static event OnRangeAttackArrowsHitTargetAreaHandler OnRangeAttackArrowsHitTargetArea;

	List<SwarmController> targets = new List<SwarmController> (); // The swarms inside this area.
	List<BombImpactZone> bombs = new List<BombImpactZone> (); // The bombs inside this area.

	[SerializeField] float fxImpactOffset = 1f;
	float delay = 2.5f; // Time till arrows hit the ground. Also base duration of the area-scaling-up animation.

	int firedSwarms;

	int swarmGroupID;

	void Awake ()
	{
		// Starts almost invisible so nothing shows before OnPhotonInstantiate sets the real size;
		// ScaleUp overwrites this scale.
		transform.localScale = Vector3.one * 0.001f;
	}

	// Called on every instantiation.
	void OnPhotonInstantiate (PhotonMessageInfo info)
	{
		// Using the sender's timestamp shortens the wait on clients that receive the message late:
		// startTime - PhotonNetwork.time is negative by the latency, so with delay 2.5 and 0.2 s
		// latency ApplyDamage fires after 2.3 s.
		startTime = PhotonNetwork.offlineMode ? PhotonNetwork.time : info.timestamp;
		// The sender must pack the instantiation data in this order: damage, energy damage, size,
		// delay, upgrade state, group id, direction. Each unboxing cast must match the stored type
		// exactly or it throws.
		damage = (int)photonView.instantiationData [0];
		energyDmg = (int)photonView.instantiationData [1];
		size = (float)photonView.instantiationData [2];
		delay = (float)photonView.instantiationData [3];
		rangeAttackUpgradeState = (byte)photonView.instantiationData [4];
		swarmGroupID = (int)photonView.instantiationData [5];
		direction = (Enums.Direction)(int) photonView.instantiationData [6];

		// Falls back to 1 when the swarm controller or the group is missing; otherwise the group's
		// current swarm count sets how many fireballs spawn at upgrade state 2 or higher.
		firedSwarms = 1; // at least throw 1 ark when shooting with only 1 swarm alive
		if(SwarmsController.Instance != null)
		{
			SwarmGroupController swarmGroup = SwarmsController.Instance.GetSwarmGroupByID (swarmGroupID);
			if(swarmGroup != null)
			{
				firedSwarms = swarmGroup.GetSwarmCount ();
			}
		}

		// Scale up area.
		DOTween.To (itemToAnimate => ScaleUp (itemToAnimate),
			0,
			1,
			delay / 2f)
			.SetEase (Ease.OutBounce);
		
		// Effects start fxImpactOffset seconds before impact so their animation lands with the
		// damage; ArrowsHitGround and ApplyDamage share the same target time.
		Invoke ("CreateFx", (float)(startTime - PhotonNetwork.time) + delay - fxImpactOffset);
		Invoke ("ArrowsHitGround", (float)(startTime - PhotonNetwork.time) + delay);
		// Apply damage after specific delay to make the arrows hit the ground first.
		Invoke ("ApplyDamage", (float)(startTime - PhotonNetwork.time) + delay);
	}

	void ScaleUp (float value)
	{
		// The tween drives value from 0 to 1 with a bouncing ease, so the uniform scale runs from
		// 0 to size.
		transform.localScale = Vector3.one * size * value;
	}

	void CreateFx ()
	{
		GameObject fx;

		// Upgrade state 0 or 1 uses the first-level hit effect; 2 and above use the second level
		// and also spawn fireballs.
		if(rangeAttackUpgradeState > 1)
		{
			// Show second level fx.
			fx = FXPool.Instance.GetPooledObject(FXPool.PoolType.ArrowHitFX_2);
		}
		else
		{
			fx = FXPool.Instance.GetPooledObject(FXPool.PoolType.ArrowHitFX_1);
		}

		// When the pool has nothing free, neither the hit effect nor the fireballs appear.
		if (fx == null)
		{
			return;
		}

		fx.transform.position = transform.position;
		fx.SetActive (true);

		if (rangeAttackUpgradeState >= 2)
		{
			// Create fireball-explosions.
			int fireballCount = firedSwarms;
			if (OptionController.Instance != null)
			{
				switch (OptionController.Instance.CurrentQuality)
				{
				case Enums.Quality.Medium:
					// Medium quality halves the count, rounds it up and keeps it within 1 to 4: 5
					// swarms give ceil(2.5) = 3, 10 give 4, 0 give 1. Other settings than Medium
					// and Low keep the full count.
					fireballCount = Mathf.Clamp(Mathf.CeilToInt(fireballCount / 2.0f), 1, 4);
					break;
				
				case Enums.Quality.Low:
					fireballCount = 1;
					break;
				}
			}

			StartCoroutine(CreateFireballImpacts(fireballCount));
		}
	}

	IEnumerator CreateFireballImpacts(int count)
	{
		if (FXPool.Instance == null)
		{
			yield break;
		}

		for (int i = 0; i < count; i++)
		{
			GameObject fireballDownFx = FXPool.Instance.GetPooledObject(FXPool.PoolType.FireballDown);
			if (fireballDownFx != null)
			{
				// Picks a random point within a disc of radius size around the zone and lifts it
				// 0.1 so the effect sits just above the ground.
				Vector2 impactPoint2D = Random.insideUnitCircle * size;
				Vector3 impactPoint3D = Helpers.Vector2ToVector3(impactPoint2D);
				impactPoint3D += transform.position;
				impactPoint3D.y += 0.1f;

				fireballDownFx.transform.position = impactPoint3D;

				// Up and right directions turn the effect 90 degrees about world up, down and left
				// ones 270 degrees; any other value leaves the pooled rotation unchanged.
				switch (direction)
				{
				case Enums.Direction.Up:
				case Enums.Direction.UpRight:
				case Enums.Direction.Right:
				case Enums.Direction.DownRight:
					fireballDownFx.transform.Rotate (Vector3.up, 90.0f, Space.World);
					break;

				case Enums.Direction.Down:
				case Enums.Direction.DownLeft:
				case Enums.Direction.Left:
				case Enums.Direction.UpLeft:
					fireballDownFx.transform.Rotate (Vector3.up, 270.0f, Space.World);
					break;
				}

				fireballDownFx.SetActive (true);
			}
			
			// Spacing the spawns 0.08 to 0.16 s apart makes the fireballs land one after another
			// rather than all at once.
			yield return new WaitForSeconds (Random.Range (0.08f, 0.16f));
		}
	}

	void OnTriggerEnter (Collider collider)
	{
		// bomb?
		if (collider.gameObject.layer != LayerMask.NameToLayer ("WholeSwarm") && collider.gameObject.layer != LayerMask.NameToLayer ("RangeAttackTarget"))
		{
			return;
		}

		// A collider carrying a BombTrigger is recorded as a bomb and is not also checked as a
		// swarm.
		BombTrigger bombTrigger = collider.GetComponent<BombTrigger> ();
		if (bombTrigger != null)
		{
			bombs.Add (bombTrigger.bombScript);
			return;
		}

		// swarm?
		WholeSwarmCollider swarmCollider = collider.GetComponent<WholeSwarmCollider> ();
		if (swarmCollider == null)
		{
			return;
		}

		// Each swarm is kept once, and its group is told once on entry, even if several of its
		// colliders overlap the area.
		if (!targets.Contains (swarmCollider.CurrentSwarmController))
		{
			targets.Add (swarmCollider.CurrentSwarmController);
			swarmCollider.CurrentSwarmController.ParentGroup.HandleRangeAttackZoneEntered ();
		}
	}

	void OnTriggerExit (Collider collider)
	{
		// Exit only checks the whole-swarm layer, so bombs stay in the list once they have
		// entered.
		if (collider.gameObject.layer != LayerMask.NameToLayer ("WholeSwarm"))
		{
			return;
		}

		WholeSwarmCollider swarmCollider = collider.GetComponent<WholeSwarmCollider> ();
		if (swarmCollider == null)
		{
			return;
		}

		targets.Remove (swarmCollider.CurrentSwarmController);
	}

	void ArrowsHitGround ()
	{
			if (OnRangeAttackArrowsHitTargetArea != null)
			{
				// Passes the firing group id and the area's position to the listeners.
				OnRangeAttackArrowsHitTargetArea.Invoke (swarmGroupID, transform.position);
			}
	}

	void ApplyDamage ()
	{
		// Clears any still-pending ApplyDamage call so damage is applied only once per zone.
		CancelInvoke ("ApplyDamage");

		int totalDamageDone = 0;

		// swarm targets
		for (int i = 0; i < targets.Count; i++)
		{
			if (targets[i] == null || !targets[i].gameObject.activeInHierarchy)
			{
				continue;
			}

			// Swarms in SubSwarmState.None are skipped entirely and receive no hit.
			if (targets[i].CurrentSubSwarmState == SwarmController.SubSwarmState.None)
			{
				continue;
			}

			// Only swarms of other groups count towards the score. Each adds the smaller of its
			// boid count and damage: with damage 10, a swarm of 7 boids adds 7 and one of 15 adds
			// 10. Own-group swarms still reach HitByRangeAttack below.
			if(targets[i].GetGroupId() != swarmGroupID)
			{
				// working out how much damage was done to swarm based off damage dealt on swarm
                // cannot kill more than damage cap.
                if (targets[i].BoidCount > damage)
                {
                    totalDamageDone += damage;
                }
                else
                {
                    totalDamageDone += targets[i].BoidCount;
                }
				
			}

			// During tutorial step 2 the flag ends up reflecting the last target checked.
			if(TutorialController.Instance.IsInTutorial  && TutorialController.Instance.CurrentTutorialStep == 2)
			{
				if(targets[i] != null && targets[i].GetGroupId() != swarmGroupID)
					TutorialController.Instance.HasHitHurnir = true;
				else
					TutorialController.Instance.HasHitHurnir = false;
			}
			
			targets[i].HitByRangeAttack (swarmGroupID, damage, energyDmg, SwarmController.HitByType.RangeAttack);
		}


		// bomb targets
		foreach (BombImpactZone bomb in bombs)
		{
			if(bomb != null)
			{
				// Each bomb is triggered with 0.5 and the firing group; the mission count rises by
				// one per bomb when the firing group id equals the local player's id.
				bomb.TriggerBombByAttack (0.5f, swarmGroupID);
				if (swarmGroupID == PhotonNetwork.player.ID)
				{
					//Player trigger mission check for removing bomb with arkattack.
					MissionController.Instance.CheckMission (MissionType.RangeAttack, MissionTarget.RangeAttackBombRemoval, 1);
				}
			}
		}

		List<int> targetPlayerIDS = new List<int>();
		foreach(SwarmController ownerSwarm in targets)
		{
			if(ownerSwarm != null)
			{
				targetPlayerIDS.Add(ownerSwarm.photonView.ownerId);
			}
		}

		// Score is added only on the master client and only when some damage was counted, to the
		// firing group's player or bot entry.
		if (PhotonNetwork.isMasterClient)
		{
			if (totalDamageDone > 0)
			{
				foreach (SwarmGroupController swarmGroup in SwarmsController.Instance.GetAllSwarmGroups())
				{
					if(swarmGroup.GetGroupId() == swarmGroupID)
					{
						if (swarmGroup.IsPlayerGroup())
						{
							LeaderboardController.Instance.AddScoreToPlayer (swarmGroup.GetGroupId(), photonView.owner.userId , totalDamageDone, 0, 0, 0, LeaderboardController.PointIncreaseSource.RangeAttack);
						}
						else
						{
							LeaderboardController.Instance.AddScoreToBot (swarmGroup.GetGroupId(), swarmGroup.GetComponent<SwarmGroupAIController> ().BotPlayer, totalDamageDone, 0, 0, 0);
						}
						break;
					}
				}
            }
		}
        DestroyTargetZone();
	}

    private void DestroyTargetZone()
    {
        // Only the owner may destroy the object across the network; other clients just hide their
        // own copy.
        if (photonView.isMine)
            PhotonNetwork.Destroy(gameObject);
        else
            gameObject.SetActive(false);
    }
}
