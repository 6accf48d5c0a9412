/*
 * Drives an animator and a localized label that show a swarm's state, such as low energy or being
 * hidden. It binds to the SwarmController found among its parents. When none is found it stays
 * unbound, and the group-based handlers then accept only events flagged as mine and as the player
 * group. SetFeedback and ResetFeedback track which feedback is shown, and while a trigger is
 * active a feedback with a lower enum value may displace a higher one. Register subscribes to the
 * no-energy and show/hide events, and OnDestroy removes them.
 */
using UnityEngine;
using UnityEngine.UI;

public class IngameGameFeedback : MonoBehaviour {


	[SerializeField]
	private Animator animatorFeedback;

	[SerializeField]
	private Text TextFeedback;

	/// <summary>
	/// Holds the feedback last triggered; Idle means nothing is shown, and ResetFeedback acts only
	/// when asked to clear this exact value.
	/// </summary>
	[SerializeField]
	private Enums.UIIngameFeedback lastIngameFeedback = Enums.UIIngameFeedback.Idle;

	private SwarmController currentSwarmController;

	/// <summary>
	/// Set by every trigger sent and cleared only when ResetFeedback returns to idle; while set,
	/// SetFeedback lets only a lower-valued feedback replace the current one.
	/// </summary>
	private bool isAnyTriggerActive;

	void Awake()
	{	
		currentSwarmController = GetComponentInParent<SwarmController> ();
		lastIngameFeedback = Enums.UIIngameFeedback.Idle;

		// An unbound instance registers at once; a bound one registers only when RegisterSwarm or
		// HandleOnSwarmCreated calls Register.
		if (currentSwarmController == null) 
		{
			Register ();
		}
	}

	public void RegisterSwarm(SwarmController swarmController)
	{
		currentSwarmController = swarmController;
		Register ();
	}

	private void HandleOnSwarmCreated(SwarmController swarmController, UnitValues unitvalues) 
	{
		if (swarmController == currentSwarmController) 
		{
			Register ();
		}
	}

	private void Register()
	{
		SwarmEnergy.OnIsNoEnergyState += HandleOnIsNoEnergyState;
		SwarmController.OnShowHideSwarm += HandleOnShowHideSwarm;

		// Clears the shown state so the first request after registering is not blocked by an
		// earlier trigger.
		lastIngameFeedback = Enums.UIIngameFeedback.Idle;
		isAnyTriggerActive = false;
	}

	void OnDestroy()
	{
		SwarmEnergy.OnIsNoEnergyState -= HandleOnIsNoEnergyState;
		SwarmController.OnShowHideSwarm -= HandleOnShowHideSwarm;
	}

	void HandleOnShowHideSwarm (SwarmController swarm, bool isHidden)
	{
		// Show/hide applies only to a bound swarm, matched by swarm id; an unbound instance
		// ignores it.
		if (currentSwarmController != null) 
		{
			if (currentSwarmController.GetSwarmId () == swarm.GetSwarmId ()) 
			{
				if (isHidden) 
				{
					SetFeedback (Enums.UIIngameFeedback.Invisible);
				} 
				else 
				{
					ResetFeedback (Enums.UIIngameFeedback.Invisible);
				}
			}
		}
	}

	void HandleOnInvulnerable (SwarmController swarm, bool isInvicible)
	{
		// Unbound, only the local player's own swarm counts; bound, only the swarm with the same
		// id.
		if (currentSwarmController == null) 
		{
			if (swarm.IsMine () && swarm.IsPlayerSwarm ()) 
			{
				if (isInvicible) 
				{
					SetFeedback (Enums.UIIngameFeedback.Invulnerable);
				} 
				else 
				{
					ResetFeedback (Enums.UIIngameFeedback.Invulnerable);
				}
			}
		} 
		else 
		{
			if (currentSwarmController.GetSwarmId () == swarm.GetSwarmId ()) 
			{
				if (isInvicible) 
				{
					SetFeedback (Enums.UIIngameFeedback.Invulnerable);
				} 
				else 
				{
					ResetFeedback (Enums.UIIngameFeedback.Invulnerable);
				}
			}
		}
	}

