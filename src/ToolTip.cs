/*
 * Fills a hint panel with a random tip. It picks a category, resolves a localization key and an
 * icon for it, and writes the localized text into two Text fields. A category with nothing to show
 * falls back to the next one: a skill tip with no buyable upgrade becomes a potion tip, and a
 * potion tip with no suitable unused buff becomes a powerup tip, which has no fallback.
 */
using JalraRia.ConquerObject;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class ToolTip : MonoBehaviour {
	[SerializeField] Image IconHint;

	[SerializeField] Text TextHint;
	[SerializeField] Text TextHintBackground;

	[SerializeField] GameObject iconFrame;


	/// <summary>
	/// desc receives a localization key, not text; the Hero case leaves both values unchanged.
	/// </summary>
	public void GetToolTipInfo(ToolTipType type, ref string desc, ref Sprite icon) {
		var id = 0;
		switch (type) {
		case ToolTipType.Skill:
			ArmyUpgrade randomBuyableUpgrade = UpgradeController.Instance.GetRandomBuyableUpgrade();

			if (randomBuyableUpgrade == null) {
				GetToolTipInfo(ToolTipType.Potion, ref desc, ref icon);
				return;
			}

			id = randomBuyableUpgrade.ID;
			var iconPath = "UpgradeIcons/" + randomBuyableUpgrade.Icon.ToString();
			icon = Resources.Load<Sprite> (iconPath);
			desc = "Tooltip.Upgrade." + id + ".Desc";
			DebugController.Log("### choosen upgrade: " + id);
			break;

		case ToolTipType.Potion:
			var buffsList = BuffController.Instance.GetListOfBuffs();
			var inventoryInfo = BuffController.Instance.GetPlayerPotionInventoryList();
			var unusedOccuredBuffs = new Dictionary<int, Sprite>();

			// unusedOccuredBuffs is still empty here, so this branch is taken exactly when the
			// inventory list is empty.
			if (inventoryInfo.Count == unusedOccuredBuffs.Count) {
				// Show Powerups instead
				GetToolTipInfo(ToolTipType.Powerup, ref desc, ref icon);
				return;
			}

			var unusedBuffIds = new List<int>();
			var validBuffConditionIDs = new List<int>(new int[] {4, 8, 20, 23, 26});

			// Collects buffs that are not in the inventory and whose id is in the fixed list
			// above.
			foreach (Buff buff in buffsList) {

				var buffId = buff.Id;
				var isBuffInInventory = inventoryInfo.Exists(foundBuff => foundBuff.Id.Equals(buffId));

				if (!isBuffInInventory) {
					var isValidCondition = validBuffConditionIDs.Contains(buffId);
					if (isValidCondition) {
						unusedOccuredBuffs.Add(buffId, buff.Icon);
						unusedBuffIds.Add(buffId);
					}
				}
			}

			if (unusedBuffIds.Count == 0) {
				// Show Powerups instead
				GetToolTipInfo(ToolTipType.Powerup, ref desc, ref icon);
				return;
			}

			// Shuffle buffs result List
			Helpers.Shuffle(unusedBuffIds);

			// use first random potion
			id = unusedBuffIds[0];

			// get icon
			icon = unusedOccuredBuffs[id];
			desc = "Tooltip.Buff." + id + ".Desc";
			DebugController.Log("### unused potions count: " + unusedOccuredBuffs.Count + " first: " + id + " icon: " + icon);

			break;

		case ToolTipType.Powerup:
			var occuredPowerupTypes = new List<PowerUp.PowerUpType>(new PowerUp.PowerUpType[] {PowerUp.PowerUpType.Bomb, PowerUp.PowerUpType.BoidMagnet, PowerUp.PowerUpType.PowerStar});
			Helpers.Shuffle(occuredPowerupTypes);
			var powerUpType = occuredPowerupTypes[0];

			// The key uses the enum's numeric value, while the icon path uses its name.
			desc = "Tooltip.Powerup." + (int) powerUpType + ".Desc";

			var powerupIconPath = "PowerUp/" + powerUpType.ToString();
			icon = Resources.Load<Sprite>(powerupIconPath);
			break;

		case ToolTipType.Hero:
			break;
		}
	}

	public void TriggerTooltip() {
		var desc = string.Empty;
		var icon = new Sprite();

		var rndType = GetRandomTooltipType();

		GetToolTipInfo(rndType, ref desc, ref icon);

		// The icon frame shows only for Hero and Skill tips.
		iconFrame.SetActive(rndType == ToolTipType.Hero || rndType == ToolTipType.Skill);
		DebugController.Log("### desc: " + desc);

		IconHint.sprite = icon;
		string txt = ScriptLocalization.Get(desc);
		TextHint.text = txt;
		TextHintBackground.text = txt;
	}

	ToolTipType GetRandomTooltipType()
	{
		// Random.Range with ints excludes the maximum, so this yields 1, 2 or 3 cast to
		// ToolTipType.
		return (ToolTipType)UnityEngine.Random.Range(1, 4);
	}

}
