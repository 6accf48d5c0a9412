using System;
using System.Collections.Generic;
using System.Globalization;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

/// <summary>
/// The potions: the kinds there are (Buffs, set on the component), the player's inventory of
/// them, the one picked for the next respawn, and the timed potions in effect. Buying takes gold
/// or rubies; using one gives its effect to the player's army for its life and, for a timed
/// potion, keeps it in effect until its time runs out.
/// </summary>
public partial class BuffController : MonoBehaviour
{
    public class PotionInventoryInfo
    {
        public int Id;
        public int Amount;
    }

    public delegate void OnBuffModifierChangedHandler(BuffEffect.BuffEffectType effect, float newValue);
    public delegate void OnPotionBuffUsedHandler(int id);
    public delegate void OnPotionInventoryChangedHandler(int id, int amount);

    /// <summary>
    /// A timed potion started or ran out: its effect type and the modifier of that type now.
    /// </summary>
    public static event OnBuffModifierChangedHandler OnBuffModifierChanged;
    public static event OnPotionBuffUsedHandler OnPotionBuffUsed;
    public static event OnPotionInventoryChangedHandler OnPotionInventoryChanged;

    public static BuffController Instance;

    public List<Buff> Buffs = new List<Buff>();

    private readonly List<PotionInventoryInfo> inventory = new List<PotionInventoryInfo>();
    private readonly List<ActiveBuff> activeBuffs = new List<ActiveBuff>();

    /// <summary>
    /// Potion used at the next respawn; -1 for none.
    /// </summary>
    public int SelectedPotionId { get; set; }

    /// <summary>
    /// A scan potion is in effect: timed, or the one of the player's army in this life.
    /// </summary>
    public bool HasSwarmScanActive
    {
        get
        {
            if (activeBuffs.Exists(aBuff => !aBuff.IsExpired() && aBuff.Effect.EffectType == BuffEffect.BuffEffectType.PowerUpScan))
            {
                return true;
            }

            Buff armyBuff = SwarmGroupController.Instance != null ? GetBuffByID(SwarmGroupController.Instance.ActiveBuffId) : null;
            return armyBuff != null && armyBuff.Effect.EffectType == BuffEffect.BuffEffectType.PowerUpScan;
        }
    }

    void Awake()
    {
        Instance = this;
        SelectedPotionId = -1;
    }

    void Update()
    {
        for (int i = activeBuffs.Count - 1; i >= 0; i--)
        {
            if (activeBuffs[i].IsExpired())
            {
                ActiveBuff expired = activeBuffs[i];
                activeBuffs.RemoveAt(i);
                RaiseModifierChanged(expired.Effect.EffectType);
            }
        }
    }

    /// <summary>
    /// A modifier changed by a buff's value: 1.0 with 0.2 gives 1.2, and -0.2 takes it off again.
    /// </summary>
    public static float ChangeEffectModifier(float modifier, float value)
    {
        return modifier + value;
    }

    public Buff GetBuffByID(int id)
    {
        return Buffs.Find(aBuff => aBuff != null && aBuff.Id == id);
    }

    public List<Buff> GetListOfBuffs()
    {
        return Buffs;
    }

    public List<PotionInventoryInfo> GetPlayerPotionInventoryList()
    {
        return inventory;
    }

    public int GetPotionAmount(int id)
    {
        PotionInventoryInfo entry = inventory.Find(anEntry => anEntry.Id == id);
        return entry != null ? entry.Amount : 0;
    }

    public void AddPotionToInventory(int id, int amount)
    {
        if (amount <= 0 || GetBuffByID(id) == null)
        {
            return;
        }

        PotionInventoryInfo entry = inventory.Find(anEntry => anEntry.Id == id);
        if (entry == null)
        {
            entry = new PotionInventoryInfo { Id = id };
            inventory.Add(entry);
        }
        entry.Amount += amount;

        SaveValues();
        if (OnPotionInventoryChanged != null)
        {
            OnPotionInventoryChanged(id, entry.Amount);
        }
    }

    private bool RemovePotionFromInventory(int id)
    {
        PotionInventoryInfo entry = inventory.Find(anEntry => anEntry.Id == id);
        if (entry == null || entry.Amount <= 0)
        {
            return false;
        }

        entry.Amount--;
        if (entry.Amount == 0)
        {
            inventory.Remove(entry);
        }

        SaveValues();
        if (OnPotionInventoryChanged != null)
        {
            OnPotionInventoryChanged(id, entry.Amount);
        }
        return true;
    }