	void HandleOnHeroAbilityUsed (Enums.EffectType ability, int groupID, bool isMine, bool isPlayerGroup)
	{
		if (currentSwarmController == null) 
		{
			if (isMine && isPlayerGroup) 
			{
				SetFeedback (Enums.UIIngameFeedback.HeroAbility, ability);
				// The ability text is cleared after two seconds, and only if it is still the last
				// feedback shown.
				Invoke ("ResetHeroAbilityFeedback", 2f);
			}
		} 
		else 
		{
			if (currentSwarmController.GetGroupId () == groupID) 
			{
				SetFeedback (Enums.UIIngameFeedback.HeroAbility, ability);
				Invoke ("ResetHeroAbilityFeedback", 2f);
			}
		}
	}
		
	void ResetHeroAbilityFeedback()
	{
		ResetFeedback (Enums.UIIngameFeedback.HeroAbility);
	}

	void HandleOnHeroRangeAttackInitialized (Vector3 origin, bool isMine, bool isPlayerGroup)
	{
		if (currentSwarmController == null) 
		{
			if (isMine && isPlayerGroup) 
			{
				// Unbound, the label uses the lightning strike effect text.
				SetFeedback (Enums.UIIngameFeedback.HeroRangeAttack, Enums.EffectType.LightningStrike);
			}
		} 
		else 
		{
			SetFeedback (Enums.UIIngameFeedback.HeroRangeAttack);
		}
	}

	void HandleOnHeroRangeAttackAborted (int groupID, bool isMine, bool isPlayerGroup)
	{
		if (currentSwarmController == null) 
		{
			if (isMine && isPlayerGroup) 
			{
				ResetFeedback (Enums.UIIngameFeedback.HeroRangeAttack);
			}
		} 
		else 
		{
			if (currentSwarmController.GetGroupId () == groupID) 
			{
				ResetFeedback (Enums.UIIngameFeedback.HeroRangeAttack);
			}
		}
	}

	void HandleOnHeroRangeAttackFired (Vector3 origin, int groupID, bool ismine, bool isplayergroup)
	{
		// Firing a hero range attack clears its feedback the same way an abort does.
		HandleOnHeroRangeAttackAborted (groupID, ismine, isplayergroup);
	}

	void HandleOnIsNoEnergyState(bool isNoEnergy, int groupID, bool isMine, bool isPlayerGroup)
	{
		if (currentSwarmController == null) 
		{
			if (isMine && isPlayerGroup) 
			{
				if (isNoEnergy) 
				{
					SetFeedback (Enums.UIIngameFeedback.LowEnergy);
				} 
				else 
				{
					ResetFeedback (Enums.UIIngameFeedback.LowEnergy);
				}
			}
		} 
		else 
		{
			if (currentSwarmController.GetGroupId () == groupID) 
			{
				if (isNoEnergy) 
				{
					SetFeedback (Enums.UIIngameFeedback.LowEnergy);
				} 
				else 
				{
					ResetFeedback (Enums.UIIngameFeedback.LowEnergy);
				}
			}
		}
	}

	void HandleOnRangeAttackAborted (int groupID, bool isMine, bool isPlayerGroup)
	{
		if (currentSwarmController == null) 
		{
			if (isMine && isPlayerGroup) 
			{
				ResetFeedback (Enums.UIIngameFeedback.RangeAttack);
			}
		} 
		else 
		{
			if (currentSwarmController.GetGroupId () == groupID) 
			{
				ResetFeedback (Enums.UIIngameFeedback.RangeAttack);
			}
		}
	}

	void HandleOnRangeAttackInitialized (int groupID, bool isMine, bool isPlayerGroup)
	{
		if (currentSwarmController == null) 
		{
			if (isMine && isPlayerGroup) 
			{
				SetFeedback (Enums.UIIngameFeedback.RangeAttack);
			}
		} 
		else 
		{
			if (currentSwarmController.GetGroupId () == groupID) 
			{
				SetFeedback (Enums.UIIngameFeedback.RangeAttack);
			}
		}
	}

