/*
 * Acts as the central registry and referee for swarm groups in a networked match. Groups register
 * through AddGroup and RemoveGroup, and colliders report contacts to StartSwarmCollision,
 * StartTerrorGoatCollision and their Stop counterparts. Every client updates the swarms' stay-away
 * lists and raises the static collision and separation events. Only the Photon master client
 * decides fights and merges, handing each result to the winning group's SendFightSwarms or
 * FinishMergeSwarms. Other code reaches the controller through the static Instance set in Awake,
 * and OnEnable recreates the group list, so groups have to be added after the component is
 * enabled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace JalraRia.SwarmLogic
{
    public class SwarmsController : MonoBehaviour
	{
		/// <summary>
		/// Each event below keeps its handlers in a static delegate that is combined and removed by
		/// hand. Subscriptions therefore outlive any single controller, and subscribers must
		/// unsubscribe themselves. Every raising site checks the delegate for null before invoking
		/// it.
		/// </summary>
		public delegate void OnPlayerSwarmSpawnHandler();
		private static OnPlayerSwarmSpawnHandler onPlayerSwarmSpawnHandler;
		public static event OnPlayerSwarmSpawnHandler OnPlayerSwarmSpawn
		{
			add
			{
				onPlayerSwarmSpawnHandler = (OnPlayerSwarmSpawnHandler)System.Delegate.Combine(onPlayerSwarmSpawnHandler, value);
			}
			remove
			{
				onPlayerSwarmSpawnHandler = (OnPlayerSwarmSpawnHandler)System.Delegate.Remove(onPlayerSwarmSpawnHandler, value);
			}
		}

		public delegate void OnEnemyArmyCollisionHandler(SwarmController swarm1, SwarmController swarm2, Vector3 origin);
		private static OnEnemyArmyCollisionHandler onEnemyArmyCollisionHandler;
		public static event OnEnemyArmyCollisionHandler OnEnemyArmyCollision
		{
			add
			{
				onEnemyArmyCollisionHandler = (OnEnemyArmyCollisionHandler)System.Delegate.Combine(onEnemyArmyCollisionHandler, value);
			}
			remove
			{
				onEnemyArmyCollisionHandler = (OnEnemyArmyCollisionHandler)System.Delegate.Remove(onEnemyArmyCollisionHandler, value);
			}
		}

		public delegate void OnEnemyArmySeparationHandler(SwarmController swarm1, SwarmController swarm2, Vector3 origin);
		private static OnEnemyArmySeparationHandler onEnemyArmySeparationHandler;
		public static event OnEnemyArmySeparationHandler OnEnemyArmySeparation
		{
			add
			{
				onEnemyArmySeparationHandler = (OnEnemyArmySeparationHandler)System.Delegate.Combine(onEnemyArmySeparationHandler, value);
			}
			remove
			{
				onEnemyArmySeparationHandler = (OnEnemyArmySeparationHandler)System.Delegate.Remove(onEnemyArmySeparationHandler, value);
			}
		}

		/// <summary>
		/// StartSwarmCollision raises this with a delay of 1 when the local player's swarm beats a
		/// swarm whose final strength was negative.
		/// </summary>
		public delegate void OnPlayerSwarmHitCriticalHandler(float delay = 1);
		private static OnPlayerSwarmHitCriticalHandler onPlayerSwarmHitCriticalHandler;
		public static event OnPlayerSwarmHitCriticalHandler OnPlayerSwarmHitCritical
		{
			add
			{
				onPlayerSwarmHitCriticalHandler = (OnPlayerSwarmHitCriticalHandler)System.Delegate.Combine(onPlayerSwarmHitCriticalHandler, value);
			}
			remove
			{
				onPlayerSwarmHitCriticalHandler = (OnPlayerSwarmHitCriticalHandler)System.Delegate.Remove(onPlayerSwarmHitCriticalHandler, value);
			}
		}

		public delegate void OnSwarmGroupActivationChangedHandler(int swarmGroupID, bool isActive);
		private static OnSwarmGroupActivationChangedHandler onSwarmGroupActivationChangedHandler;
		public static event OnSwarmGroupActivationChangedHandler OnSwarmGroupActivationChanged
		{
			add
			{
				onSwarmGroupActivationChangedHandler = (OnSwarmGroupActivationChangedHandler)System.Delegate.Combine(onSwarmGroupActivationChangedHandler, value);
			}
			remove
			{
				onSwarmGroupActivationChangedHandler = (OnSwarmGroupActivationChangedHandler)System.Delegate.Remove(onSwarmGroupActivationChangedHandler, value);
			}
		}

		[SerializeField]
		private GameObject groupPrefab;
		public static SwarmsController Instance;

		public int PlayerGroupId;

		// ID of swarm group that has won the last game/match
		public int LastWinningSwarmGroup;

		// How the winner hit the swarm it beat last (None for a won fight)
		public SwarmController.HitByType LastHitByType = SwarmController.HitByType.None;

		public bool ShowSwarmEnergyFeedback = false;
		public bool ShowFightDamageFeedback = false;
		public bool ShowBoidPickupFeedback = false;

		/// <summary>
		/// AddGroup fills this list, and OnEnable replaces its serialized contents with an empty
		/// list. Entries may be null, and several loops below skip them.
		/// </summary>
		[SerializeField]
		private List<SwarmGroupController> swarmGroups;
		/// <summary>
		/// SetPlayerGroup sets both of these together; they are null until it runs.
		/// </summary>
		private SwarmGroupController				playerSwarmGroup;
		private GameObject							playerSwarmCenter;

		/// <summary>
		/// Freezes the swarms.
		/// </summary>
		/// <param name="isFreezed">If set to <c>true</c> is freezed.</param>
		public void FrezzeSwarms(bool isFreezed)
		{
			// Stops or allows movement of every swarm in every registered group. Either way, the
			// boids are put into the Idle animation.
			for(int j=0; j<GetAllSwarmGroups().Count; j++)
			{
				SwarmGroupController swarmGroup = GetAllSwarmGroups()[j];
				for(int i=0; i<swarmGroup.GetSwarms().Count; i++)
				{
					SwarmController currentSwarmController = swarmGroup.GetSwarms()[i];
					currentSwarmController.CanMoveSwarm = !isFreezed;
					currentSwarmController.SetAnimationToBoids( SwarmController.SwarmAnimation.Idle, Vector3.up);
				}
			}
		}

		public void StartSwarmCollision(SwarmCollider swarmCollider1, SwarmCollider swarmCollider2)
		{
			// The contact is ignored if either collider has no swarm. Unity's bool test also
			// treats a destroyed controller as missing.
			if(!swarmCollider1.CurrentSwarmController || !swarmCollider2.CurrentSwarmController)
			{
				return;
			}

			if(swarmCollider1.CurrentSwarmController.StayAwayFromThisSwarms == null ||
				swarmCollider2.CurrentSwarmController.StayAwayFromThisSwarms == null)
			{
				return;
			}

			// Enemy swarms mark each other to keep apart. The Contains checks keep each entry
			// unique when the same pair is reported more than once.
			if(swarmCollider1.CurrentSwarmController.GetGroupId() != swarmCollider2.CurrentSwarmController.GetGroupId())
			{
				if(!swarmCollider1.CurrentSwarmController.StayAwayFromThisSwarms.Contains(swarmCollider2.CurrentSwarmController))
				{
					swarmCollider1.CurrentSwarmController.StayAwayFromThisSwarms.Add(swarmCollider2.CurrentSwarmController);
				}

				if(!swarmCollider2.CurrentSwarmController.StayAwayFromThisSwarms.Contains(swarmCollider1.CurrentSwarmController))
				{
					swarmCollider2.CurrentSwarmController.StayAwayFromThisSwarms.Add(swarmCollider1.CurrentSwarmController);
				}
			}

			if(!swarmCollider1.CurrentSwarmController.ParentGroup || !swarmCollider2.CurrentSwarmController.ParentGroup)
			{
				return;
			}

			// Only the ordering where the first swarm's group id is lower than or equal to the
			// second's is resolved, so a pair reported in both orders is fought once. The
			// stay-away lists above are still updated by either ordering.
			if(swarmCollider1.CurrentSwarmController.ParentGroup.GetGroupId() > swarmCollider2.CurrentSwarmController.ParentGroup.GetGroupId())
			{
				return;
			}

			// The colliders and swarms are re-read from the SwarmCollision, and every later step
			// uses these values.
			SwarmCollision currentSwarmCollision = new SwarmCollision(swarmCollider1, swarmCollider2);
			SwarmCollision corectedSwarmCollision = currentSwarmCollision;

			swarmCollider1 = corectedSwarmCollision.SwarmCollider1;
			swarmCollider2 = corectedSwarmCollision.SwarmCollider2;

			SwarmController firstSwarmController = corectedSwarmCollision.SwarmCollider1.CurrentSwarmController;
			SwarmController secondSwarmController = corectedSwarmCollision.SwarmCollider2.CurrentSwarmController;

			// Swarms of the same group never fight. This also stops equal group ids that the check
			// above let through.
			if(firstSwarmController.GetGroupId() == secondSwarmController.GetGroupId())
			{
				return;
			}

			// No fight with an invincible swarm; only a protective shield with damage hits back.
			if(firstSwarmController.CurrentSubSwarmState==SwarmController.SubSwarmState.Invincible || secondSwarmController.CurrentSubSwarmState==SwarmController.SubSwarmState.Invincible)
			{
				// Counts a defended hit for the mission system only when the first swarm is the
				// local player's own and its group's active hero effect is the protective shield.
				if(firstSwarmController.IsPlayerSwarm() && PhotonNetwork.player.Equals(firstSwarmController.photonView.owner)&& firstSwarmController.ParentGroup.CurrentActiveHeroEffectType == Enums.EffectType.ProtectiveShield)
				{
					MissionController.Instance.CheckMission(MissionType.Battle, MissionTarget.DefendWithBjornHeroSkill, 1);
				}
					
				// A shielded invincible swarm with positive skill damage strikes back: its group
				// sends a fight with it as attacker, the flag set to true and the skill damage.
				// The two blocks are independent, so both sides can strike back in one contact.
				if(firstSwarmController.CurrentSubSwarmState==SwarmController.SubSwarmState.Invincible && firstSwarmController.ParentGroup.HeroSkillData!=null
				   && firstSwarmController.IsInvincibleWithProtectiveShield && firstSwarmController.ParentGroup.HeroSkillData.SkillType==ActiveSkills.ActiveSkillType.ProtectiveShield
				   && firstSwarmController.ParentGroup.HeroSkillData.Damage>0)
				{
					firstSwarmController.ParentGroup.SendFightSwarms(firstSwarmController.GetSwarmId(), secondSwarmController.GetSwarmId(), true,firstSwarmController.ParentGroup.HeroSkillData.Damage);
				}

				if(secondSwarmController.CurrentSubSwarmState==SwarmController.SubSwarmState.Invincible && secondSwarmController.ParentGroup.HeroSkillData!=null
				   && secondSwarmController.IsInvincibleWithProtectiveShield && secondSwarmController.ParentGroup.HeroSkillData.SkillType==ActiveSkills.ActiveSkillType.ProtectiveShield
				   && secondSwarmController.ParentGroup.HeroSkillData.Damage>0)
				{
					secondSwarmController.ParentGroup.SendFightSwarms(secondSwarmController.GetSwarmId(), firstSwarmController.GetSwarmId(), true,secondSwarmController.ParentGroup.HeroSkillData.Damage);
				}

				return;
			}

			// The collision event fires on every client before the master check, so local effects
			// can react even though only the master decides the outcome.
			Vector3 origin = GetArmyCollisionCenter(firstSwarmController, secondSwarmController);
			if(onEnemyArmyCollisionHandler != null)
			{
				onEnemyArmyCollisionHandler(firstSwarmController, secondSwarmController, origin);
			}

			if(!PhotonNetwork.isMasterClient)
			{
				return;
			}

			// Strength starts from the current boid count and is then overridden. A Defending
			// collider gives -1, and PowerStar gives 10000, overriding Defending because it is
			// applied later. A golden goat gives -1000.
			int boidsCount1 = firstSwarmController.GetCurrentBoidCount();
			int boidsCount2 = secondSwarmController.GetCurrentBoidCount();

			int swarmStrength1 = firstSwarmController.GetSwarmStrength(boidsCount1);
			int swarmStrength2 = secondSwarmController.GetSwarmStrength(boidsCount2);

			if(swarmCollider1.CurrentColliderType == SwarmCollider.ColliderType.Defending)
			{
				swarmStrength1 = -1;
			}

			if(swarmCollider2.CurrentColliderType == SwarmCollider.ColliderType.Defending)
			{
				swarmStrength2 = -1;
			}

			if(swarmCollider1.CurrentSwarmController.CurrentSubSwarmState == SwarmController.SubSwarmState.PowerStar)
			{
				swarmStrength1 = 10000;
			}

			if(swarmCollider2.CurrentSwarmController.CurrentSubSwarmState == SwarmController.SubSwarmState.PowerStar)
			{
				swarmStrength2 = 10000;
			}

			bool isSwarmStunned = false;

			// A defending swarm flags the fight as stunned when its raw strength exceeds the
			// other's raw strength; this compares raw values, not the overrides. For example, raw
			// 4 defending against raw 2 becomes -1 against 2, so the second swarm wins and the
			// fight is sent stunned.
			if(swarmStrength1 == -1 && firstSwarmController.GetSwarmStrength(boidsCount1) > secondSwarmController.GetSwarmStrength(boidsCount2))
			{
				isSwarmStunned = true;
			}

			if(swarmStrength2 == -1 && secondSwarmController.GetSwarmStrength(boidsCount2) > firstSwarmController.GetSwarmStrength(boidsCount1))
			{
				isSwarmStunned = true;
			}

			// A golden goat always ends at -1000 and marks the fight stunned, whatever was set
			// above.
			if(swarmCollider1.CurrentSwarmController.IsGoldenGoat)
			{
				swarmStrength1 = -1000;
				isSwarmStunned = true;
			}

			if(swarmCollider2.CurrentSwarmController.IsGoldenGoat)
			{
				swarmStrength2 = -1000;
				isSwarmStunned = true;
			}

			bool isWinningCollider;
			if(swarmStrength1 > swarmStrength2)
			{
				isWinningCollider = true;
			}
			else if (swarmStrength1 < swarmStrength2)
			{
				isWinningCollider = false;
			}
			else
			{
				// On equal strengths, two defending swarms (-1 each) do not fight, and neither
				// does a pair at -2. Otherwise attack minus the opponent's defense breaks the tie,
				// then the larger boid count. If boid counts are also equal, the second swarm
				// wins.
				if(swarmStrength1 == -1 && swarmStrength2 == -1)
				{
					return;
				}

				if(swarmStrength1 == -2 && swarmStrength2 == -2)
				{
					return;
				}

				// For example, Attack 5/Defense 2 against Attack 4/Defense 1 gives 5-1=4 against
				// 4-2=2, so the first swarm wins.
				float realAttackSS1 = firstSwarmController.SwarmUpgrades.Attack - secondSwarmController.SwarmUpgrades.Defense;
				float realAttackSS2 = secondSwarmController.SwarmUpgrades.Attack - firstSwarmController.SwarmUpgrades.Defense;

				if(realAttackSS1 > realAttackSS2)
				{
					isWinningCollider = true;
				}
				else if(realAttackSS1<realAttackSS2)
				{
					isWinningCollider = false;
				}
				else
				{
					if(boidsCount1 > boidsCount2)
					{
						isWinningCollider = true;
					}
					else
					{
						isWinningCollider = false;
					}
				}
			}

			// A shielded loser absorbs the hit: it plays the fight and loses one shield, and no
			// boids are transferred.
			if(isWinningCollider)
			{
				if(secondSwarmController.ShieldCount > 0)
				{
					secondSwarmController.StartFight(true);
					secondSwarmController.RemoveShield();
				}
				else
				{
					TransferBoidsFromSwarmToSwarm(swarmCollider1, swarmCollider2, isSwarmStunned);
				}
			}
			else
			{
				if(firstSwarmController.ShieldCount > 0)
				{
					firstSwarmController.StartFight(true);
					firstSwarmController.RemoveShield();
				}
				else
				{
					TransferBoidsFromSwarmToSwarm(swarmCollider2, swarmCollider1, isSwarmStunned);
				}
			}

			// Signals a critical hit only when the first swarm won against a negative-strength
			// opponent (defending or golden goat) and is the local player's own swarm.
			if(swarmStrength2 < 0)
			{
				if(isWinningCollider && firstSwarmController.IsPlayerSwarm() && firstSwarmController.IsMine())
				{
					if(onPlayerSwarmHitCriticalHandler != null)
					{
						onPlayerSwarmHitCriticalHandler(1f);
					}
				}
			}
		}

		public void StartTerrorGoatCollision(TerrorGoatCollider terrorGoatCollider, WholeSwarmCollider swarmCollider, float damage = 0f)
		{					
			if(swarmCollider.CurrentSwarmController == null)
			{
				return;
			}

			if(terrorGoatCollider.CurrentTerrorGoat == null)
			{
				return;
			}

			// Invincible swarms ignore the goat completely, so they are not added to its stay-away
			// list either.
			if(swarmCollider.CurrentSwarmController.CurrentSubSwarmState==SwarmController.SubSwarmState.Invincible)
			{
				return;
			}

			// The goat is added without a duplicate check, and StopTerrorGoatCollision removes one
			// entry per call.
			swarmCollider.CurrentSwarmController.StayAwayFromThisTerrorGoats.Add(terrorGoatCollider.CurrentTerrorGoat);

			//This code extends for the situation where the boid doesn't have a player referenced to it(abandoned boid)
			SwarmGroupController firstSwarmController = GetGroupByID(swarmCollider.CurrentSwarmController.ParentGroup.GetGroupId());
			if(firstSwarmController!=null)
			{
				// The goat's group is looked up by its GroupId and is null if that group is not
				// registered. The swarm's group sends the hit with the contact point from
				// GetCollisionCenter.
				SwarmGroupController secondSwarmController = GetGroupByID(terrorGoatCollider.CurrentTerrorGoat.GroupId);
				Vector3 origin = GetCollisionCenter(terrorGoatCollider.CurrentTerrorGoat, swarmCollider.CurrentSwarmController);

				firstSwarmController.SendHitByTerrorGoat(secondSwarmController, origin, swarmCollider.CurrentSwarmController.GetSwarmId(),damage);
			}
		}

		/// <summary>
		/// Removes the swarm from stay-away lists, but returns after the first list that held it,
		/// so at most one swarm's list changes per call.
		/// </summary>
		public void RemoveDestroyedSwarmFromStayAwayList(SwarmController swarmToRemove)
		{
			for (int i = 0; i < swarmGroups.Count; i++)
			{
				if(swarmGroups[i]==null)
				{
					continue;
				}

				List<SwarmController> swarmsToSearch = swarmGroups[i].GetSwarms();
				for (int j = 0; j < swarmsToSearch.Count; j++)
				{
					SwarmController currentSwarmController = swarmsToSearch[j];
					if(currentSwarmController == null)
					{
						continue;
					}

					if (currentSwarmController.StayAwayFromThisSwarms.Contains(swarmToRemove))
					{
						currentSwarmController.StayAwayFromThisSwarms.Remove(swarmToRemove);
						return;
					}
				}
			}
		}

		/// <summary>
		/// Gets the army collision center.
		/// </summary>
		/// <returns>The army collision center.</returns>
		/// <param name="swarm1">Swarm1.</param>
		/// <param name="swarm2">Swarm2.</param>
		public static Vector3 GetArmyCollisionCenter(SwarmController swarm1, SwarmController swarm2)
		{
			// Returns a point on the line from swarm1 toward swarm2, one swarm radius from swarm1,
			// with the radius looked up by swarm1's strength in Balancing. For example, positions
			// (0,0,0) and (10,0,0) with radius 3 give (3,0,0). Coincident positions normalize to
			// zero and return swarm1's position.
			if(swarm1 == null || swarm2 == null)
			{
				return Vector3.zero;	
			}

			Vector3 origin = swarm1.GetSwarmPosition() + (swarm2.GetSwarmPosition() - swarm1.GetSwarmPosition()).normalized * Balancing.Instance.SwarmRadius[swarm1.GetSwarmStrength()];
			return origin;
		}

		public static Vector3 GetCollisionCenter(TerrorGoat terrorGoat, SwarmController swarmController)
		{
			if(terrorGoat == null || swarmController == null)
			{
				return Vector3.zero;	
			}

			// Uses the same construction, measured from the swarm toward the terror goat with the
			// swarm's own radius.
			Vector3 origin = swarmController.GetSwarmPosition() + (terrorGoat.GetPosition() - swarmController.GetSwarmPosition()).normalized * Balancing.Instance.SwarmRadius[swarmController.GetSwarmStrength()];
			return origin;
		}

		public void FinishMerge(SwarmController swarmController1, SwarmController swarmController2)
		{
			// Only the master completes merges, and each pair only once: the call whose first
			// swarm has the lower id goes on. Both swarms must share a group and be Idle.
			if(!PhotonNetwork.isMasterClient)
			{
				return;
			}

			if(swarmController1.GetSwarmId() > swarmController2.GetSwarmId())
			{
				return;
			}

			if(swarmController1.GetGroupId() != swarmController2.GetGroupId())
			{
				return;
			}

			if(swarmController1.CurrentSwarmState != SwarmController.SwarmState.Idle
				|| swarmController2.CurrentSwarmState != SwarmController.SwarmState.Idle)
			{
				return;
			}

			SwarmGroupController swarmGroup = GetGroupByID(swarmController1.GetGroupId());
			if(swarmGroup != null)
			{
				// The swarm carrying a hero is passed first. If swarmController1 has no hero,
				// swarmController2 goes first.
				if(swarmController1.HasHero)
				{
					swarmGroup.FinishMergeSwarms(swarmController1, swarmController2);
				}
				else
				{
					swarmGroup.FinishMergeSwarms(swarmController2, swarmController1);
				}
			}
		}

		/// <summary>
		/// Sends the fight through the winner's group with the winner id first and the loser id
		/// second. Nothing is sent if that group is not registered.
		/// </summary>
		private void TransferBoidsFromSwarmToSwarm(SwarmCollider swarmWinningCollider, SwarmCollider swarmLosingCollider, bool isSwarmStunned)
		{
			SwarmController currentSwarmController = swarmWinningCollider.CurrentSwarmController;
			SwarmGroupController firstSwarmController = GetGroupByID(currentSwarmController.ParentGroup.GetGroupId());
			if(firstSwarmController != null)
			{
				SwarmController secondSwarmController = swarmLosingCollider.CurrentSwarmController;
				firstSwarmController.SendFightSwarms(currentSwarmController.GetSwarmId(), secondSwarmController.GetSwarmId(), isSwarmStunned);
			}
		}

		public void StopSwarmCollision(SwarmCollider swarmCollider1, SwarmCollider swarmCollider2)
		{
			SwarmController firstSwarmController = swarmCollider1.CurrentSwarmController;
			SwarmController secondSwarmController = swarmCollider2.CurrentSwarmController;

			// The swarms stay in each other's stay-away lists for five seconds after separating,
			// while the separation event fires at once.
			StartCoroutine(RemoveStayAwayFromThisSwarm(firstSwarmController, secondSwarmController));

			Vector3 origin = GetArmyCollisionCenter(firstSwarmController, secondSwarmController);
			if(onEnemyArmySeparationHandler != null)
			{
				onEnemyArmySeparationHandler(firstSwarmController, secondSwarmController, origin);
			}
		}

		public void StopTerrorGoatCollision(TerrorGoatCollider terrorGoatCollider, SwarmCollider swarmCollider)
		{
			if(swarmCollider.CurrentSwarmController == null)
			{
				return;
			}

			if(terrorGoatCollider.CurrentTerrorGoat == null)
			{
				return;
			}

			swarmCollider.CurrentSwarmController.StayAwayFromThisTerrorGoats.Remove(terrorGoatCollider.CurrentTerrorGoat);
		}

		private IEnumerator RemoveStayAwayFromThisSwarm(SwarmController swarmController1, SwarmController swarmController2)
		{
			// Either swarm may be destroyed during the wait, so both are rechecked before the
			// mutual entries are removed.
			yield return new WaitForSeconds(5f);

			if(swarmController1 == null || swarmController2 == null)
			{
				yield break;
			}

			if(swarmController1.StayAwayFromThisSwarms == null ||
				swarmController2.StayAwayFromThisSwarms == null)
			{
				yield break;
			}

			swarmController1.StayAwayFromThisSwarms.Remove(swarmController2);
			swarmController2.StayAwayFromThisSwarms.Remove(swarmController1);
		}

		/// <summary>
		/// Stores the group and its GameObject for the player-swarm queries. It raises the spawn
		/// event only if the group's Photon owner is the local player.
		/// </summary>
		public void SetPlayerGroup(SwarmGroupController groupController)
		{
			playerSwarmGroup = groupController;
			playerSwarmCenter = groupController.gameObject;

			if(onPlayerSwarmSpawnHandler != null)
			{
				if(groupController.photonView.ownerId == PhotonNetwork.player.ID)
				{
					onPlayerSwarmSpawnHandler();
				}
			}
		}

		/// <summary>
		/// Does a linear search over the registered groups, skipping null entries, and returns the
		/// first match or null.
		/// </summary>
		public SwarmGroupController GetSwarmGroupByID(int groupID)
		{
			for (int i = 0; i < swarmGroups.Count; i++)
			{
				if(swarmGroups[i]==null)
				{
					continue;
				}
					
				if(swarmGroups[i].GetGroupId() == groupID)
				{
					return swarmGroups[i];
				}
			}
			return null;
		}

		public List<SwarmGroupController> GetAllSwarmGroups()
		{
			return swarmGroups;
		}

		/// <summary>
		/// The activation event reports the group id with true on add and false on remove.
		/// RemoveGroup reports even when the group was not in the list.
		/// </summary>
		public void AddGroup(SwarmGroupController swarmGroupController)
		{
			swarmGroups.Add(swarmGroupController);

			if(onSwarmGroupActivationChangedHandler != null)
			{
				onSwarmGroupActivationChangedHandler(swarmGroupController.GetGroupId(), true);
			}
		}

		public void RemoveGroup(SwarmGroupController swarmGroupController)
		{
			swarmGroups.Remove(swarmGroupController);

			if(onSwarmGroupActivationChangedHandler != null)
			{
				onSwarmGroupActivationChangedHandler(swarmGroupController.GetGroupId(), false);
			}
		}

		/// <summary>
		/// Gets the center position of the player's swarm.
		/// </summary>
		/// <returns></returns>
		public Vector3 GetPlayerSwarmCenterPosition()
		{
			// Returns Vector3.zero until SetPlayerGroup has run.
			if(playerSwarmCenter == null)
			{
				return Vector3.zero;
			}
			return playerSwarmGroup.GetGroupCenter();
		}

		/// <summary>
		/// Gets the number of swarms in the player's group
		/// </summary>
		/// <returns></returns>
		public int GetPlayerSwarmCount()
		{
			return playerSwarmGroup.GetSwarmCount();
		}

		/// <summary>
		/// Gets the total boid count of all swarms in the player's group
		/// </summary>
		/// <returns></returns>
		public int GetPlayerSwarmDimension()
		{
			// Sums the current boid counts of the player's swarms, skipping null ones, and returns
			// 0 when there is no player group.
			int maximumBoids = 0;
			if(playerSwarmGroup == null)
			{
				return 0;
			}

			foreach (SwarmController player in playerSwarmGroup.GetSwarms())
			{
				if(player != null)
				{
					maximumBoids += player.GetCurrentBoidCount();
				}
			}
			return maximumBoids;
		}

		/// <summary>
		/// Gets the biggest offset of a swarm
		/// </summary>
		/// <returns></returns>
		public float GetBiggestSwarmOffset()
		{
			// Returns the greatest distance from the group center to any of the player's swarm
			// transforms, or 0 for an empty group.
			float maximumOffset = 0;
			int maximumBoids = 0;
			Vector3 center = playerSwarmGroup.GetGroupCenter();
			foreach (SwarmController player in playerSwarmGroup.GetSwarms())
			{
				maximumOffset = Mathf.Max(Vector3.Distance(center,player.transform.position),maximumOffset);
				maximumBoids = Mathf.Max(player.GetCurrentBoidCount(),maximumBoids);
			}
			return maximumOffset;
		}

		/// <summary>
		/// Gets the swarm controller with the specified swarm id.
		/// </summary>
		/// <returns>The swarm controller, or null if none is found.</returns>
		/// <param name="swarmId">Swarm id.</param>
		public SwarmController GetSwarmControllerOfSwarmId(int swarmId)
		{
			// Returns the first swarm with a matching id. Groups are searched in list order, so a
			// shared id resolves to the earlier group.
			foreach (SwarmGroupController swarmGroup in swarmGroups)
			{
				if(swarmGroup == null)
				{
					continue;
				}

				List<SwarmController> swarmControllers = swarmGroup.GetSwarms();
				if(swarmControllers.Count==0)
				{
					continue;
				}

				foreach (SwarmController swarmController in swarmControllers)
				{
					if(swarmController.GetSwarmId() == swarmId)
					{
						return swarmController;
					}
				}
			}
			return null;
		}

		private void Awake()
		{
			// The most recent Awake replaces the static reference.
			Instance = this;
		}

		void OnEnable()
		{
			// The list is recreated on every enable, which drops groups added before a disable.
			// The subscriptions pair one-to-one with the removals in OnDisable.
			swarmGroups = new List<SwarmGroupController>();
			GUIController.OnGamePanelOpenClose += HandleOnGamePanelOpenClose;
			GameController.OnPrepareCancelGame += HandleOnPrepareCancelGame;
			LiveMission.LiveMissionController.OnLiveMissionStarted += HandleOnLiveMissionStarted;
			LiveMission.LiveMissionController.OnLiveMissionFinished += HandleOnLiveMissionFinished;
		}

		void OnDisable()
		{
			GUIController.OnGamePanelOpenClose -= HandleOnGamePanelOpenClose;
			GameController.OnPrepareCancelGame -= HandleOnPrepareCancelGame;
			LiveMission.LiveMissionController.OnLiveMissionStarted -= HandleOnLiveMissionStarted;
			LiveMission.LiveMissionController.OnLiveMissionFinished -= HandleOnLiveMissionFinished;
		}

		void HandleOnGamePanelOpenClose (bool isAnyGamePanelOpen)
		{
			foreach (SwarmGroupController swarmGroupController in swarmGroups)
			{
				if(swarmGroupController != null)
				{
					swarmGroupController.ShowHideSwarmUI(isAnyGamePanelOpen);
				}
			}
		}

		/// <summary>
		/// Cancelling game preparation freezes every swarm.
		/// </summary>
		void HandleOnPrepareCancelGame ()
		{
			FrezzeSwarms(true);
		}

		/// <summary>
		/// A mission start passes its type to each group's active skills, and the finish handler
		/// resets them with LiveMissionType.None.
		/// </summary>
		void HandleOnLiveMissionStarted (LiveMission.LiveMissionData liveMissionData)
		{
			UpdateActiveSkills(liveMissionData.LiveMissionType);
		}

		void HandleOnLiveMissionFinished (string winner, int winnerId)
		{
			UpdateActiveSkills(LiveMission.LiveMissionType.None);
		}

		void UpdateActiveSkills(LiveMission.LiveMissionType liveMissionType)
		{
			for (int i = 0; i < swarmGroups.Count; i++)
			{
				SwarmGroupController swarmGroupController = swarmGroups[i];
				if(swarmGroupController == null)
				{
					continue;
				}
				swarmGroupController.UpdateActiveSkills(liveMissionType);
			}
		}

		private SwarmGroupController GetGroupByID(int groupID)
		{
			// Returns the first registered group with the id, or null.
			foreach (SwarmGroupController group in swarmGroups)
			{
				if(group.GetGroupId()==groupID)
				{
					return group;
				}
			}
			return null;
		}
	}
}
