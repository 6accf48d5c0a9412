/*
 * Holds the player's profile for the session: a ruby wallet shared by every nation, the player
 * name, and a dictionary of nations parsed from a JSON TextAsset, one of which is active. Each
 * nation's data is stored under its type name in ObscuredPrefs. SwitchNation reads it back,
 * LoadValues fills the state from prefs or from a cloud JSON object, and SaveValues writes prefs
 * and returns the same data as JSON. Rewards enter through AddReward, and changes are broadcast
 * through static events for UI listeners. Instance is set in Awake, and nations are parsed once,
 * on the first SwitchNation or in Start.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using I2.Loc;
using JalraRia;

public class Player : MonoBehaviour
{
    public delegate void OnPlayerCollectGoldHandler(int amount);
    public delegate void OnPlayerCollectXpHandler(int amount);
    public delegate void OnPlayerRubyCountChangedHandler(int rubies, bool increase);
    public delegate void OnPlayerNotEnoughRubyCountHandler();
    public delegate void OnPlayerNameChangedHandler(string name);
    public delegate void OnNationChangedHandler(Enums.NationType nationType);

    /// <summary>
    /// The events are static, so listeners need no reference to the instance; each is raised only
    /// after a null check, that is, only when a handler is attached.
    /// </summary>
    public static event OnPlayerCollectGoldHandler OnPlayerCollectGold;

    public static event OnPlayerCollectXpHandler OnPlayerCollectXp;

    public static event OnPlayerRubyCountChangedHandler OnPlayerRubiesChanged;

    public static event OnPlayerNotEnoughRubyCountHandler OnPlayerNotEnoughRubies;

    public static event OnPlayerNameChangedHandler OnPlayerNameChanged;

    public static event OnNationChangedHandler OnNationChanged;

    /// <summary>
    /// Singleton reference assigned in Awake; if several Player objects wake, the last one assigned
    /// wins.
    /// </summary>
    public static Player Instance;

    /// <summary>
    /// JSON source whose "Nations" array ParseNations turns into Nation objects.
    /// </summary>
    public TextAsset jsonNation;

    private Nation currentNation;

    private Dictionary<Enums.NationType, Nation> nations = new Dictionary<Enums.NationType, Nation>();

    /// <summary>
    /// Set by ParseNations so that Start and SwitchNation parse only once, whichever of them runs
    /// first.
    /// </summary>
    private bool parsedNations;
    private ObscuredInt rubies;
    private string playerName;

    /// <summary>
    /// Current player nation; has reference to all other nations as well as their heroes
    /// </summary>
    public Nation CurrentNation
    {
        get { return currentNation;  }
        private set
        {
            currentNation = value;
            // Raised in SwitchNation before the nation's stored data is loaded, so listeners see
            // the nation as parsed, not yet restored.
            if (OnNationChanged != null)
            {
                OnNationChanged(currentNation.GetNationType());
            }
        }
    }

    public int NationId
    {
        // Returns 0 before any nation is selected, otherwise the nation's id as an int.
        get { return currentNation == null ? 0 : (int)currentNation.NationID; }
    }

    [ContextMenu("Test give 99% of xp before next Level Up")]
    private void TestSetAlmostLevelUp()
    {
        int reqXp = currentNation.GetXpAmountForLevelUp();
        // Example: a requirement of 1000 XP becomes floor(990.0) = 990.
        reqXp = Mathf.FloorToInt(reqXp * 0.99f);

        currentNation.AddNationXp(reqXp);
    }

    [ContextMenu("Test add 250xp to Nation")]
    private void TestAddNationXp()
    {
        currentNation.AddNationXp(250);
    }

    [ContextMenu("Test LevelUp Nation")]
    public void TestLevelUpNation()
    {
        // Grants exactly the amount the nation reports for its next level.
        currentNation.AddNationXp(currentNation.GetXpAmountForLevelUp());
    }

    [ContextMenu("Test LevelDown Nation")]
    public void TestLevelDownNation()
    {
        CurrentNation.TestLevelDownNation();
    }

    [ContextMenu("Test add 250xp to Hero")]
    private void TestAddHeroXp()
    {
        Hero hero = currentNation.GetCurrentHero();

        if(hero != null)
        {
            hero.AddXp(250);
        }
    }

    [ContextMenu("Test Levelup Hero")]
    public void TestLevelUpHero()
    {
        // Nations without a current hero are skipped silently, as in the other hero test methods.
        Hero hero = currentNation.GetCurrentHero();

        if(hero != null)
        {
            hero.AddXp(hero.GetXpAmountForLevelUp());
        }
    }

    [ContextMenu("Test LevelDown Hero")]
    public void TestLevelDownHero()
    {
        Hero hero = currentNation.GetCurrentHero();
        if (hero != null)
        {
            hero.TestLevelDownHero();
        }
    }

    [ContextMenu("Test Switch Nation")]
    private void TestSwitchNation()
    {
        // Only toggles between Vikings and Romans; any other nation type leaves the selection
        // unchanged.
        switch (currentNation.GetNationType())
        {
            case Enums.NationType.Vikings:
                SwitchNation(Enums.NationType.Romans);
                break;
            case Enums.NationType.Romans:
                SwitchNation(Enums.NationType.Vikings);
                break;
        }
    }

    /// <summary>
    /// Rubies are global and shared between all nations
    /// </summary>
    public ObscuredInt Rubies
    {
        get { return rubies; }
        private set
        {
            // Computed before the assignment so listeners learn the direction. Example: 100 to 150
            // reports true, and an equal value reports false.
            bool increase = value > rubies;
            rubies = value;
            if (OnPlayerRubiesChanged != null)
            {
                OnPlayerRubiesChanged(rubies, increase);
            }
        }
    }

    public bool HasEnoughRubies(int amount)
    {
        // A shortfall raises OnPlayerNotEnoughRubies before the result is returned, so callers
        // that only check also trigger the UI notice. Example: with 40 rubies a cost of 50 fires
        // the event and returns false, while a cost of 40 returns true with no event.
        if (rubies < amount && OnPlayerNotEnoughRubies != null)
        {
            OnPlayerNotEnoughRubies();
        }
        return rubies >= amount;
    }

    public void AddRubies(int amount)
    {
        // Negative amounts are ignored rather than flipping direction; the change goes through the
        // Rubies setter, which raises OnPlayerRubiesChanged.
        if (amount < 0)
        {
            return;
        }
        Rubies += amount;
    }

    public void RemoveRubies(int amount)
    {
        if (amount < 0)
        {
            return;
        }
        // Same guard as AddRubies; the setter reports increase as false.
        Rubies -= amount;
    }

    /// <summary>
    /// Player removed rubies from wallet. Logs currency sink.
    /// </summary>
    public void RemoveRubies(int amount, SinkType sinkType)
    {
        // A negative amount returns before both the removal and the sink log, so only amounts
        // actually removed are logged.
        if (amount < 0)
        {
            return;
        }
        RemoveRubies(amount);
        AnalyticsController.Instance.LogCurrencySink(RewardType.Rubies, amount, sinkType);
    }

    public bool IsLowLevelPlayer()
    {
        // The boundary is inclusive and matches the first band in GetMatchMakingTier.
        return currentNation.Level <= Balancing.Instance.LowLevelPlayer;
    }

    public int GetMatchMakingTier()
    {
        // Bands are checked from low to high and the first match wins, giving base tiers 0, 10, 20
        // or 30, so the Balancing thresholds are expected to ascend. Example: a level above
        // LowLevelPlayer but within MidLevelPlayer on MagicForest yields 10 + 1 = 11.
        if (currentNation.Level <= Balancing.Instance.LowLevelPlayer)
        {
            return GetMatchMakingTierForCurrentMap(0);
        }

        if (currentNation.Level <= Balancing.Instance.MidLevelPlayer)
        {
            return GetMatchMakingTierForCurrentMap(10);
        }

        if (currentNation.Level <= Balancing.Instance.HighLevelPlayer)
        {
            return GetMatchMakingTierForCurrentMap(20);
        }
        else 
        {
            return GetMatchMakingTierForCurrentMap(30);
        }
    }

    private int GetMatchMakingTierForCurrentMap(int firstTier)
    {
        // A map offset is added to the band: VolcanoIsland 0, MagicForest 1, ThunderIsland 2. Any
        // other scene falls through to the base tier.
        int secondTier = 1;
        int thirdTier = 2;

        switch (NetworkController.Instance.CurrentPlayScene)
        {
            case NetworkController.PlayScene.Level_01_VolcanoIsland:
                return firstTier;
            case NetworkController.PlayScene.Level_02_MagicForest:
                return firstTier + secondTier;
            case NetworkController.PlayScene.Level_03_ThunderIsland:
                return firstTier + thirdTier;
        }

        return firstTier;
    }

    /// <summary>
    /// Grants the given reward to the player.
    /// </summary>
    public void AddReward(Reward reward)
    {
        switch (reward.GetRewardType())
        {
            case RewardType.Gold:
                //Core gameplay
                CurrentNation.AddGold(reward.GetRewardValue());
                //broadcast for ui listeners
                if (OnPlayerCollectGold != null)
                {
                    OnPlayerCollectGold(reward.GetRewardValue());
                }
                break;
            case RewardType.Rubies:
                //Core gameplay & ui
                AddRubies(reward.GetRewardValue());
                break;
            case RewardType.XP:
                // XP is given to player and current nation
                currentNation.AddNationXp(reward.GetRewardValue());
                // if nation has heroes, give same XP to current hero
                if(CurrentNation.GetCurrentHero() != null)
                {
                    CurrentNation.GetCurrentHero().AddXp(reward.GetRewardValue());
                }

                //broadcast for ui listeners
                if (OnPlayerCollectXp != null)
                {
                    OnPlayerCollectXp(reward.GetRewardValue());
                }
                break;
            case RewardType.Legion:
                LegionController.Instance.AddLegion(reward.GetRewardValue());
                break;

            case RewardType.Potion:
                // For potions the reward value is a buff id; each reward adds one unit, and an
                // unknown id adds nothing.
                Buff potion = BuffController.Instance.GetBuffByID(reward.RewardValue);
                if (potion != null) {
                    BuffController.Instance.AddPotionToInventory(potion.Id, 1);
                }
                break;
            default:
                // Unhandled reward types are only logged, and nothing is granted.
                Debug.LogWarning("Implement '" + reward.GetRewardType() + "' Reward for Player!");
                break;
        }
    }

    /// <summary>
    /// Name of the player
    /// </summary>
    public string PlayerName
    {
        get { return playerName; }
        set
        {
            // An unchanged name returns early, so the Photon name, the pref write and the event
            // happen only on real changes.
            if (playerName == value)
            {
                return;
            }
            playerName = value;
            // Mirrors the name to the Photon player name so other clients see it, then persists it
            // under "PlayerName".
            PhotonNetwork.player.name = playerName;
            ObscuredPrefs.SetString("PlayerName", playerName);
            if (OnPlayerNameChanged != null)
            {
                OnPlayerNameChanged(playerName);
            }
        }
    }

    /// <summary>
    /// Returns the types of all parsed nations.
    /// </summary>
    public List<Enums.NationType> GetPlayableNations()
    {
        List<Enums.NationType> playableNations = new List<Enums.NationType>();
        // The order follows the dictionary's enumeration, not a defined sort.
        foreach (KeyValuePair<Enums.NationType, Nation> keyValuePair in nations)
        {
            playableNations.Add(keyValuePair.Key);
        }
        return playableNations;
    }

    /// <summary>
    /// Selects target nation, loads its stored data and its upgrades.
    /// </summary>
    public void SwitchNation(Enums.NationType selectedNation)
    {
        // Parsing here lets SwitchNation run before Start, for example from LoadValues.
        if(!parsedNations)
		{
			ParseNations();
		}
		if(nations.ContainsKey(selectedNation))
        {
            // Captured before the assignment so UpgradeController receives both the old and the
            // new type; it is None when no nation was active yet.
            Enums.NationType previousNationType = (CurrentNation == null ? Enums.NationType.None : CurrentNation.GetNationType());
            CurrentNation = nations[selectedNation];

            // Stored nation JSON is keyed by the enum name; a missing key gives LoadNation an
            // empty string to parse.
            string nationData = ObscuredPrefs.GetString(selectedNation.ToString(), string.Empty);
            currentNation.LoadNation(new JSONObject(nationData));
            UpgradeController.Instance.LoadUpgradeForNation(selectedNation, previousNationType);
		} else
		{
			// Unknown types only log, and the current nation stays as it was.
			Debug.Log("Selected nation '" + selectedNation + "' not found!");
		}
    }

    void Awake() 
    {     
        Instance = this;
        // Kept across scene loads so the profile lives for the whole session.
        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
		if(!parsedNations)
		{
			ParseNations();
		}
    }

    void OnEnable()
    {
        // Paired with the removal in OnDisable so a disabled Player stops receiving the static
        // tutorial event.
        TutorialController.OnCurrentTutorialStepChanged += TutorialController_OnCurrentTutorialStepChanged;
    }

    void OnDisable()
    {
        TutorialController.OnCurrentTutorialStepChanged -= TutorialController_OnCurrentTutorialStepChanged;
    }

    void TutorialController_OnCurrentTutorialStepChanged(int currentTutorialStep)
    {
        // Only at tutorial step 1 and below nation level 2 does this grant XP equal to
        // GetRequiredXp. It goes through AddReward, so the current hero also gains it and
        // OnPlayerCollectXp fires.
        if (currentTutorialStep == 1)
        {
            if (currentNation.Level < 2)
            {
                AddReward(new Reward(RewardType.XP, currentNation.GetRequiredXp()));
            }
        }
    }

    /// <summary>
    /// Searches and returns the hero with the given id.
    /// </summary>
    public Hero GetNationHeroByID(int currentHeroID)
    {
        // Hero ids carry their nation in the hundreds by integer division. Example: 205 / 100 = 2,
        // so the nation with enum value 2 is asked for hero 205. Ids whose nation isn't parsed
        // return null.
        int heroNation = currentHeroID / 100;
        if (nations.ContainsKey((Enums.NationType)heroNation))
        {
            Nation foundNation = nations[(Enums.NationType)heroNation];
            return foundNation.GetHeroByID(currentHeroID);
        }
        return null;
    }

    /// <summary>
    /// Load playerdata from PlayerPreferences or online.
    /// </summary>
    public void LoadValues(JSONObject jsonPlayer = null)
    {
        // Strips every character outside ASCII letters and digits, for example "Jo_e 42!" becomes
        // "Joe42"; it is applied to names from both sources.
        Regex rgx = new Regex("[^a-zA-Z0-9]");

        //if there is no playerValue then load them from the player preferences
        if (jsonPlayer == null)
        {
            //Core gameplay
            Rubies = ObscuredPrefs.GetInt("Rubies", Balancing.Instance.RubiesAtStart);
            // Without stored prefs, rubies start at the Balancing amount and the nation value
            // defaults to 1.
            int nation = ObscuredPrefs.GetInt("CurrentNation", 1);

            // A stored 0 is mapped to Vikings instead of being cast.
            if (nation == 0)
            {
                //default value is vikings
                SwitchNation(Enums.NationType.Vikings);
            }
            else
            {
                SwitchNation((Enums.NationType)nation);
            }
            //UI
            PlayerName = rgx.Replace(ObscuredPrefs.GetString("PlayerName", ScriptLocalization.Get("Player.Name")), string.Empty);
        }
        else
        {
            // Core Gameplay
            int rubies;
            // The fallback is the current in-memory value, so a cloud object without a field keeps
            // the local value; PlayerName below works the same way.
            jsonPlayer.GetField(out rubies, "Rubies", Rubies);
            Rubies = rubies;

            // This local int shadows the currentNation field for the rest of the branch.
            int currentNation;
            jsonPlayer.GetField(out currentNation, "CurrentNation", 1);

            JSONObject jsonNations = jsonPlayer.GetField("Nations");
            
            if(jsonNations != null) 
            {
                List<string> nationKeys = jsonNations.keys;
                // Keys and list entries are paired by index, and Enum.Parse throws on a key that
                // isn't a NationType name.
                for (int i = 0; i < jsonNations.Count; i++)
                {
                    JSONObject jsonNationData = jsonNations.list[i];
                    Enums.NationType nationType = (Enums.NationType) Enum.Parse(typeof (Enums.NationType), nationKeys[i]);

                    // Only nations already in the dictionary are loaded, so this relies on
                    // ParseNations having run in Start or an earlier SwitchNation; otherwise every
                    // entry is skipped.
                    if (nations.ContainsKey(nationType))
                    {
                        nations[nationType].LoadNation(jsonNationData);
                        // Written back to prefs at once because SwitchNation below reloads the
                        // selected nation from ObscuredPrefs; without this, the older stored copy
                        // would overwrite the cloud data just loaded.
                        ObscuredPrefs.SetString(nationType.ToString(), nations[nationType].SaveNation().ToString());
                    }
                }
            }


            string playerName;
            jsonPlayer.GetField(out playerName, "PlayerName", PlayerName);
            PlayerName = rgx.Replace(playerName, string.Empty);

            if (currentNation == 0)
            {
                //default value is vikings
                SwitchNation(Enums.NationType.Vikings);
            }
            else
            {
                SwitchNation((Enums.NationType)currentNation);
            }

            //Core Gameplay
            SaveValues();
        }
    }

    /// <summary>
    /// Store data of player in PlayerPrefs and return same data as json for cloud save.
    /// </summary>
    public JSONObject SaveValues()
    {
        JSONObject jsonPlayer = new JSONObject();

        //Core Gameplay
        ObscuredPrefs.SetInt("Rubies", Rubies);
        jsonPlayer.AddField("Rubies", Rubies);

        ObscuredPrefs.SetString("PlayerName", PlayerName);
        jsonPlayer.AddField("PlayerName", PlayerName);

        // A current nation is required here; before the first SwitchNation the field is null.
        ObscuredPrefs.SetInt("CurrentNation", (int)currentNation.GetNationType());
        jsonPlayer.AddField("CurrentNation", (int)currentNation.GetNationType());

        JSONObject jsonNations = new JSONObject(JSONObject.Type.ARRAY);
        foreach (KeyValuePair<Enums.NationType, Nation> nation in nations)
        {
            // The None entry is neither stored nor exported.
            if (nation.Key == Enums.NationType.None)
            {
                continue;
            }
            ObscuredPrefs.SetString(nation.Key.ToString(), nation.Value.SaveNation().ToString());
            jsonNations.AddField(nation.Key.ToString(), nation.Value.SaveNation());
        }

        jsonPlayer.AddField("Nations", jsonNations);

        return jsonPlayer;
    }

    private void ParseNations()
    {
        // Parses the text on every call; callers guard with parsedNations.
        JSONObject json = new JSONObject(jsonNation.text);

        JSONObject nationsPath = json.GetField("Nations");

        if(nationsPath != null)
        {
            for (int i = 0; i < nationsPath.list.Count; i++)
            {
                // parse each nation
                Nation nation = Nation.ParseNation(nationsPath.list[i]);
                // Entries that ParseNation returns as null are skipped, and a second nation with
                // the same type makes Dictionary.Add throw.
                if (nation != null)
                {
                    //add created nation to list of all nations (but inactive at the moment)
                    nations.Add(nation.GetNationType(), nation);
                }
            }
        }
        
        // Set even when "Nations" is missing, so parsing is not retried.
        parsedNations = true;
    }

}
