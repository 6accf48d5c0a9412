/*
 * Switches the menu UI between screens. OpenScreen hides each closable panel, swaps between main
 * theme and shop music, records the new screen and then shows that screen's panels. Its loosely
 * typed parameters are passed on to the screen's component. The CurrentGameScreen setter is the
 * only place the screen field changes: it remembers the previous screen, notes that a battle has
 * opened, turns the GraphicRaycaster off during Battle and Loading, and raises
 * OnGameScreenChanged, which LogoAnimationCanvas listens to. Save loading, app pause and the
 * Escape key route back through OpenScreen, and tutorial steps skip the menus and go straight to
 * battle.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using JalraRia;
using UnityEngine;
using UnityEngine.UI;

public class MainUIController : MonoBehaviour
{
    public static MainUIController Instance;

    public delegate void OnGameScreenChangedHandler(GameScreen gameScreen);
    public static event OnGameScreenChangedHandler OnGameScreenChanged;

    /// <summary>
    /// Raised at the end of every OpenScreen with its parameters, once the screen's panel is up,
    /// so an open screen can set itself up from them (e.g. the store's starting tab).
    /// </summary>
    public delegate void OnRefreshScreenHandler(GameScreen gameScreen, object parameter, object parameter2);
    public static event OnRefreshScreenHandler OnRefreshScreen;

    /// <summary>
    /// Raised when the in-battle potion wheel opens (true) or closes (false); the skill buttons dim
    /// meanwhile.
    /// </summary>
    public delegate void OnPotionWheelVisibilityChangedHandler(bool visible);
    public static event OnPotionWheelVisibilityChangedHandler OnPotionWheelVisibilityChanged;

    /// <summary>
    /// Static, so callers can raise the event without holding the instance.
    /// </summary>
    public static void PotionWheelVisibilityChanged(bool visible)
    {
        if (OnPotionWheelVisibilityChanged != null)
        {
            OnPotionWheelVisibilityChanged(visible);
        }
    }

    [SerializeField]
    private GameObject PanelMainScreen;
    [SerializeField]
    private GameObject PanelBarTop;
    [SerializeField]
    private GameObject PanelWorldMap;
    [SerializeField]
    private GameObject PanelLobbyScreen;
    [SerializeField]
    private GameObject PanelHeroScreen;
    [SerializeField]
    private GameObject PanelForgeScreen;
    [SerializeField]
    private GameObject PanelForgeVideoMiniGameScreen;
    [SerializeField]
    private GameObject PanelShopScreen;
    [SerializeField]
    private GameObject PanelOfferwallScreen;
    [SerializeField]
    private GameObject PanelOptionScreen;
    [SerializeField]
    private GameObject PanelLeagueJoinScreen;
    [SerializeField]
    private GameObject PanelLeagueProgressionScreen;
    /// <summary>
    /// The upgrades screen (UIUpgradeScreen) with its potion, skill card and treasure room pages.
    /// </summary>
    [SerializeField]
    private GameObject PanelUpgradesScreen;

    [SerializeField]
    private GameObject WaitingSpinner;

    [SerializeField]
    private GameObject videoColliderOverlay;

    /// <summary>
    /// Asks before a battle while skill card slots are free (see CheckAndStartBattle).
    /// </summary>
    [SerializeField]
    private JalraRia.UI.UINotFullyEquiped notFullyEquipedPanel;

    public Button NativeAdCallToActionButtonVideoMiniGame;

    [SerializeField]
    private float cutsceneDuration = 5;

    /// <summary>
    /// Starts at Loading, so an OpenScreen(Loading) before any other screen changes nothing and the
    /// raycaster stays off from Awake.
    /// </summary>
    private GameScreen currentGameScreen = GameScreen.Loading;
    private bool isShopMusicPlaying;
    public GameScreen CurrentGameScreen
    {
        get
        {
            return currentGameScreen;
        }
        private set
        {
            // Setting the same screen updates nothing and raises no event. OpenScreen still reruns
            // that screen's panels and OnRefreshScreen.
            if (currentGameScreen == value)
            {
                return;
            }

            PreviousGameScreen = currentGameScreen;
            currentGameScreen = value;
            if (currentGameScreen == GameScreen.Battle)
            {
                hasOpenedBattle = true;
            }
            // Menus take no pointer input during battle and loading.
            graphicRaycaster.enabled = currentGameScreen != GameScreen.Battle && currentGameScreen != GameScreen.Loading;

            if (OnGameScreenChanged != null)
            {
                OnGameScreenChanged(currentGameScreen);
            }
        }
    }
    /// <summary>
    /// The screen that was current before the last actual change.
    /// </summary>
    public GameScreen PreviousGameScreen { get; private set; }

    /// <summary>
    /// Set when a match was left early, so the skill card menu checks its cards' health for repair
    /// when it next opens.
    /// </summary>
    public bool CheckRepairAtSkillCardMenu;

    /// <summary>
    /// Set on the first switch to Battle and never cleared, which ends IsAfterAppStart.
    /// </summary>
    private bool hasOpenedBattle;

    /// <summary>
    /// Taken from this object in Awake and switched by the CurrentGameScreen setter and
    /// PrepareUiForTutorialBattle.
    /// </summary>
    private GraphicRaycaster graphicRaycaster;
    
    /// <summary>
    /// Returns to the main screen and closes any open feedback screens.
    /// </summary>
    public void GoBackToMainMenuAfterJoinRoomFailed()
    {
        OpenScreen(GameScreen.MainScreen);
        UIFeedbackController.Instance.CloseAllFeedbackScreens();
    }

    public void ShowWaitingSpinner()
    {
        WaitingSpinner.SetActive(true);
    }

    public void HideWaitingSpinner()
    {
        WaitingSpinner.SetActive(false);
    }

    public void SetVideoOverlay(bool activate)
    {
        videoColliderOverlay.SetActive(activate);
    }

    /// <summary>
    /// True from app start until the first battle opens, so the menus play their first-visit
    /// animations and the start panels run only in that stretch.
    /// </summary>
    public bool IsAfterAppStart()
    {
        return !hasOpenedBattle;
    }

    /// <summary>
    /// The menus' play button. Tutorial step 1 goes on to the tutorial's battle. Otherwise, while a
    /// skill card slot is free and the player has not ticked "don't ask again" on the panel
    /// (EquipCheckEnabled), the not-fully-equipped panel asks first, and its play button then
    /// starts the battle; else a room is joined or created at once.
    /// </summary>
    public void CheckAndStartBattle()
    {
        if (TutorialController.Instance.CurrentTutorialStep == 1)
        {
            PrepareUiForTutorialBattle();
            return;
        }

        JalraRia.ActiveSkills.SkillCardController skillCards = JalraRia.ActiveSkills.SkillCardController.Instance;
        // EquipCheckEnabled defaults to true, so the panel asks until false is stored; for
        // example, with 2 of 3 slots filled the panel opens and no room is joined yet.
        if (notFullyEquipedPanel != null && !TutorialController.Instance.IsInTutorial
            && ObscuredPrefs.GetBool("EquipCheckEnabled", true)
            && skillCards != null && skillCards.GetCurrentSelectedSkillIds().Count < skillCards.GetMaxSelectedSkillCards())
        {
            notFullyEquipedPanel.InitFeedbackPanel(GameScreen.SkillCardMenu);
            notFullyEquipedPanel.gameObject.SetActive(true);
            return;
        }

        NetworkController.Instance.JoinLobbyAndStartBattle(null, null);
    }

    /// <summary>
    /// Opens the league screen, which shows the league's current phase.
    /// </summary>
    public void OpenLeague()
    {
        OpenScreen(GameScreen.LeagueJoin);
    }

    /// <summary>
    /// Shows a web page (news, help center) in the device's browser.
    /// </summary>
    public void OpenWebviewer(string url)
    {
        // A null or empty URL is ignored.
        if (!string.IsNullOrEmpty(url))
        {
            Application.OpenURL(url);
        }
    }

    private void Awake()
    {
        Instance = this;
        graphicRaycaster = GetComponent<GraphicRaycaster>();
        // Off until the screen first changes away from Loading.
        graphicRaycaster.enabled = false;
        DontDestroyOnLoad(gameObject);
        // -1 is Unity's SleepTimeout.NeverSleep, which keeps the device screen from dimming while
        // the app runs.
        Screen.sleepTimeout = -1;
    }

    private void OnEnable()
    {
        SaveController.OnSaveGameLoaded += HandleOnSaveGameLoaded;
        // Hides the main panel, top bar and world map without changing CurrentGameScreen.
        ShowLoadingScreen();
    }

    private void OnDisable()
    {
        SaveController.OnSaveGameLoaded -= HandleOnSaveGameLoaded;
    }

    private void OnApplicationPause(bool pause)
    {
        // Pausing is ignored during tutorial step 4 and on the forge screens.
        if (TutorialController.Instance.CurrentTutorialStep == 4)
        {
            return;
        }

        if (currentGameScreen == GameScreen.Forge || currentGameScreen == GameScreen.ForgeVideoMiniGame)
        {
            return;
        }


        // Leaving the app from a screen not listed below drops back to Loading; the listed screens
        // keep their state. Resuming does nothing here.
        if (pause)
        {
            // On App leave
            if (currentGameScreen != GameScreen.Leaderboard && currentGameScreen != GameScreen.Battle
                && currentGameScreen != GameScreen.Forge && currentGameScreen != GameScreen.ForgeVideoMiniGame
                && currentGameScreen != GameScreen.Hero && currentGameScreen != GameScreen.Shop
                && currentGameScreen != GameScreen.Offerwall)
            {
                OpenScreen(GameScreen.Loading);
            }
        }
    }

    private void HandleOnSaveGameLoaded()
    {
        // Tutorial steps 0 and 2 go straight to battle, which PlayTimer matches with its short
        // transition for those steps.
        if (TutorialController.Instance.CurrentTutorialStep == 0 || TutorialController.Instance.CurrentTutorialStep == 2)
        {
            OpenScreen(GameScreen.Battle);
        }
        else if (CurrentGameScreen == GameScreen.Loading)
        {
            OpenScreen(GameScreen.MainScreen);
        }
    }

    private void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            // Escape is ignored throughout the tutorial.
            if (!TutorialController.Instance.IsInTutorial)
            {
                // Escape is also ignored while the logo overlay is not idle, on the no-internet
                // feedback screen and in the forge video mini game.
                if (LogoAnimationCanvas.Instance != null && LogoAnimationCanvas.Instance.CurrentLogoAnimationState != LogoAnimationCanvas.LogoAnimationState.Idle)
                {
                    return;
                }

                if (!TutorialController.Instance.IsInTutorial  &&
                    UIFeedbackController.Instance.CurrentFeedbackScreen ==
                    FeedbackScreen.NoInternetConnection)
                {
                    return;

                }
                if (currentGameScreen == GameScreen.ForgeVideoMiniGame)
                {
                    return;
                }

                // In a battle inside a room, Escape only asks to leave, and only while the in-game
                // buttons are available.
                if (PhotonNetwork.inRoom && currentGameScreen == GameScreen.Battle)
                {
                    // Ask the player if he really wants to leave the game
                    if (GUIController.Instance != null && GuiGame.Instance != null && GuiGame.Instance.InGameButtonsAvailable)
                    {
                        GUIController.Instance.ShowLeaveGame();
                    }

                }
                else
                {
                    // From the leaderboard, the room is left and handling continues below, usually
                    // ending on the main screen.
                    if (currentGameScreen == GameScreen.Leaderboard)
                    {
                        GUIController.Instance.DisablePanels();
                        NetworkController.Instance.LeaveRoom();
                    }


                    // An open feedback screen consumes the Escape press by closing.
                    if (UIFeedbackController.Instance.GetCurrentFeedbackScreen() !=
                        FeedbackScreen.None)
                    {
                        UIFeedbackController.Instance.CloseAllFeedbackScreens();
                        return;
                    }

                    // On the main screen Escape asks to exit the game; on any other screen it goes
                    // back to the main screen.
                    if (currentGameScreen == GameScreen.MainScreen)
                    {
                        UIFeedbackController.Instance.OpenFeedbackScreen
                            (FeedbackScreen.ExitGame);
                    }
                    else
                    {
                        OpenScreen(GameScreen.MainScreen);
                    }
                }
            }
        }
    }

    private void ShowMainScreen()
    {
        PanelLobbyScreen.SetActive(false);
        PanelMainScreen.SetActive(true);
        PanelBarTop.SetActive(true);
        PanelWorldMap.SetActive(true);
    }

    /// <summary>
    /// Shows the main panels but leaves CurrentGameScreen and the other panels untouched.
    /// </summary>
    private void OnNetworkLeaveChannel()
    {
        Debug.Log("OnNetworkLeaveChannel -> MainUI"); 
        ShowMainScreen();
    }
    
    /// <summary>
    /// Bypasses OpenScreen: no panels close, the music stays and OnRefreshScreen is not raised;
    /// only the setter's OnGameScreenChanged fires.
    /// </summary>
    public void ShowLeaderboard()
    {
        ShowTopBarAndWorldmap();
        CurrentGameScreen = GameScreen.Leaderboard;
    }

    public void ShowTopBarAndWorldmap()
    {
        PanelBarTop.SetActive(true);
        PanelWorldMap.SetActive(true);
    }

    /// <summary>
    /// The logo appears now, the in-game tutorial starts at 3 seconds and the overlay goes idle at
    /// 6. CurrentGameScreen is unchanged, so the raycaster stays off until the next screen change.
    /// </summary>
    public void PrepareUiForTutorialBattle()
    {
        CloseScreens();
        TutorialController.Instance.CurrentTutorialStep = 2;
        LogoAnimationCanvas.Instance.ShowAppLogo();
        Invoke("StartInGameTutorial", 3);
        Invoke("StartHideClouds", 6);
        graphicRaycaster.enabled = false;
    }

    public void OpenScreen(GameScreen gameScreen, object parameter = null, object parameter2 = null, object parameter3 = null)
    {
        // The upgrades screen, and a page of it that reopens itself, open on the page that the
        // parameter names, which is then the current screen. The hero page is the hero screen.
        if (parameter is GameScreen && (gameScreen == GameScreen.Upgrades || IsUpgradesPage(gameScreen)))
        {
            // For example, OpenScreen(Upgrades, GameScreen.Potions) proceeds as
            // OpenScreen(Potions) with a null parameter, and OnRefreshScreen listeners see that
            // too.
            gameScreen = (GameScreen)parameter;
            parameter = null;
        }

        // CloseScreens leaves the main panel, top bar and world map alone; each show method below
        // sets those itself.
        CloseScreens();

        // Leaving the shop for any screen but Shop, Offerwall or the video mini game returns to
        // the main theme; for example, Shop to Offerwall keeps the shop music, and Offerwall to
        // MainScreen switches it back.
        if (isShopMusicPlaying && gameScreen != GameScreen.Shop && gameScreen != GameScreen.Offerwall && gameScreen != GameScreen.ForgeVideoMiniGame)
        {
	        Audio audio = AudioLocator.GetAudio();
	        audio.SmoothlySwitchMusicAudioClipOnSource(SoundId.MainTheme);
	        isShopMusicPlaying = false;
        }
        // This compares against the screen before the change, which the setter below overwrites.
        // That is how entering the shop is detected, and reopening the shop leaves the music
        // alone.
        if (currentGameScreen != GameScreen.Shop && gameScreen == GameScreen.Shop)
        {
	        Audio audio = AudioLocator.GetAudio();
	        audio.SmoothlySwitchMusicAudioClipOnSource(SoundId.ShopMusic);
	        isShopMusicPlaying = true;
        }

        // Recorded before the panels show, so OnGameScreenChanged fires first and the screen
        // components see the new CurrentGameScreen.
        CurrentGameScreen = gameScreen;

        switch (gameScreen)
        {
            case GameScreen.MainScreen:
                ShowMainScreen();
                if (UIFeedbackController.Instance != null && !DialogController.UseDialogController)
                {
                    UIFeedbackController.Instance.CheckForOpenChangeLogScreen();
                    UIFeedbackController.Instance.CheckForOpenForceUpdate();
                }
                break;
            // The lobby shows nothing beyond what CloseScreens left.
            case GameScreen.Lobby:
                break;
            case GameScreen.Hero:
                ShowHeroScreen(parameter, parameter2, parameter3);
                break;
            case GameScreen.Forge:
                ShowForgeScreen(parameter, parameter2);
                break;
            case GameScreen.ForgeVideoMiniGame:
                ShowForgeVideoMiniGameScreen(parameter, parameter2, parameter3);
                break;
            case GameScreen.Shop:
                ShowShopScreen(parameter);
                break;
            case GameScreen.Tavern:
                ShowTavernScreen();
                break;
            case GameScreen.Options:
                ShowOptionsScreen();
                break;
            case GameScreen.LeagueJoin:
                ShowLeagueScreen();
                break;
            case GameScreen.Potions:
            case GameScreen.SkillCardMenu:
            case GameScreen.TreasureChamber:
                ShowUpgradesScreen(gameScreen);
                break;
            case GameScreen.Battle:
                ShowBattleScreen();
                break;
            case GameScreen.Offerwall:
                ShowOfferwallScreen();
                break;
			case GameScreen.Loading:
				ShowLoadingScreen();
				break;
            case GameScreen.Waiting:
                ShowWaitingScreen();
                break;
            // Upgrades without a page parameter, Leaderboard and other unlisted screens land here;
            // the screen is still recorded and OnRefreshScreen is still raised.
            default:
                Debug.LogWarning("No Screen of type '" + currentGameScreen + "' found!");
                break;
        }

        // Raised after the panels are up, with the screen and parameter as rewritten by the
        // upgrades redirect.
        if (OnRefreshScreen != null)
        {
            OnRefreshScreen(gameScreen, parameter, parameter2);
        }
    }

    /// <summary>
    /// Hides each closable panel and the waiting spinner.
    /// </summary>
    public void CloseScreens()
    {
        PanelLobbyScreen.SetActive(false);
        PanelHeroScreen.SetActive(false);
        PanelForgeScreen.SetActive(false);
        PanelForgeVideoMiniGameScreen.SetActive(false);
        PanelShopScreen.SetActive(false);
        PanelOptionScreen.SetActive(false);
        PanelOfferwallScreen.SetActive(false);
        PanelLeagueJoinScreen.SetActive(false);
        PanelLeagueProgressionScreen.SetActive(false);
        PanelUpgradesScreen.SetActive(false);
        WaitingSpinner.SetActive(false);
    }

    

    private void StartInGameTutorial()
    {
        TutorialController.Instance.StartInGameTutorial();
    }

    private void StartHideClouds()
    {
        LogoAnimationCanvas.Instance.GoToIdleAfterTutorialSceneLoaded();
    }

    private void ShowHeroScreen(object parameter,object parameter2, object parameter3)
    {
        // A bool parameter sets the result flow, which defaults to false. It is set before the
        // panel activates and InitScreen runs after.
        var asResultFlow = false;
        if (parameter is bool)
        {
            asResultFlow = (bool) parameter;
        }

        PanelMainScreen.SetActive(false);
        PanelBarTop.SetActive(true);
        PanelWorldMap.SetActive(true);
        PanelHeroScreen.GetComponent<GuiHeroMenu>().IsResultFlow = asResultFlow;
        PanelHeroScreen.SetActive(true);
        // A Hero.HeroIds value is passed as its int, else 100; a HeroSkill is passed through, else
        // null.
        PanelHeroScreen.GetComponent<GuiHeroMenu>().InitScreen(parameter2 is Hero.HeroIds ? (int) parameter2 : 100, parameter3 is HeroSkill ? (HeroSkill)parameter3 : null);
    }

    private void ShowForgeScreen(object parameter, object parameter2)
    {
        PanelMainScreen.SetActive(false);
        PanelBarTop.SetActive(true);
        PanelWorldMap.SetActive(true);
        PanelForgeScreen.SetActive(true);
        // A bool parameter is passed through, else false; an Upgrade is passed through, else null.
        PanelForgeScreen.GetComponent<GuiForgeMenu>().Init(parameter is bool ? (bool)parameter : false, parameter2 is Upgrade ? (Upgrade)parameter2 : null);
    }

    private void ShowForgeVideoMiniGameScreen(object parameter, object parameter2, object parameter3)
    {
        PanelMainScreen.SetActive(false);
        // The top bar is left as the previous screen set it.
        PanelWorldMap.SetActive(true);
        PanelForgeScreen.SetActive(false);
        PanelForgeVideoMiniGameScreen.SetActive(true);
        // parameter3 must be a boxed int or int-based enum, since unboxing null or another type
        // throws; parameter2 is passed as is.
        PanelForgeVideoMiniGameScreen.GetComponent<GuiVideoMiniGameMenu>().Init(parameter is bool ? (bool)parameter : false, parameter2, (GameScreen)(int)parameter3);
    }

    /// <summary>
    /// The tavern only sets the shared panels; no tavern panel is shown here.
    /// </summary>
    private void ShowTavernScreen()
    {
        PanelMainScreen.SetActive(false);
        PanelBarTop.SetActive(true);
        PanelWorldMap.SetActive(true);
    }

    private void ShowShopScreen(object param)
    {
        PanelMainScreen.SetActive(false);
        PanelBarTop.SetActive(true);
        PanelWorldMap.SetActive(true);
        PanelShopScreen.SetActive(true);
        // An IABCategory parameter scrolls the shop to that category; a FeedbackScreen parameter
        // opens that feedback screen with Balancing's ChestAd. Any other parameter just shows the
        // shop.
        if (param is Enums.IABCategory)
        {
            GuiShop guiShop = PanelShopScreen.GetComponent<GuiShop>();
            if (guiShop != null)
            {
                guiShop.ScrollTo((Enums.IABCategory)(int)param);
            }
        }
        if (param is FeedbackScreen)
        {
            UIFeedbackController.Instance.OpenFeedbackScreen((FeedbackScreen)(int)param, Balancing.Instance.ChestAd);
        }
    }

    private void ShowOfferwallScreen()
    {
        PanelMainScreen.SetActive(false);
        PanelBarTop.SetActive(true);
        PanelWorldMap.SetActive(true);
        PanelOfferwallScreen.SetActive(true);
    }

    private void ShowOptionsScreen()
    {
        PanelMainScreen.SetActive(false);
        PanelBarTop.SetActive(true);
        PanelWorldMap.SetActive(true);
        PanelOptionScreen.SetActive(true);
        RemoteNotificationController.Instance.ChangedNotificationSettings(true);

    }

    /// <summary>
    /// The league's teams to join until the league plays, then its progression.
    /// </summary>
    private void ShowLeagueScreen()
    {
        PanelMainScreen.SetActive(false);
        Phase phase = LeagueController.GetCurrentLeagueState();
        // Playing and Ended show the progression screen; every other phase shows the join screen.
        if (phase == Phase.Playing || phase == Phase.Ended)
        {
            PanelLeagueProgressionScreen.SetActive(true);
            PanelLeagueProgressionScreen.GetComponent<JalraRia.UI.UILeagueProgressionScreen>().Init();
        }
        else
        {
            PanelLeagueJoinScreen.SetActive(true);
            PanelLeagueJoinScreen.GetComponent<JalraRia.UI.UILeagueJoinScreen>().Init();
        }
    }

    /// <summary>
    /// Hero also counts as a page, so the redirect in OpenScreen applies to it, but it is shown by
    /// ShowHeroScreen rather than ShowUpgradesScreen.
    /// </summary>
    private static bool IsUpgradesPage(GameScreen gameScreen)
    {
        return gameScreen == GameScreen.Potions || gameScreen == GameScreen.Hero
            || gameScreen == GameScreen.SkillCardMenu || gameScreen == GameScreen.TreasureChamber;
    }

    /// <summary>
    /// The upgrades screen on the given page; only that page wakes.
    /// </summary>
    private void ShowUpgradesScreen(GameScreen page)
    {
        PanelMainScreen.SetActive(false);
        PanelBarTop.SetActive(true);
        PanelWorldMap.SetActive(true);
        // The page is chosen before the panel is activated.
        PanelUpgradesScreen.GetComponent<JalraRia.UI.UIUpgradeScreen>().ShowPage(page);
        PanelUpgradesScreen.SetActive(true);
    }

    /// <summary>
    /// Battle and loading hide the same three panels and differ only in the screen recorded.
    /// </summary>
    private void ShowBattleScreen()
    {
        PanelMainScreen.SetActive(false);
        PanelBarTop.SetActive(false);
        PanelWorldMap.SetActive(false);
    }

    private void ShowLoadingScreen()
    {
        PanelMainScreen.SetActive(false);
        PanelBarTop.SetActive(false);
        PanelWorldMap.SetActive(false);
    }

    /// <summary>
    /// The world map is left as the previous screen set it.
    /// </summary>
    private void ShowWaitingScreen()
    {
        PanelMainScreen.SetActive(false);
        PanelBarTop.SetActive(false);
    }
}
