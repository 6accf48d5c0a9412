/*
 * Tracks the player's mission progress. Awake reads mission definitions from two JSON text assets,
 * and OnEnable subscribes handlers to gameplay events. Each handler filters for the local player's
 * own group and forwards a type, target and increment to CheckMission, which passes it to the
 * current Mission and raises OnMissionUpdate. A battle quest is a list of missions whose averaged
 * completion gives chest progress; once every mission in it is done, GetNextMission raises
 * OnBattleQuestCompleted with the next chest content and generates a new quest. SaveValues and
 * LoadValues keep the quest and the mission-type rotation in ObscuredPrefs.
 */
using JalraRia.SwarmLogic;
using JalraRia.ConquerObject;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using JalraRia.Inapp_Billing;

public class MissionController : MonoBehaviour
{
    //STATIC
    public static MissionController Instance;

    //TEXTASSET
    [SerializeField]
    private TextAsset MissionTextAsset;
    [SerializeField]
    private TextAsset TutorialMissionTextAsset;

    //EVENTS
    public delegate void OnMissionCompleteHandler(Mission mission);
    /// <summary>
    /// Raised by CheckFinishMission once the current mission reports done, before the controller
    /// decides whether to move on.
    /// </summary>
    public static event OnMissionCompleteHandler OnMissionComplete;
    public delegate void OnMissionUpdateHandler(Mission mission);
    /// <summary>
    /// Raised after every CheckMission call that reaches a current mission, whether or not that
    /// call changed its progress.
    /// </summary>
    public static event OnMissionUpdateHandler OnMissionUpdate;
    public delegate void OnMissionCreatedHandler(Mission mission);
    /// <summary>
    /// Raised when a tutorial mission is selected and again when the last game panel closes while
    /// an unfinished mission exists, so listeners can redraw it.
    /// </summary>
    public static event OnMissionCreatedHandler OnMissionCreated;
    public delegate void OnBattleQuestCompletedHandler(ChestContent chestContent);
    /// <summary>
    /// Raised from GetNextMission only when no mission in the quest list is left undone; it carries
    /// the chest content fetched at that moment.
    /// </summary>
    public static event OnBattleQuestCompletedHandler OnBattleQuestCompleted;

    //FIELDS
    DateTime dailyMissionGenerationTime;

    /// <summary>
    /// The mission that event checks advance. In battle mode it is a reference to one entry of
    /// missionsToBeDoneToGetNextChest; in tutorial mode it is an entry of possibleTutorialMissions.
    /// </summary>
    [SerializeField]
    private Mission currentMission;
    /// <summary>
    /// Keyed by MissionID, so a second definition with the same ID makes Dictionary.Add throw
    /// during parsing.
    /// </summary>
    private Dictionary<string, Mission> possibleMissions = new Dictionary<string, Mission>();
    private Dictionary<string, Mission> possibleTutorialMissions = new Dictionary<string, Mission>();
    /// <summary>
    /// The current battle quest; the chest is earned when every entry here is done.
    /// </summary>
    private List<Mission> missionsToBeDoneToGetNextChest = new List<Mission>();
    [SerializeField]
    private int missionsToBeDoneToGetNextChestMissionCount = 1;
    /// <summary>
    /// Filter used for random picks; it advances once per randomly generated mission and is saved
    /// with the quest.
    /// </summary>
    private MissionType nextMissionType = MissionType.Battle;
    [SerializeField]
    private float battleQuestProgressLastChecked;
    public float BattleQuestProgressLastChecked { get { return battleQuestProgressLastChecked; } }
    /// <summary>
    /// Limits the strength check to one count per round; cleared when a match countdown ends.
    /// </summary>
    private bool isMissionCheckedThisRound;

    //UNITY HOOKS

    void Awake()
    {
        Instance = this;
        // Parsing here fills both dictionaries before OnEnable handlers or LoadValues can read
        // them.
        ParseMissions();
    }