    /// <summary>
    /// Uses the potion picked for the respawn, if one is picked and in the inventory: one less in
    /// the inventory, its effect on the player's army, a timed one kept in effect. Raises
    /// OnPotionBuffUsed. The pick is cleared.
    /// </summary>
    public void UseSelectedPotion()
    {
        int id = SelectedPotionId;
        SelectedPotionId = -1;

        Buff buff = GetBuffByID(id);
        if (buff == null || !RemovePotionFromInventory(id))
        {
            return;
        }

        if (SwarmGroupController.Instance != null)
        {
            SwarmGroupController.Instance.RequestAddPotionBuff(id);
        }

        if (buff.Effect != null && buff.Effect.DurationInSeconds > 0)
        {
            activeBuffs.Add(new ActiveBuff
            {
                BuffId = id,
                Effect = buff.Effect,
                BuffEnd = DateTime.UtcNow.AddSeconds(buff.Effect.DurationInSeconds)
            });
            SaveValues();
            RaiseModifierChanged(buff.Effect.EffectType);
        }

        if (OnPotionBuffUsed != null)
        {
            OnPotionBuffUsed(id);
        }
    }

    public List<ActiveBuff> GetListOfActiveBuffs()
    {
        activeBuffs.RemoveAll(aBuff => aBuff.IsExpired());
        return new List<ActiveBuff>(activeBuffs);
    }

    /// <summary>
    /// The modifiers of all timed potions in effect, on top of neutral (1.0) values.
    /// </summary>
    public ArmyUpgradeEffect GetAllActiveBuffEffects()
    {
        ArmyUpgradeEffect effects = new ArmyUpgradeEffect(true);
        foreach (ActiveBuff activeBuff in activeBuffs)
        {
            if (!activeBuff.IsExpired())
            {
                ApplyEffect(effects, activeBuff.Effect.EffectType, activeBuff.Effect.EffectValue);
            }
        }
        return effects;
    }

