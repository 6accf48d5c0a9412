/*
 * Tracks one army upgrade as a main state plus an ordered list of sub-upgrades, and derives
 * prices, durations and effects from whichever sub-upgrade is current. ParseArmyUpgrade builds an
 * instance from a definition object, LoadUpgrade then overlays saved states, and SaveUpgrade
 * writes them back under the keys LoadUpgrade reads. UpdateUnlockState moves a Locked upgrade to
 * Open; StartUpgrade and FinishUpgrade then advance one sub-upgrade at a time, and each finish
 * returns the main state to Open until every sub-upgrade is done. Two static events report unlocks
 * and finished steps to listeners.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ArmyUpgrade : Upgrade
{

    private ArmyUpgradeCategory upgradeCategory;
    /// <summary>
    /// Static, so one value serves every instance; new instances, rented finishes and loads lacking
    /// the field all take their counter from it.
    /// </summary>
    public static int MaxMatchAmoutForRenting = 1;
    /// <summary>
    /// Copied from the static value when the instance is constructed, so a later change to
    /// MaxMatchAmoutForRenting does not reach existing instances until they finish rented or are
    /// loaded.
    /// </summary>
    public int RentedForThisAmountOfMatches = MaxMatchAmoutForRenting;

    public delegate void OnArmyUpgradeChangedHandler(ArmyUpgrade upgrade);

    /// <summary>
    /// Static, so a handler hears about every ArmyUpgrade; it is raised only at the end of
    /// FinishUpgrade, after the states are updated.
    /// </summary>
    public static event OnArmyUpgradeChangedHandler OnArmyUpgradeValueChanged;

    public ArmyUpgradeCategory UpgradeCategory
    {
        get { return upgradeCategory; }
        private set { upgradeCategory = value; }
    }

    public override int GetID()
    {
        return ID;
    }

    /// <summary>
    /// Picks the first sub-upgrade in list order that is Open or Upgrading; for states [Premium,
    /// Open, Locked] it returns the second entry. When none qualifies, the last entry is returned.
    /// </summary>
    public SubUpgrade GetCurrentSubUpgrade()
    {
        foreach (var currentSubUpgrade in subUpgrades)
        {
            switch (currentSubUpgrade.UpgradeState)
            {
                case UpgradeState.Open:
                case UpgradeState.Upgrading:
                    return currentSubUpgrade;
            }
        }

        // Reached once every step is past Open or Upgrading; Last() throws on an empty list, so
        // callers need at least one sub-upgrade.
        return subUpgrades.Last();
    }

    public List<SubUpgrade> GetSubUpgradeList()
    {
        return subUpgrades;
    }

    /// <summary>
    /// All four cost and time getters read the current sub-upgrade, so after every step is finished
    /// they still report the last step's values; the 0 branch applies only when that entry is null.
    /// </summary>
    public override int GetUpgradePrice()
    {
        SubUpgrade currentSubUpgrade = GetCurrentSubUpgrade();
        return currentSubUpgrade != null ? (int)currentSubUpgrade.Price : 0;
    }

    public override int GetInstantUpgradeSkipPrice()
    {
        SubUpgrade currentSubUpgrade = GetCurrentSubUpgrade();
        return currentSubUpgrade != null ? (int)currentSubUpgrade.InstantSkipPrice : 0;
    }

    public override int GetUpgradeSkipPrice()
    {
        SubUpgrade currentSubUpgrade = GetCurrentSubUpgrade();
        return currentSubUpgrade != null ? (int)currentSubUpgrade.SkipPrice : 0;
    }

    public override int GetUpgradeDuration()
    {
        SubUpgrade currentSubUpgrade = GetCurrentSubUpgrade();
        return currentSubUpgrade != null ? currentSubUpgrade.UpgradeTime : 0;
    }

    /// <summary>
    /// Counts only Open sub-upgrades and skips an Upgrading one, so for [Done, Upgrading, Open,
    /// Open] offset 0 gives the third entry, offset 1 the fourth, and offset 2 returns null.
    /// </summary>
    public override SubUpgrade GetNextSubUpgrade(int offset = 0)
    {
        int j = 0;
        foreach (var subUpgrade in subUpgrades)
        {
            if (subUpgrade.UpgradeState == UpgradeState.Open)
            {
                if (offset == j)
                {
                    return subUpgrade;
                }
                ++j;
            }
        }

        return null;
    }

    /// <summary>
    /// Scans the whole list and keeps the last match in list order, so a finished step after an
    /// unfinished one still wins; null when nothing is Done, Rented or Premium.
    /// </summary>
    public SubUpgrade GetLastDoneSubUpgrade()
    {
        SubUpgrade lastDoneSubUpgrade = null;
        foreach (var subUpgrade in subUpgrades)
        {
            if ((subUpgrade.UpgradeState == UpgradeState.Done) || (subUpgrade.UpgradeState == UpgradeState.Rented) ||
                (subUpgrade.UpgradeState == UpgradeState.Premium))
            {
                lastDoneSubUpgrade = subUpgrade;
            }
        }

        return lastDoneSubUpgrade;
    }

    public override UpgradeState GetState()
    {
        return UpgradeState;
    }

    /// <summary>
    /// Conditions of type Upgrade are OR-ed: one passing is enough, and having none counts as
    /// passing. Every other condition is AND-ed. With Upgrade conditions [false, true] and one
    /// other condition true, the result is true.
    /// </summary>
    public override bool CanUpgrade()
    {
        bool canUpgrade = true;
        bool upgradeCondition = false;
        bool upgradeConditionExists = false;

        //check if an upgrade condition exists and is fulfilled
        foreach (var condition in UpgradeConditions)
        {
            if (condition.ConditionType == UpgradeConditonType.Upgrade)
            {
                upgradeConditionExists = true;
                if (condition.CheckCondition(null, null))
                {
                    upgradeCondition = true;
                    break;
                }
            }
        }

        if (!upgradeConditionExists)
        {
            upgradeCondition = true;
        }

        //check all state conditions
        foreach (var condition in UpgradeConditions)
        {
            if (condition.ConditionType != UpgradeConditonType.Upgrade)
            {
                // The &= form is not short-circuit, so every state condition is still checked
                // after an earlier one fails.
                canUpgrade &= condition.CheckCondition(null, null);
            }
        }

        canUpgrade &= upgradeCondition;

        return canUpgrade;
    }

    /// <summary>
    /// The main state becomes Upgrading even when no sub-upgrade is found; if all steps are already
    /// finished, GetCurrentSubUpgrade hands back the last one and that step is marked Upgrading.
    /// </summary>
    public override void StartUpgrade()
    {
        //set main upgrade to upgrading
        UpgradeState = UpgradeState.Upgrading;

        //set current subUpgrade to upgrading
        SubUpgrade currentSubUpgrade = GetCurrentSubUpgrade();
        if (currentSubUpgrade != null)
        {
            currentSubUpgrade.UpgradeState = UpgradeState.Upgrading;
            DebugController.Log("Starting SubUpgrade(" + currentSubUpgrade.ID + ") of Upgrade(" + ID + ")");
        }
        else
        {
            DebugController.LogError("Unable to start Upgrade(" + ID + "), no SubUpgrade available!");
        }
    }

    public override void FinishUpgrade(bool isPermanent)
    {
        //set current subUpgrade to premium or rented
        SubUpgrade currentSubUpgrade = GetCurrentSubUpgrade();
        // Must happen before AllSubUpgradesDone so the step just finished counts; the result is
        // not null-checked here, unlike in StartUpgrade.
        currentSubUpgrade.UpgradeState = isPermanent ? UpgradeState.Premium : UpgradeState.Rented;

        //check if last subupgrade is done
        if (AllSubUpgradesDone())
        {
            //set main upgrade to premium or rented
            UpgradeState = isPermanent ? UpgradeState.Premium : UpgradeState.Rented;
        }
        else
        {
            UpgradeState = UpgradeState.Open;
        }
        // The rent counter is reset only when the whole upgrade ends Rented, that is when its
        // final step finished rented; intermediate rented steps leave it unchanged.
        if (UpgradeState == UpgradeState.Rented)
        {
            RentedForThisAmountOfMatches = MaxMatchAmoutForRenting;
        }
        if (OnArmyUpgradeValueChanged != null) OnArmyUpgradeValueChanged(this);
    }

    /// <summary>
    /// All() returns true for an empty list, so an upgrade without sub-upgrades counts as done.
    /// </summary>
    public override bool AllSubUpgradesDone()
    {
        return subUpgrades.All(subUpgrade => subUpgrade.UpgradeState == UpgradeState.Done
                                             || subUpgrade.UpgradeState == UpgradeState.Premium
                                             || subUpgrade.UpgradeState == UpgradeState.Rented);
    }

    public static event OnArmyUpgradeUnlockedHandler OnArmyUpgradeUnlocked;

    public delegate void OnArmyUpgradeUnlockedHandler(int upgradeID);

    /// <summary>
    /// Acts only from Locked and only once level reaches UnlockLevel; with UnlockLevel 5, level 4
    /// changes nothing and level 5 opens it. Sub-upgrades in other states keep them.
    /// </summary>
    public void UpdateUnlockState(int level)
    {
        if ((UpgradeState == UpgradeState.Locked) &&
            (level >= UnlockLevel))
        {
            UpgradeState = UpgradeState.Open;
            IsNew = true;
            hasSeenUnlock = false;
            // Raised before the loop below, so handlers still see the sub-upgrades as Locked.
            if (OnArmyUpgradeUnlocked != null) OnArmyUpgradeUnlocked(id);
            foreach (var subUpgrade in subUpgrades)
            {
                if (subUpgrade.UpgradeState == UpgradeState.Locked)
                {
                    subUpgrade.UpgradeState = UpgradeState.Open;
                }
            }
        }
    }

    /// <summary>
    /// Locks everything, then reopens it at once if the player's current nation level already meets
    /// UnlockLevel, which also raises OnArmyUpgradeUnlocked again; earlier progress on the
    /// sub-upgrades is lost either way.
    /// </summary>
    public void Reset()
    {
        UpgradeState = UpgradeState.Locked;
        foreach (var subUpgrade in subUpgrades)
        {
            subUpgrade.UpgradeState = UpgradeState.Locked;
        }
        if (Player.Instance != null && Player.Instance.CurrentNation != null)
        {
            UpdateUnlockState(Player.Instance.CurrentNation.Level);
        }
    }

    /// <summary>
    /// Gibt die Summe der Upgrade-Effekte zurück. 
    /// </summary>
    /// <param name="onlyActive">if true, gibt nur Upgrades zurück, die wirklich aktiv sind; false zählt alle Upgrades</param>
    /// <returns></returns>
    public ArmyUpgradeEffect GetActiveUpgradeEffects(bool onlyActive)
    {
        // Built with basic false, so every field starts at 0 and the result is a plain sum:
        // sub-upgrades with Attack 0.1 (Done) and 0.2 (Open) give 0.1 when onlyActive is true and
        // 0.3 when it is false.
        ArmyUpgradeEffect upgradeEffect = new ArmyUpgradeEffect(false);
        if (onlyActive && (GetState() == UpgradeState.Locked))
        {
            return upgradeEffect;
        }
        foreach (var subUpgrade in subUpgrades)
        {
            if (onlyActive)
            {
                if (subUpgrade.UpgradeState == UpgradeState.Done ||
                    subUpgrade.UpgradeState == UpgradeState.Rented ||
                    subUpgrade.UpgradeState == UpgradeState.Premium)
                {
                    upgradeEffect.Add(subUpgrade.GetUpgradeEffects());
                }
            }
            else
            {
                upgradeEffect.Add(subUpgrade.GetUpgradeEffects());
            }
        }
        return upgradeEffect;
    }

    public override string GetFormatedUpgradeDuration()
    {
        // Converts the current step's seconds to a span and pads hours, minutes and seconds to two
        // digits each; only the Hours component is shown, so whole days do not appear.
        System.TimeSpan upgradeTimeSpan = System.DateTime.Now.AddSeconds(GetUpgradeDuration()) - System.DateTime.Now;
        return upgradeTimeSpan.Hours.ToString("D2") + ":" + upgradeTimeSpan.Minutes.ToString("D2") + ":" + upgradeTimeSpan.Seconds.ToString("D2");
    }

    /// <summary>
    /// Restores saved states onto an upgrade already built by ParseArmyUpgrade; sub-upgrades are
    /// matched by Id, so the definition must be parsed first.
    /// </summary>
    public override void LoadUpgrade(JSONObject jsonUpgrade)
    {
        var fieldStr = jsonUpgrade.GetField("UpgradeState");
        if (fieldStr != null)
        {
            UpgradeState = (UpgradeState)System.Enum.Parse(typeof(UpgradeState), fieldStr.str);
        }
        else
        {
            DebugController.LogWarning("Unable to set UpgradeState, no Field 'UpgradeState' found!");
        }

        //sub upgrades
        var subUpgradesField = jsonUpgrade.GetField("SubUpgrades");
        if (subUpgradesField == null)
        {
            DebugController.LogWarning("Unable to LoadUpgrade, no Field 'SubUpgrades' found!");
            // Returning here also skips IsNew, HasSeenUnlock and the rent counter, which keep
            // their current values.
            return;
        }

        jsonUpgrade.GetField(out isNew, "IsNew", false);

        jsonUpgrade.GetField(out hasSeenUnlock, "HasSeenUnlock", false);

        jsonUpgrade.GetField(out RentedForThisAmountOfMatches, "RentedForThisAmountOfMatches", MaxMatchAmoutForRenting);

        foreach (JSONObject field in subUpgradesField.list)
        {
            int id;
            field.GetField(out id, "Id", -1);
            if (id == -1)
            {
                DebugController.LogWarning("Unable get Id of SubUpgrade, no Field 'Id'");
                continue;
            }
            if (!field.HasField("UpgradeState"))
            {
                DebugController.LogWarning("Unable get UpgradeState of SubUpgrade, no Field 'UpgradeState'");
                continue;
            }
            // Enum.Parse throws on a name that is not an UpgradeState member, which aborts the
            // rest of the load.
            UpgradeState upgradeState = (UpgradeState)System.Enum.Parse(typeof(UpgradeState), field.GetField("UpgradeState").str);

            UpdateSubUpgradeState(id, upgradeState);
        }

        // Compares the enum's underlying values, so only states declared before Done count as
        // unfinished here.
        if (UpgradeState < UpgradeState.Done && AllSubUpgradesDone())
        {
            UpgradeState = UpgradeState.Done;
        }

        // A loaded upgrade never stays Done: both a saved Done and one derived above become
        // Premium.
        if (UpgradeState == UpgradeState.Done) UpgradeState = UpgradeState.Premium;
    }

    /// <summary>
    /// Updates every sub-upgrade with a matching ID; an ID with no match is silently ignored.
    /// </summary>
    private void UpdateSubUpgradeState(int subUpgradeId, UpgradeState newUpgradeState)
    {
        foreach (SubUpgrade subUpgrade in subUpgrades)
        {
            if (subUpgrade.ID == subUpgradeId)
            {
                subUpgrade.UpgradeState = newUpgradeState;
            }
        }
    }

    /// <summary>
    /// Writes states as enum names so LoadUpgrade can read them back with Enum.Parse; the top-level
    /// Id is written but LoadUpgrade does not read it.
    /// </summary>
    public override JSONObject SaveUpgrade()
    {
        JSONObject jsonArmyUpgrade = new JSONObject(JSONObject.Type.OBJECT);
        jsonArmyUpgrade.AddField("Id", ID);
        jsonArmyUpgrade.AddField("IsNew", IsNew);
        jsonArmyUpgrade.AddField("HasSeenUnlock", HasSeenUnlock);
        jsonArmyUpgrade.AddField("UpgradeState", UpgradeState.ToString());
        jsonArmyUpgrade.AddField("RentedForThisAmountOfMatches", RentedForThisAmountOfMatches);

        JSONObject jsonArmySubUpgrades = new JSONObject(JSONObject.Type.ARRAY);
        foreach (SubUpgrade subUpgrade in subUpgrades)
        {
            JSONObject subUpgradeField = new JSONObject(JSONObject.Type.OBJECT);
            subUpgradeField.AddField("Id", subUpgrade.ID);
            subUpgradeField.AddField("UpgradeState", subUpgrade.UpgradeState.ToString());
            jsonArmySubUpgrades.Add(subUpgradeField);
        }
        jsonArmyUpgrade.AddField("SubUpgrades", jsonArmySubUpgrades);

        return jsonArmyUpgrade;
    }

    /// <summary>
    /// Sets only the main state: sub-upgrades are not touched and no event is raised.
    /// </summary>
    public override void SetUpgradeState(UpgradeState newUpgradeState)
    {
        UpgradeState = newUpgradeState;
    }

    /// <summary>
    /// Reads a definition object, whose keys ("ID", "State", "Type") differ from the save format's
    /// ("Id", "UpgradeState"). Sub-upgrades are listed by numeric ID and resolved through
    /// UpgradeController.Instance, which must already hold them.
    /// </summary>
    public static ArmyUpgrade ParseArmyUpgrade(JSONObject jsonUpgrade)
    {
        ArmyUpgrade armyUpgrade = new ArmyUpgrade();

        jsonUpgrade.GetField(out armyUpgrade.id, "ID", 0);

        jsonUpgrade.GetField(out armyUpgrade.title, "Title", string.Empty);


        jsonUpgrade.GetField(out armyUpgrade.description, "Description", string.Empty);

        jsonUpgrade.GetField(out armyUpgrade.icon, "Icon", string.Empty);

        string typeField;
        jsonUpgrade.GetField(out typeField, "Type", string.Empty);
        // Type and State default to an empty string, which Enum.Parse rejects with an exception,
        // so both keys are required.
        armyUpgrade.upgradeCategory = (ArmyUpgradeCategory)System.Enum.Parse(typeof(ArmyUpgradeCategory), typeField);

        string stateField;
        jsonUpgrade.GetField(out stateField, "State", string.Empty);

        armyUpgrade.UpgradeState = (UpgradeState)System.Enum.Parse(typeof(UpgradeState), stateField);

        int unlockField;
        jsonUpgrade.GetField(out unlockField, "UnlockLevel", 0);
        armyUpgrade.UnlockLevel = unlockField;

        JSONObject conditionsField = jsonUpgrade.GetField("Conditions");
        if (conditionsField != null)
        {
            for (int j = 0; j < conditionsField.list.Count; j++)
            {
                UpgradeCondition condition = UpgradeCondition.ParseCondition(conditionsField.list[j]);
                if (condition != null)
                {
                    armyUpgrade.UpgradeConditions.Add(condition);
                }
            }
        }

        JSONObject subUpgradesField = jsonUpgrade.GetField("SubUpgrades");
        if (subUpgradesField != null)
        {
            for (int j = 0; j < subUpgradesField.list.Count; j++)
            {
                // Each entry is a JSON number read as n and cast to int; list order here sets the
                // order of steps.
                int subUpgradeField = (int)subUpgradesField.list[j].n;

                armyUpgrade.subUpgrades.Add(UpgradeController.Instance.GetSubUpgradeByID(subUpgradeField));
            }
        }

        return armyUpgrade;
    }
}