    void OnEnable()
    {
        // These events are static, so they would keep calling this object after it is disabled
        // unless OnDisable removes each handler again.
        SwarmGroupController.OnNewSwarmGroupMoveOrder += OnNewSwarmGroupMoveOrder;
        SwarmGroupController.OnPlayerKilled += OnPlayerKilled;
        SwarmGroupController.OnGroupSplitStarted += OnGroupSplitStarted;
        SwarmGroupController.OnShowHideGroup += OnShowHideGroup;
        SwarmGroupController.OnRangeAttackFired += OnRangeAttackFired;
        SwarmGroupController.OnRangeAttackInitialized += OnRangeAttackInitialized;
        SwarmGroupController.OnSwarmGroupStrengthChanged += HandleOnSwarmGroupStrengthChanged;
        GUIController.OnGamePanelOpenClose += OnGamePanelOpenClose;
        LogoAnimationCanvas.OnMatchCountdownEnded += HandleOnMatchCountdownEnded;
        GuiGameRespawn.OnRespawnWithAmountOfLegions += HandleOnRespawnWithAmountOfLegions;
        SwarmEnergy.OnIsNoEnergyState += HandleOnIsNoEnergyState;
        SwarmsController.OnPlayerSwarmHitCritical += HandleOnPlayerSwarmHitCritical;
        PlayerStats.OnBattleWon += HandleOnBattleWon;
        PowerUp.OnPowerUpCollected += HandleOnPowerUpCollected;
        PowerUpManager.OnPowerUpUsed += HandleOnPowerUpUsed;
        MainUIController.OnGameScreenChanged += HandleOnGameScreenChanged;
        BuffController.OnPotionBuffUsed += HandleOnPotionBuffUsed;
        GuiLeaderboardResult.OnGameResultKnown += HandleOnGameResultKnown;
    }

    void OnDisable()
    {
        // Mirrors every subscription in OnEnable; adding an event there without removing it here
        // leaves a dangling handler.
        SwarmGroupController.OnNewSwarmGroupMoveOrder -= OnNewSwarmGroupMoveOrder;
        SwarmGroupController.OnPlayerKilled -= OnPlayerKilled;
        SwarmGroupController.OnGroupSplitStarted -= OnGroupSplitStarted;
        SwarmGroupController.OnShowHideGroup -= OnShowHideGroup;
        SwarmGroupController.OnRangeAttackFired -= OnRangeAttackFired;
        SwarmGroupController.OnRangeAttackInitialized -= OnRangeAttackInitialized;
        SwarmGroupController.OnSwarmGroupStrengthChanged -= HandleOnSwarmGroupStrengthChanged;
        GUIController.OnGamePanelOpenClose -= OnGamePanelOpenClose;
        LogoAnimationCanvas.OnMatchCountdownEnded -= HandleOnMatchCountdownEnded;
        GuiGameRespawn.OnRespawnWithAmountOfLegions -= HandleOnRespawnWithAmountOfLegions;
        SwarmEnergy.OnIsNoEnergyState -= HandleOnIsNoEnergyState;
        SwarmsController.OnPlayerSwarmHitCritical -= HandleOnPlayerSwarmHitCritical;
        PlayerStats.OnBattleWon -= HandleOnBattleWon;
        PowerUp.OnPowerUpCollected -= HandleOnPowerUpCollected;
        PowerUpManager.OnPowerUpUsed -= HandleOnPowerUpUsed;
        MainUIController.OnGameScreenChanged -= HandleOnGameScreenChanged;
        BuffController.OnPotionBuffUsed -= HandleOnPotionBuffUsed;
        GuiLeaderboardResult.OnGameResultKnown -= HandleOnGameResultKnown;
    }

    //CALLBACKS

