/*
 * Describes one unlock requirement as a type plus a number and checks it against the player's
 * state. ParseCondition builds it from JSON and CheckCondition evaluates it, returning false for
 * None or any unhandled type.
 */
using System;
using System.Linq;

using UnityEngine;

public class UpgradeCondition {
	// ***************************
	// variables which defines how an upgrade can be unlocked
	// ***************************
	public int ConditionValue;
	public UpgradeConditonType ConditionType;

	public UpgradeCondition() {
	}
	
	// ***********************
	// Public functions
	// ***********************

	// Check if all conditions are fullfilled
	public bool CheckCondition (Nation nation = null, Hero hero = null) {
		// Missing arguments fall back to the player's current nation and hero. The default hero is
		// always taken from Player.Instance.CurrentNation, even when a different nation was passed
		// in.
		if (nation == null) {
			nation = Player.Instance.CurrentNation;
		}
		
		if (hero == null) {
			hero = Player.Instance.CurrentNation.GetCurrentHero();
		}
		
		switch (ConditionType) {
		case UpgradeConditonType.HeroLevel:
			if(hero == null) return false;
			
			return (int)hero.Level >= ConditionValue;
		case UpgradeConditonType.NationLevel:
			return (int)nation.Level >= ConditionValue;
		case UpgradeConditonType.Upgrade:

			// Here ConditionValue is a sub-upgrade id. The first sub-upgrade with that id across
			// all army upgrades decides, and it counts as met when Done, Rented or Premium. If no
			// id matches, the condition is unmet.
			foreach(ArmyUpgrade armyUpgrade in UpgradeController.Instance.ArmyUpgrades.Values) {
				foreach (SubUpgrade subUpgrade in armyUpgrade.GetSubUpgradeList()) {
					if(subUpgrade.ID == ConditionValue) {
						return (subUpgrade.UpgradeState == global::UpgradeState.Done || subUpgrade.UpgradeState == global::UpgradeState.Rented || subUpgrade.UpgradeState == global::UpgradeState.Premium);
					}				
				}
			}

			return false;
		case UpgradeConditonType.Skill:
			return nation.HasAnyHeroUnlockedSkill(this.ConditionValue);
		}
		
		return false;
	}

	// ***************************
	// Parse UpgradeCondition from json file
	// ***************************
	public static UpgradeCondition ParseCondition(JSONObject jsonCondition) {
		UpgradeCondition condition = new UpgradeCondition();
		
		// get type and value form json
		string upgradeConditionTypeBuffer;
		// A missing Type gives None, which CheckCondition treats as unmet. Enum.Parse throws on an
		// unknown type name.
		jsonCondition.GetField(out upgradeConditionTypeBuffer, "Type", UpgradeConditonType.None.ToString());
		condition.ConditionType = (UpgradeConditonType)Enum.Parse(typeof(UpgradeConditonType), upgradeConditionTypeBuffer);
		jsonCondition.GetField(out condition.ConditionValue, "Value", 0);
		
		return condition;
	}
}
