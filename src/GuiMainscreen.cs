/*
 * Runs the main screen: its menu buttons log an analytics event and open the hero, forge, shop,
 * tavern or options screen through MainUIController, and its play button sends the player to
 * training or into battle. The play button's label and sprite follow the selected world, the
 * tutorial step and the offline flag, which reach it through static events subscribed in OnEnable
 * and released in OnDisable. The static Instance is set in Awake to the most recently awakened
 * main screen.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using JalraRia;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class GuiMainscreen : MonoBehaviour
{
    public static event OnGameMenuOpenedHandler OnGameMenuOpened;

    public static event OnJoinLobbyOrTrainingClickHandler OnJoinLobbyOrTrainingClick;

    /// <summary>
    /// The battle button starts the hex map's into-battle animation (camera zoom, hero jump into
    /// the tile); with isStartGameAfterAnimation the camera calls GoIntoBattle halfway through.
    /// </summary>
    public static event OnIntoBattleAnimationStartHandler OnIntoBattleAnimationStart;

    public static GuiMainscreen Instance;

    [SerializeField]
    private GameObject goOfflineMode;

    [SerializeField]
    private GameObject chatObject;

    [SerializeField]
    private Image imagePlayButton;

    [SerializeField]
    private Sprite spriteButtonOnline;

    [SerializeField]
    private Sprite spriteButtonOffline;

    [SerializeField]
    private Text matchMakingButtonText;

    /// <summary>
    /// Invite list handed to JoinLobbyAndStartBattle by GoIntoBattle.
    /// </summary>
    private List<PlayerData> invitedPlayers = new List<PlayerData>();

    void Awake()
    {
        Instance = this;
    }

    public void ActionOpenHeroMenu()
    {
        AnalyticsController.Instance.LogEvent("MainScreenAction", "Action", "OpenHeroMenu", true);
        MainUIController.Instance.OpenScreen(GameScreen.Hero, null, null, null);
    }

    public void ActionOpenForgeMenu()
    {
        AnalyticsController.Instance.LogEvent("MainScreenAction", "Action", "OpenForgeMenu", true);
        MainUIController.Instance.OpenScreen(GameScreen.Forge, null, null, null);
    }

    public void ActionOpenShopMenu()
    {
        AnalyticsController.Instance.LogEvent("MainScreenAction", "Action", "OpenShopMenu", true);
        MainUIController.Instance.OpenScreen(GameScreen.Shop, null, null, null);
    }

    public void ActionOpenTavernMenu()
    {
        AnalyticsController.Instance.LogEvent("MainScreenAction", "Action", "OpenTavernMenu", true);
        MainUIController.Instance.OpenScreen(GameScreen.Tavern, null, null, null);
    }

    public void ActionOpenOptionMenu()
    {
        AnalyticsController.Instance.LogEvent("MainScreenAction", "Action", "OpenOptionMenu", true);
        MainUIController.Instance.OpenScreen(GameScreen.Options, null, null, null);
    }

    /// <summary>
    /// Hanldes the 'Battle' and 'Training' buttons pressed on the main screen.
    /// </summary>
    public void ActionOnGoToTrainingOrBattle(string roomName = "")
    {

        // Training is chosen only outside the tutorial with the training world current; listeners
        // are told false for training and true for the lobby path below.
        if (!TutorialController.Instance.IsInTutorial && WorldMapController.Instance.CurrentWorld == WorldMapController.World.Training) {
            if (OnJoinLobbyOrTrainingClick != null) {
                OnJoinLobbyOrTrainingClick(false);
            }

            NetworkController.Instance.CreateTrainingRoom();
        } else {
            if (OnJoinLobbyOrTrainingClick != null) {
                OnJoinLobbyOrTrainingClick(true);
            }

            // Tutorial step 1 only prepares the tutorial battle and returns early, so neither the
            // analytics event nor the save below runs.
            if (TutorialController.Instance.CurrentTutorialStep == 1) {
                MainUIController.Instance.PrepareUiForTutorialBattle();
                return;
            } else {

                // Default hero when there is no world map controller; otherwise the current map's
                // hero is used.
                Hero.HeroIds heroIdToPlay = Hero.HeroIds.Vikings_Nurgrim;

                WorldMapController worldMapController = WorldMapController.Instance;
                if (worldMapController != null) {
                    heroIdToPlay = worldMapController.GetCurrentMapsHero();
                }

				// With a world map present, the hero intro is loaded and the room joined after it
				// when the map has an intro this hero has not seen, and also during the tutorial;
				// otherwise the animation event starts the battle, or GoIntoBattle runs at once
				// when nobody listens.
				if (worldMapController != null && worldMapController.HasSelectedMapHeroIntro() && !worldMapController.HasSeenHeroIntro(heroIdToPlay)) {
					worldMapController.LoadHeroIntroAndJoinRoomAfter(heroIdToPlay);
				} else if (worldMapController != null && TutorialController.Instance.IsInTutorial) {
					worldMapController.LoadHeroIntroAndJoinRoomAfter(heroIdToPlay);
				} else if (OnIntoBattleAnimationStart != null) {
					OnIntoBattleAnimationStart(true);
				} else {
					GoIntoBattle();
				}
            }
        }

        AnalyticsController.Instance.LogEvent("MainScreenAction", "Action", "JoinGame", true);


        // Progress is saved after each play press that gets this far, when a SaveController
        // exists.
        if (SaveController.Instance != null) {
            SaveController.Instance.Save();
        }
    }

    /// <summary>
    /// Joins or creates a battle room with the invited friends; the end of the into-battle
    /// animation, or the battle button at once when no map plays it.
    /// </summary>
    public void GoIntoBattle()
    {
        NetworkController.Instance.JoinLobbyAndStartBattle(null, this.invitedPlayers);
    }

    private void OnEnable()
    {
        NetworkController.OnPlayerIsOffline += this.HandleOnPlayerIsOffline;
        WorldMapController.OnSelectedWorld += HandleOnSelectedWorld;
        TutorialController.OnCurrentTutorialStepChanged += HandleOnCurrentTutorialStepChangedHandler;

        // On enable the label is set for the highest unlocked world rather than waiting for a
        // selection event.
        HandleOnSelectedWorld(WorldMapController.Instance.GetHighestUnlockedWorld());

        this.HandleOnPlayerIsOffline(NetworkController.Instance.UseOfflineMode);

        // Chat is shown on enable outside the tutorial; during it, the step handler shows it at
        // step 5 or 6.
        if (!TutorialController.Instance.IsInTutorial) {
            chatObject.SetActive(true);
        }
    }

    private void OnDisable()
    {
        NetworkController.OnPlayerIsOffline -= this.HandleOnPlayerIsOffline;
        WorldMapController.OnSelectedWorld -= HandleOnSelectedWorld;
        TutorialController.OnCurrentTutorialStepChanged -= HandleOnCurrentTutorialStepChangedHandler;
    }

    private void HandleOnCurrentTutorialStepChangedHandler(int currentTutorialStep)
    {
        if (currentTutorialStep == 5 || currentTutorialStep == 6) {
            chatObject.SetActive(true);
        }
    }

    private void HandleOnPlayerIsOffline(bool isOffline)
    {
        // The tutorial always shows the online look, whatever the network state.
        if (TutorialController.Instance.IsInTutorial) {
            isOffline = false;
        }

        goOfflineMode.SetActive(isOffline);
        if (isOffline) {
            imagePlayButton.sprite = spriteButtonOffline;
        } else {
            imagePlayButton.sprite = spriteButtonOnline;
        }
    }

    private void HandleOnSelectedWorld(WorldMapController.World selectedWorld)
    {
        SetMatchMakingButton(selectedWorld != WorldMapController.World.Training);
    }

    private void SetMatchMakingButton(bool toBattle)
    {
        // The training label appears only when the world is Training and the tutorial step is 5 or
        // later; for example the training world at step 3 still shows Battle.
        if (toBattle || TutorialController.Instance.CurrentTutorialStep < 5) {
            matchMakingButtonText.text = ScriptLocalization.Get("Button.Battle");
        } else {
            matchMakingButtonText.text = ScriptLocalization.Get("Button.Training");
        }
    }

    public delegate void OnGameMenuOpenedHandler(GameScreen gameScreen);

    public delegate void OnJoinLobbyOrTrainingClickHandler(bool joinLobby);

    public delegate void OnIntoBattleAnimationStartHandler(bool isStartGameAfterAnimation);


}