    private void HandleOnGameResultKnown(int rank)
    {
        // Hero usage is only counted for matches that were not canceled; the hero id 100, 102 or
        // 101 selects which usage target gets one step. The rank argument is not used.
        if (Player.Instance.CurrentNation.GetCurrentHero() != null)
        {
            if (!GameController.Instance.GameCanceled)
            {
                if (Player.Instance.CurrentNation.GetCurrentHero().Id == 100)
                {
                    CheckMission(MissionType.Hero, MissionTarget.NugrimUsage, 1);
                }
                if (Player.Instance.CurrentNation.GetCurrentHero().Id == 102)
                {
                    CheckMission(MissionType.Hero, MissionTarget.BjornUsage, 1);
                }
                if (Player.Instance.CurrentNation.GetCurrentHero().Id == 101)
                {
                    CheckMission(MissionType.Hero, MissionTarget.MjoelnarUsage, 1);
                }
            }
        }
        // The upgrade checks run even for canceled games, and each owned upgrade sends its own
        // check, so one result can send several Forge checks.
        if (UpgradeController.Instance.HasBallistaUpgrade())
        {
            CheckMission(MissionType.Forge, MissionTarget.PlayWithBallista, 1);

        }
        if (UpgradeController.Instance.HasCatapultUpgrade())
        {
            CheckMission(MissionType.Forge, MissionTarget.PlayWithCatapult, 1);
        }
        if (UpgradeController.Instance.HasDragonUpgrade())
        {
            CheckMission(MissionType.Forge, MissionTarget.PlayWithDragon, 1);
        }
        if (UpgradeController.Instance.HasGoatUpgrade())
        {
            CheckMission(MissionType.Forge, MissionTarget.PlayWithGoat, 1);
        }
        if (UpgradeController.Instance.HasDoubleTroubleUpgrade())
        {
            CheckMission(MissionType.Forge, MissionTarget.PlayWithDoubleTrouble, 1);
        }
        if (UpgradeController.Instance.HasHeroicWorkAttitudeUpgrade())
        {
            CheckMission(MissionType.Forge, MissionTarget.PlayWithHerolikeWork, 1);
        }
    }

    private void HandleOnPowerUpUsed(SwarmGroupController swarmGroup, PowerUp.PowerUpType powerUp, Vector3 origin)
    {
        // Only a BoidMagnet used by a group that is both owned locally and a player group counts.
        if (swarmGroup.photonView.isMine && swarmGroup.IsPlayerGroup() && powerUp == PowerUp.PowerUpType.BoidMagnet)
        {
            CheckMission(MissionType.PowerUp, MissionTarget.BoidMagnetUsage, 1);
        }
    }

    private void HandleOnPowerUpCollected(int consumerId, PowerUp.PowerUpType powerUp, Vector3 origin, bool randomize)
    {
        // The consumer is compared with the local Photon player id, so pickups by other players
        // are ignored.
        if (consumerId == PhotonNetwork.player.ID)
        {
            CheckMission(MissionType.MapProp, MissionTarget.PowerUp, 1);
        }
    }

    private void HandleOnBattleWon()
    {
        CheckMission(MissionType.Battle, MissionTarget.BattleWon, 1);
    }

    private void HandleOnPlayerSwarmHitCritical(float delay = 1f)
    {
        CheckMission(MissionType.Battle, MissionTarget.CriticalHit, 1);
    }

    private void HandleOnIsNoEnergyState(bool isNoEnergy, int groupID, bool isMine, bool isPlayerGroup)
    {
        if (isMine && isPlayerGroup && isNoEnergy)
        {
            CheckMission(MissionType.Battle, MissionTarget.NoEnergyLeft, 1);
        }
    }

    private void HandleOnRespawnWithAmountOfLegions(int selectedLegions)
    {
        // Only respawns with exactly 3 or exactly 5 legions send a check; any other count sends
        // nothing.
        if (selectedLegions == 3)
        {
            CheckMission(MissionType.Battle, MissionTarget.LegionRespawn3, 1);
        }
        if (selectedLegions == 5)
        {
            CheckMission(MissionType.Battle, MissionTarget.LegionRespawn5, 1);
        }
    }

    private void HandleOnMatchCountdownEnded(bool afterRespawn)
    {
        // Starts a new round for the strength check below.
        isMissionCheckedThisRound = false;
    }

    private void HandleOnSwarmGroupStrengthChanged(int newGroupStrength, int groupID, bool isMine, bool isPlayerGroup)
    {
        // Fires on the first change to a strength of 9 or more in a round; for example strength
        // going 8, 9, 10 sends one check, at 9, and the flag blocks the check at 10.
        if (isMine && isPlayerGroup && newGroupStrength >= 9 && !isMissionCheckedThisRound)
        {
            isMissionCheckedThisRound = true;
            CheckMission(MissionType.Battle, MissionTarget.ReachStrength10, 1);
        }
    }