	void HandleOnRangeAttackFired (Vector3 v, int groupID, bool isMine, bool isPlayerGroup)
	{
		HandleOnRangeAttackAborted (groupID, isMine, isPlayerGroup);
	}

	#region SetFeedback/ResetFeedback

	void SetFeedback (Enums.UIIngameFeedback ingameFeedback, object param = null)
	{
		// Example: while LowEnergy is shown, a request with an equal or higher enum value is
		// dropped and only a lower value replaces it; once idle, any request goes through.
		if ((isAnyTriggerActive) && (ingameFeedback >= lastIngameFeedback))
			return;
		
		switch (ingameFeedback)
		{
			case Enums.UIIngameFeedback.ConquerBuffSuccessful :
			case Enums.UIIngameFeedback.ConquerCampSuccessful :
			case Enums.UIIngameFeedback.ConquerRunestoneSuccessful :
			case Enums.UIIngameFeedback.ConquerTreasureSuccessful :
			{
				SetFeedback ("Feedback." + ingameFeedback, "StartConquer");
				break;
			}
				
			case Enums.UIIngameFeedback.ConquerBuff :
			case Enums.UIIngameFeedback.ConquerCamp :
			case Enums.UIIngameFeedback.ConquerRunestone :
			case Enums.UIIngameFeedback.ConquerTreasure :
			{
				SetFeedback ("Feedback." + ingameFeedback, "StartConquer");
				break;
			}

			case Enums.UIIngameFeedback.HeroAbility :
			{
				// Hero feedback needs the effect as param for its label; without it nothing is
				// shown and lastIngameFeedback keeps its value.
				if (!(param is Enums.EffectType)) 
				{
					return;
				}
				Enums.EffectType ability = (Enums.EffectType)param;
				SetFeedback ("EffectType." + ability, "StartHeroSkill");
				break;
			}

			case Enums.UIIngameFeedback.HeroRangeAttack :
			{
				if (!(param is Enums.EffectType)) 
				{
					return;
				}
				Enums.EffectType ability = (Enums.EffectType)param;
				SetFeedback ("EffectType." + ability, "StartHeroRangeSkill");
				break;
			}

			// Other values use the key "Feedback." plus the name and the trigger "Start" plus the
			// name, so LowEnergy sends "StartLowEnergy".
			default : SetFeedback ("Feedback." + ingameFeedback, "Start" + ingameFeedback); break;
		}

		lastIngameFeedback = ingameFeedback;
	}

	void ResetFeedback (Enums.UIIngameFeedback ingameFeedback)
	{
		// Only the feedback currently shown can be cleared, so clearing one that a lower value has
		// displaced does nothing.
		if (lastIngameFeedback == ingameFeedback) 
		{
			//await that the feedback animation has been cycled
			if (animatorFeedback != null) 
			{
				// If the animator is already in its idle state, no trigger is sent and the tracked
				// feedback stays set.
				if (animatorFeedback.GetCurrentAnimatorStateInfo (0).fullPathHash != Animator.StringToHash ("Base Layer.GameStats_Idle_Anim")) 
				{
					SetFeedback (string.Empty, "StartIdle");
					lastIngameFeedback = Enums.UIIngameFeedback.Idle;
					// Cleared after the idle trigger because the string overload of SetFeedback
					// sets the flag; without this, later requests would still be filtered.
					isAnyTriggerActive = false;
				} 
			}

		}
	}

	void SetFeedback (string text, string trigger)
	{
		// Until the animator is initialized, neither text nor trigger is applied and the active
		// flag stays as it was.
		if (!animatorFeedback.isInitialized)
			return;
		
		if (TextFeedback != null)
			TextFeedback.text = I2.Loc.ScriptLocalization.Get (text);

		if (animatorFeedback != null)
			animatorFeedback.SetTrigger (trigger);

		isAnyTriggerActive = true;
	}
		
	#endregion
}
