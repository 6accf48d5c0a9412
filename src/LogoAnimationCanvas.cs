/*
 * Drives a persistent overlay animator through idle, waiting, countdown, logo and end-of-round
 * states, and sequences the start of each match around it. Room preparation, player-list updates,
 * screen changes, round ends and game cancels from other controllers arrive through static events
 * subscribed in OnEnable. Each handler picks an animator trigger through StartNewAnimation and
 * records the matching CurrentLogoAnimationState. The coroutines PlayTimer and
 * PlayCountdownAfterRespawn wait for the room and unit creator, run a three-step countdown and
 * raise OnMatchCountdownStarted and OnMatchCountdownEnded. The last round's winner is kept so that
 * a respawn countdown ending after the round can still bring up the end screen.
 */
using JalraRia.SwarmLogic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class LogoAnimationCanvas : MonoBehaviour
{
    /// <summary>
    /// Set by the most recent Awake; other classes reach the canvas through it.
    /// </summary>
    public static LogoAnimationCanvas Instance;

    public enum LogoAnimationState
    {
        Idle = 0,
        Waiting = 1,
        Countdown = 2,
        Logo = 3, 
        EndLoading = 4
    }

    [SerializeField]
    private GameObject connectingPlayerPanel;
    [SerializeField]
    private GameObject connectingPlayerPrefab;
    [SerializeField]
    private Transform connectingPlayerContent;
    [SerializeField]
    private GameObject targetPointsPanel;
    [SerializeField]
    private Text targetPointsText;

    [SerializeField]
    private GameObject waitingTimePanel;
    [SerializeField]
    private Text battleRoundFinishedTitleText;
    [SerializeField]
    private Text waitingTime;
    [SerializeField]
    private Text roundFinishedTitleText;
    [SerializeField]
    private Text roundFinishedWinnerText;
    [SerializeField]
    private Text battleText;
    [SerializeField]
    private Text waitingRoomTimeTitleText;
    [SerializeField]
    private Text countDownAnimationText;

    public delegate void OnMatchCountdownTimerInitializedHandler();
    public static event OnMatchCountdownTimerInitializedHandler OnMatchCountdownTimerInitialized;
    public delegate void OnMatchCountdownStartedHandler();
    public static event OnMatchCountdownStartedHandler OnMatchCountdownStarted;
    public delegate void OnMatchCountdownEndedHandler(bool afterRespawn);
    public static event OnMatchCountdownEndedHandler OnMatchCountdownEnded;
    public delegate void OnLogoAnimationInIdleHandler();
    public static event OnLogoAnimationInIdleHandler OnLogoAnimationInIdle;

    /// <summary>
    /// Overwritten at the start of PlayTimer from Balancing.WaitingScreenTimeToWait, or with 3 when
    /// no Balancing instance exists.
    /// </summary>
    [SerializeField]
    private int waitingTimer = 20;

    [SerializeField]
    private Animator animator;
    public LogoAnimationState CurrentLogoAnimationState;
    /// <summary>
    /// Players that already have a row under connectingPlayerContent, so repeated room updates add
    /// no second row.
    /// </summary>
    private System.Collections.Generic.List<PhotonPlayer> connectingPlayerList;
    private System.Collections.IEnumerator setTriggerTask;
    /// <summary>
    /// Last trigger set on the animator; StartNewAnimation compares against it and resets it before
    /// setting a new one.
    /// </summary>
    private string oldTrigger;
    /// <summary>
    /// Number shown by the next OnReduceCountDownAnimationText call; both countdown coroutines set
    /// it to 3.
    /// </summary>
    private int countDownAnimationCounter;
    /// <summary>
    /// True for the first 3.5 seconds after Awake, until ResetAppLoadingAnimation clears it;
    /// HandleOnGameScreenChanged reads it.
    /// </summary>
    private bool isInAppLoadingAnimation = true;
    /// <summary>
    /// Stored on every round finish, even when the handler returns early, so FinishCountdown can
    /// replay the end screen after a late respawn.
    /// </summary>
    private PhotonPlayer playerWon;

    /// <summary>
    /// Shows the counter and then lowers it: after a reset to 3, successive calls display 3, 2 and
    /// 1.
    /// </summary>
    public void OnReduceCountDownAnimationText()
    {
        countDownAnimationText.text = countDownAnimationCounter.ToString();
        countDownAnimationCounter--;
    }

    public void StartLogoAnimationTimer()
    {
        StartCoroutine(PlayTimer());
    }

    public void StartCountdownAnimationAfterRespawn()
    {
        StartCoroutine(PlayCountdownAfterRespawn());
    }

    public void StartShowGameStart()
    {
        HandleOnPrepareToConnectToRoom();
    }

    /// <summary>
    /// Unlike GoToIdle, switches to idle without raising OnLogoAnimationInIdle.
    /// </summary>
    public void HideClouds()
    {
        StartNewAnimation("StartIdle");
        CurrentLogoAnimationState = LogoAnimationState.Idle;
    }

    public void GoToIdleAfterTutorialSceneLoaded()
    {
        GoToIdle();
    }

    public void GoToIdle()
    {
        StartNewAnimation("StartIdle");
        CurrentLogoAnimationState = LogoAnimationState.Idle;
        if (OnLogoAnimationInIdle != null)
        {
            OnLogoAnimationInIdle();
        }
    }

    /// <summary>
    /// With the default 0 the logo stays until another trigger replaces it; with 5, GoToIdle runs
    /// five seconds later.
    /// </summary>
    public void ShowAppLogo(int goToIdleInSeconds = 0)
    {
        StartNewAnimation("StartLogoAppear");
        CurrentLogoAnimationState = LogoAnimationState.Logo;

        if (goToIdleInSeconds > 0)
        {
            Invoke("GoToIdle", goToIdleInSeconds);
        }
    }

    /// <summary>
    /// The object survives scene loads, and the 3.5 second Invoke closes the app-loading window.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        DontDestroyOnLoad(gameObject);
        connectingPlayerList = new System.Collections.Generic.List<PhotonPlayer>();

        Invoke("ResetAppLoadingAnimation", 3.5f);
    }

    private void OnEnable()
    {
        NetworkController.OnUpdatePlayersInRoom += HandleOnUpdatePlayersInRoom;
        NetworkController.OnPrepareToConnectToRoom += HandleOnPrepareToConnectToRoom;
        MainUIController.OnGameScreenChanged += HandleOnGameScreenChanged;
        LeaderboardController.OnRoundFinished += HandleOnRoundFinished;
        GameController.OnPrepareCancelGame += HandleOnPrepareCancelGame;

        connectingPlayerPanel.SetActive(false);
    }

    private void OnDisable()
    {
        NetworkController.OnUpdatePlayersInRoom -= HandleOnUpdatePlayersInRoom;
        NetworkController.OnPrepareToConnectToRoom -= HandleOnPrepareToConnectToRoom;
        MainUIController.OnGameScreenChanged -= HandleOnGameScreenChanged;
        LeaderboardController.OnRoundFinished -= HandleOnRoundFinished;
        GameController.OnPrepareCancelGame -= HandleOnPrepareCancelGame;
    }

    private void HandleOnRoundFinished(PhotonPlayer playerWhoWon)
    {
        playerWon = playerWhoWon;
        // Outside the tutorial, a round end only animates while the battle screen is current.
        if (!TutorialController.Instance.IsInTutorial && MainUIController.Instance.CurrentGameScreen != GameScreen.Battle)
        {
            return;
        }

        StartNewAnimation("StartEndLoading");
        CurrentLogoAnimationState = LogoAnimationState.EndLoading;

        if (TutorialController.Instance.IsInTutorial)
        {
            // In the tutorial, both winner texts are blanked.
            roundFinishedTitleText.text = string.Empty;
            roundFinishedWinnerText.text = string.Empty;
        }
        else
        {
            roundFinishedTitleText.text = ScriptLocalization.Get("Panel.Match.Winner");
            roundFinishedWinnerText.text = playerWhoWon.name;
        }

        if (GameState.Instance.CurrentPlayMode == GameState.PlayMode.Training)
        {
            battleRoundFinishedTitleText.text = ScriptLocalization.Get("Panel.Match.TrainingEnd");
        }
        else
        {
            battleRoundFinishedTitleText.text = ScriptLocalization.Get("Panel.Match.End");
        }

        // The end-loading screen stays up 6.5 seconds in the tutorial and 5 seconds otherwise
        // before GoToIdle raises OnLogoAnimationInIdle.
        if (TutorialController.Instance.IsInTutorial)
        {
            Invoke("GoToIdle", 6.5f);
        }
        else
        {
            Invoke("GoToIdle", 5);
        }
    }

    private void HandleOnGameScreenChanged(GameScreen gameScreen)
    {
        switch (gameScreen)
        {
            case GameScreen.MainScreen:
                // After app loading the overlay goes idle at once without the idle event; during
                // it, GoToIdle runs five seconds later and raises the event.
                if (!isInAppLoadingAnimation)
                {
                    StartNewAnimation("StartIdle");
                    CurrentLogoAnimationState = LogoAnimationState.Idle;
                }
                else
                {
                    Invoke("GoToIdle", 5);
                }
                break;
        }
    }

    private void HandleOnPrepareToConnectToRoom()
    {
        // Empties the list only; the rows under connectingPlayerContent are removed by
        // ClearConnectingPlayerList in PlayTimer.
        connectingPlayerList.Clear();
        StartNewAnimation("StartWaiting");
        CurrentLogoAnimationState = LogoAnimationState.Waiting;

        // With PointsNeededToWinRound at 10, this reads as the localized "Reach", then " 10 ",
        // then the localized "Points".
        targetPointsText.text = ScriptLocalization.Get("Panel.Match.Reach") + " " + Balancing.Instance.PointsNeededToWinRound + " " + ScriptLocalization.Get("Panel.Match.Points");
        waitingTime.text = ScriptLocalization.Get("EmptySpace");

        // A play mode missing here keeps the texts and visibility from the previous preparation.
        switch (GameState.Instance.CurrentPlayMode)
        {
            case GameState.PlayMode.Tutorial:
            {
                battleText.text = ScriptLocalization.Get("Panel.Match.Tutorial");
                targetPointsText.gameObject.SetActive(false);
                waitingRoomTimeTitleText.gameObject.SetActive(false);
                break;
            }
            case GameState.PlayMode.Battle:
            {
                battleText.text = ScriptLocalization.Get("Panel.Match.Battle");
                targetPointsText.gameObject.SetActive(true);
                waitingRoomTimeTitleText.gameObject.SetActive(true);
                break;
            }
            case GameState.PlayMode.BossFight:
            {
                battleText.text = ScriptLocalization.Get("Panel.Match.BossFight");
                targetPointsText.gameObject.SetActive(false);
                waitingRoomTimeTitleText.gameObject.SetActive(false);
                break;
            }
            case GameState.PlayMode.Training:
            {
                battleText.text = ScriptLocalization.Get("Panel.Match.Training");
                targetPointsText.gameObject.SetActive(true);
                waitingRoomTimeTitleText.gameObject.SetActive(false);
                break;
            }
        }

        // The loading screen opens half a second after the waiting trigger.
        Invoke("HideUiToPrepareToConnectToRoom", 0.5f);
    }

    private void HandleOnPrepareCancelGame()
    {
        ShowAppLogo(5);
    }

    private void HideUiToPrepareToConnectToRoom()
    {
        MainUIController.Instance.OpenScreen(GameScreen.Loading);
    }

    private void ResetAppLoadingAnimation()
    {
        isInAppLoadingAnimation = false;
    }

    /// <summary>
    /// A repeated trigger is dropped. Resetting the previous trigger keeps an unconsumed trigger
    /// from firing after the new one.
    /// </summary>
    private void StartNewAnimation(string animationTrigger)
    {
        if (oldTrigger == animationTrigger)
        {
            return;
        }

        DebugController.Log("### SetAnimatorTrigger - animationTrigger: " + animationTrigger);
        if (!string.IsNullOrEmpty(oldTrigger))
        {
            animator.ResetTrigger(oldTrigger);
        }
        animator.SetTrigger(animationTrigger);
        oldTrigger = animationTrigger;
    }

    private void HandleOnUpdatePlayersInRoom(PhotonPlayer[] players)
    {
        if (TutorialController.Instance.IsInTutorial)
        {
            return;
        }

        // Every player in PhotonNetwork.playerList is passed on; AddPlayer skips players that are
        // already listed.
        foreach (PhotonPlayer player in PhotonNetwork.playerList)
        {
            AddPlayer(player);
        }
    }

    private void AddPlayer(PhotonPlayer player)
    {
        if (!connectingPlayerList.Contains(player))
        {
            connectingPlayerList.Add(player);

            // SetParent keeps the world transform, so scale and local position are reset
            // afterwards to place the row at the content origin with unit scale.
            GameObject connectingPlayer =
                Instantiate(connectingPlayerPrefab, Vector3.zero, gameObject.transform.rotation) as GameObject;
            connectingPlayer.GetComponent<GuiConnectingPlayer>().Init(player.name);
            connectingPlayer.transform.SetParent(connectingPlayerContent);
            connectingPlayer.transform.localScale = Vector3.one;
            connectingPlayer.transform.localPosition = Vector3.zero;
        }
    }

    /// <summary>
    /// Once in a room, the countdown starts after about 4 seconds when this client created the room
    /// and about 6 when it joined; OnMatchCountdownEnded follows 5 seconds later.
    /// </summary>
    private System.Collections.IEnumerator PlayTimer()
    {
        if (Balancing.Instance != null)
        {
            waitingTimer = Balancing.Instance.WaitingScreenTimeToWait;
        }
        else
        {
            waitingTimer = 3;
        }

        if (TutorialController.Instance != null)
        {
            // Tutorial steps 0 and 2 get only a fixed 3 second transition with the start and end
            // events; no room or countdown is used.
            if (TutorialController.Instance.CurrentTutorialStep == 0 || TutorialController.Instance.CurrentTutorialStep == 2)
            {
                // loading transition for battle
                if (OnMatchCountdownStarted != null)
                {
                    OnMatchCountdownStarted();
                }
                yield return new WaitForSeconds(3);
                if (OnMatchCountdownEnded != null)
                {
                    OnMatchCountdownEnded(false);
                }
                yield break;
            }
        }

        // Polls every 0.1 seconds until a room is joined.
        while (PhotonNetwork.room == null)
        {
            yield return new WaitForSeconds(0.1f);
        }

        if (OnMatchCountdownTimerInitialized != null)
        {
            OnMatchCountdownTimerInitialized();
        }

        // The player rows are rebuilt from scratch from the current room.
        ClearConnectingPlayerList();
        HandleOnUpdatePlayersInRoom(PhotonNetwork.playerList);

        yield return new WaitForSeconds(1);

        connectingPlayerPanel.SetActive(false);

        // A client that joined an existing room waits 2 more seconds before the countdown starts.
        if (!NetworkController.Instance.IsCreatedNewRoom)
        {
            yield return new WaitForSeconds(2);
        }

        if (OnMatchCountdownStarted != null)
        {
            OnMatchCountdownStarted();
        }

        yield return new WaitForEndOfFrame();
        // The player is created through UnitCreator after the countdown, so the coroutine waits
        // until that instance exists.
        while (UnitCreator.Instance == null)
        {
            yield return new WaitForSeconds(0.1f);
        }

        countDownAnimationCounter = 3;
        StartNewAnimation("StartCountdown");
        CurrentLogoAnimationState = LogoAnimationState.Countdown;
        waitingTimePanel.SetActive(false);

        // Four seconds cover the countdown animation before the player is created.
        yield return new WaitForSeconds(4);

        // On a lost connection, the overlay goes idle and no player is created;
        // OnMatchCountdownEnded is not raised.
        if (!TutorialController.Instance.IsInTutorial && NetworkController.Instance.IsConnectionLost)
        {
            GoToIdle();
            GUIController.Instance.ShowLostConnectionUI();
            yield break;
        }

        UnitCreator.Instance.StartCreatePlayer(true);
        MainUIController.Instance.OpenScreen(GameScreen.Battle);
        SwarmsController.Instance.FrezzeSwarms(false);

        // The overlay goes idle at once; the end event follows one second later.
        GoToIdleAndInitPlayerAfterCountdown();

        yield return new WaitForSeconds(1);

        FinishCountdown();
    }

    /// <summary>
    /// Checks the connection first, so nothing is respawned on a lost connection.
    /// </summary>
    private System.Collections.IEnumerator PlayCountdownAfterRespawn()
    {
        connectingPlayerPanel.SetActive(false);

        if (!TutorialController.Instance.IsInTutorial && NetworkController.Instance.IsConnectionLost)
        {
            GoToIdle();
            GUIController.Instance.ShowLostConnectionUI();
            yield break;
        }

        if (OnMatchCountdownStarted != null)
        {
            OnMatchCountdownStarted();
        }

        // Respawns through SwarmGroupController at NetworkController's UsedSlot, else creates the
        // player through UnitCreator; with neither present, only the countdown plays.
        if (SwarmGroupController.Instance != null)
        {
            SwarmGroupController.Instance.Respawn(NetworkController.Instance.UsedSlot, false);
        }
        else if (UnitCreator.Instance != null)
        {
            UnitCreator.Instance.StartCreatePlayer(true);
        }

        countDownAnimationCounter = 3;
        StartNewAnimation("StartCountdown");
        CurrentLogoAnimationState = LogoAnimationState.Countdown;
        waitingTimePanel.SetActive(false);

        yield return new WaitForSeconds(4);

        GoToIdleAndInitPlayerAfterCountdown();

        yield return new WaitForSeconds(1);

        FinishCountdown(true);
    }

    /// <summary>
    /// Same trigger and state as GoToIdle, but OnLogoAnimationInIdle is not raised.
    /// </summary>
    private void GoToIdleAndInitPlayerAfterCountdown()
    {
        StartNewAnimation("StartIdle");
        CurrentLogoAnimationState = LogoAnimationState.Idle;
    }

    private void FinishCountdown(bool afterRespawn = false)
    {
        // If the game stopped while the respawn countdown ran, the stored winner's end screen is
        // shown instead of the end event. With no stored winner, nothing is raised.
        if (afterRespawn && !TimeController.Instance.IsGameRunning)
        {
            // This happens when the game is over right when the player respawns
            if (playerWon != null)
            {
                HandleOnRoundFinished(playerWon);
                if (GUIController.Instance != null)
                {
                    GUIController.Instance.SetUiToHandleOnRoundFinished();
                }
            }
            return;
        }

        if (OnMatchCountdownEnded != null)
        {
            OnMatchCountdownEnded(afterRespawn);
        }
    }

    /// <summary>
    /// GetComponentInChildren&lt;Transform&gt; returns connectingPlayerContent's own Transform, and
    /// enumerating it yields its direct children, so each row is destroyed at the end of the frame.
    /// </summary>
    private void ClearConnectingPlayerList()
    {
        foreach (Transform child in connectingPlayerContent.GetComponentInChildren<Transform>())
        {
            Destroy(child.gameObject);
        }

        connectingPlayerList.Clear();
    }
}
