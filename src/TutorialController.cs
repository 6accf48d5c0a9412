/*
 * Drives a scripted first-play tutorial. A step counter works together with a chain of callbacks:
 * each closed tutorial dialog, completed mission, screen change, upgrade or hero event is checked
 * against CurrentTutorialStep or the dialog index, and the answer is the next dialog, mission, bot
 * spawn or camera move. Steps 0 and 2 are offline practice matches started after a save loads,
 * step 1 walks through the campaign and forge screens, and steps 3 and 4 cover gifts, a hero
 * switch and naming. Dialogs 30, 161 or 162 end the tutorial by raising the step to 6, and steps 6
 * to 8 then run the map tutorial. The step and the hero flag persist through SaveValues and
 * LoadValues, while balancing limits changed for the matches are kept in fields and put back when
 * a match ends or the tutorial is skipped.
 */
using System.Collections;
using System.Collections.Generic;
using JalraRia;
using JalraRia.SwarmLogic;
using JalraRia.UI;
using UnityEngine;

/// <summary>
/// Awake publishes the component as Instance, and the handlers subscribed in OnEnable carry the
/// whole flow.
/// </summary>
public class TutorialController : MonoBehaviour
{
    /// <summary>
    /// The steps that other code names. Steps 0 to 2 hold the tutorial's practice matches; no step
    /// of this tutorial moves a circle through water.
    /// </summary>
    public static class Step
    {
        public const int StepYellowBaseStart = 3;
        public const int MoveCircleThroughWater = -1;
    }

    /// <summary>
    /// Set in Awake, so a later instance's Awake replaces an earlier one.
    /// </summary>
    public static TutorialController Instance = null;

    public delegate void OnCurrentTutorialStepChangedHandler(int currentTutorialStep);
    /// <summary>
    /// Raised by the CurrentTutorialStep setter only when the value really changes. LoadValues
    /// writes the backing field directly, so loading raises nothing.
    /// </summary>
    public static event OnCurrentTutorialStepChangedHandler OnCurrentTutorialStepChanged;

    /// <summary>
    /// Holds the indicator range from before a practice match multiplied it by four (at the close
    /// of dialog 4 or 18). It is written back at dialog 13, at mission 11, and on skip.
    /// </summary>
    private float maxIndiciatorDisplayDistancePreTutorial;
    /// <summary>
    /// Holds the boid cap from before dialogs 1 and 18 lowered it to one below a
    /// MaxCollectableBoids entry. It is restored at the same points as the indicator range.
    /// </summary>
    private int maxBoidCountPreTutorial;
    /// <summary>
    /// Holds the running range-attack coroutine, so that mission 7 and a save load at step 0 or 2
    /// can stop that exact instance.
    /// </summary>
    private IEnumerator startRangeAttacksAroundPlayerTask;

    /// <summary>
    /// Read by other code to decide on the split button. StartInGameTutorial sets it from the step,
    /// and dialogs 6 and 21, LoadValues and SkipTutorial turn it on.
    /// </summary>
    public bool IsShowSplitButton = false;

    /// <summary>
    /// Returned by GetCurrentHint. It becomes Energy after dialog 7, None at dialog 8, Attack after
    /// dialog 21, and None on skip.
    /// </summary>
    private Enums.HintType currentHint = Enums.HintType.None;
    /// <summary>
    /// Set only by OnSaveGameLoaded. While it is false, every read of IsInTutorial and every
    /// countdown end calls LoadValues to read the step again.
    /// </summary>
    private bool isSaveLoaded;

    /// <summary>
    /// Set by other code. At mission 9 it decides whether dialog 19 or dialog 190 follows.
    /// </summary>
    public bool HasHitHurnir = false;

    /// <summary>
    /// Tutorial progress: values up to 5 count as inside the tutorial, and 6 to 8 belong to the map
    /// tutorial.
    /// </summary>
    private int currentTutorialStep;
    public int CurrentTutorialStep
    {
        get { return currentTutorialStep; }
        set
        {
            // Equal values return early, so the ending code must write 5 and then 6 as two
            // separate assignments for both values to be announced.
            if (currentTutorialStep == value)
            {
                return;
            }

            currentTutorialStep = value;

            if (OnCurrentTutorialStepChanged != null)
            {
                OnCurrentTutorialStepChanged(currentTutorialStep);
            }
        }
    }

    /// <summary>
    /// Index of the last tutorial dialog closed, stored by OnTutorialDialogClosed. It is separate
    /// from FjordUIDialog.CurrentDialogIndex, which OnUpgradeFinished reads.
    /// </summary>
    public int CurrentDialogIndex { get; private set; }

    private bool isPlayingHeroTutorial;
    private bool hasPlayedHeroTutorial;

    /// <summary>
    /// The hero tutorial of the hero menu (dialogs 41 to 44) is running this session. Starting it
    /// marks it played, so it is offered only once (HasPlayedHeroTutorial is saved).
    /// </summary>
    public bool IsPlayingHeroTutorial
    {
        get { return isPlayingHeroTutorial; }
        set
        {
            isPlayingHeroTutorial = value;
            if (value)
            {
                hasPlayedHeroTutorial = true;
            }
        }
    }

    public bool HasPlayedHeroTutorial
    {
        get { return hasPlayedHeroTutorial; }
    }

    /// <summary>
    /// The map tutorial's dialog (163) is up. The map tutorial follows the tutorial: at step 6 the
    /// main screen shows dialog 163, whose close shows the tutorial's rival; the tutorial tile's
    /// button leads to step 7, and the conquest of a field to step 8, which is saved.
    /// </summary>
    public bool IsPlayingMapTutorial { get; private set; }