    /// <summary>
    /// Buys one purchase (Usages potions) of the potion productId names, for the price given, or
    /// the potion's own price when currencyType is None. Gold and rubies are taken if the player
    /// has enough, else the missing amount is shown; a purchase shows the bought screen. Returns
    /// whether the potions were added.
    /// </summary>
    public bool Purchase(string productId, RewardType currencyType = RewardType.None, int price = 0)
    {
        int id;
        Buff buff = int.TryParse(productId, NumberStyles.Integer, CultureInfo.InvariantCulture, out id) ? GetBuffByID(id) : null;
        if (buff == null || Player.Instance == null)
        {
            Debug.LogWarning("BuffController.Purchase: no potion " + productId);
            return false;
        }

        if (currencyType == RewardType.None)
        {
            currencyType = buff.Currency;
            price = buff.Price;
        }

        switch (currencyType)
        {
            case RewardType.Gold:
                if (!Player.Instance.CurrentNation.HasEnoughGold(price))
                {
                    UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.NotEnoughCurrency, new JalraRia.Reward(RewardType.Gold, price - Player.Instance.CurrentNation.Gold));
                    return false;
                }
                Player.Instance.CurrentNation.RemoveGold(price);
                break;
            case RewardType.Rubies:
                if (!Player.Instance.HasEnoughRubies(price))
                {
                    UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.NotEnoughCurrency, new JalraRia.Reward(RewardType.Rubies, price - Player.Instance.Rubies));
                    return false;
                }
                Player.Instance.RemoveRubies(price, SinkType.Potion);
                break;
            default:
                Debug.LogWarning("BuffController.Purchase: potions are not sold for " + currencyType);
                return false;
        }

        AddPotionToInventory(buff.Id, Mathf.Max(1, buff.Usages));
        UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.ShopBought, GetGenericIabItemForBuff(buff));
        return true;
    }

    private void RaiseModifierChanged(BuffEffect.BuffEffectType effectType)
    {
        if (OnBuffModifierChanged == null)
        {
            return;
        }

        ArmyUpgradeEffect effects = GetAllActiveBuffEffects();
        OnBuffModifierChanged(effectType, GetModifier(effects, effectType));
    }

    private static void ApplyEffect(ArmyUpgradeEffect effects, BuffEffect.BuffEffectType effectType, float value)
    {
        switch (effectType)
        {
            case BuffEffect.BuffEffectType.XP: effects.Xp = ChangeEffectModifier(effects.Xp, value); break;
            case BuffEffect.BuffEffectType.Gold: effects.Gold = ChangeEffectModifier(effects.Gold, value); break;
            case BuffEffect.BuffEffectType.Attack: effects.Attack = ChangeEffectModifier(effects.Attack, value); break;
            case BuffEffect.BuffEffectType.Defense: effects.Defense = ChangeEffectModifier(effects.Defense, value); break;
            case BuffEffect.BuffEffectType.Speed: effects.Speed = ChangeEffectModifier(effects.Speed, value); break;
            case BuffEffect.BuffEffectType.Energy: effects.EnergyMax = ChangeEffectModifier(effects.EnergyMax, value); break;
            case BuffEffect.BuffEffectType.EnergyRegen: effects.EnergyRegeneration = ChangeEffectModifier(effects.EnergyRegeneration, value); break;
            case BuffEffect.BuffEffectType.RangeAttack: effects.RangeAttackPower = ChangeEffectModifier(effects.RangeAttackPower, value); break;
            case BuffEffect.BuffEffectType.CoolDown:
                effects.RangeAttackCoolDown = ChangeEffectModifier(effects.RangeAttackCoolDown, value);
                effects.SplitCoolDown = ChangeEffectModifier(effects.SplitCoolDown, value);
                effects.HeroSkillCoolDown = ChangeEffectModifier(effects.HeroSkillCoolDown, value);
                break;
        }
    }

    private static float GetModifier(ArmyUpgradeEffect effects, BuffEffect.BuffEffectType effectType)
    {
        switch (effectType)
        {
            case BuffEffect.BuffEffectType.XP: return effects.Xp;
            case BuffEffect.BuffEffectType.Gold: return effects.Gold;
            case BuffEffect.BuffEffectType.Attack: return effects.Attack;
            case BuffEffect.BuffEffectType.Defense: return effects.Defense;
            case BuffEffect.BuffEffectType.Speed: return effects.Speed;
            case BuffEffect.BuffEffectType.Energy: return effects.EnergyMax;
            case BuffEffect.BuffEffectType.EnergyRegen: return effects.EnergyRegeneration;
            case BuffEffect.BuffEffectType.RangeAttack: return effects.RangeAttackPower;
            case BuffEffect.BuffEffectType.CoolDown: return effects.RangeAttackCoolDown;
            default: return 1f;
        }
    }

    /// <summary>
    /// Restores inventory and timed potions, from ObscuredPrefs when json is null.
    /// </summary>
    public void LoadValues(JSONObject json = null)
    {
        if (json == null)
        {
            string saved = ObscuredPrefs.GetString("BuffData", string.Empty);
            if (string.IsNullOrEmpty(saved))
            {
                return;
            }
            json = new JSONObject(saved);
            ReadValues(json);
        }
        else
        {
            ReadValues(json);
            SaveValues();
        }
    }

    private void ReadValues(JSONObject json)
    {
        inventory.Clear();
        JSONObject jsonInventory = json.GetField("Inventory");
        if (jsonInventory != null && jsonInventory.list != null)
        {
            foreach (JSONObject jsonEntry in jsonInventory.list)
            {
                int id;
                int amount;
                jsonEntry.GetField(out id, "Id", 0);
                jsonEntry.GetField(out amount, "Amount", 0);
                if (amount > 0)
                {
                    inventory.Add(new PotionInventoryInfo { Id = id, Amount = amount });
                }
            }
        }

        activeBuffs.Clear();
        JSONObject jsonActive = json.GetField("Active");
        if (jsonActive != null && jsonActive.list != null)
        {
            foreach (JSONObject jsonEntry in jsonActive.list)
            {
                int id;
                long endTicks;
                jsonEntry.GetField(out id, "Id", 0);
                jsonEntry.GetField(out endTicks, "End", 0L);
                Buff buff = GetBuffByID(id);
                if (buff != null)
                {
                    activeBuffs.Add(new ActiveBuff { BuffId = id, Effect = buff.Effect, BuffEnd = new DateTime(endTicks, DateTimeKind.Utc) });
                }
            }
        }
        activeBuffs.RemoveAll(aBuff => aBuff.IsExpired());
    }

    /// <summary>
    /// Stores inventory and timed potions in ObscuredPrefs and returns them as JSON.
    /// </summary>
    public JSONObject SaveValues()
    {
        JSONObject json = new JSONObject();

        JSONObject jsonInventory = new JSONObject(JSONObject.Type.ARRAY);
        foreach (PotionInventoryInfo entry in inventory)
        {
            JSONObject jsonEntry = new JSONObject();
            jsonEntry.AddField("Id", entry.Id);
            jsonEntry.AddField("Amount", entry.Amount);
            jsonInventory.Add(jsonEntry);
        }
        json.AddField("Inventory", jsonInventory);

        JSONObject jsonActive = new JSONObject(JSONObject.Type.ARRAY);
        foreach (ActiveBuff activeBuff in activeBuffs)
        {
            JSONObject jsonEntry = new JSONObject();
            jsonEntry.AddField("Id", activeBuff.BuffId);
            jsonEntry.AddField("End", activeBuff.BuffEnd.Ticks);
            jsonActive.Add(jsonEntry);
        }
        json.AddField("Active", jsonActive);

        ObscuredPrefs.SetString("BuffData", json.ToString());
        return json;
    }
}
