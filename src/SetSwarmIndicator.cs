/*
 * Drives one swarm's hit-area animator: it shows the low-energy state while the swarm's group has
 * no energy. Otherwise it checks twice a second whether a known enemy faces this swarm while this
 * swarm does not face it, and switches between the focus and idle triggers. The no-energy event
 * from SwarmEnergy stops or restarts that check for this swarm's group.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SetSwarmIndicator : MonoBehaviour
{
	public delegate void OnFocusStartedHandler ();

	public static event OnFocusStartedHandler OnFocusStarted;

	[SerializeField] SwarmController currentSwarmController;
	[SerializeField] Animator currentHitAreaAnimator;

	void OnEnable ()
	{
		SwarmEnergy.OnIsNoEnergyState += HandleOnIsNoEnergyState;
		// The group or its energy may not exist yet on enable; polling then starts and waits for
		// them.
		if (currentSwarmController.ParentGroup != null && currentSwarmController.ParentGroup.CurrentSwarmEnergy != null && currentSwarmController.ParentGroup.CurrentSwarmEnergy.IsInNoEnergyState)
		{
			StopAllCoroutines ();
			currentHitAreaAnimator.SetTrigger("StartLowEnergie");

		}
		else
		{
			StartCoroutine (EvaluateFokusTask ());
		}
	}

	void OnDisable ()
	{
		SwarmEnergy.OnIsNoEnergyState -= HandleOnIsNoEnergyState;
		StopAllCoroutines ();
	}

	void HandleOnIsNoEnergyState (bool isNoEnergy, int groupID, bool isMine, bool isPlayerGroup)
	{
		if (currentSwarmController.GetGroupId () == groupID)
		{			
			if (isNoEnergy)
			{
				StopAllCoroutines ();
				currentHitAreaAnimator.SetTrigger("StartLowEnergie");
			}
			else
			{
				StartCoroutine (EvaluateFokusTask ());
			}
		}
	}

	IEnumerator EvaluateFokusTask ()
	{
		currentHitAreaAnimator.SetTrigger("StartIdle");
		// Waits one physics step at a time until both the group and its energy exist.
		while (currentSwarmController.ParentGroup == null || currentSwarmController.ParentGroup.CurrentSwarmEnergy == null) 
		{
			yield return new WaitForFixedUpdate (); // they dont have energy right away !?
		}
		while (!currentSwarmController.ParentGroup.CurrentSwarmEnergy.IsInNoEnergyState)
		{
			yield return new WaitForSeconds (0.5f);
			bool isInFocus = false;
			foreach (KeyValuePair<int, KnownEnemySwarm> swarmEnemyKP in currentSwarmController.ParentGroup.AiVision.KnownEnemySwarms)
			{
				KnownEnemySwarm swarmEnemy = swarmEnemyKP.Value;
				// Each enemy that faces this swarm within 45 degrees while this swarm does not
				// face it sets the focus trigger. The event fires once per such player enemy in
				// each half-second pass.
				if (AiVision.IsEnemyFacingMe (currentSwarmController, swarmEnemy.Swarm, 45f) && !AiVision.IsFacingEnemy (currentSwarmController, swarmEnemy.Swarm, 45f))
				{
					currentHitAreaAnimator.SetTrigger("StartFocus");
					isInFocus = true;
					if (swarmEnemy.Swarm.IsPlayerSwarm() && OnFocusStarted != null)
					{
						OnFocusStarted ();
					}
					 
				}
			}
			// Idle is set only when no enemy matched in this pass.
			if (!isInFocus)
			{
				currentHitAreaAnimator.SetTrigger("StartIdle");
			}
		}
	}
}