    void OnGamePanelOpenClose(bool isAnyGamepanelOpen)
    {
        // Any open game panel hides the mission display; closing shows it again only for an
        // unfinished mission.
        if (isAnyGamepanelOpen)
        {
            GUIController.Instance.ShowMission(false);
        }
        else
        {
            if (currentMission != null && !currentMission.IsDone())
            {
                GUIController.Instance.ShowMission(true);
                if (OnMissionCreated != null)
                {
                    OnMissionCreated(currentMission);
                }
            }
        }
    }

    void OnRangeAttackInitialized(int swarmID, bool isMine, bool isPlayerGroup)
    {
        if (isMine && isPlayerGroup)
        {
            CheckMission(MissionType.Battle, MissionTarget.RangeInit, 1);
        }
    }

    void OnRangeAttackFired(Vector3 origin, int grouID, bool isMine, bool isPlayerGroup)
    {
        if (isMine && isPlayerGroup)
        {
            CheckMission(MissionType.Battle, MissionTarget.RangeFire, 1);
        }
    }

    void OnGroupSplitStarted(int groupId)
    {
        if (groupId == PhotonNetwork.player.ID)
        {
            CheckMission(MissionType.Battle, MissionTarget.Split, 1);
        }
    }

    void OnShowHideGroup(int groupID, bool isMine, bool isPlayerGroup, bool isHidden)
    {
        if (isMine && isPlayerGroup && isHidden)
        {
            CheckMission(MissionType.MapProp, MissionTarget.Tree, 1);
        }
    }

    void OnPlayerKilled(int victimId, int killerId, bool victimWasPlayer, SwarmController.HitByType hitByType)
    {
        // Counts every death whose victim id differs from the local player's id; killerId and
        // victimWasPlayer are not consulted.
        if (victimId != PhotonNetwork.player.ID)
        {
            CheckMission(MissionType.Battle, MissionTarget.Army, 1);
        }
    }

    void OnNewSwarmGroupMoveOrder(int ownerId, Vector3 targetPoint)
    {
        if (ownerId == PhotonNetwork.player.ID)
        {
            CheckMission(MissionType.Battle, MissionTarget.Move, 1);
        }
    }

    //METHODS

    private double GetHoursSinceLastDailyMissionStart()
    {
        // A default DateTime means no generation time has been recorded, and infinity makes any
        // hours-elapsed comparison treat it as long overdue.
        if (dailyMissionGenerationTime.Equals(default(DateTime)))
        {
            return double.PositiveInfinity;
        }

        DateTime now;
        // Server time is preferred when available so the result does not depend on the device
        // clock; otherwise device UTC is used.
        if (TimeController.Instance != null && TimeController.Instance.ServerTimeIsAvailable)
        {
            now = TimeController.Instance.CurrentServerUTCTime;
        }
        else
        {
            now = DateTime.UtcNow;    
        }
        return (now - dailyMissionGenerationTime).TotalHours;
    }

    private void HandleOnGameScreenChanged(GameScreen gameScreen)
    {
        // Only entering the forge video mini game counts as renting a skill.
        if (gameScreen != GameScreen.ForgeVideoMiniGame)
        {
            return;
        }

        CheckMission(MissionType.Forge, MissionTarget.RentASkill, 1);
    }

    private void HandleOnPotionBuffUsed(int id)
    {
        CheckMission(MissionType.Potion, MissionTarget.RespawnWithPotion, 1);
    }

