using System;
using System.Linq;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

// Abstract class for general upgrades
public abstract class Upgrade {
	// **********
	// Attributes
	// **********

	// id of this upgrade
	protected int id;
    public int ID { 
		get { return id; }
		protected set { id = value; }
	}

	// level needed to unlock this upgrade
	protected ObscuredInt unlockLevel;
	public ObscuredInt UnlockLevel {
		get { return unlockLevel; }
		protected set { unlockLevel = value; }
	}

	// bool describing wether this upgrade is new or not
	protected bool isNew;
	/// <summary>
	/// Publicly settable so menus can clear the flag once the player has looked at the upgrade.
	/// </summary>
	public bool IsNew {
		get { return isNew; }
		set { isNew = value; }
	}

	// the upgrade unlocked menu did already show this upgrade
	protected bool hasSeenUnlock;
	public bool HasSeenUnlock {
		get { return hasSeenUnlock; }
		set { hasSeenUnlock = value; }
	}

	// icon describing this upgrade
	protected string icon;
	public string Icon {
		get { return icon; }
		protected set { icon = value; }
	}
	
	protected string title;
	public string Title {
		get { return title; }
		protected set { title = value; }
	}

	protected string description;
	public string Description {
		get { return description; }
		protected set { description = value; }
	}

	// ************************
	// Upgrade condition fields
	// ************************

	// Upgradeconditions
	protected List<UpgradeCondition> UpgradeConditions = new List<UpgradeCondition>();
	/// <summary>
	/// Ordered stages of this upgrade; both counting methods read this list.
	/// </summary>
	protected List<SubUpgrade> subUpgrades = new List<SubUpgrade>();

	// state of this upgrade
	protected UpgradeState UpgradeState;

	// **************
	// Public methods
	// **************

	// count subupgrades with done-state
	public int GetSubUpgradesCount() {
		try {
			// Premium and Rented stages count as finished alongside Done; any exception while
			// counting yields 0 instead of propagating.
			return (from upgrade in subUpgrades where upgrade.UpgradeState == UpgradeState.Done || upgrade.UpgradeState == UpgradeState.Premium || upgrade.UpgradeState == UpgradeState.Rented select upgrade).Count();
		} catch (Exception exc) { 
			UnityEngine.Debug.LogWarning("Error while getting SubUpgradeDoneCount for Upgrade " + this.ID + ": " + exc);
			return 0;
		}
    }

	// count all subupgrades
	public int GetSubUpgradeCount() {
		// Counts every stage regardless of state, unlike GetSubUpgradesCount above.
		return subUpgrades.Count;
	}

	// ***********************
	// Virtual and shared code
	// ***********************

	// get current id of upgrade
	public abstract int GetID();

    // get current upgrade duration
    public abstract int GetUpgradeDuration();

    // get price for this upgrade
	public abstract int GetUpgradePrice();
    
    // get skip-price for remaining upgrade duration
    public abstract int GetUpgradeSkipPrice();

    // get instant skip-price for remaining upgrade duration
    public abstract int GetInstantUpgradeSkipPrice();
    
    // get next subupgrade, may also be current one in upgrade state
    public abstract SubUpgrade GetNextSubUpgrade(int offset = 0);

	// get upgradestate for upgrade
	public abstract UpgradeState GetState();

	// returns true, if all subupgrades are in upgrade state done
	public abstract bool AllSubUpgradesDone();
	
	// check if upgrade could be upgraded again
	public abstract bool CanUpgrade();

	// start upgrade
	public abstract void StartUpgrade();
	
	// finish current upgrade
	public abstract void FinishUpgrade(bool isPermanent);
	
	// load upgrade
	public abstract void LoadUpgrade(JSONObject jsonObject);
	
    // save upgrade
    public abstract JSONObject SaveUpgrade();
	
	// sets a new upgrade state
	public abstract void SetUpgradeState(UpgradeState newUpgradeState);

	public abstract string GetFormatedUpgradeDuration();
	
}
