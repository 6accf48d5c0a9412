/*
 * Holds one purchasable step of an upgrade: its id, prices, duration, state and the effects it
 * grants. ParseSubUpgrade builds an instance from a JSON object and looks up each effect id
 * through UpgradeController, so those effects must already be registered there. GetClone copies an
 * instance, and the two query methods turn the effect list into either a list of distinct effect
 * types or one ArmyUpgradeEffect of fractional values.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

public class SubUpgrade {
	// **********
	// Attributes
	// **********

	// Id of this subupgrade
	private int id;
	public int ID {
		get { return id; }
		private set { id = value; }
	}

	// Price for this subupgrade
	private ObscuredInt price;
	public ObscuredInt Price {
		get { return price; }
		private set { price = value; }
	}

	// Price to skip remaining upgrade duration
	private ObscuredInt skipPrice;
	public ObscuredInt SkipPrice {
		get { return skipPrice; }
		private set { skipPrice = value; }
	}
	
	// Price to skip remaining upgrade duration
	private ObscuredInt instantSkipPrice;
	public ObscuredInt InstantSkipPrice {
		get { return instantSkipPrice; }
		private set { instantSkipPrice = value; }
	}

	// This subupgrade's upgrade duration
	private int upgradeTime;
	public int UpgradeTime {
		get { return upgradeTime; }
		private set { upgradeTime = value; }
	}

	// List of this Subugrade's upgradeEffects
	public List<UpgradeEffect> UpgradeEffects = new List<UpgradeEffect>();

	// State of this Subupgrade
	private UpgradeState upgradeState;
	public UpgradeState UpgradeState { 
		get { return upgradeState; } 
		set { upgradeState = value; } 
	}

	// **************
	// Public methods
	// **************

	// Cloning this subUpgrade
	public SubUpgrade GetClone() {
		// The clone gets the same UpgradeEffects list object, not a copy, so adding or removing
		// effects on either instance changes both.
		SubUpgrade subUpgradeClone = new SubUpgrade() {
			ID = this.ID,
			Price = this.Price,
			SkipPrice = this.SkipPrice,
			UpgradeTime = this.UpgradeTime,
			UpgradeState = this.UpgradeState,
			UpgradeEffects = this.UpgradeEffects,
			InstantSkipPrice = this.InstantSkipPrice
		};

		return subUpgradeClone;
	}

	// Parse SubUpgrade form json file
	public static SubUpgrade ParseSubUpgrade(JSONObject jsonSubUpgrade) {
		SubUpgrade subUpgrade = new SubUpgrade();

		// parsing some values from json
		jsonSubUpgrade.GetField(out subUpgrade.id, "ID", 0);
		int priceBuffer;
		// Price is read into a plain int first because an out argument cannot be the ObscuredInt
		// property; the assignment then converts it. A missing key gives 0.
		jsonSubUpgrade.GetField(out priceBuffer, "Price", 0); subUpgrade.Price = priceBuffer;
		int skipPriceBuffer;
		jsonSubUpgrade.GetField(out skipPriceBuffer, "SkipPrice", 0); subUpgrade.SkipPrice = skipPriceBuffer;
		jsonSubUpgrade.GetField(out subUpgrade.upgradeTime, "UpgradeTime", 0);

		// get upgrade state
		string upgradeStateBuffer;
		// A missing State key defaults to the name of UpgradeState.Open. Enum.Parse throws for any
		// string that is not a member name, so unknown state text makes the whole parse fail.
		jsonSubUpgrade.GetField(out upgradeStateBuffer, "State", UpgradeState.Open.ToString());
		subUpgrade.upgradeState = (UpgradeState)Enum.Parse(typeof(UpgradeState), upgradeStateBuffer);

		// creating and getting UpgradeEffects
		JSONObject jsonUpgradeEffect = jsonSubUpgrade.GetField("UpgradeEffects");
		if (jsonUpgradeEffect != null) {
			// UpgradeEffects is read as an array of numeric effect ids. Each number is cast to
			// int, so 3.7 becomes 3, and ids that UpgradeController does not know are left out
			// without any message.
			for (int i = 0; i < jsonUpgradeEffect.list.Count; i++) {
				// get id of this effect
				int idBuffer = (int)jsonUpgradeEffect.list[i].n;
				// find current effect in upgrade controller
				UpgradeEffect upgradeEffectBuffer = UpgradeController.Instance.GetUpgradeEffectByID(idBuffer);

				// add upgrade, if it could be found
				if (upgradeEffectBuffer != null) {
					subUpgrade.UpgradeEffects.Add(upgradeEffectBuffer);
				}
			}
		}
		
		// This overwrites the UpgradeTime read from JSON above, so the duration always comes from
		// Balancing and the parsed price.
		subUpgrade.upgradeTime = Balancing.Instance.CalcTimeOnPrice(subUpgrade.price);
		// The instant skip price is not read from JSON; it starts equal to SkipPrice.
		subUpgrade.instantSkipPrice = subUpgrade.skipPrice;
		
		// return created subUpgrade
		return subUpgrade;
	}

	// *************
	// other methods
	// *************

	// get a list of all UpgradeEffectTypes in UpgradeEffect
	public List<UpgradeEffectType> GetListOfUpgradeEffectTypes() {
		List<UpgradeEffectType> effectList = new List<UpgradeEffectType>();

		foreach (UpgradeEffect upgradeEffect in this.UpgradeEffects) {
			// Keeps only the first occurrence of each type, in list order. For example, effects
			// typed Speed, GoldRate, Speed give Speed, GoldRate.
			if (!effectList.Contains(upgradeEffect.UpgradeEffectType)) {
				effectList.Add(upgradeEffect.UpgradeEffectType);
			}
		}

		return effectList;
	}

	public ArmyUpgradeEffect GetUpgradeEffects() {
		ArmyUpgradeEffect upgradeEffect = new ArmyUpgradeEffect(false);

		// Each value is treated as a percentage and divided by 100, so an EffectValue of 25
		// becomes 0.25. Fields are assigned, not added, so when two effects share a type the later
		// one wins. None is skipped, and any other unhandled type only logs a warning.
		foreach (UpgradeEffect effect in this.UpgradeEffects) {
			switch (effect.UpgradeEffectType) {
			case UpgradeEffectType.None:
				// > no target specified => do nothing
				break;
			case UpgradeEffectType.AttackPower:
				upgradeEffect.Attack = effect.EffectValue / 100f;
				break;
			case UpgradeEffectType.Defense:
				upgradeEffect.Defense = effect.EffectValue / 100f;
				break;
			case UpgradeEffectType.Speed:
				upgradeEffect.Speed = effect.EffectValue / 100f;
				break;
			case UpgradeEffectType.GoldRate:
				upgradeEffect.Gold = effect.EffectValue / 100f;
				break;
			case UpgradeEffectType.XpRate:
				upgradeEffect.Xp = effect.EffectValue / 100f;
				break;
			case UpgradeEffectType.EnergyMax:
				upgradeEffect.EnergyMax = effect.EffectValue / 100f;
				break;
			case UpgradeEffectType.EnergyRegeneration:
				upgradeEffect.EnergyRegeneration = effect.EffectValue / 100f;
				break;
			case UpgradeEffectType.RangeAttackPower:
				upgradeEffect.RangeAttackPower = effect.EffectValue / 100f;
				break;
			case UpgradeEffectType.RangeAttackDelay:
				upgradeEffect.RangeAttackDelay = effect.EffectValue / 100f;
				break;
			case UpgradeEffectType.RangeAttackSpeed:
				upgradeEffect.RangeAttackSpeed = effect.EffectValue / 100f;
				break;
			case UpgradeEffectType.SplitCoolDown:
				upgradeEffect.SplitCoolDown = effect.EffectValue / 100f;
				break;
			case UpgradeEffectType.SplitTime:
				upgradeEffect.SplitTime = effect.EffectValue / 100f;
				break;
			case UpgradeEffectType.SplitSpeedUp:
				upgradeEffect.SplitSpeedUp = effect.EffectValue / 100f;
				break;
			case UpgradeEffectType.HeroSkillCoolDown:
				upgradeEffect.HeroSkillCoolDown = effect.EffectValue / 100f;
				break;
			case UpgradeEffectType.RangeAttackCoolDown:
				upgradeEffect.RangeAttackCoolDown = effect.EffectValue / 100f;
				break;
			case UpgradeEffectType.CameraZoom:
				upgradeEffect.CameraZoom = effect.EffectValue / 100f;
				break;
			default:
				DebugController.LogWarning("Unable to assign UpgradeEffectType ' " + effect.UpgradeEffectType + "' to ArmyUpgradeEffect-class");
				break;
			}
		}

		return upgradeEffect;
	}
}