    public void GenerateBattleQuest(int overrideMissionIndex = -1)
    {
        // Reset happens before the early returns, so progress reads 0 even when no quest is
        // generated.
        battleQuestProgressLastChecked = 0;
        // No quest is built in the tutorial, in training, or while either singleton is missing;
        // the old quest list then stays untouched.
        if (TutorialController.Instance == null || TutorialController.Instance.IsInTutorial)
        {
            return;
        }

        if (GameState.Instance == null || GameState.Instance.CurrentPlayMode == GameState.PlayMode.Training)
        {
            return;
        }

        // With no parsed definitions the quest list is neither cleared nor refilled.
        if (possibleMissions.Count > 0)
        {
            missionsToBeDoneToGetNextChest.Clear();
            for (int missionIndex = 0; missionIndex < missionsToBeDoneToGetNextChestMissionCount; missionIndex++)
            {
                List<Mission> missions = possibleMissions.Values.ToList();
                // Default pick, replaced below in both branches.
                Mission mission = missions[0];

                int missionindex = overrideMissionIndex;
                if (missionindex == -1)
                {
                    List<Mission> tempList = new List<Mission>();
                    foreach (Mission tempMission in missions)
                    {
                        // Mission M29 is left out while the first upgrade stat minus the upgrades
                        // available at the nation's level is above 0.
                        if (tempMission.MissionID == "M29" && UpgradeController.Instance.GetUpgradeStats()[0] - UpgradeController.Instance.GetAvailableUpgrades((int)Player.Instance.CurrentNation.Level) > 0)
                        {
                            continue;
                        }
                        // Candidates must match the rotating type and not require a higher nation
                        // level than the player has.
                        if (tempMission.MissionType == nextMissionType && tempMission.MinNationLevel <= (int)Player.Instance.CurrentNation.Level)
                        {
                            tempList.Add(tempMission);
                        }
                    }
                    // With no candidate of the wanted type, every definition becomes a candidate.
                    if (tempList.Count == 0)
                    {
                        tempList.AddRange((List<Mission>)missions);
                    }

                    // The integer Random.Range excludes its upper bound, so the index is always
                    // inside tempList.
                    missionindex = UnityEngine.Random.Range(0, tempList.Count);
                    mission = tempList[missionindex];

                    // Steps to the next integer value of MissionType and wraps back to Battle
                    // after Split, so consecutive random picks cycle through the types.
                    if (nextMissionType != MissionType.Split)
                    {
                        nextMissionType = (MissionType)((int)nextMissionType + 1);
                    }
                    else
                    {
                        nextMissionType = MissionType.Battle;
                    }
                }
                else
                {
                    // An override index selects from the full definition list, not the filtered
                    // one, and leaves the type rotation unchanged.
                    mission = missions[missionindex];
                }
                if (mission == null)
                {
                    return;
                }

                // Prevents handing out the same mission twice in a row by moving one place
                // further, wrapping with modulo; with 10 definitions, index 9 becomes 0.
                if (currentMission != null && currentMission.MissionID == mission.MissionID)
                {
                    missionindex = (missionindex + 1) % missions.Count;
                    mission = missions[missionindex];
                }
                // The chosen object is the same instance held in possibleMissions, so
                // ResetProgress changes the stored definition too; with several slots,
                // currentMission ends as the last one added.
                currentMission = mission;

                currentMission.ResetProgress();

                missionsToBeDoneToGetNextChest.Add(currentMission);
            }
        }

    }

    private void ParseMissions()
    {
        // Entries that parse to null are skipped; a duplicate MissionID throws from Add.
        JSONObject json = new JSONObject(MissionTextAsset.text);
        possibleMissions.Clear();
        for (int i = 0; i < json.list.Count; i++)
        {
            Mission mission = Mission.ParseMission(json.list[i]);
            if (mission != null)
            {
                possibleMissions.Add(mission.MissionID, mission);
            }
        }

        // Tutorial definitions are parsed the same way into their own dictionary.
        JSONObject tmJson = new JSONObject(TutorialMissionTextAsset.text);
        possibleTutorialMissions.Clear();
        for (int i = 0; i < tmJson.list.Count; i++)
        {
            Mission mission = Mission.ParseMission(tmJson.list[i]);
            if (mission != null)
            {
                possibleTutorialMissions.Add(mission.MissionID, mission);
            }
        }
    }

    public void GenerateTutorialMission(int tutorialMissionStep = 1)
    {

        // The step number is matched against MissionID as text, so step 1 selects the mission with
        // ID "1"; with no match currentMission keeps its old value, and progress is not reset
        // here.
        if (possibleTutorialMissions.Count > 0)
        {
            List<Mission> missions = possibleTutorialMissions.Values.ToList();
            for (int i = 0; i < missions.Count; i++)
            {
                if (missions[i].MissionID == tutorialMissionStep.ToString())
                {
                    currentMission = missions[i];
                    if (GUIController.Instance != null)
                    {
                        GUIController.Instance.ShowMission(true);
                    }
                    if (OnMissionCreated != null)
                    {
                        OnMissionCreated(currentMission);
                    }
                }
            }
        }
    }

