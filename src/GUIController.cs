using System.Collections;
using JalraRia.SwarmLogic;
using JalraRia.UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The in-battle UI switchboard: switches the game UI (the HUD of GuiGame, mission, live
/// leaderboard, tutorial hints, short messages) and the game panels on and off: leave game, killed
/// by, respawn, lost connection, round finished, game result, leaderboard result and the level-up
/// screens. The panels are wired in the scene; a panel that is not wired is skipped, and the flow
/// goes on as if it had been closed. Instance is set in Awake and cleared when this object goes,
/// so it is null outside a battle scene.
/// </summary>
public class GUIController : MonoBehaviour
{
    public delegate void OnGamePanelOpenCloseHandler(bool isAnyGamePanelOpen);
    public delegate void OnShowInGameUIHandler(bool afterRespawn);
    public delegate void OnHeroLevelUpScreenShownHandler();
    public delegate void OnNationLevelUpScreenShownHandler();

    /// <summary>
    /// Raised when the first game panel opens (true) and when the last one closes (false), however
    /// it was opened or closed.
    /// </summary>
    public static event OnGamePanelOpenCloseHandler OnGamePanelOpenClose;
    /// <summary>
    /// Raised each time the game UI is shown, telling whether it comes back after a respawn.
    /// </summary>
    public static event OnShowInGameUIHandler OnShowInGameUI;
    public static event OnHeroLevelUpScreenShownHandler OnHeroLevelUpScreenShown;
    public static event OnNationLevelUpScreenShownHandler OnNationLevelUpScreenShown;

    public static GUIController Instance;

    // Game UI (panels that are only switched are held as their GameObjects)
    [SerializeField] private GuiGame guiGame;
    [SerializeField] private GameObject guiMission;
    [SerializeField] private GameObject leaderboardUi;
    [SerializeField] private GameObject hintEnergy;
    [SerializeField] private GameObject hintAttack;
    [SerializeField] private Text playerFeedbackText;
    [SerializeField] private Text killedPlayerText;
    /// <summary>
    /// Seconds a feedback text or a killed-player message stays on screen.
    /// </summary>
    [SerializeField] private float messageDuration = 3f;

    // Game panels: GuiLeaveGame, UILeaveLiveGame, UIKilledBy, GuiGameRespawn, GuiLostConnection,
    // GuiRoundFinished, GuiGameResult, GuiLeaderboardResult, UILevelUpNation, UILevelUpHero
    [SerializeField] private GameObject guiLeaveGame;
    [SerializeField] private GameObject uiLeaveLiveGame;
    [SerializeField] private UIKilledBy uiKilledBy;
    [SerializeField] private GameObject guiGameRespawn;
    [SerializeField] private GameObject guiLostConnection;
    [SerializeField] private GuiRoundFinished guiRoundFinished;
    [SerializeField] private GameObject guiGameResult;
    [SerializeField] private GameObject guiLeaderboardResult;
    [SerializeField] private GameObject uiLevelUpNation;
    [SerializeField] private GameObject uiLevelUpHero;

    private bool isAnyGamePanelOpen;
    private bool isRoundFinished;
    private bool isGameResultShown;
    private string winnerName = string.Empty;
    private Coroutine killedByTask;

    // The level-up flags of nation and hero as last seen while the game result is shown.
    private bool nationHasLeveledUp;
    private bool heroHasLeveledUp;

    /// <summary>
    /// The HUD: the wired one, else the one GuiGame.Instance names.
    /// </summary>
    private GuiGame Hud
    {
        get { return guiGame != null ? guiGame : GuiGame.Instance; }
    }

    private GameObject[] GamePanels
    {
        get
        {
            return new GameObject[]
            {
                guiLeaveGame, uiLeaveLiveGame, uiKilledBy != null ? uiKilledBy.gameObject : null, guiGameRespawn, guiLostConnection,
                guiRoundFinished != null ? guiRoundFinished.gameObject : null, guiGameResult, guiLeaderboardResult, uiLevelUpNation, uiLevelUpHero
            };
        }
    }

    #region Game UI

    /// <summary>
    /// Shows or hides the HUD. Showing it raises OnShowInGameUI; afterRespawn tells the listeners
    /// that the player's army has just respawned.
    /// </summary>
    public void ShowGameUI(bool show, bool afterRespawn = false)
    {
        GuiGame hud = Hud;
        if (hud != null && hud.gameObject != gameObject)
        {
            hud.gameObject.SetActive(show);
        }

        if (!show)
        {
            return;
        }

        if (OnShowInGameUI != null)
        {
            OnShowInGameUI(afterRespawn);
        }
    }

    /// <summary>
    /// The countdown is over and the match (or, after a respawn, the player's army) starts: the
    /// HUD comes up with its buttons ready. A new match also brings up the live leaderboard. Does
    /// nothing once the round is finished.
    /// </summary>
    public void StartGameUI(bool afterRespawn)
    {
        if (isRoundFinished)
        {
            return;
        }

        ShowGameUI(true, afterRespawn);

        GuiGame hud = Hud;
        if (hud != null)
        {
            if (!afterRespawn)
            {
                hud.InitButtons();
            }
            hud.InGameButtonsAvailable = true;
        }

        if (!afterRespawn)
        {
            ShowLeaderboard(true);
        }
    }

    public void ShowMission(bool show)
    {
        SetActive(guiMission, show);
    }

    public void ShowLeaderboard(bool show)
    {
        SetActive(leaderboardUi, show);
    }

    /// <summary>
    /// Shows the hint of the tutorial's current hint (TutorialController.GetCurrentHint); no hint
    /// closes them.
    /// </summary>
    public void ShowHint()
    {
        Enums.HintType hint = TutorialController.Instance != null ? TutorialController.Instance.GetCurrentHint() : Enums.HintType.None;
        SetActive(hintEnergy, hint == Enums.HintType.Energy);
        SetActive(hintAttack, hint == Enums.HintType.Attack);
    }

    public void CloseHint()
    {
        SetActive(hintEnergy, false);
        SetActive(hintAttack, false);
    }

    /// <summary>
    /// Shows the text for messageDuration seconds.
    /// </summary>
    public void ShowPlayerFeedbackText(string text)
    {
        ShowMessage(playerFeedbackText, text, "HidePlayerFeedbackText");
    }

    /// <summary>
    /// Tells the player whom his army has just killed, for messageDuration seconds.
    /// </summary>
    public void ShowKilledPlayer(string killedPlayerName)
    {
        ShowMessage(killedPlayerText, killedPlayerName, "HideKilledPlayer");
    }

    /// <summary>
    /// Starts the logo animation's waiting timer (the wait for players, then the countdown);
    /// with hidePanels the game panels still open are closed first.
    /// </summary>
    public void StartLogoAnimationTimer(bool hidePanels)
    {
        if (hidePanels)
        {
            DisablePanels();
        }

        if (LogoAnimationCanvas.Instance != null)
        {
            LogoAnimationCanvas.Instance.StartLogoAnimationTimer();
        }
    }

    #endregion

    #region Game panels

    /// <summary>
    /// Closes every game panel, the hints and the messages, and stops a killed-by screen still
    /// waiting to open.
    /// </summary>
    public void DisablePanels()
    {
        CloseMatchPanels();
        foreach (GameObject panel in GamePanels)
        {
            SetActive(panel, false);
        }
        UpdateGamePanelState();
    }

    /// <summary>
    /// Asks the player whether he wants to leave the match (the live-game panel where the scene
    /// has it, else the plain one).
    /// </summary>
    public void ShowLeaveGame()
    {
        if (uiLeaveLiveGame != null)
        {
            SetActive(uiLeaveLiveGame, true);
        }
        else
        {
            SetActive(guiLeaveGame, true);
        }
        UpdateGamePanelState();
    }

    /// <summary>
    /// The player stays in the match: the leave panel closes and the in-game buttons work again.
    /// </summary>
    public void ActionContinueGame()
    {
        SetActive(guiLeaveGame, false);
        SetActive(uiLeaveLiveGame, false);

        GuiGame hud = Hud;
        if (hud != null)
        {
            hud.InGameButtonsAvailable = true;
        }
        UpdateGamePanelState();
    }

    /// <summary>
    /// The player's army was beaten: after delay seconds the killed-by screen shows who beat it
    /// and leads to the respawn. Without that screen (or without the winner's army) the respawn
    /// starts right away.
    /// </summary>
    public void ShowKilledByAndRespawnDelayed(PhotonPlayer killedByPlayer, float delay)
    {
        StopKilledByTask();
        killedByTask = StartCoroutine(ShowKilledByAfterDelay(killedByPlayer, delay));
    }

    /// <summary>
    /// Leads from the killed-by screen to the respawn screen, where the player picks the size of
    /// his new army; without a respawn screen the army respawns at once.
    /// </summary>
    public void StartRespawn()
    {
        StopKilledByTask();
        SetActive(uiKilledBy, false);

        if (guiGameRespawn == null)
        {
            ActionRespawn();
            return;
        }

        SetActive(guiGameRespawn, true);
        UpdateGamePanelState();
    }

    /// <summary>
    /// The player respawns: the respawn panels close, the HUD's buttons are reset, and the
    /// countdown after a respawn brings the army back (then StartGameUI(true) brings up the HUD).
    /// </summary>
    public void ActionRespawn()
    {
        StopKilledByTask();
        SetActive(uiKilledBy, false);
        SetActive(guiGameRespawn, false);
        UpdateGamePanelState();

        GuiGame hud = Hud;
        if (hud != null)
        {
            hud.ActionRespawn();
        }

        if (LogoAnimationCanvas.Instance != null)
        {
            LogoAnimationCanvas.Instance.StartCountdownAnimationAfterRespawn();
            return;
        }

        if (SwarmGroupController.Instance != null && NetworkController.Instance != null)
        {
            SwarmGroupController.Instance.Respawn(NetworkController.Instance.UsedSlot, false);
        }
        StartGameUI(true);
    }

    /// <summary>
    /// The connection to the match is lost: only the lost-connection panel stays, which offers to
    /// reconnect or to leave.
    /// </summary>
    public void ShowLostConnectionUI()
    {
        DisablePanels();
        ShowGameUI(false);
        SetActive(guiLostConnection, true);
        UpdateGamePanelState();
    }

    /// <summary>
    /// The round is over: the game UI and the panels of the match close, the HUD's buttons stop,
    /// and the round finished panel names the winner. The game result follows at once, while the
    /// battle's leaderboard (which it ranks the player by) still stands: the room is left 2.5 s
    /// after the round's end. Called again (e.g. when the round ended during a respawn countdown),
    /// it leaves the result screens as they are.
    /// </summary>
    public void SetUiToHandleOnRoundFinished()
    {
        isRoundFinished = true;

        CloseMatchPanels();
        ShowGameUI(false);
        ShowMission(false);
        ShowLeaderboard(false);

        GuiGame hud = Hud;
        if (hud != null)
        {
            hud.DisableButtons();
            hud.InGameButtonsAvailable = false;
        }

        if (!isGameResultShown && guiRoundFinished != null)
        {
            SetActive(guiRoundFinished, true);
            guiRoundFinished.Init(winnerName);
        }
        UpdateGamePanelState();

        if (!isGameResultShown)
        {
            ShowGameResult();
        }
    }

    /// <summary>
    /// After the game result: the leaderboard result with the match's gold. The menus count this
    /// as the leaderboard screen.
    /// </summary>
    public void ShowLeaderboardResult()
    {
        SetActive(guiRoundFinished, false);
        SetActive(guiGameResult, false);
        SetActive(guiLeaderboardResult, true);
        UpdateGamePanelState();

        if (MainUIController.Instance != null)
        {
            MainUIController.Instance.ShowLeaderboard();
        }
    }

    /// <summary>
    /// Leaves the battle (or the lobby) for the main screen.
    /// </summary>
    public void ActionLeaveBattle()
    {
        LeaveBattle();
    }

    /// <summary>
    /// Leaves the battle and goes on to the forge, in the result flow (its continue button leads
    /// to the next match, and it offers to keep last round's rented upgrades).
    /// </summary>
    public void ActionForwardToForge()
    {
        // The forge opens first, so the battle is left from it and not for the main screen.
        if (MainUIController.Instance != null)
        {
            MainUIController.Instance.OpenScreen(GameScreen.Forge, true);
        }

        LeaveBattle();
    }

    #endregion

    #region Unity methods

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// The battle starts with no game panel, hint or message open.
    /// </summary>
    private void Start()
    {
        DisablePanels();
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    private void OnEnable()
    {
        LeaderboardController.OnRoundFinished += HandleOnRoundFinished;
        LogoAnimationCanvas.OnLogoAnimationInIdle += HandleOnLogoAnimationInIdle;
        LogoAnimationCanvas.OnMatchCountdownEnded += HandleOnMatchCountdownEnded;
        GameController.OnRestart += HandleOnRestart;
        GameController.OnPrepareCancelGame += HandleOnPrepareCancelGame;
    }

    private void OnDisable()
    {
        LeaderboardController.OnRoundFinished -= HandleOnRoundFinished;
        LogoAnimationCanvas.OnLogoAnimationInIdle -= HandleOnLogoAnimationInIdle;
        LogoAnimationCanvas.OnMatchCountdownEnded -= HandleOnMatchCountdownEnded;
        GameController.OnRestart -= HandleOnRestart;
        GameController.OnPrepareCancelGame -= HandleOnPrepareCancelGame;
    }

    /// <summary>
    /// Panels may also close themselves (the level-up screens, a feedback panel closed through the
    /// UIFeedbackController), so the open/closed state is checked every frame as well.
    /// </summary>
    private void Update()
    {
        WatchLevelUps();
        UpdateGamePanelState();
    }

    #endregion

    #region Event handlers

    private void HandleOnRoundFinished(PhotonPlayer playerWhoWon)
    {
        bool isInTutorial = TutorialController.Instance != null && TutorialController.Instance.IsInTutorial;
        winnerName = isInTutorial || playerWhoWon == null ? string.Empty : playerWhoWon.name;

        // As for the logo animation's end screen: outside the tutorial only a round seen in battle
        // is handled.
        if (!isInTutorial && MainUIController.Instance != null && MainUIController.Instance.CurrentGameScreen != GameScreen.Battle)
        {
            return;
        }

        SetUiToHandleOnRoundFinished();
    }

    private void HandleOnLogoAnimationInIdle()
    {
        if (isRoundFinished && !isGameResultShown)
        {
            ShowGameResult();
        }
    }

    /// <summary>
    /// The tutorial brings up its own UI after its countdowns.
    /// </summary>
    private void HandleOnMatchCountdownEnded(bool afterRespawn)
    {
        if (TutorialController.Instance != null && TutorialController.Instance.IsInTutorial)
        {
            return;
        }

        StartGameUI(afterRespawn);
    }

    private void HandleOnRestart()
    {
        isRoundFinished = false;
        isGameResultShown = false;
        winnerName = string.Empty;
    }

    private void HandleOnPrepareCancelGame()
    {
        DisablePanels();
        ShowGameUI(false);
    }

    #endregion

    #region Private methods

    private void LeaveBattle()
    {
        DisablePanels();
        ShowGameUI(false);
        ShowMission(false);
        ShowLeaderboard(false);

        if (NetworkController.Instance != null)
        {
            NetworkController.Instance.LeaveRoom();
        }

        // From the battle, or from the match result that ends it on the leaderboard screen.
        if (MainUIController.Instance != null && (MainUIController.Instance.CurrentGameScreen == GameScreen.Battle
            || MainUIController.Instance.CurrentGameScreen == GameScreen.Leaderboard))
        {
            MainUIController.Instance.OpenScreen(GameScreen.MainScreen);
        }

        // Unloads the battle scene; as the battle screen is left, this is no lost connection and
        // the menus go to the main screen.
        if (NetworkController.Instance != null)
        {
            NetworkController.Instance.LoadEmptyScene();
        }
    }

    /// <summary>
    /// The game result; without its panel the flow goes on as if it was closed.
    /// </summary>
    private void ShowGameResult()
    {
        isGameResultShown = true;

        if (guiGameResult != null)
        {
            nationHasLeveledUp = false;
            heroHasLeveledUp = false;
            SetActive(guiGameResult, true);
            UpdateGamePanelState();
            return;
        }

        if (TutorialController.Instance != null && TutorialController.Instance.IsInTutorial)
        {
            ActionLeaveBattle();
        }
        else
        {
            ShowLeaderboardResult();
        }
    }

    /// <summary>
    /// The game result animates a level-up of the nation or the hero, then hides its window,
    /// clears the level-up flag and waits for the level-up screen to be closed: the flag going
    /// from set to clear while the result is shown opens that screen.
    /// </summary>
    private void WatchLevelUps()
    {
        if (guiGameResult == null || !guiGameResult.activeInHierarchy || Player.Instance == null || Player.Instance.CurrentNation == null)
        {
            return;
        }

        bool nationLeveledUp = Player.Instance.CurrentNation.HasLeveledUp;
        if (nationHasLeveledUp && !nationLeveledUp)
        {
            ShowNationLevelUp();
        }
        nationHasLeveledUp = nationLeveledUp;

        bool heroLeveledUp = Player.Instance.CurrentNation.GetCurrentHero() != null && Player.Instance.CurrentNation.GetCurrentHero().HasLeveledUp;
        if (heroHasLeveledUp && !heroLeveledUp)
        {
            ShowHeroLevelUp();
        }
        heroHasLeveledUp = heroLeveledUp;
    }

    private void ShowNationLevelUp()
    {
        SetActive(uiLevelUpNation, true);
        UpdateGamePanelState();
        if (OnNationLevelUpScreenShown != null)
        {
            OnNationLevelUpScreenShown();
        }
    }

    private void ShowHeroLevelUp()
    {
        SetActive(uiLevelUpHero, true);
        UpdateGamePanelState();
        if (OnHeroLevelUpScreenShown != null)
        {
            OnHeroLevelUpScreenShown();
        }
    }

    private IEnumerator ShowKilledByAfterDelay(PhotonPlayer killedByPlayer, float delay)
    {
        yield return new WaitForSeconds(delay);
        killedByTask = null;

        if (isRoundFinished)
        {
            yield break;
        }

        SwarmGroupController enemySwarmGroup = FindSwarmGroupOf(killedByPlayer);
        if (uiKilledBy == null || enemySwarmGroup == null)
        {
            StartRespawn();
            yield break;
        }

        ShowGameUI(false);
        SetActive(uiKilledBy, true);
        uiKilledBy.Init(killedByPlayer, enemySwarmGroup);
        UpdateGamePanelState();
    }

    /// <summary>
    /// Closes the panels of the running match (leave, killed by, respawn, lost connection), the
    /// hints and the messages, and stops a killed-by screen still waiting to open.
    /// </summary>
    private void CloseMatchPanels()
    {
        StopKilledByTask();
        SetActive(guiLeaveGame, false);
        SetActive(uiLeaveLiveGame, false);
        SetActive(uiKilledBy, false);
        SetActive(guiGameRespawn, false);
        SetActive(guiLostConnection, false);
        CloseHint();
        HidePlayerFeedbackText();
        HideKilledPlayer();
    }

    private void StopKilledByTask()
    {
        if (killedByTask != null)
        {
            StopCoroutine(killedByTask);
            killedByTask = null;
        }
    }

    /// <summary>
    /// The army of a player (by its owner) or of a bot (by the bot's name, which its stand-in
    /// PhotonPlayer carries).
    /// </summary>
    private static SwarmGroupController FindSwarmGroupOf(PhotonPlayer player)
    {
        if (player == null || SwarmsController.Instance == null)
        {
            return null;
        }

        foreach (SwarmGroupController swarmGroup in SwarmsController.Instance.GetAllSwarmGroups())
        {
            if (swarmGroup == null)
            {
                continue;
            }

            if (swarmGroup.IsPlayerGroup())
            {
                if (swarmGroup.photonView != null && player.Equals(swarmGroup.photonView.owner))
                {
                    return swarmGroup;
                }
            }
            else if (swarmGroup.GetPlayerName() == player.name)
            {
                return swarmGroup;
            }
        }
        return null;
    }

    private void ShowMessage(Text messageText, string message, string hideMethodName)
    {
        if (messageText == null)
        {
            return;
        }

        messageText.text = message;
        messageText.gameObject.SetActive(true);
        CancelInvoke(hideMethodName);
        Invoke(hideMethodName, messageDuration);
    }

    private void HidePlayerFeedbackText()
    {
        CancelInvoke("HidePlayerFeedbackText");
        if (playerFeedbackText != null)
        {
            playerFeedbackText.gameObject.SetActive(false);
        }
    }

    private void HideKilledPlayer()
    {
        CancelInvoke("HideKilledPlayer");
        if (killedPlayerText != null)
        {
            killedPlayerText.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Raises OnGamePanelOpenClose when the first panel has opened or the last one has closed.
    /// </summary>
    private void UpdateGamePanelState()
    {
        bool isOpen = false;
        foreach (GameObject panel in GamePanels)
        {
            if (panel != null && panel.activeSelf)
            {
                isOpen = true;
                break;
            }
        }

        if (isOpen == isAnyGamePanelOpen)
        {
            return;
        }

        isAnyGamePanelOpen = isOpen;
        if (OnGamePanelOpenClose != null)
        {
            OnGamePanelOpenClose(isAnyGamePanelOpen);
        }
    }

    private static void SetActive(Component panel, bool active)
    {
        if (panel != null)
        {
            panel.gameObject.SetActive(active);
        }
    }

    private static void SetActive(GameObject panel, bool active)
    {
        if (panel != null)
        {
            panel.SetActive(active);
        }
    }

    #endregion
}