    /// <summary>
    /// The map tile the tutorial sends the player against: the first tile of the current map that
    /// the player can attack and another player holds, else the first one the player can attack.
    /// Null while no map is loaded.
    /// </summary>
    public HexMapTile TutorialEnemyTile
    {
        get
        {
            // Without the map controller or its grid there are no tiles to search.
            if (WorldMapController.Instance == null || WorldMapController.Instance.GetHexGridBehaviour() == null)
            {
                return null;
            }

            HexGridBehaviour hexGrid = WorldMapController.Instance.GetHexGridBehaviour();
            HexMapTile attackableTile = null;
            // A single pass: the first attackable tile with a non-empty Owner returns at once, and
            // otherwise the first attackable tile seen is kept. Example: A (attackable, no owner),
            // B (not attackable), C (attackable, owned) gives C. If C had no owner, A is returned,
            // and if nothing is attackable, null.
            foreach (HexMapTile tile in hexGrid.GetHexMapTiles())
            {
                if (!hexGrid.IsAttackable(tile))
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(tile.Owner))
                {
                    return tile;
                }
                if (attackableTile == null)
                {
                    attackableTile = tile;
                }
            }
            return attackableTile;
        }
    }

    public bool IsInTutorial
    {
        get
        {
            // Reading this property can therefore load the step from prefs as a side effect.
            if (!isSaveLoaded)
            {
                LoadValues();
            }

            // Steps 6 and above count as finished. Negative values also count as inside the
            // tutorial.
            return CurrentTutorialStep <= 5;
        }
    }

    /// <summary>
    /// Writes the step and the hero flag to ObscuredPrefs and returns the same two values as JSON.
    /// LoadValues can read back either store.
    /// </summary>
    public JSONObject SaveValues()
    {
        JSONObject jsonTut = new JSONObject();

        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt("TutorialStep", CurrentTutorialStep);
        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetBool("HeroTutorialPlayed", hasPlayedHeroTutorial);

        jsonTut.AddField("TutorialStep", CurrentTutorialStep);
        jsonTut.AddField("HeroTutorialPlayed", hasPlayedHeroTutorial);

        return jsonTut;
    }

    public void LoadValues(JSONObject jsonTut = null)
    {
        // At step 4 loading is skipped, so the value in memory wins. At step 5 the step is first
        // raised to 6 through the setter, which raises the change event, and the stored value is
        // then assigned below.
        if (CurrentTutorialStep == 4) return;
        if (CurrentTutorialStep == 5) CurrentTutorialStep = 6;
        IsShowSplitButton = true;

        // Without JSON the values come from ObscuredPrefs as SaveValues wrote them. With JSON,
        // missing fields fall back to step 0 and false.
        if (jsonTut == null)
        {
            // Written to the field rather than the property, so loading fires no step-changed
            // event.
            currentTutorialStep = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("TutorialStep");
            hasPlayedHeroTutorial = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetBool("HeroTutorialPlayed", false);
        }
        else
        {
            int tutStep;
            jsonTut.GetField(out tutStep, "TutorialStep", 0);

            currentTutorialStep = tutStep;

            bool heroTutorialPlayed;
            jsonTut.GetField(out heroTutorialPlayed, "HeroTutorialPlayed", false);
            hasPlayedHeroTutorial = heroTutorialPlayed;
        }
    }

    public void StartInGameTutorial()
    {
        // Only steps 0 and 2, the practice matches, give false; every value above 4 already passes
        // the first clause.
        IsShowSplitButton = (CurrentTutorialStep != 0 && CurrentTutorialStep != 2) || CurrentTutorialStep > 4;

        // The practice match runs offline in a tutorial room built for the current step, with the
        // loading screen shown meanwhile.
        NetworkController.Instance.SwitchToOfflineMode();
        NetworkController.Instance.CreateTutorialRoom(CurrentTutorialStep);
        MainUIController.Instance.OpenScreen(GameScreen.Loading, null, null, null);
    }

    /// <summary>
    /// The skip button of the tutorial dialogs (development builds only): ends the tutorial as its
    /// last dialog does, puts back the limits the practice matches changed, and ends a running
    /// practice match.
    /// </summary>
    public void SkipTutorial()
    {
        // Stopping coroutines and pending Invokes keeps delayed dialogs, range attacks and bot
        // kills from firing after the skip.
        StopAllCoroutines();
        CancelInvoke();
        currentHint = Enums.HintType.None;
        IsShowSplitButton = true;
        // Zero while the practice matches have not changed the limits yet.
        if (maxBoidCountPreTutorial > 0)
        {
            Balancing.Instance.MaxBoidAmount = maxBoidCountPreTutorial;
        }
        if (maxIndiciatorDisplayDistancePreTutorial > 0f)
        {
            Balancing.Instance.MaxIndiciatorDisplayDistance = maxIndiciatorDisplayDistancePreTutorial;
        }

        // As when the tutorial finishes: listeners hear 5, then 6.
        CurrentTutorialStep = 5;
        CurrentTutorialStep = 6;
        // A practice match is ended through TimeIsUp only when the battle screen is showing.
        if (MainUIController.Instance != null && MainUIController.Instance.CurrentGameScreen == GameScreen.Battle && LeaderboardController.Instance != null)
        {
            LeaderboardController.Instance.TimeIsUp();
        }
        // Follows the same closing sequence as dialogs 30, 161 and 162, but sends no achievement
        // or Adjust event and logs TutorialSkipped instead.
        MissionController.Instance.CreateFirstMissionAfterTutorial();
        NetworkController.Instance.ConnectToPhoton(false);
        SaveController.Instance.Save();
        AnalyticsController.Instance.LogEvent("TutorialSkipped");
    }

    private bool tutorialInProgress = false;

    // Use this for initialization
    void Awake()
    {
        Instance = this;
    }

    void OnEnable()
    {
        // OnDisable removes exactly this list, so a disabled controller reacts to none of these
        // events.
        SaveController.OnSaveGameLoaded += OnSaveGameLoaded;

        LogoAnimationCanvas.OnMatchCountdownEnded += OnMatchCountdownEnded;
        FjordUIDialog.OnTutorialDialogClosed += OnTutorialDialogClosed;
        MissionController.OnMissionComplete += OnMissionComplete;
        MainUIController.OnGameScreenChanged += OnGameScreenChanged;
        UpgradeController.OnUpgradeStarted += OnUpgradeStarted;
        UpgradeController.OnUpgradeFinished += OnUpgradeFinished;
        GuiHeroMenu.OnHeroSwitched += OnHeroSwitched;
        UIFeedbackController.OnFeedbackScreenChanged += OnFeedbackScreenChanged;
        TutorialHexMapTileButton.OnTutorialHexMapTileClicked += OnTutorialHexMapTileClicked;
        WorldMapController.OnSetConquerResult += OnSetConquerResult;
    }

    void OnDisable()
    {
        SaveController.OnSaveGameLoaded -= OnSaveGameLoaded;

        LogoAnimationCanvas.OnMatchCountdownEnded -= OnMatchCountdownEnded;
        FjordUIDialog.OnTutorialDialogClosed -= OnTutorialDialogClosed;
        MissionController.OnMissionComplete -= OnMissionComplete;
        MainUIController.OnGameScreenChanged -= OnGameScreenChanged;
        UpgradeController.OnUpgradeStarted -= OnUpgradeStarted;
        UpgradeController.OnUpgradeFinished -= OnUpgradeFinished;
        GuiHeroMenu.OnHeroSwitched -= OnHeroSwitched;
        UIFeedbackController.OnFeedbackScreenChanged -= OnFeedbackScreenChanged;
        TutorialHexMapTileButton.OnTutorialHexMapTileClicked -= OnTutorialHexMapTileClicked;
        WorldMapController.OnSetConquerResult -= OnSetConquerResult;
    }

    private void OnTutorialHexMapTileClicked()
    {
        // The tutorial tile's button advances the map tutorial only from step 6. Other clicks do
        // nothing.
        if (CurrentTutorialStep == 6)
        {
            CurrentTutorialStep = 7;
        }
    }

    private void OnSetConquerResult(List<HexMapTile> conqueredHexMapTiles, bool playerIsWinner)
    {
        // Only the count of conquered tiles is checked, not playerIsWinner. Reaching step 8 is
        // saved at once.
        if (CurrentTutorialStep == 7 && conqueredHexMapTiles.Count > 0)
        {
            CurrentTutorialStep = 8;
            SaveController.Instance.Save();
        }
    }

    private void OnFeedbackScreenChanged(FeedbackScreen feedbackScreen)
    {
        // Fires when a feedback screen closes while dialog 270 was the last closed. That is the
        // player-name screen opened at 270's close, and the flow continues with dialog 271.
        if (CurrentDialogIndex == 270 && feedbackScreen == FeedbackScreen.None)
        {
            FjordUIDialog.Instance.ShowTutorialDialog(271, Enums.FjordDialogCharacter.Nurgrim, Enums.FjordDialogLayout.TapContinue);
        }
    }

    private void OnHeroSwitched(Hero hero)
    {
        // A hero switch in step 3 shows dialog 27 and moves to step 4, so later switches no longer
        // match.
        if (CurrentTutorialStep == 3)
        {
            FjordUIDialog.Instance.ShowTutorialDialog(27, Enums.FjordDialogCharacter.Nurgrim, Enums.FjordDialogLayout.TapContinue);
            CurrentTutorialStep = 4;
        }
    }

    void OnUpgradeStarted(int nationID, int upgradeID)
    {
        // Closing dialog 16 does nothing in OnTutorialDialogClosed. The flow continues when the
        // upgrade finishes.
        if (CurrentTutorialStep == 1)
        {
            FjordUIDialog.Instance.ShowTutorialDialog(16, Enums.FjordDialogCharacter.SoldierNeutral, Enums.FjordDialogLayout.TapContinue);
        }
    }

    void OnUpgradeFinished(int nationID, int upgradeID)
    {
        // Skipped while FjordUIDialog itself reports dialog 160 as current. Otherwise dialog 17
        // shows two seconds later.
        if (CurrentTutorialStep == 1 && FjordUIDialog.Instance.CurrentDialogIndex != 160)
        {
            StartCoroutine(ShowDialog(17, 2.0f, Enums.FjordDialogCharacter.SoldierHappy));
        }
    }

    void OnGameScreenChanged(GameScreen gameScreen)
    {
        // Campaign visit in step 1: gold is raised to at least 500 (320 gold gets 180 added), and
        // dialog 14 shows after one second. Once dialog 17 is the last closed, revisits skip this.
        if (gameScreen == GameScreen.Campaigns && CurrentTutorialStep == 1 && CurrentDialogIndex != 17)
        {
            if (Player.Instance.CurrentNation.Gold < 500)
            {
                Player.Instance.CurrentNation.AddGold((int)(CodeStage.AntiCheat.ObscuredTypes.ObscuredInt)(500 - Player.Instance.CurrentNation.Gold));
            }

            StartCoroutine(ShowDialog(14, 1.0f, Enums.FjordDialogCharacter.SoldierNeutral));
        }

        // Forge visit in step 1: rubies are raised to 280 and upgrade 1100 is opened before dialog
        // 15.
        if (gameScreen == GameScreen.Forge && CurrentTutorialStep == 1)
        {
            if (Player.Instance.Rubies < 280)
            {
                Player.Instance.AddRubies((int)(CodeStage.AntiCheat.ObscuredTypes.ObscuredInt)(280 - Player.Instance.Rubies));
            }

            UpgradeController.Instance.SetUpgradeToOpen(1100);
            FjordUIDialog.Instance.ShowTutorialDialog(15, Enums.FjordDialogCharacter.SoldierNeutral, Enums.FjordDialogLayout.TapContinue);
        }

        // Each step 3 campaign visit below nation level 3 adds the missing XP plus 5. With 100
        // required and 40 held, 65 is added, ending 5 above the requirement.
        if (gameScreen == GameScreen.Campaigns && CurrentTutorialStep == 3 && Player.Instance.CurrentNation.Level < 3)
        {
            Player.Instance.CurrentNation.AddNationXp((int)(Player.Instance.CurrentNation.GetRequiredXp() + 5 - Player.Instance.CurrentNation.GetCurrentXp()));
        }

        // Gold is raised to 700 and dialog 250 follows after half a second, unless dialog 28, the
        // last of the naming dialogs, was the last closed.
        if (gameScreen == GameScreen.Campaigns && CurrentTutorialStep == 3 && CurrentDialogIndex != 28)
        {
            if (Player.Instance.CurrentNation.Gold < 700)
            {
                Player.Instance.CurrentNation.AddGold((int)(CodeStage.AntiCheat.ObscuredTypes.ObscuredInt)(700 - Player.Instance.CurrentNation.Gold));
            }

            StartCoroutine(ShowDialog(250, 0.5f, Enums.FjordDialogCharacter.SoldierHappy));
        }

        // In step 4 every campaign visit leads to dialog 29, whose close offers the two-button
        // dialog 160.
        if (gameScreen == GameScreen.Campaigns && CurrentTutorialStep == 4)
        {
            StartCoroutine(ShowDialog(29, 0.2f, Enums.FjordDialogCharacter.SoldierNeutral));
        }

        if (gameScreen == GameScreen.Lobby && CurrentTutorialStep == 5)
        {
            FjordUIDialog.Instance.ShowTutorialDialog(31, Enums.FjordDialogCharacter.SoldierNeutral, Enums.FjordDialogLayout.TapContinue);
        }

        // The flag stops dialog 163 from reopening while it is up. Closing 163 clears it, so a
        // later main-screen visit at step 6 shows the dialog again.
        if (gameScreen == GameScreen.MainScreen && CurrentTutorialStep == 6 && !IsPlayingMapTutorial)
        {
            IsPlayingMapTutorial = true;
            FjordUIDialog.Instance.ShowTutorialDialog(163, Enums.FjordDialogCharacter.Nurgrim, Enums.FjordDialogLayout.TapContinue);
        }
    }

    void OnMissionComplete(Mission mission)
    {
        // Mission reactions need delays, so they run as a coroutine.
        StartCoroutine(OnMissionCompleteTask(mission));
    }

    private IEnumerator OnMissionCompleteTask(Mission mission)
    {
        // Mission 8 reacts almost at once, mission 9 after one second, and all others after three
        // seconds.
        if (mission.MissionID == "8")
        {
            yield return new WaitForSeconds(0.0f);
        }
        else if (mission.MissionID == "9")
        {
            yield return new WaitForSeconds(1.0f);
        }
        else
        {
            yield return new WaitForSeconds(3.0f);
        }

        // Missions 1 to 7 belong to the first practice match and 8 to 11 to the second. Each case
        // starts the next mission or shows a dialog whose close does.
        switch (mission.MissionID)
        {
            case "1":
                MissionController.Instance.GenerateTutorialMission(2);
                break;
            case "2":
                FjordUIDialog.Instance.ShowTutorialDialog(3, Enums.FjordDialogCharacter.SoldierHappy, Enums.FjordDialogLayout.TapContinue);
                break;
            case "3":
                // The bot created at dialog 3 is removed before the praise dialog.
                KillBots();
                FjordUIDialog.Instance.ShowTutorialDialog(5, Enums.FjordDialogCharacter.SoldierHappy, Enums.FjordDialogLayout.TapContinue);
                break;
            case "4":
                MissionController.Instance.GenerateTutorialMission(5);
                // Mission 5 gets three bots, spawned one second apart by CreateBots.
                StartCoroutine(CreateBots());
                break;
            case "5":
                KillBots();
                FjordUIDialog.Instance.ShowTutorialDialog(7, Enums.FjordDialogCharacter.SoldierNeutral, Enums.FjordDialogLayout.TapContinue);
                // Swarm energy is zeroed for the energy lesson that follows dialog 7.
                SwarmGroupController.Instance.TargetSwarmEnergy = 0;
                break;
            case "6":
                FjordUIDialog.Instance.ShowTutorialDialog(8, Enums.FjordDialogCharacter.SoldierNeutral, Enums.FjordDialogLayout.TapContinue);
                break;
            case "7":
                // Ends the looping range attacks started at dialog 11's close.
                StopCoroutine(startRangeAttacksAroundPlayerTask);
                StartCoroutine(ShowDialog(12, 2.0f, Enums.FjordDialogCharacter.SoldierHappy));
                break;
            case "8":
                // Mission 9 starts while the camera follows the first group this client owns that
                // is not the player's.
                MissionController.Instance.GenerateTutorialMission(9);
                
                GUIController.Instance.ShowGameUI(true);
                for (int i = 0; i < SwarmsController.Instance.GetAllSwarmGroups().Count; i++)
                {
                    var swarmGroup = SwarmsController.Instance.GetAllSwarmGroups()[i];
                    if (swarmGroup.photonView.isMine && !swarmGroup.IsPlayerGroup())
                    {
                        CameraController.Instance.OverrideFollowSwarm(swarmGroup);
                        break;
                    }
                }
                break;
            case "9":
                // Timing from completion: the first wait of 1 s plus 2 s here gives 3 s. Dialog 19
                // or 190 then appears 3 s later at about 6 s, while the camera and game UI return
                // at about 5 s.
                yield return new WaitForSeconds(2.0f);
                if (HasHitHurnir)
                {
                    StartCoroutine(ShowDialog(19, 3.0f, Enums.FjordDialogCharacter.SoldierHappy));
                }
                else
                {
                    StartCoroutine(ShowDialog(190, 3.0f, Enums.FjordDialogCharacter.SoldierWorried));
                }
                yield return new WaitForSeconds(2.0f);
                CameraController.Instance.OverrideFollowSwarm(null);
                GUIController.Instance.ShowGameUI(true);
                break;
            case "10":
                KillBots();
                FjordUIDialog.Instance.ShowTutorialDialog(22, Enums.FjordDialogCharacter.HunirBeaten, Enums.FjordDialogLayout.TapContinue);
                break;
            case "11":
                FjordUIDialog.Instance.HideDialog();
                // Ends the second match, moves to step 3, and restores the limits changed at
                // dialog 18.
                LeaderboardController.Instance.TimeIsUp();
                CurrentTutorialStep = 3;
                Balancing.Instance.MaxIndiciatorDisplayDistance = maxIndiciatorDisplayDistancePreTutorial;
                Balancing.Instance.MaxBoidAmount = maxBoidCountPreTutorial;
                break;
        }
    }

    void OnTutorialDialogClosed(int dialogIndex)
    {
        // Stored before the switch so OnGameScreenChanged and OnFeedbackScreenChanged can tell
        // which dialog closed last.
        CurrentDialogIndex = dialogIndex;

        // Most cases either chain to the next dialog or hide the dialog and start a mission.
        // OnMissionCompleteTask picks up from there.
        switch (dialogIndex)
        {
            case 1:
                FjordUIDialog.Instance.ShowTutorialDialog(2, Enums.FjordDialogCharacter.SoldierNeutral, Enums.FjordDialogLayout.TapContinue);
                // The original cap is kept before the first match lowers it to one below
                // MaxCollectableBoids[4].
                maxBoidCountPreTutorial = Balancing.Instance.MaxBoidAmount;
                Balancing.Instance.MaxBoidAmount = Balancing.Instance.MaxCollectableBoids[4] - 1;
                break;
            case 2:
                FjordUIDialog.Instance.HideDialog();
                MissionController.Instance.GenerateTutorialMission(1);
                break;
            case 3:
                // Creates one bot sized MaxCollectableBoids[0], then points the camera at the
                // first group this client owns that is not the player's.
                UnitCreator.Instance.CreateBots(1, Balancing.Instance.MaxCollectableBoids[0], 0, false);
                for (int i = 0; i < SwarmsController.Instance.GetAllSwarmGroups().Count; i++)
                {
                    var swarmGroup = SwarmsController.Instance.GetAllSwarmGroups()[i];
                    if (swarmGroup.photonView.isMine && !swarmGroup.IsPlayerGroup())
                    {
                        CameraController.Instance.OverrideFollowSwarm(swarmGroup);
                        break;
                    }
                }
                FjordUIDialog.Instance.ShowTutorialDialog(4, Enums.FjordDialogCharacter.SoldierNeutral, Enums.FjordDialogLayout.TapContinue);
                break;
            case 4:
                CameraController.Instance.OverrideFollowSwarm(null);
                FjordUIDialog.Instance.HideDialog();
                MissionController.Instance.GenerateTutorialMission(3);
                // Indicators of smaller players are shown, and the indicator range is quadrupled
                // after its old value is kept. For example, 20 becomes 80.
                Balancing.Instance.HideIndicatorOfSmallerPlayers = false;

                maxIndiciatorDisplayDistancePreTutorial = Balancing.Instance.MaxIndiciatorDisplayDistance;
                Balancing.Instance.MaxIndiciatorDisplayDistance *= 4.0f;
                break;
            case 5:
                FjordUIDialog.Instance.ShowTutorialDialog(6, Enums.FjordDialogCharacter.SoldierNeutral, Enums.FjordDialogLayout.TapContinue);
                break;
            case 6:
                FjordUIDialog.Instance.HideDialog();
                MissionController.Instance.GenerateTutorialMission(4);
                IsShowSplitButton = true;
                GuiGame.Instance.SwitchSplitButton(false, 1.0f, true);
                break;
            case 7:
                KillBots();
                FjordUIDialog.Instance.HideDialog();
                MissionController.Instance.GenerateTutorialMission(6);
                SwarmGroupController.Instance.TargetSwarmEnergy = 0;
                // Swarms stay frozen while the energy hint is up. Dialog 8's close unfreezes them.
                SwarmsController.Instance.FrezzeSwarms(true);

                currentHint = Enums.HintType.Energy;
                GUIController.Instance.ShowHint();
                break;
            case 8:
                currentHint = Enums.HintType.None;
                SwarmsController.Instance.FrezzeSwarms(false);
                // A bot one below MaxCollectableBoids[3] is spawned with CanMoveSwarm off for each
                // of its swarms, so it stays still while the camera shows it during dialog 9.
                UnitCreator.Instance.CreateBots(1, Balancing.Instance.MaxCollectableBoids[3] - 1, 100, true);
                for (int i = 0; i < SwarmsController.Instance.GetAllSwarmGroups().Count; i++)
                {
                    var swarmGroup = SwarmsController.Instance.GetAllSwarmGroups()[i];
                    if (swarmGroup.photonView.isMine && !swarmGroup.IsPlayerGroup())
                    {
                        foreach (var swarm in swarmGroup.GetSwarms())
                        {
                            swarm.CanMoveSwarm = false;
                        }
                        CameraController.Instance.OverrideFollowSwarm(swarmGroup);
                        break;
                    }
                }
                FjordUIDialog.Instance.ShowTutorialDialog(9, Enums.FjordDialogCharacter.Hunir, Enums.FjordDialogLayout.TapContinue);
                break;
            case 9:
                // Invoke by name runs KillBots two seconds later. A single range attack starts
                // now, and dialog 10 follows five seconds later.
                Invoke("KillBots", 2.0f);
                CameraController.Instance.OverrideFollowSwarm(null);
                FjordUIDialog.Instance.HideDialog();
                startRangeAttacksAroundPlayerTask = StartRangeAttacksAroundPlayer(false);
                StartCoroutine(startRangeAttacksAroundPlayerTask);
                StartCoroutine(ShowDialog(10, 5.0f, Enums.FjordDialogCharacter.SoldierWorried));
                break;
            case 10:
                FjordUIDialog.Instance.ShowTutorialDialog(11, Enums.FjordDialogCharacter.SoldierWorried, Enums.FjordDialogLayout.TapContinue);
                break;
            case 11:
                FjordUIDialog.Instance.HideDialog();
                startRangeAttacksAroundPlayerTask = StartRangeAttacksAroundPlayer(true);
                StartCoroutine(startRangeAttacksAroundPlayerTask);
                MissionController.Instance.GenerateTutorialMission(7);
                // If the whole army already hides in trees when mission 7 starts, the tree mission
                // is credited immediately.
                if (SwarmGroupController.Instance.IsWholeArmyHiddenInTrees())
                {
                    MissionController.Instance.CheckMission(MissionType.MapProp, MissionTarget.Tree, 1);
                }
                break;
            case 12:
                FjordUIDialog.Instance.ShowTutorialDialog(13, Enums.FjordDialogCharacter.SoldierNeutral, Enums.FjordDialogLayout.TapContinue);
                break;
            case 13:
                FjordUIDialog.Instance.HideDialog();
                // Ends the first match: TimeIsUp closes it, the step becomes 1, and the limits
                // kept at dialogs 1 and 4 are put back.
                LeaderboardController.Instance.TimeIsUp();
                CurrentTutorialStep = 1;
                Balancing.Instance.MaxIndiciatorDisplayDistance = maxIndiciatorDisplayDistancePreTutorial;
                Balancing.Instance.MaxBoidAmount = maxBoidCountPreTutorial;
                break;
            case 14:
            case 15:
                FjordUIDialog.Instance.HideDialog();
                break;
            case 16:
                break;
            case 17:
                FjordUIDialog.Instance.HideDialog();
                break;
            case 18:
                // Limits for the second match: indicator range times four and boid cap one below
                // MaxCollectableBoids[5]. The old values are kept for mission 11.
                maxIndiciatorDisplayDistancePreTutorial = Balancing.Instance.MaxIndiciatorDisplayDistance;
                Balancing.Instance.MaxIndiciatorDisplayDistance *= 4.0f;
                maxBoidCountPreTutorial = Balancing.Instance.MaxBoidAmount;
                Balancing.Instance.MaxBoidAmount = Balancing.Instance.MaxCollectableBoids[5] - 1;
                GUIController.Instance.ShowGameUI(true);
                SwarmsController.Instance.FrezzeSwarms(true);
                FjordUIDialog.Instance.HideDialog();
                MissionController.Instance.GenerateTutorialMission(8);
                break;
            // Both outcomes of mission 9 lead to Hunir's dialog 20, with the camera on the bot
            // until dialog 20 closes.
            case 19:
            case 190:
                for (int i = 0; i < SwarmsController.Instance.GetAllSwarmGroups().Count; i++)
                {
                    var swarmGroup = SwarmsController.Instance.GetAllSwarmGroups()[i];
                    if (swarmGroup.photonView.isMine && !swarmGroup.IsPlayerGroup())
                    {
                        CameraController.Instance.OverrideFollowSwarm(swarmGroup);
                        break;
                    }
                }
                FjordUIDialog.Instance.ShowTutorialDialog(20, Enums.FjordDialogCharacter.Hunir, Enums.FjordDialogLayout.TapContinue);
                break;
            case 20:
                CameraController.Instance.OverrideFollowSwarm(null);
                FjordUIDialog.Instance.ShowTutorialDialog(21, Enums.FjordDialogCharacter.SoldierNeutral, Enums.FjordDialogLayout.TapContinue);
                break;
            case 21:
                FjordUIDialog.Instance.HideDialog();
                IsShowSplitButton = true;
                GuiGame.Instance.SwitchSplitButton(false, 1.0f, true);
                MissionController.Instance.GenerateTutorialMission(10);
                // The attack hint stays set; only SkipTutorial resets the hint in this class
                // afterwards.
                currentHint = Enums.HintType.Attack;
                GUIController.Instance.ShowHint();
                break;
            case 22:
                FjordUIDialog.Instance.ShowTutorialDialog(23, Enums.FjordDialogCharacter.SoldierHappy, Enums.FjordDialogLayout.TapContinue);
                break;
            case 23:
                FjordUIDialog.Instance.ShowTutorialDialog(24, Enums.FjordDialogCharacter.SoldierHappy, Enums.FjordDialogLayout.TapContinue);
                break;
            case 24:
                FjordUIDialog.Instance.HideDialog();
                MissionController.Instance.GenerateTutorialMission(11);
                break;
            case 25:
            case 250:
                FjordUIDialog.Instance.HideDialog();
                // Opens the welcome gift screen after dialog 25 or 250.
                UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.WelcomeGift);
                break;
            case 251:
                FjordUIDialog.Instance.ShowTutorialDialog(26, Enums.FjordDialogCharacter.SoldierNeutral, Enums.FjordDialogLayout.TapContinue);
                break;
            case 26:
                FjordUIDialog.Instance.HideDialog();
                break;
            case 27:
                FjordUIDialog.Instance.ShowTutorialDialog(270, Enums.FjordDialogCharacter.Nurgrim, Enums.FjordDialogLayout.TapContinue);
                break;
            case 270:
                FjordUIDialog.Instance.HideDialog();
                // The player-name screen opens here; its close is caught in
                // OnFeedbackScreenChanged.
                UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.PlayerName);
                break;
            case 271:
                FjordUIDialog.Instance.ShowTutorialDialog(28, Enums.FjordDialogCharacter.SoldierHappy, Enums.FjordDialogLayout.TapContinue);
                break;
            case 28:
                FjordUIDialog.Instance.HideDialog();
                break;
            case 29:
                // Dialogs 161 and 162, like 30, end the tutorial in the case below.
                FjordUIDialog.Instance.ShowFjordDialog(160, Enums.FjordDialogTrigger.Notification, Enums.FjordDialogCharacter.SoldierNeutral, Enums.FjordDialogLayout.TwoButtons);
                break;
            case 163:
                // The progression panel shows the tutorial's rival as this dialog closes.
                IsPlayingMapTutorial = false;
                FjordUIDialog.Instance.HideDialog();
                break;
            // Ending sequence: the step goes through 5 to 6 so listeners get both values. Then the
            // first post-tutorial mission is created, the online connection starts, the save is
            // written, and the achievement, analytics and Adjust events are sent.
            case 30:
            case 161:
            case 162:
                FjordUIDialog.Instance.HideDialog();
                CurrentTutorialStep = 5;
                CurrentTutorialStep = 6; // Otherwise the healthbar on campaign number one is displayed wrongly in future!
                MissionController.Instance.CreateFirstMissionAfterTutorial();
                NetworkController.Instance.ConnectToPhoton(false);
                SaveController.Instance.Save();
                GooglePlayManager.Instance.UnlockAchievementById("ACHIEVEMENT_ID_PLACEHOLDER");
                AnalyticsController.Instance.LogEvent("TutorialFinished");
                AnalyticsController.Instance.LogEndTimedEvent("TutorialDuration");

                com.adjust.sdk.AdjustEvent tutorialFinished = new com.adjust.sdk.AdjustEvent("ADJUST_EVENT_TOKEN_PLACEHOLDER");
                com.adjust.sdk.Adjust.trackEvent(tutorialFinished);

                break;
        }
    }

    /// <summary>
    /// Removes every group this client owns that is not the player's: its indicator when an
    /// indicator controller exists, its network object, and its bot entry on the leaderboard.
    /// </summary>
    private void KillBots()
    {
        for (int i = 0; i < SwarmsController.Instance.GetAllSwarmGroups().Count; i++)
        {
            var swarmGroup = SwarmsController.Instance.GetAllSwarmGroups()[i];
            if (swarmGroup.photonView.isMine && !swarmGroup.IsPlayerGroup())
            {
                if (SwarmIndicatorController.Instance)
                {
                    SwarmIndicatorController.Instance.RemoveSwarmInidicator(swarmGroup.GetGroupId());
                }

                PhotonNetwork.Destroy(swarmGroup.gameObject);

                LeaderboardController.Instance.RemoveBot(swarmGroup.GetComponent<SwarmGroupAIController>().BotPlayer);
            }
        }
    }

    void OnMatchCountdownEnded(bool afterRespawn)
    {
        if (!isSaveLoaded)
        {
            LoadValues();
        }

        CancelInvoke("CreatePlayer");
        CancelInvoke("ShowDialog");

        // Both practice steps clear menus, mission and leaderboard panels and the top panel, then
        // spawn the player. afterRespawn is not consulted.
        if (CurrentTutorialStep == 0 || CurrentTutorialStep == 2)
        {
            MainUIController.Instance.CloseScreens();
            GUIController.Instance.ShowMission(false);
            GUIController.Instance.ShowLeaderboard(false);
            GUIController.Instance.ShowGameUI(true);
            GuiGame.Instance.ShowHidePanelTop(false);

            CreatePlayer();
        }

        if (CurrentTutorialStep == 0)
        {
            StartCoroutine(ShowDialog(1, 2.0f, Enums.FjordDialogCharacter.SoldierHappy));
        }

        // Step 2 hides the game UI again right after showing it. It then spawns a bot one below
        // MaxCollectableBoids[3], shows dialog 18 after two seconds, and freezes all swarms.
        if (CurrentTutorialStep == 2)
        {
            GUIController.Instance.ShowGameUI(false);
            UnitCreator.Instance.CreateBots(1, Balancing.Instance.MaxCollectableBoids[3] - 1, 100, true);
            StartCoroutine(ShowDialog(18, 2.0f, Enums.FjordDialogCharacter.SoldierNeutral));
            SwarmsController.Instance.FrezzeSwarms(true);
        }
    }

    /// <summary>
    /// With a SwarmGroupController present, the player is respawned in the network slot. Otherwise
    /// a new player is created, with 2 legions in step 0 and 3 in step 2.
    /// </summary>
    void CreatePlayer()
    {
        if (SwarmGroupController.Instance != null)
        {
            SwarmGroupController.Instance.Respawn(NetworkController.Instance.UsedSlot, false);
        }
        else
        {
            if (CurrentTutorialStep == 0)
            {
                LegionController.Instance.SelectedLegionCount = 2;
            }

            if (CurrentTutorialStep == 2)
            {
                LegionController.Instance.SelectedLegionCount = 3;
            }

            if (UnitCreator.Instance != null)
            {
                UnitCreator.Instance.StartCreatePlayer(true);
            }
        }
    }

    /// <summary>
    /// On pause, remembers whether a tutorial step was running after a save load. On resume, that
    /// snapshot aborts the current mission and closes the hint, except at step 4.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            // IsInTutorial is evaluated first and may call LoadValues while no save has loaded;
            // the && then yields false anyway.
            tutorialInProgress = IsInTutorial && isSaveLoaded;
        }
        else if (CurrentTutorialStep == 4)
        {
            // Was last time on step 4, so ignore this part.
        }
        else if (tutorialInProgress)
        {
            CleanupCurrentTutorialProgressForRestart();
        }
    }

    /// <summary>
    /// Each controller is used only if its instance exists.
    /// </summary>
    private void CleanupCurrentTutorialProgressForRestart()
    {
        if (MissionController.Instance != null)
        {
            MissionController.Instance.AbortCurrentMission();
        }

        if (GUIController.Instance != null)
        {
            GUIController.Instance.CloseHint();
        }
    }

    void OnSaveGameLoaded()
    {
        isSaveLoaded = true;

        // A save at step 0 or 2 starts the matching practice match, after stopping any leftover
        // range-attack coroutine.
        if (CurrentTutorialStep == 0 || CurrentTutorialStep == 2)
        {
            if (startRangeAttacksAroundPlayerTask != null)
            {
                StopCoroutine(startRangeAttacksAroundPlayerTask);
            }
            StartInGameTutorial();
            // Invoke by name calls HideLogoAnimationCanvas four seconds later.
            Invoke("HideLogoAnimationCanvas", 4.0f);
        }
    }

    void HideLogoAnimationCanvas()
    {
        LogoAnimationCanvas.Instance.GoToIdleAfterTutorialSceneLoaded();
    }

    /// <summary>
    /// Aims a range attack zone behind the player's group. With center (10,0,10) and direction
    /// (0,0,1), the base point is (10,0,5), plus an offset built from a random point within radius
    /// 5. The next attack follows after 8 to 12 seconds. With isLooped false there is one pass:
    /// either one attack, or only a one-second wait if the army is hidden in trees.
    /// </summary>
    IEnumerator StartRangeAttacksAroundPlayer(bool isLooped)
    {
        do
        {
            if (!SwarmGroupController.Instance.IsWholeArmyHiddenInTrees())
            {
                Vector3 targetPosition = SwarmGroupController.Instance.GetGroupCenter() - SwarmGroupController.Instance.GetSwarmDirection() * 5.0f + Helpers.Vector2ToVector3(Random.insideUnitSphere * 5.0f);
                UnitCreator.Instance.CreateRangeAttackTargetZone(targetPosition, 10, 1, 3.0f, Balancing.Instance.RangeAttackDelay * 1.5f, 1, SwarmGroupController.Instance.GetGroupId(), Enums.Direction.Up);
                yield return new WaitForSeconds(Random.Range(8.0f, 12.0f));
            }
            else
            {
                yield return new WaitForSeconds(1.0f);
            }
        } while (isLooped);
    }

    /// <summary>
    /// Waits the delay, then shows the dialog with the TapContinue layout, like the direct calls
    /// elsewhere.
    /// </summary>
    IEnumerator ShowDialog(int step, float delay = 0, Enums.FjordDialogCharacter character = Enums.FjordDialogCharacter.SoldierNeutral)
    {
        yield return new WaitForSeconds(delay);

        FjordUIDialog.Instance.ShowTutorialDialog(step, character, Enums.FjordDialogLayout.TapContinue);
    }

    /// <summary>
    /// Spawns three bots of size MaxCollectableBoids[0], one second apart, for mission 5.
    /// </summary>
    IEnumerator CreateBots()
    {
        UnitCreator.Instance.CreateBots(1, Balancing.Instance.MaxCollectableBoids[0], 0, false);
        yield return new WaitForSeconds(1.0f);
        UnitCreator.Instance.CreateBots(1, Balancing.Instance.MaxCollectableBoids[0], 0, false);
        yield return new WaitForSeconds(1.0f);
        UnitCreator.Instance.CreateBots(1, Balancing.Instance.MaxCollectableBoids[0], 0, false);
    }

    /// <summary>
    /// Read by GUI code after ShowHint to pick which hint to display.
    /// </summary>
    public Enums.HintType GetCurrentHint()
    {
        return currentHint;
    }
}
