/*
 * Manages the army upgrades of the player's current nation. Effect, sub-upgrade and per-nation
 * upgrade definitions are parsed from JSON text assets, and at most one timed upgrade is tracked
 * against wall-clock time. Gold or rubies are charged to start, skip or instantly finish an
 * upgrade, and static events report the start, the progress once per second, and the finish. Each
 * nation's state is saved as JSON under an ObscuredPrefs key built from the nation name; switching
 * nation saves the old state, then parses and loads the new one. After each finished or cancelled
 * round, rental counters count down.
 */
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;
using JalraRia;

public class UpgradeController : MonoBehaviour
{
    /// <summary>
    /// Raised about once per second while an upgrade runs, with the elapsed fraction and the
    /// remaining wall-clock time.
    /// </summary>
    public delegate void OnUpgradeHandler(int nationID, int upgradeID, float progress, System.TimeSpan timeLeft);

    public delegate void OnUpgradeFinishedHandler(int nationID, int upgradeID);

    public delegate void OnUpgradeStartedHandler(int nationID, int upgradeID);

    public delegate void OnAllNewUpgradesSeenHandler();

    /// <summary>
    /// The IDs of the army upgrades that unlock a unit or ability (the ones HasGoatUpgrade and the
    /// other Has...Upgrade checks read).
    /// </summary>
    public enum UpgradeId
    {
        /// <summary>
        /// Each value matches the ID that the corresponding Has...Upgrade method looks up, for
        /// example 1002 in HasGoatUpgrade.
        /// </summary>
        Goat = 1002,
        Dragon = 1005,
        Ballista = 1102,
        Catapult = 1105,
        HeroicWorkAttitude = 1202,
        DoubleTrouble = 1205,
    }

    /// <summary>
    /// Set in Awake; the last enabled instance wins, and several methods here call through it.
    /// </summary>
    public static UpgradeController Instance;
    /// <summary>
    /// ID of the scheduled forge notification; -1 means none is scheduled yet. A newer start
    /// deletes the old notification before scheduling its own.
    /// </summary>
    private int lastNotificationID = -1;

    /// <summary>
    /// Effect definitions keyed by ID, filled once from jsonUpgradeEffect in Start.
    /// </summary>
    private Dictionary<int, UpgradeEffect> upgradeEffects = new Dictionary<int, UpgradeEffect>();
    /// <summary>
    /// Sub-upgrade templates keyed by ID; GetSubUpgradeByID hands out GetClone results rather than
    /// the stored template.
    /// </summary>
    private Dictionary<int, SubUpgrade> subUpgrades = new Dictionary<int, SubUpgrade>();
    /// <summary>
    /// Upgrades of the current nation keyed by ID, filled by ParseUpgrades and updated by
    /// LoadNationSave.
    /// </summary>
    public Dictionary<int, ArmyUpgrade> ArmyUpgrades = new Dictionary<int, ArmyUpgrade>();
    /// <summary>
    /// Filled by UpdateRentedUpgrade with every upgrade that was in the Rented state when the round
    /// ended, before its counter was decremented.
    /// </summary>
    public List<ArmyUpgrade> RentedUpgradesLastRound = new List<ArmyUpgrade>();

    /// <summary>
    /// The running upgrade while isUpgrading is true; SkipUpgrade and RentUpgrade also point it
    /// briefly at the upgrade they act on.
    /// </summary>
    public Upgrade CurrentUpgrade;

    [SerializeField]
    private TextAsset jsonUpgradeEffect;
    [SerializeField]
    private TextAsset jsonSubUpgrade;
    [SerializeField]
    private TextAsset jsonUpgrades;

    /// <summary>
    /// Wall-clock start (DateTime.Now based), so an upgrade keeps progressing while the app is
    /// closed.
    /// </summary>
    private System.DateTime upgradeStartTime;
    private bool isUpgrading;
    /// <summary>
    /// Time.time of the last progress tick; Update uses it to run at most about once per second.
    /// </summary>
    private float lastCheck = 0;
    /// <summary>
    /// Stays false until LoadNationSave runs; until then SaveValues refuses to write, so
    /// definitions parsed before any load cannot replace a stored save.
    /// </summary>
    private bool saveGameLoaded;
    private System.TimeSpan timeLeft;
    /// <summary>
    /// Cached sum of the effects of every non-Closed upgrade, rebuilt by
    /// UpdateOverallUpgradeEffects.
    /// </summary>
    private ArmyUpgradeEffect overallUpgradeEffects = new ArmyUpgradeEffect(true);

    public static event OnUpgradeHandler OnUpgrade;

    public static event OnUpgradeFinishedHandler OnUpgradeFinished;

    public static event OnUpgradeStartedHandler OnUpgradeStarted;

    public static event OnAllNewUpgradesSeenHandler OnAllNewUpgradesSeen;

    public bool IsUpgrading
    {
        get { return isUpgrading; }
        // Clearing the flag through this setter also rebuilds the cached overall effects; some
        // code paths write the field directly and skip that rebuild.
        private set
        {
            if (value == false)
            {
                UpdateOverallUpgradeEffects();
            }

            isUpgrading = value;
        }
    }

    private void Awake()
    {
        Instance = this;
    }

    private void OnEnable()
    {
        // Subscriptions mirror the removals in OnDisable so a disabled controller gets no round,
        // cancel or level-up callbacks.
        LeaderboardController.OnRoundFinished += HandleOnRoundFinished;
        GameController.OnCancelGame += HandleOnCancelGame;
        Nation.OnNationLevelUp += HandleOnNationLevelUp;
    }