    public void CreateFirstMissionAfterTutorial()
    {
        // Index 5 selects the sixth entry of the full definition list, bypassing the random type
        // filter.
        GenerateBattleQuest(5);
    }

    public void AbortCurrentMission()
    {
        currentMission = null;
        // Re-parsing replaces the definitions with fresh objects, dropping progress that
        // ResetProgress and CheckMission wrote into the shared instances.
        ParseMissions();
        if (GUIController.Instance != null)
        {
            GUIController.Instance.ShowMission(false);
        }
    }

    public float GetMissionChestProgress()
    {
        // Each done mission adds 1 and each undone one adds its fraction; two missions, one done
        // and one at 3 of 6, give (1 + 0.5) / 2 = 0.75. An empty list gives 0 / 0, which in float
        // is NaN.
        float progress = 0f;
        foreach (Mission mission in missionsToBeDoneToGetNextChest)
        {
            if (mission.IsDone())
            {
                progress++;
            }
            else
            {
                progress += (float)mission.CurrentValue / (float)mission.TargetValue;
            }
        }
        battleQuestProgressLastChecked = progress / missionsToBeDoneToGetNextChest.Count;
        return battleQuestProgressLastChecked;
    }

    public void GetNextMission()
    {
        // Picks the first undone mission in list order.
        currentMission = null;
        foreach (Mission mission in missionsToBeDoneToGetNextChest)
        {
            if (!mission.IsDone())
            {
                currentMission = mission;
                break;
            }
        }
        // With every mission done, the chest is announced, a new quest is generated, and the
        // recursive call selects from the new list.
        if (currentMission == null)
        {
            if (OnBattleQuestCompleted != null)
            {
                OnBattleQuestCompleted(MysteryChestController.Instance.GetNextChestContent());
            }
            GenerateBattleQuest();
            GetNextMission();
        }
    }

    public void LoadValues(JSONObject jsonMissionData)
    {
        // Data passed in wins; otherwise the saved string is read, and with nothing saved a fresh
        // quest is generated and the saved type rotation is not restored.
        JSONObject missionDataJSON = jsonMissionData;
        if (jsonMissionData == null)
        {
            String jsonString = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString("BattleQuest", string.Empty);
            if (String.IsNullOrEmpty(jsonString))
            {
                GenerateBattleQuest();
                return;
            }

            missionDataJSON = new JSONObject(jsonString);
        }

        if (missionDataJSON != null)
        {
            // Saved data that is not an array leaves the current quest list unchanged.
            if (missionDataJSON.IsArray)
            {
                missionsToBeDoneToGetNextChest.Clear();
                foreach (JSONObject element in missionDataJSON.list)
                {
                    // Each saved entry becomes a new Mission object, separate from the parsed
                    // definitions.
                    Mission jsonMissionDataMission = new Mission();
                    jsonMissionDataMission.Load(element);
                    bool missionForImprovementMissionCountFixFound = false;
                    // A saved mission is kept only if some current definition has the same target
                    // and type, so entries whose definitions were removed are dropped on load.
                    foreach (KeyValuePair<string, Mission> savedPosibbleMission in possibleMissions)
                    {
                        if (savedPosibbleMission.Value.MissionTarget == jsonMissionDataMission.MissionTarget && savedPosibbleMission.Value.MissionType == jsonMissionDataMission.MissionType)
                        {
                            missionForImprovementMissionCountFixFound = true;
                            break;
                        }
                    }

                    if (missionForImprovementMissionCountFixFound)
                    {
                        missionsToBeDoneToGetNextChest.Add(jsonMissionDataMission);
                    }
                    
                }
            }
        }

        // Generation here runs before the saved rotation is restored below, so it uses the
        // rotation value held before loading.
        if (missionsToBeDoneToGetNextChest.Count == 0)
        {
            GenerateBattleQuest();
        }

        // Defaults to 1 when nothing is stored; the int is cast straight to MissionType.
        int missionTypeIteration = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("BattleQuestMissionTypeIteration", 1);
        nextMissionType = (MissionType)missionTypeIteration;

        bool generateNewMission = true;
        // The loop does not break, so the last undone mission becomes current, unlike
        // GetNextMission, which takes the first.
        foreach (Mission mission in missionsToBeDoneToGetNextChest)
        {
            if (!mission.IsDone())
            {
                generateNewMission = false;
                currentMission = mission;
            }
        }
        // A fully finished loaded quest is replaced without raising OnBattleQuestCompleted.
        if (generateNewMission)
        {
            GenerateBattleQuest();
        }
    }

