/*
 * Models one army upgrade as an ordered list of sub upgrades that are worked through one at a
 * time, with the upgrade's own state following its sub upgrades. ParseArmyUpgrade builds an
 * instance from definition JSON and resolves sub upgrade IDs through the UpgradeController cache.
 * LoadUpgrade then overlays saved progress written by SaveUpgrade. During play, CanUpgrade gates
 * StartUpgrade, which marks the current sub upgrade Upgrading, and FinishUpgrade completes it as
 * Premium or Rented and raises the static change event. The price, skip and duration getters read
 * from whichever sub upgrade GetCurrentSubUpgrade picks, and GetActiveUpgradeEffects sums the
 * effects of completed sub upgrades.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

// ReSharper disable InconsistentNaming
namespace JalraRia.UpgradeSystem
{
    /// <summary>
    /// Upgradeklasse
    /// </summary>
    public class ArmyUpgrade : Upgrade
    {

        /// <summary>
        /// Shared by every instance: it seeds RentedForThisAmountOfMatches at construction, is
        /// copied back by FinishUpgrade whenever the whole upgrade becomes Rented, and is the
        /// fallback when a save has no counter.
        /// </summary>
        public static int MaxMatchAmoutForRenting = 1;

        /// <summary>
        /// The field initializer copies the static value current at construction time; SaveUpgrade
        /// and LoadUpgrade persist this per-instance counter.
        /// </summary>
        public int RentedForThisAmountOfMatches = MaxMatchAmoutForRenting;

        #region Properties
        private ArmyUpgradeCategory upgradeCategory;
        /// <summary>
        /// Set only from the definition's "Type" field in ParseArmyUpgrade; the private setter
        /// keeps it fixed for outside callers.
        /// </summary>
        public ArmyUpgradeCategory UpgradeCategory
        {
            get { return this.upgradeCategory; } private set { this.upgradeCategory = value; }
        }
        #endregion



        /// <summary>
        /// The event below is static, so one subscription receives changes from every ArmyUpgrade
        /// instance; FinishUpgrade raises it only after both the sub upgrade state and the upgrade
        /// state have been updated.
        /// </summary>
        public delegate void OnArmyUpgradeChangedHandler(ArmyUpgrade upgrade);

        /// <summary>
        /// Wird aufgerufen wenn sich der Status des ArmyUpgrades verändert
        /// </summary>
        public static event OnArmyUpgradeChangedHandler OnArmyUpgradeValueChanged;


        /// <summary>
        /// Raised by UpdateUnlockState with the upgrade's id when it leaves Locked; it fires before
        /// the sub upgrades are opened, so a handler still sees them Locked.
        /// </summary>
        public delegate void OnArmyUpgradeUnlockedHandler(int upgradeID);

        /// <summary>
        /// Wird aufgerufen wenn ein ArmyUpgrade freigeschaltet wird
        /// </summary>
        public static event OnArmyUpgradeUnlockedHandler OnArmyUpgradeUnlocked;



        public override int GetID()
        {
            return this.ID;
        }

        /// <summary>
        /// Returns the first <code>SubUpgrade</code> that has <code>UpgradeState.Open</code> or <code>UpgradeState.Upgrading</code>, if none is found, 
        /// the last SubUpgrade in the List is returned.
        /// </summary>
        /// <returns></returns>
        public SubUpgrade GetCurrentSubUpgrade()
        {
            // List order decides which sub upgrade is current, so it follows the order given in
            // the definition JSON. Example: states [Done, Rented, Open, Locked] give the third
            // entry; [Done, Premium] fall through to the last entry.
            foreach (SubUpgrade subUpgrade in this.subUpgrades)
            {
                switch (subUpgrade.UpgradeState)
                {
                    case UpgradeState.Open:
                        return subUpgrade;
                    case UpgradeState.Upgrading:
                        return subUpgrade;
                }
            }

            // Reached when no entry is Open or Upgrading, so the returned sub upgrade may already
            // be complete; Last() throws InvalidOperationException on an empty list.
            return this.subUpgrades.Last();
        }

        /// <summary>
        /// Gets all SubUpgrades.
        /// </summary>
        /// <returns><code>List</code> of all SubUpgrades.</returns>
        public List<SubUpgrade> GetSubUpgradeList()
        {
            return this.subUpgrades;
        }

        /// <summary>
        /// This getter and the skip and duration getters below all read the current sub upgrade, so
        /// once every sub upgrade is complete they report the last one's values rather than 0.
        /// </summary>
        public override int GetUpgradePrice()
        {
            SubUpgrade currentSubUpgrade = this.GetCurrentSubUpgrade();
            if (currentSubUpgrade != null)
            {
                return currentSubUpgrade.Price;
            }
            return 0;
        }

        public override int GetInstantUpgradeSkipPrice()
        {
            SubUpgrade currentSubUpgrade = this.GetCurrentSubUpgrade();
            if (currentSubUpgrade != null)
            {
                return currentSubUpgrade.InstantSkipPrice;
            }
            return 0;
        }

        public override int GetUpgradeSkipPrice()
        {
            SubUpgrade currentSubUpgrade = this.GetCurrentSubUpgrade();
            if (currentSubUpgrade != null)
            {
                return currentSubUpgrade.SkipPrice;
            }
            return 0;
        }

        public override int GetUpgradeDuration()
        {
            SubUpgrade currentSubUpgrade = this.GetCurrentSubUpgrade();
            if (currentSubUpgrade != null)
            {
                return currentSubUpgrade.UpgradeTime;
            }
            return 0;
        }

        /// <summary>
        /// offset counts only Open sub upgrades and skips every other state, including Upgrading.
        /// Example: states [Done, Upgrading, Open, Open] give the third entry for offset 0, the
        /// fourth for offset 1, and null for offset 2 or any negative offset.
        /// </summary>
        public override SubUpgrade GetNextSubUpgrade(int offset = 0)
        {
            int currentOffset = 0;
            foreach (SubUpgrade subUpgrade in this.subUpgrades)
            {
                if (subUpgrade.UpgradeState == UpgradeState.Open)
                {
                    if (offset == currentOffset)
                    {
                        return subUpgrade;
                    }
                    currentOffset++;
                }
            }
            return null;
        }

        /// <summary>
        /// Scans the whole list and keeps the last match, so it returns the completed sub upgrade
        /// with the highest index, or null when none is Done, Rented or Premium.
        /// </summary>
        public SubUpgrade GetLastDoneSubUpgrade()
        {
            SubUpgrade doneSubUpgrade = null;
            foreach (SubUpgrade subUpgrade in this.subUpgrades)
            {
                if (subUpgrade.UpgradeState == UpgradeState.Done || subUpgrade.UpgradeState == UpgradeState.Rented || subUpgrade.UpgradeState == UpgradeState.Premium)
                {
                    doneSubUpgrade = subUpgrade;
                }
            }
            return doneSubUpgrade;
        }

        public override UpgradeState GetState()
        {
            return this.UpgradeState;
        }

        /// <summary>
        /// Upgrade-type conditions are alternatives: one passing is enough, and when there are none
        /// this part passes. Every other condition is required. Example: Upgrade-type conditions
        /// false and true plus one other true condition give true; if that other condition is false
        /// the result is false.
        /// </summary>
        public override bool CanUpgrade()
        {
            bool returnValue = true;

            bool foundUpgradeConditionTrue = false;
            bool hasUpgradeCondition = false;

            foreach (UpgradeCondition upgradeCondition in this.UpgradeConditions)
            {
                if (upgradeCondition.ConditionType == UpgradeConditonType.Upgrade)
                {
                    hasUpgradeCondition = true;

                    if (upgradeCondition.CheckCondition())
                    {
                        foundUpgradeConditionTrue = true;
                        break;
                    }
                }
            }

            if (!hasUpgradeCondition)
            {
                foundUpgradeConditionTrue = true;
            }


            // &= does not short-circuit, so CheckCondition runs for every non-Upgrade condition
            // even after one has already failed.
            foreach (UpgradeCondition upgradeCondition in this.UpgradeConditions)
            {
                if (upgradeCondition.ConditionType != UpgradeConditonType.Upgrade)
                {
                    returnValue &= upgradeCondition.CheckCondition();
                }
            }

            returnValue &= foundUpgradeConditionTrue;

            return returnValue;
        }

        /// <summary>
        /// The upgrade is set to Upgrading before the sub upgrade is picked; GetCurrentSubUpgrade
        /// looks only at sub upgrade states, so this order does not affect which one is chosen.
        /// </summary>
        public override void StartUpgrade()
        {
            this.UpgradeState = UpgradeState.Upgrading;

            SubUpgrade currentSubUpgrade = this.GetCurrentSubUpgrade();

            if (currentSubUpgrade != null)
            {
                currentSubUpgrade.UpgradeState = UpgradeState.Upgrading;
                DebugController.Log("Starting SubUpgrade(" + currentSubUpgrade.ID + ") of Upgrade(" + this.ID + ")");
            }
            else
            {
                DebugController.LogError("Unable to start Upgrade(" + this.ID + "), no SubUpgrade available!");
            }
        }

        /// <summary>
        /// After StartUpgrade, the Upgrading sub upgrade is the one GetCurrentSubUpgrade finds,
        /// unless an earlier entry is still Open.
        /// </summary>
        public override void FinishUpgrade(bool isPermanent)
        {
            SubUpgrade currentSubUpgrade = this.GetCurrentSubUpgrade();

            // The sub upgrade must be marked before AllSubUpgradesDone runs; otherwise it would
            // still count as unfinished, and the upgrade would drop back to Open after its final
            // step.
            currentSubUpgrade.UpgradeState = isPermanent ? UpgradeState.Premium : UpgradeState.Rented;

            // Only this call's isPermanent decides the whole upgrade's final state, however
            // earlier sub upgrades were finished; while sub upgrades remain, the upgrade returns
            // to Open so the next one can be started.
            if (this.AllSubUpgradesDone())
            {
                this.UpgradeState = isPermanent ? UpgradeState.Premium : UpgradeState.Rented;
            }
            else
            {
                this.UpgradeState = UpgradeState.Open;
            }

            // The rental counter is refreshed only when the whole upgrade ends up Rented, not when
            // a single sub upgrade is rented.
            if (this.UpgradeState == UpgradeState.Rented)
            {
                this.RentedForThisAmountOfMatches = MaxMatchAmoutForRenting;
            }

            if (OnArmyUpgradeValueChanged != null)
            {
                OnArmyUpgradeValueChanged(this);
            }
        }

        /// <summary>
        /// Done, Premium and Rented all count as complete, and All returns true for an empty list.
        /// </summary>
        public override bool AllSubUpgradesDone()
        {
            return this.subUpgrades.All(subUpgrade => subUpgrade.UpgradeState == UpgradeState.Done || subUpgrade.UpgradeState == UpgradeState.Premium || subUpgrade.UpgradeState == UpgradeState.Rented);
        }

        /// <summary>
        /// Acts only on a Locked upgrade whose UnlockLevel has been reached, so later calls do
        /// nothing once it is open. Example: with UnlockLevel 5, level 4 leaves it Locked and level
        /// 5 opens it. Only Locked sub upgrades are opened; sub upgrades in any other state keep
        /// it.
        /// </summary>
        public void UpdateUnlockState(int level)
        {
            if (this.UpgradeState == UpgradeState.Locked && level >= this.UnlockLevel)
            {
                this.UpgradeState = UpgradeState.Open;

                this.IsNew = true;
                this.hasSeenUnlock = false;

                if (OnArmyUpgradeUnlocked != null)
                {
                    OnArmyUpgradeUnlocked(this.id);
                }

                foreach (SubUpgrade subUpgrade in this.subUpgrades)
                {
                    if (subUpgrade.UpgradeState == UpgradeState.Locked)
                    {
                        subUpgrade.UpgradeState = UpgradeState.Open;
                    }
                }
            }
        }

        /// <summary>
        /// Everything is locked first so that UpdateUnlockState, which acts only on Locked
        /// upgrades, can reopen the upgrade at the current player level. All sub upgrade progress
        /// is lost, and without a player and current nation the upgrade stays Locked.
        /// </summary>
        public void Reset()
        {
            this.UpgradeState = UpgradeState.Locked;

            foreach (SubUpgrade subUpgrade in this.subUpgrades)
            {
                subUpgrade.UpgradeState = UpgradeState.Locked;
            }

            if(Player.Instance != null && Player.Instance.CurrentNation != null)
            {
                this.UpdateUnlockState((int)Level.PlayerLevel);
            }
        }

        /// <summary>
        /// Gets all effects given to all units depending on all active (see method parameter) sub upgrades.
        /// </summary>
        /// <param name="onlyActive">If true, only active sub upgrades will be evaluated.</param>
        /// <returns>An ArmyUpgradeEffect object.</returns>
        public ArmyUpgradeEffect GetActiveUpgradeEffects(bool onlyActive)
        {
            // Starts from the zero-valued effect, not the basic one, so the result holds only the
            // summed sub upgrade contributions. With onlyActive false, every sub upgrade is added
            // whatever its state, and the Locked check is skipped.
            ArmyUpgradeEffect effects = new ArmyUpgradeEffect();

            if (onlyActive && this.GetState() == UpgradeState.Locked)
            {
                return effects;
            }

            foreach (SubUpgrade subUpgrade in this.subUpgrades)
            {
                if (onlyActive)
                {
                    if (subUpgrade.UpgradeState == UpgradeState.Done || subUpgrade.UpgradeState == UpgradeState.Rented || subUpgrade.UpgradeState == UpgradeState.Premium)
                    {
                        effects.Add(subUpgrade.GetUpgradeEffects());
                    }
                }
                else
                {
                    effects.Add(subUpgrade.GetUpgradeEffects());
                }
            }
            return effects;
        }

        /// <summary>
        /// TimeSpan.Hours is only the hour component, so whole days do not appear in the text.
        /// Example: 3725 seconds formats as 01:02:05.
        /// </summary>
        public override string GetFormatedUpgradeDuration()
        {
            TimeSpan ts = DateTime.Now.AddSeconds(this.GetUpgradeDuration()) - DateTime.Now;
            return ts.Hours.ToString("D2") + ":" + ts.Minutes.ToString("D2") + ":" + ts.Seconds.ToString("D2");
        }

        /// <summary>
        /// Overlays saved progress onto an instance already built by ParseArmyUpgrade, matching sub
        /// upgrades by ID without adding or removing any. Enum.Parse throws ArgumentException for a
        /// state name that UpgradeState does not define.
        /// </summary>
        public override void LoadUpgrade(JSONObject jsonUpgrade)
        {
            JSONObject jsonUpgradeState = jsonUpgrade.GetField("UpgradeState");

            if (jsonUpgradeState != null)
            {
                this.UpgradeState = (UpgradeState)Enum.Parse(typeof(UpgradeState), jsonUpgradeState.str);
            }
            else
            {
                DebugController.LogWarning("Unable to set UpgradeState, no Field 'UpgradeState' found!");
            }

            JSONObject jsonSubUpgrades = jsonUpgrade.GetField("SubUpgrades");

            // Returning here skips IsNew, HasSeenUnlock, the rental counter and the Done/Premium
            // adjustment below, even though UpgradeState may already have been changed above.
            if (jsonSubUpgrades == null)
            {
                DebugController.LogWarning("Unable to LoadUpgrade, no Field 'SubUpgrades' found!");
                return;
            }

            jsonUpgrade.GetField(out this.isNew, "IsNew", false);
            jsonUpgrade.GetField(out this.hasSeenUnlock, "HasSeenUnlock", false);

            jsonUpgrade.GetField(out this.RentedForThisAmountOfMatches, "RentedForThisAmountOfMatches", MaxMatchAmoutForRenting);


            foreach (JSONObject jsonSubUpgrade in jsonSubUpgrades.list)
            {
                int subUpgradeId;
                // -1 serves as the missing-Id marker, so an entry whose Id really is -1 is skipped
                // as well.
                jsonSubUpgrade.GetField(out subUpgradeId, "Id", -1);

                if (subUpgradeId == -1)
                {
                    DebugController.LogWarning("Unable get Id of SubUpgrade, no Field 'Id'");
                    continue;
                }

                if (!jsonSubUpgrade.HasField("UpgradeState"))
                {
                    DebugController.LogWarning("Unable get UpgradeState of SubUpgrade, no Field 'UpgradeState'");
                    continue;
                }

                UpgradeState upgradeState = (UpgradeState)Enum.Parse(typeof(UpgradeState), jsonSubUpgrade.GetField("UpgradeState").str);

                this.UpdateSubUpgradeState(subUpgradeId, upgradeState);
            }

            // Relies on the declaration order of UpgradeState: any state ordered before Done is
            // raised to Done when every sub upgrade is complete. An empty sub upgrade list counts
            // as complete.
            if (this.UpgradeState < UpgradeState.Done && this.AllSubUpgradesDone())
            {
                this.UpgradeState = UpgradeState.Done;
            }

            // A Done state, whether loaded or derived just above, is turned into Premium, so after
            // loading the upgrade never reports Done.
            if(this.UpgradeState == UpgradeState.Done)
            {
                this.UpgradeState = UpgradeState.Premium;
            }
        }

        /// <summary>
        /// Every sub upgrade with a matching ID gets the state, so duplicate IDs are all updated,
        /// and an ID with no match is ignored.
        /// </summary>
        private void UpdateSubUpgradeState(int subUpgradeId, UpgradeState newUpgradeState)
        {
            foreach (SubUpgrade subUpgrade in this.subUpgrades)
            {
                if (subUpgrade.ID == subUpgradeId)
                {
                    subUpgrade.UpgradeState = newUpgradeState;
                }
            }
        }

        /// <summary>
        /// Writes the keys LoadUpgrade reads, with enum names as strings so that Enum.Parse can
        /// restore them. Sub upgrades keep only Id and state, because their definitions come from
        /// ParseArmyUpgrade.
        /// </summary>
        public override JSONObject SaveUpgrade()
        {
            JSONObject jsonUpgrade = new JSONObject(JSONObject.Type.OBJECT);

            jsonUpgrade.AddField("Id", this.ID);

            jsonUpgrade.AddField("IsNew", this.IsNew);

            jsonUpgrade.AddField("HasSeenUnlock", this.HasSeenUnlock);

            jsonUpgrade.AddField("UpgradeState", this.UpgradeState.ToString());

            jsonUpgrade.AddField("RentedForThisAmountOfMatches", this.RentedForThisAmountOfMatches);

            JSONObject jsonSubUpgrades = new JSONObject(JSONObject.Type.ARRAY);

            foreach (SubUpgrade subUpgrade in this.subUpgrades)
            {
                JSONObject jsonSubUpgrade = new JSONObject(JSONObject.Type.OBJECT);

                jsonSubUpgrade.AddField("Id", subUpgrade.ID);

                jsonSubUpgrade.AddField("UpgradeState", subUpgrade.UpgradeState.ToString());

                jsonSubUpgrades.Add(jsonSubUpgrade);
            }

            jsonUpgrade.AddField("SubUpgrades", jsonSubUpgrades);

            return jsonUpgrade;
        }

        public override void SetUpgradeState(UpgradeState newUpgradeState)
        {
            this.UpgradeState = newUpgradeState;
        }

        /// <summary>
        /// Builds an upgrade from definition data, whose keys ("ID", "State", "Type") differ from
        /// the save keys used by SaveUpgrade. UpgradeController.Instance must already hold the sub
        /// upgrades, because they are looked up by ID here rather than parsed.
        /// </summary>
        public static ArmyUpgrade ParseArmyUpgrade(JSONObject jsonUpgrade)
        {
            ArmyUpgrade armyUpgrade = new ArmyUpgrade();

            jsonUpgrade.GetField(out armyUpgrade.id, "ID", 0);

            jsonUpgrade.GetField(out armyUpgrade.title, "Title", string.Empty);

            jsonUpgrade.GetField(out armyUpgrade.description, "Description", string.Empty);

            jsonUpgrade.GetField(out armyUpgrade.icon, "Icon", string.Empty);



            string upgradeCategoryAsString;
            jsonUpgrade.GetField(out upgradeCategoryAsString, "Type", string.Empty);
            // A missing "Type" leaves the empty default, on which Enum.Parse throws
            // ArgumentException; the same holds for "State" below.
            armyUpgrade.upgradeCategory = (ArmyUpgradeCategory)Enum.Parse(typeof(ArmyUpgradeCategory), upgradeCategoryAsString);

            string upgradeStateAsString;
            jsonUpgrade.GetField(out upgradeStateAsString, "State", string.Empty);
            armyUpgrade.UpgradeState = (UpgradeState)Enum.Parse(typeof(UpgradeState), upgradeStateAsString);

            int unlockLevel;
            jsonUpgrade.GetField(out unlockLevel, "UnlockLevel", 0);
            armyUpgrade.UnlockLevel = (ObscuredInt)unlockLevel;


            // Load UpgradeConditions if available
            JSONObject jsonUpgradeConditions = jsonUpgrade.GetField("Conditions");

            if (jsonUpgradeConditions != null)
            {
                for (int i = 0; i < jsonUpgradeConditions.list.Count; i++)
                {
                    UpgradeCondition upgradeCondition = UpgradeCondition.ParseCondition(jsonUpgradeConditions.list[i]);

                    // ParseCondition can return null, and such entries are dropped rather than
                    // stored.
                    if (upgradeCondition != null)
                    {
                        armyUpgrade.UpgradeConditions.Add(upgradeCondition);
                    }
                }
            }


            // Load SubUpgrade(s)
            JSONObject jsonSubUpgrades = jsonUpgrade.GetField("SubUpgrades");

            if (jsonSubUpgrades != null)
            {
                for (int i = 0; i < jsonSubUpgrades.list.Count; i++)
                {
                    // Each entry is a plain number read from n and truncated to int. The JSON
                    // order becomes the list order that GetCurrentSubUpgrade and GetNextSubUpgrade
                    // walk.
                    int subUpgradeID = (int)jsonSubUpgrades.list[i].n;

                    // Get SubUpgrade from UpgradeController cache
                    SubUpgrade subUpgrade = UpgradeController.Instance.GetSubUpgradeByID(subUpgradeID);

                    // An ID missing from the cache is dropped without a warning, which shortens
                    // the sub upgrade chain.
                    if (subUpgrade != null)
                    {
                        armyUpgrade.subUpgrades.Add(subUpgrade);
                    }
                }
            }

            return armyUpgrade;
        }
    }
}