    private void OnDisable()
    {
        LeaderboardController.OnRoundFinished -= HandleOnRoundFinished;
        GameController.OnCancelGame -= HandleOnCancelGame;
        Nation.OnNationLevelUp -= HandleOnNationLevelUp;
    }

    private void Start()
    {
        // Only the nation-independent tables are parsed here; the nation's own upgrades come later
        // through LoadUpgradeForNation.
        ParseEffects();
        ParseSubUpgrades();
    }

    private void HandleOnNationLevelUp(int nationLevel)
    {
        // A level-up can unlock upgrades, so every upgrade re-evaluates its unlock state against
        // the new nation level.
        foreach (var upgrade in ArmyUpgrades.Values)
        {
            upgrade.UpdateUnlockState(nationLevel);
        }
    }

    public float GetProgress()
    {
        // With nothing running, progress is 0 rather than a value based on a stale start time.
        if (!isUpgrading || CurrentUpgrade == null)
        {
            return 0;
        }

        // endTime minus start equals the upgrade duration, so the result is elapsed seconds
        // divided by duration: 150 s elapsed of a 600 s upgrade gives 0.25. The value is not
        // clamped and passes 1 once the end time is over.
        System.DateTime endTime = upgradeStartTime.AddSeconds(CurrentUpgrade.GetUpgradeDuration());
        System.TimeSpan totalTime = endTime.Subtract(upgradeStartTime);
        System.TimeSpan currentTime = System.DateTime.Now.Subtract(upgradeStartTime);
        float progress = (float)(currentTime.TotalSeconds / totalTime.TotalSeconds);
        return progress;
    }

    public System.TimeSpan GetTimeLeft()
    {
        // Uses CurrentUpgrade without a null check, so it must only be called while an upgrade is
        // current; the result is also kept in timeLeft and goes negative after the end time.
        System.DateTime endTime = upgradeStartTime.AddSeconds(CurrentUpgrade.GetUpgradeDuration());
        return timeLeft = endTime.Subtract(System.DateTime.Now);
    }

    private void Update()
    {
        if (!IsUpgrading) return;

        if (CurrentUpgrade == null || Player.Instance == null) return;

        // Throttles the progress event and the end check to about once per second of game time.
        if (Time.time < lastCheck + 1f)
        {
            return;
        }

        lastCheck = Time.time;

        var endTime = upgradeStartTime.AddSeconds(CurrentUpgrade.GetUpgradeDuration());
        if (OnUpgrade != null)
        {
            OnUpgrade(Player.Instance.NationId, CurrentUpgrade.GetID(), GetProgress(), GetTimeLeft());
        }

        // Completion is judged by wall clock, so after a restart an upgrade whose end time has
        // already passed finishes on the first tick.
        if (System.DateTime.Now > endTime)
        {
            FinishUpgrade(false);
        }
    }

    public void SetUpgradeToOpen(int upgradeId)
    {
        // The ID must exist in ArmyUpgrades; an unknown ID yields null here and the next line
        // dereferences it.
        Upgrade upgrade = GetUpgradeByID(upgradeId);
        upgrade.SetUpgradeState(UpgradeState.Open);
    }

    public void StartUpgrade(int id, System.DateTime startTime, bool isInitialStart)
    {
        // Only one timed upgrade runs at a time; a second start is refused and only logged.
        if (IsUpgrading)
        {
            DebugController.LogWarning("Unable to start update with id " + id + ", upgrade " + CurrentUpgrade.ID + " is in progress!");
            return;
        }

        if (id > 0)
        {
            DebugController.Log("Starting upgrade with id " + id);
        }
        else
        {
            DebugController.LogWarning("Unable to start update with id " + id + "!");
            return;
        }

        CurrentUpgrade = GetUpgradeByID(id);

        if (CurrentUpgrade == null)
        {
            DebugController.Log("Upgrade with ID:" + id+ " not found, unable to start upgrade!");
            return;
        }

        // Only a player-initiated start charges gold; restoring a saved upgrade passes false so
        // the player is not charged twice.
        if (isInitialStart)
        {
            if (!Player.Instance.CurrentNation.HasEnoughGold(CurrentUpgrade.GetUpgradePrice()))
            {
                UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.NotEnoughCurrency, new Reward(RewardType.Gold, CurrentUpgrade.GetUpgradePrice()));
                return;
            }

            Player.Instance.CurrentNation.RemoveGold(CurrentUpgrade.GetUpgradePrice());
        }

        CurrentUpgrade.StartUpgrade();

        upgradeStartTime = startTime;
        // The field is set directly, not through IsUpgrading, so the overall effects are not
        // rebuilt when a run starts; FinishUpgrade's setter call rebuilds them at the end.
        isUpgrading = true;
        if (OnUpgradeStarted != null)
            OnUpgradeStarted(Player.Instance.NationId, CurrentUpgrade.ID);