    public Mission SetNextBattleQuest()
    {
        List<Mission> missions = possibleMissions.Values.ToList();
        int index = 0;
        foreach (Mission mission in missions)
        {
            // Finds the position of the current mission in the full definition list by ID.
            if (mission.MissionID == currentMission.MissionID)
            {
                break;
            }
            index++;
        }
        // Passing the current mission's own index makes GenerateBattleQuest hit its repeat check
        // and move one place further; with 10 definitions and the current one at index 3, index 4
        // is chosen, and at index 9 the wrap to 0 is used instead.
        if (index == missions.Count - 1)
        {
            index = 0;
        }
        GenerateBattleQuest(index);
        return currentMission;

    }

    public JSONObject SaveValues()
    {
        // The returned array is the same data that is written to ObscuredPrefs, so callers can
        // store it elsewhere and pass it back to LoadValues.
        JSONObject jsonMissions = new JSONObject(JSONObject.Type.ARRAY);
        if (missionsToBeDoneToGetNextChest != null && missionsToBeDoneToGetNextChest.Count > 0)
        {
            foreach (Mission mission in missionsToBeDoneToGetNextChest)
            {
                jsonMissions.Add(mission.Save());
            }
        }
        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetString("BattleQuest", jsonMissions.ToString());
        // Stored as an int so LoadValues can cast it back to MissionType.
        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt("BattleQuestMissionTypeIteration", (int)nextMissionType);
        return jsonMissions;
    }

    /// <summary>
    /// ContextMenu makes this callable from the component menu in the Unity inspector.
    /// </summary>
    [ContextMenu("GenerateNextBattleQuestDebug")]
    private void GenerateNextBattleQuestDebug()
    {
        GenerateBattleQuest();
    }

    public Mission GetCurrentMission()
    {
        return currentMission;
    }

    /// <summary>
    /// Returns whatever the current Mission reports; GameState.Instance must exist whenever a
    /// mission is set, since it is read without a null check.
    /// </summary>
    public bool CheckMission(MissionType missionType, MissionTarget missionTarget, int value)
    {
        bool retValue = false;
        if (currentMission != null && GameState.Instance.CurrentPlayMode != GameState.PlayMode.Training)
        {
            retValue = currentMission.CheckMission(missionType, missionTarget, value);
            
            // Listeners are notified even when the check did not apply to the current mission.
            if (OnMissionUpdate != null)
            {
                OnMissionUpdate(currentMission);
            }
        }
        return retValue;
    }

    public void CheckFinishMission()
    {
        if (currentMission != null && GameState.Instance.CurrentPlayMode != GameState.PlayMode.Training && currentMission.IsDone())
        {
            if (OnMissionComplete != null)
            {
                OnMissionComplete(currentMission);
            }
            // Outside the tutorial, a mission finished on the battle screen stays current here;
            // CheckCurrentMission advances it later.
            if (!TutorialController.Instance.IsInTutorial && MainUIController.Instance.CurrentGameScreen == GameScreen.Battle)
            {
                return;
            }
            // Generic missions move on within the battle quest; other modes simply clear the
            // current mission.
            if (currentMission.MissionMode == MissionMode.Generic)
            {
                GetNextMission();
            }
            else
            {
                currentMission = null;
            }
        }
    }

    public void CheckCurrentMission()
    {
        // Advances a finished Generic mission without raising OnMissionComplete, which
        // CheckFinishMission may already have raised for it.
        if (currentMission != null && currentMission.MissionMode == MissionMode.Generic && GameState.Instance.CurrentPlayMode != GameState.PlayMode.Training && currentMission.IsDone())
        {
            GetNextMission();
        }
    }
}