        // Local Notification
        var endTime = upgradeStartTime.AddSeconds(CurrentUpgrade.GetUpgradeDuration());
        // Seconds from now to the end; a restored upgrade that is almost done yields a small or
        // negative value and gets no notification.
        var dur = (int)endTime.Subtract(System.DateTime.Now).TotalSeconds;
        // The notification is scheduled only with notifications enabled, outside the tutorial, and
        // more than a minute of remaining time.
        if (OptionController.Instance.IsNotificationActivate && !TutorialController.Instance.IsInTutorial && dur > 60)
        {
            var title = ScriptLocalization.Get("Push.Forge.Upgrade.Title");
            var message = ScriptLocalization.Get("Push.Forge.Upgrade.Description");
            message = message.Replace("[upgrade]", ScriptLocalization.Get(CurrentUpgrade.Title));
            if (lastNotificationID != -1) // delete last notification
            {
                LocalNotificationController.Instance.DeleteNotificationByID(lastNotificationID);
            }
            lastNotificationID = LocalNotificationController.Instance.SetLocalNotification(title, message, dur);
            // The notification ID is also persisted under a fixed key.
            ObscuredPrefs.SetInt("LastNotificationIDForge", lastNotificationID);
        }
    }

    public ArmyUpgrade GetUpgradingUpgrade()
    {
        // Returns the first upgrade in Upgrading state in dictionary order, or null; FinishUpgrade
        // and SkipUpgrade use it to find a run that should stay current.
        foreach (var upgrade in ArmyUpgrades)
        {
            if (upgrade.Value.GetState() == UpgradeState.Upgrading)
                return upgrade.Value;
        }

        return null;
    }

    /// <summary>
    /// A running upgrade is skipped at its skip price; an Open or Rented one is finished at its
    /// instant price. isForFree bypasses both the ruby check and the charge, and
    /// FinishUpgrade(!isForFree) makes paid skips permanent and free ones not.
    /// </summary>
    public void SkipUpgrade(int upgradeID, bool isForFree = false)
    {
        // Points CurrentUpgrade at the target so FinishUpgrade acts on it; the block at the end
        // restores the running upgrade afterwards.
        if (CurrentUpgrade == null || CurrentUpgrade.ID != upgradeID)
        {
            CurrentUpgrade = GetUpgradeByID(upgradeID);
        }

        if (CurrentUpgrade.GetState() == UpgradeState.Upgrading)
        {
            int rubyPrice = Instance.GetUpgradeByID(upgradeID).GetUpgradeSkipPrice();

            if (Player.Instance.HasEnoughRubies(rubyPrice) || isForFree)
            {
                if (!isForFree)
                    Player.Instance.RemoveRubies(rubyPrice, SinkType.Forge);

                FinishUpgrade(!isForFree);
                return;
            }
            else
            {
                UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.NotEnoughCurrency, new Reward(RewardType.Rubies, rubyPrice));
            }
        }

        // After a successful skip in the first branch this is not reached because of the return;
        // after a refused one the state is still Upgrading, so this branch is skipped too.
        if(CurrentUpgrade.GetState() == UpgradeState.Open || CurrentUpgrade.GetState() == UpgradeState.Rented)
        {
            int rubyPrice = CurrentUpgrade.GetInstantUpgradeSkipPrice();

            if (Player.Instance.HasEnoughRubies(rubyPrice) || isForFree)
            {
                if (!isForFree)
                    Player.Instance.RemoveRubies(rubyPrice, SinkType.Forge);

                FinishUpgrade(!isForFree);
                return;
            }
            else
            {
                UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.NotEnoughCurrency, new Reward(RewardType.Rubies, rubyPrice));
            }
        }

        // A running upgrade whose skip was not paid, or that another's skip left alone, keeps running.
        if (!IsUpgrading)
        {
            CurrentUpgrade = null;
        }
        else
        {
            CurrentUpgrade = GetUpgradingUpgrade();
        }
    }

    /// <summary>
    /// Rental finishes the given upgrade at once, without charge and without making it permanent;
    /// FinishUpgrade then makes any still-running upgrade current again.
    /// </summary>
    public void RentUpgrade(Upgrade upgrade)
    {
        if(upgrade == null)
        {
            return;
        }
        CurrentUpgrade = upgrade;
        FinishUpgrade(false);
    }

    /// <summary>
    /// Order matters: the upgrade's own state changes first, so the IsUpgrading setter recomputes
    /// the overall effects with it included. The finished event fires before CurrentUpgrade is
    /// cleared because it reads CurrentUpgrade.ID. Another upgrade that is still running (one was
    /// rented or bought while it ran) then becomes current again.
    /// </summary>
    private void FinishUpgrade(bool isPermanent)
    {
        DebugController.Log("Finish Upgrade Skill");
        // FinishUpgrade(false) leaves the upgrade non-permanent; rent and free skips use it, and
        // UnlockRentedUpgrades and paid skips pass true.
        CurrentUpgrade.FinishUpgrade(isPermanent);
        IsUpgrading = false;

        if (OnUpgradeFinished != null)
            OnUpgradeFinished(Player.Instance.NationId, CurrentUpgrade.ID);

        SA.Pattern.Singleton<GooglePlayEvents>.Instance.SumbitEvent("GOOGLE_PLAY_EVENT_ID");

        CurrentUpgrade = GetUpgradingUpgrade();
        // Written to the field directly, so the effects rebuilt by the setter above are not
        // rebuilt a second time.
        isUpgrading = CurrentUpgrade != null;
    }

    public UpgradeEffect GetUpgradeEffectByID(int id)
    {
        // Unknown IDs give null rather than throwing.
        if (upgradeEffects.ContainsKey(id))
        {
            return upgradeEffects[id];
        }
        else
        {
            return null;
        }
    }

    public SubUpgrade GetSubUpgradeByID(int id)
    {
        if (subUpgrades.ContainsKey(id))
        {
            // Each call returns a clone, so callers can change their sub-upgrade without altering
            // the shared template.
            return subUpgrades[id].GetClone();
        }
        else
        {
            return null;
        }
    }

    public List<ArmyUpgrade> GetArmyUpgrades()
    {
        // A new list, so callers can sort or filter it without touching the dictionary.
        return new List<ArmyUpgrade>(ArmyUpgrades.Values);
    }

    public Upgrade GetUpgradeByID(int id)
    {
        if (ArmyUpgrades.ContainsKey(id))
        {
            return ArmyUpgrades[id];
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Returns the first match in dictionary order when several upgrades share an unlock level.
    /// </summary>
    public Upgrade GetUpgradeByLevel(int lv)
    {
        foreach (var upgrade in ArmyUpgrades.Values)
        {
            if ((int)upgrade.UnlockLevel == lv)
                return upgrade;
        }

        return null;
    }

    public Upgrade GetNextArmyUpgrade(int lv)
    {
        // Sorted ascending by unlock level and the first strictly above lv is returned: with
        // levels 1, 3 and 5 and lv = 3, the level-5 upgrade comes back; with lv = 5, null.
        var upgradesByLevel = GetArmyUpgrades().OrderBy<ArmyUpgrade, ObscuredInt>(o => o.UnlockLevel).ToList();

        foreach (var upgrade in upgradesByLevel)
        {
            if ((int)upgrade.UnlockLevel > lv)
                return upgrade;
        }

        return null;
    }

    public int GetAvailableUpgrades(int lvl)
    {
        int count = 0;

        foreach (var upgrade in GetArmyUpgrades())
        {
            // Counts upgrades whose unlock level is at or below lvl, whatever their state: levels
            // 1, 3 and 5 with lvl = 3 give 2.
            if ((int) upgrade.UnlockLevel <= lvl)
                count++;
        }

        return count;
    }

    public void LoadUpgradeForNation(Enums.NationType newNation, Enums.NationType lastNation)
    {
        // Saving only happens after a load and only on a real switch, so the first load, or
        // reloading the same nation, does not overwrite a save.
        if (saveGameLoaded && lastNation != Enums.NationType.None && newNation != lastNation)
        {
            DebugController.Log("Save nation '" + lastNation + "'-values before switching to '" + newNation + "'");
            SaveValues(lastNation);
            // The old nation's running upgrade is saved with it and stops here, so that the new
            // nation's saved one is restored below; switching back restores the old one.
            isUpgrading = false;
            CurrentUpgrade = null;
        }

        // ParseUpgrades only adds IDs that are not yet in ArmyUpgrades, so entries already present
        // are kept and then have their state overwritten by LoadNationSave.
        ParseUpgrades(newNation);
        LoadNationSave(newNation);
        // Rebuilt explicitly because restoring a running upgrade in LoadNationSave does not touch
        // the cached effects.
        UpdateOverallUpgradeEffects();

    }

    /// <summary>
    /// Returns the BoidPool which should be used to spawn the current soldier type
    /// </summary>
    public BoidPool.PoolType GetSoldierType()
    {
        // Soldier1 is the fallback; the checks below can raise it.
        BoidPool.PoolType backup = BoidPool.PoolType.Soldier1;

        if (GetUpgradeByID(1002) != null && GetUpgradeByID(1002).GetSubUpgradesCount() > 0)
        {
            backup = BoidPool.PoolType.Soldier2;
        }

        // Runs after the 1002 check, so when both upgrades have sub-upgrades, Soldier3 wins.
        if (GetUpgradeByID(1005) != null && GetUpgradeByID(1005).GetSubUpgradesCount() > 0)
        {
            backup = BoidPool.PoolType.Soldier3;
        }

        return backup;
    }

    /// <summary>
    /// True when upgrade 1002 exists for this nation and has at least one sub-upgrade; the five
    /// methods below apply the same test to the other IDs in UpgradeId.
    /// </summary>
    public bool HasGoatUpgrade()
    {
        Upgrade goatUpgrade = GetUpgradeByID(1002);
        if (goatUpgrade != null && goatUpgrade.GetSubUpgradesCount() > 0)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public bool HasDragonUpgrade()
    {
        Upgrade dragonUpgrade = GetUpgradeByID(1005);
        if (dragonUpgrade != null && dragonUpgrade.GetSubUpgradesCount() > 0)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public bool HasBallistaUpgrade()
    {
        Upgrade dragonUpgrade = GetUpgradeByID(1102);
        if (dragonUpgrade != null && dragonUpgrade.GetSubUpgradesCount() > 0)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public bool HasCatapultUpgrade()
    {
        Upgrade dragonUpgrade = GetUpgradeByID(1105);
        if (dragonUpgrade != null && dragonUpgrade.GetSubUpgradesCount() > 0)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public bool HasDoubleTroubleUpgrade()
    {
        var dragonUpgrade = GetUpgradeByID(1205);
        bool result = false;

        if (dragonUpgrade != null)
        {
            result = dragonUpgrade.GetSubUpgradesCount() > 0;
        }
        return result;
    }

    public bool HasHeroicWorkAttitudeUpgrade()
    {
        var dragonUpgrade = GetUpgradeByID(1202);
        bool result = false;

        if (dragonUpgrade != null)
        {
            result = dragonUpgrade.GetSubUpgradesCount() > 0;
        }
        return result;
    }

    private void ParseEffects()
    {
        // Dictionary.Add throws on a duplicate ID, so each effect ID in the asset must be unique;
        // a missing UpgradeEffects field leaves the table empty.
        JSONObject jsonObject = new JSONObject(jsonUpgradeEffect.text);
        JSONObject upgradeEffectJson = jsonObject.GetField("UpgradeEffects");

        if (upgradeEffectJson != null)
        {
            for (int i = 0; i < upgradeEffectJson.list.Count; i++)
            {
                UpgradeEffect effect = UpgradeEffect.ParseUpgradeEffect(upgradeEffectJson.list[i]);
                upgradeEffects.Add(effect.ID, effect);
            }
        }
    }

    private void ParseSubUpgrades()
    {
        // Same shape as ParseEffects: a missing SubUpgrades field leaves the table empty, and
        // duplicate IDs make Add throw.
        JSONObject jsonObject = new JSONObject(jsonSubUpgrade.text);

        JSONObject subUpgradesJson = jsonObject.GetField("SubUpgrades");
        if (subUpgradesJson != null)
        {
            for (var i = 0; i < subUpgradesJson.list.Count; i++)
            {
                var subUpgrade = SubUpgrade.ParseSubUpgrade(subUpgradesJson.list[i]);
                subUpgrades.Add(subUpgrade.ID, subUpgrade);
            }
        }
    }

    private void ParseUpgrades(Enums.NationType nationType)
    {
        JSONObject jsonObject = new JSONObject(jsonUpgrades.text);
        // Each nation's definitions sit under a field named by the enum value's ToString; a nation
        // with no such field adds nothing.
        var json = jsonObject.GetField(nationType.ToString());
        if (json != null)
        {
            JSONObject armyUpgradeJson = json.GetField("ArmyUpgrades");

            if (armyUpgradeJson != null)
            {
                for (int i = 0; i < armyUpgradeJson.list.Count; i++)
                {
                    ArmyUpgrade armyUpgrade = ArmyUpgrade.ParseArmyUpgrade(armyUpgradeJson.list[i]);

                    // Null parse results and IDs already present are skipped instead of making Add
                    // throw.
                    if (armyUpgrade != null && !ArmyUpgrades.ContainsKey(armyUpgrade.GetID()))
                    {
                        ArmyUpgrades.Add(armyUpgrade.GetID(), armyUpgrade);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds a cloud-save array of {name, value} entries, one per playable nation other than None.
    /// The current nation is serialized from live state, which also refreshes its prefs entry; the
    /// others copy whatever is stored under their prefs key.
    /// </summary>
    public JSONObject SaveValues()
    {
        var json = new JSONObject();
        var currentNation = Player.Instance.CurrentNation.GetNationType();
        var nations = Player.Instance.GetPlayableNations();

        foreach (var nation in nations)
        {
            if (nation == Enums.NationType.None) continue;
            
            var objJson = new JSONObject();
            objJson.AddField("name", nation.ToString());

            if (nation == currentNation)
            {
                objJson.AddField("value", SaveValues(nation));
            }
            else
            {
                string savedGameString = ObscuredPrefs.GetString("ArmyUpgrades_" + nation, string.Empty); // Nation specific upgrade save
                objJson.AddField("value", new JSONObject(savedGameString));
            }

            json.Add(objJson);
        }

        return json;
    }

    /// <summary>
    /// Serializes the running upgrade and every non-Closed upgrade, stores the result under
    /// "ArmyUpgrades_" plus the nation name, and returns it; the nation argument only picks the
    /// key.
    /// </summary>
    public JSONObject SaveValues(Enums.NationType nationType)
    {
        if (!saveGameLoaded)
        {
            DebugController.LogWarning("Unable to save current nation upgrades, not loaded yet!");
            return null;
        }

        //Fill json-object with current variables
        JSONObject jsonObject = new JSONObject(JSONObject.Type.OBJECT);
        JSONObject currentUpgradeJson = new JSONObject(JSONObject.Type.OBJECT);
        // With nothing running, Id -1 and StartTime 0 are written; LoadNationSave stops at a
        // StartTime of 0 or below, so nothing is restarted from such a save.
        currentUpgradeJson.AddField("Id", CurrentUpgrade == null ? -1 : CurrentUpgrade.ID);
        currentUpgradeJson.AddField("StartTime", CurrentUpgrade == null ? 0 : Helpers.UnixTimestampFromDateTime(upgradeStartTime));
        jsonObject.AddField("CurrentUpgrade", currentUpgradeJson);

        JSONObject armyUpgradesJson = new JSONObject(JSONObject.Type.ARRAY);
        foreach (ArmyUpgrade armyUpgrade in ArmyUpgrades.Values)
        {
            if (armyUpgrade.GetState() == UpgradeState.Closed) // Skip closed
                continue;

            JSONObject armyUpgradeJson = armyUpgrade.SaveUpgrade();
            armyUpgradesJson.Add(armyUpgradeJson);
        }

        jsonObject.AddField("ArmyUpgrades", armyUpgradesJson);

        string savedGameString = "ArmyUpgrades_"+ nationType; // Nation specific upgrade save
        ObscuredPrefs.SetString(savedGameString, jsonObject.ToString());
        return jsonObject;
    }

    /// <summary>
    /// Without cloud data this loads the local save of the current nation. With cloud data, the
    /// current nation's entry is applied immediately and every other entry is written to prefs, to
    /// be read by LoadNationSave when the player switches to that nation.
    /// </summary>
    public void LoadValues(Enums.NationType currentNation, JSONObject jsonCloud = null)
    {
        if (jsonCloud == null || jsonCloud.list == null)
        {
            LoadNationSave(currentNation);
            return;
        }
        for (var i = 0; i < jsonCloud.list.Count; i++)
        {
            var jsonObj = jsonCloud.list[i];
            string nationName;
            jsonObj.GetField(out nationName, "name", Enums.NationType.None.ToString());
            // Enum.Parse throws on a name that is not a NationType, so each cloud entry needs a
            // valid name.
            var nation = (Enums.NationType)System.Enum.Parse(typeof(Enums.NationType), nationName);
            var nationJson = jsonObj.GetField("value");
            if (nation == currentNation)
            {
                LoadNationSave(nation, nationJson);
            }
            else
            {
                var savedGameString = "ArmyUpgrades_" + nation; // Nation specific upgrade save
                ObscuredPrefs.SetString(savedGameString, nationJson.ToString());
            }
        }
    }


    public void LoadNationSave(Enums.NationType nationType, JSONObject jsonCloud = null)
    {
        // Set first so that saves are allowed from here on, even when no save exists and the early
        // return below is taken.
        saveGameLoaded = true;

        //load string from save
        string savedGameString = "ArmyUpgrades_" + nationType; // Nation specific upgrade save
        JSONObject jsonObject = jsonCloud;
        if (jsonObject == null)
        {
            var tmpString = ObscuredPrefs.GetString(savedGameString, string.Empty);
            // A nation with no stored save keeps its parsed defaults, with unlock states refreshed
            // against the current level.
            if (string.IsNullOrEmpty(tmpString))
            {
                UpdateUpgradeUnlockStates();
                return;
            }
            jsonObject = new JSONObject(tmpString);
        }
        // upgrades
        var armyUpgrades = jsonObject.GetField("ArmyUpgrades");
        if (armyUpgrades != null)
        {
            foreach (var armyUpgradeJson in armyUpgrades.list)
            {
                int upgradeId;
                armyUpgradeJson.GetField(out upgradeId, "Id");
                // Entries without a positive Id are logged and skipped; the rest are matched
                // against ArmyUpgrades.
                if (upgradeId > 0)
                {
                    UpdateArmyUpgrade(upgradeId, armyUpgradeJson);
                }
                else
                {
                    DebugController.LogWarning("Unable to load Upgrade, Id is not set or 0!");
                }
            }
        }

        // Update unlock-state
        UpdateUpgradeUnlockStates();

        // in progress
        int currentUpgradeID = -1;
        var current = jsonObject.GetField("CurrentUpgrade");
        if (current != null)
        {
            current.GetField(out currentUpgradeID, "Id");
            int startTimeInSeconds;
            current.GetField(out startTimeInSeconds, "StartTime");

            // A missing or non-positive start time means nothing was running, so restoring stops
            // here.
            if (startTimeInSeconds <= 0)
            {
                return;
            }

            upgradeStartTime = Helpers.TimeFromUnixTimestamp(startTimeInSeconds);
        }

        // Restores the saved run with its original start time and no gold charge; if a run is
        // already active, the saved one is not restarted.
        if (!IsUpgrading && currentUpgradeID > 0)
        {
            StartUpgrade(currentUpgradeID, upgradeStartTime, false);
        }
    }

    /// <summary>
    /// A linear search by ID; a saved ID not among this nation's upgrades is ignored.
    /// </summary>
    private void UpdateArmyUpgrade(int id, JSONObject armyUpgradeJson)
    {
        foreach (var upgrade in ArmyUpgrades.Values)
        {
            if (upgrade.ID == id)
            {
                upgrade.LoadUpgrade(armyUpgradeJson);
                return;
            }
        }
    }


    private void UpdateUpgradeUnlockStates() {
        foreach (var au in ArmyUpgrades.Values)
        {
            if (au != null)
            {
                // The nation level is cast to int before being passed on.
                au.UpdateUnlockState((int)Player.Instance.CurrentNation.Level);
            }
        }
    }

    [ContextMenu("Reset all Upgrades")]
    public void ResetAllUpgrades()
    {
        foreach (var upgrade in ArmyUpgrades.Values)
        {
            upgrade.Reset();
        }
    }

    /// <summary>
    /// Returns the first upgrade in dictionary order of the given category whose CanUpgrade is
    /// true, or null.
    /// </summary>
    public ArmyUpgrade GetNextAvailableUpgrade(ArmyUpgradeCategory upgradeCategory = ArmyUpgradeCategory.Combat)
    {
        foreach (var pair in ArmyUpgrades)
        {
            if (pair.Value.UpgradeCategory != upgradeCategory)
                continue;
            if (pair.Value.CanUpgrade())
            {
                return pair.Value;
            }
        }
        return null;
    }

    public ArmyUpgrade GetRandomBuyableUpgrade()
    {
        List<ArmyUpgrade> buyableUpgrades = new List<ArmyUpgrade>();

        foreach (var pair in ArmyUpgrades)
        {
            var upgradeState = pair.Value.GetState();
            // Buyable here means CanUpgrade and neither Finished nor Premium; one of those is
            // chosen at random, or null when none qualify.
            if (pair.Value.CanUpgrade() && upgradeState != UpgradeState.Finished && upgradeState != UpgradeState.Premium)
            {
                buyableUpgrades.Add(pair.Value);
            }
        }

        if (buyableUpgrades.Count > 0)
        {
            buyableUpgrades.Shuffle();
            return buyableUpgrades[0];
        }

        return null;
    }

    public List<ArmyUpgrade> GetListOfUpgradesByType(ArmyUpgradeCategory upgradeCategory, int stopAtId = -1)
    {
        List<ArmyUpgrade> categoryUpgrades = new List<ArmyUpgrade>();
        foreach (var pair in ArmyUpgrades)
        {
            if (pair.Value.UpgradeCategory != upgradeCategory)
                continue;
            categoryUpgrades.Add(pair.Value);
        }
        // Sorted by ID so the "previous" upgrades of a category follow ID order.
        categoryUpgrades.Sort((a, b) => a.ID.CompareTo(b.ID));
        if (stopAtId > -1)
        {
            // stopAtId cuts the list before that ID, exclusive: IDs 1100, 1102 and 1105 with
            // stopAtId 1105 give [1100, 1102]. An ID that is not found returns the full list.
            var index = categoryUpgrades.FindIndex(upgrade => upgrade.ID == stopAtId);
            if (index > -1)
            {
                return categoryUpgrades.GetRange(0, index);
            }
        }
        return categoryUpgrades;
    }

    /// <summary>
    /// Method for checking if all skills of upgrade category where upgraded at least once. 
    /// </summary>
    /// <param name="upgradeId">For wich skill this is checked</param>
    /// <returns>Boolean if all skills are upgraded at least once</returns>
    public bool AreAllPreviousUpgradesAtLastOnceDone(int upgradeId)
    {
        // The ID must belong to an existing upgrade; the category and the cut-off both come from
        // it.
        ArmyUpgrade armyUpgrade = (ArmyUpgrade) GetUpgradeByID(upgradeId);
        List<ArmyUpgrade> previousUpgrades = GetListOfUpgradesByType(armyUpgrade.UpgradeCategory, upgradeId);
        if (previousUpgrades.Count == 0)
        {
            return true;
        }
        // An upgrade counts as done once GetLastDoneSubUpgrade returns something; with no earlier
        // upgrades in the category the answer is true.
        return previousUpgrades.All(preUpgrade => preUpgrade.GetLastDoneSubUpgrade() != null);
    }

    public bool AreAllUnlockedArmyUpgradesSeen()
    {
        foreach (var au in ArmyUpgrades.Values)
        {
            // Counts as unseen only if it is Open, flagged new, and unlocked at a level strictly
            // below the current nation level.
            if (au.GetState() == UpgradeState.Open && au.IsNew && au.UnlockLevel < Player.Instance.CurrentNation.Level)
            {
                return false;
            }
        }
        return true;
    }

    private void UpdateOverallUpgradeEffects()
    {
        // Rebuilt from a fresh total each time, so removed or closed upgrades drop out instead of
        // piling up.
        overallUpgradeEffects = new ArmyUpgradeEffect(true);
        foreach (var au in ArmyUpgrades.Values)
        {
            if (au.GetState() == UpgradeState.Closed)
                continue;
            overallUpgradeEffects.Add(au.GetActiveUpgradeEffects(true));
        }
    }

    /// <summary>
    /// Unlike the cached total, this includes every upgrade, Closed ones too, and passes false to
    /// GetActiveUpgradeEffects.
    /// </summary>
    public ArmyUpgradeEffect GetAllArmyUpgradeEffectsForPotion()
    {
        var effect = new ArmyUpgradeEffect(true);
        foreach (var au in ArmyUpgrades.Values)
        {
            effect.Add(au.GetActiveUpgradeEffects(false));
        }
        return effect;
    }
    
    // updates + returns the upgrade effects
    public ArmyUpgradeEffect GetActiveArmyUpgradEffects()
    {
        // Always rebuilt before returning, and the caller gets GetClone of the cache rather than
        // the cached object.
        UpdateOverallUpgradeEffects();
        return overallUpgradeEffects.GetClone();
    }

    /// <summary>
    /// Sums every sub-upgrade of every upgrade unlocked at or below the given level, whatever its
    /// state, as if all of them were fully bought.
    /// </summary>
    public ArmyUpgradeEffect GetArmyUpgradeEffectsMaxedToLevelForAi(int level)
    {
        var effect = new ArmyUpgradeEffect(true);
        foreach (var au in ArmyUpgrades.Values)
        {
            if (au.UnlockLevel > level)
                continue;
            foreach (var e in au.GetSubUpgradeList())
            {
                effect.Add(e.GetUpgradeEffects());
            }
        }
        return effect;
    }

    /// <summary>
    /// Walks the category in ID order, summing sub-upgrade effects up to and including
    /// subUpgradeId, then stops. If that ID is never found, all effects of the category are summed.
    /// </summary>
    public ArmyUpgradeEffect GetAccumulatedUpgradeEffectsOfCategory(ArmyUpgradeCategory category, int subUpgradeId)
    {
        var upgrades = GetListOfUpgradesByType(category);
        var effect = new ArmyUpgradeEffect();
        var found = false;
        foreach (var upgrade in upgrades)
        {
            foreach (var subUpgrade in upgrade.GetSubUpgradeList())
            {
                effect.Add(subUpgrade.GetUpgradeEffects());
                if (subUpgrade.ID == subUpgradeId)
                {
                    found = true;
                    break;
                }
            }
            if (found) break;
        }

        return effect;
    }

    public bool IsRangAttackEnabled()
    {
        // Enabled when upgrade 1100 is Finished, Done, Rented or Premium; a missing upgrade or any
        // other state gives false.
        var firstRangeUpgrade = GetUpgradeByID(1100);
        if (firstRangeUpgrade != null)
        {
            if (firstRangeUpgrade.GetState() == UpgradeState.Finished ||
                firstRangeUpgrade.GetState() == UpgradeState.Done ||
               (firstRangeUpgrade.GetState() == UpgradeState.Rented) ||
                firstRangeUpgrade.GetState() == UpgradeState.Premium)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Returns upgrade progress stats
    /// </summary>
    /// <returns>Number of unlocked subupgrades array at [0], num of total subupgrades at [1]</returns>
    public int[] GetUpgradeStats(bool withRenting = true)
    {
        int[] stats = new int[2];
        foreach (var upgrade in ArmyUpgrades.Values)
        {
            foreach (var subUpgrade in upgrade.GetSubUpgradeList())
            {
                // Every sub-upgrade of every upgrade counts toward the total, including those of
                // locked upgrades.
                stats[1]++;
                if (subUpgrade.UpgradeState == UpgradeState.Done || subUpgrade.UpgradeState == UpgradeState.Premium)
                {

                    stats[0] += 1;
                }

                // Rented sub-upgrades count as unlocked only when withRenting is true; they can
                // never match the Done/Premium test above, so nothing is counted twice.
                if (withRenting && subUpgrade.UpgradeState == UpgradeState.Rented)
                {
                    stats[0] += 1;
                }
            }
        }
        return stats;
    }

    /// <summary>
    /// Checks for upgrade with upgiven id if it is in given state.
    /// </summary>
    /// <param name="id">ID of the upgrade to be Checked</param>
    /// <param name="stateToCheck">State wich is to check.</param>
    /// <returns>If given ID is in stated State</returns>
    public bool CheckSpecificUpgradeForState(int id, UpgradeState stateToCheck)
    {
        // Unknown IDs give false rather than throwing.
        foreach (var upgrade in ArmyUpgrades.Values)
        {
            if (upgrade.ID == id)
            {
                return upgrade.GetState() == stateToCheck;
            }
        }
        return false;
    }

    /// <summary>
    /// Makes every upgrade rented last round permanent. Each FinishUpgrade call also fires
    /// OnUpgradeFinished and then points CurrentUpgrade back at the running upgrade, or null.
    /// </summary>
    public void UnlockRentedUpgrades()
    {
        foreach (var upgrade in RentedUpgradesLastRound)
        {
            CurrentUpgrade = GetUpgradeByID(upgrade.ID);
            FinishUpgrade(true);
        }
        // Cleared afterwards so a later call does not finish the same upgrades again.
        RentedUpgradesLastRound.Clear();
    }
    
    private void UpdateRentedUpgrade(bool saveRentedSkills = false)
    {
        // Training and tutorial rounds do not use up rentals.
        if (GameState.Instance.CurrentPlayMode == GameState.PlayMode.Training || TutorialController.Instance.IsInTutorial)
        {
            return;
        }

        // Check for rented upgrades
        RentedUpgradesLastRound.Clear();
        foreach (var keyValue in ArmyUpgrades)
        {
            if (keyValue.Value.GetState() == UpgradeState.Rented)
            {
                RentedUpgradesLastRound.Add(keyValue.Value);

                keyValue.Value.RentedForThisAmountOfMatches--;

                // When the counter reaches 0 the upgrade and each of its sub-upgrades revert to
                // Open, and the counter is reset for the next rental: a counter of 1 becomes 0 and
                // the rental ends.
                if (keyValue.Value.RentedForThisAmountOfMatches == 0)
                {
                    keyValue.Value.RentedForThisAmountOfMatches = ArmyUpgrade.MaxMatchAmoutForRenting;
                    keyValue.Value.SetUpgradeState(UpgradeState.Open);
                    foreach (var subUpgrade in keyValue.Value.GetSubUpgradeList())
                    {
                        subUpgrade.UpgradeState = UpgradeState.Open;
                    }
                }
            }
        }
        // Check for rented skills
        if (Player.Instance.CurrentNation.GetCurrentHero() != null) { 
            // Rented hero skills of the current hero count down the same way and revert to Open at
            // 0.
            foreach (var skill in Player.Instance.CurrentNation.GetCurrentHero().GetHeroSkills())
            {
                if (skill.SkillState == SkillState.Rented)
                {
                    skill.RentedForThisAmountOfMatches--;
                    if (skill.RentedForThisAmountOfMatches == 0)
                    {
                        skill.RentedForThisAmountOfMatches = HeroSkill.MaxMatchAmoutForRenting;
                        skill.SkillState = SkillState.Open;
                    }
                }
            }
        }
    }

    private void HandleOnRoundFinished(PhotonPlayer playerWhoWon)
    {
        // Compares Photon user IDs to decide whether the local player won the round.
        bool didIWin = playerWhoWon.userId == PhotonNetwork.player.userId;
        UpdateRentedUpgrade(didIWin);
    }

    private void HandleOnCancelGame(bool force)
    {
        // A cancelled game also counts as a played round for rentals.
        UpdateRentedUpgrade();
    }
}
