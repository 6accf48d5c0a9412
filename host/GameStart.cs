// The start: does the Unity player's part for the game's first scene. It creates the GameObjects of
// the game's start-up controllers, fills their scene wiring with placeholders (and the data files of
// Data/Scene), and wakes them in the scene's order, as the scene's load does. The host's Main and
// the tests start the game through it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JalraRia;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class GameStart
{
    // The singletons whose Instance other code reads at start, in the order the scene wakes them:
    // Balancing before the skill card data that its Awake parses with Balancing's values, and
    // HeroSkillController before Player, whose Start builds the heroes from the parsed skills, and
    // FriendsController before AdjustIoController, whose OnEnable may hand it an influencer, the hex
    // grid before WorldMapController, whose scene data names it, and HexMapCamera after
    // MainUIController, whose screen its OnEnable reads.
    static readonly string[] StartUpControllers =
    {
        "Balancing", "GameState", "TimeController", "AudioController", "HeroSkillController", "UpgradeController",
        "SkillCardController", "TreasureChestController", "MysteryChestController", "Player", "SaveController",
        "NetworkController", "OptionController", "IABController", "BuffController", "LegionController",
        "MissionController", "PlayerStats", "FriendsController", "TutorialController", "AppOfTheDayController",
        "ServerCommunicationController", "PlayerOfferController", "ShareController", "PreOfferwallController",
        "RemoteNotificationController", "LocalNotificationController", "OneSignalController", "AdjustIoController",
        "AnalyticsController", "CompetitionController", "GameController", "FacebookController",
        "FyberController", "AdsController", "OfferController", "EventController", "LiveMissionController",
        "DynamicMusicController", "SinglePlayerLeagueController", "SpecialOfferController", "TreasureRoomController",
        "SpritePool", "UpgradesInputBlocker", "ExitController", "AppPackageController", "AiDirector",
        "FXPool", "FjordDialogController", "HexGridBehaviour", "WorldMapController", "SceneController", "LogoAnimationCanvas",
        "GUIController", "UIFeedbackController", "FjordUIDialog", "MainUIController", "HexMapCamera",
        "AppStartPanelsController"
    };

    // Components the scene puts beside a controller, which it reads with GetComponent or through its
    // scene data.
    static readonly Dictionary<string, Type[]> Companions = new Dictionary<string, Type[]>
    {
        { "MainUIController", new[] { typeof(GraphicRaycaster) } },
        { "FjordUIDialog", new[] { typeof(GraphicRaycaster) } },
        { "HexGridBehaviour", new[] { typeof(HexMapBuilder) } },
        { "HexMapCamera", new[] { typeof(Camera), typeof(DragRecognizer) } },
    };

    /// Creates and wakes the start-up controllers; returns them by type name.
    public static Dictionary<string, MonoBehaviour> Boot()
    {
        Type[] gameTypes = Assembly.Load("Game").GetTypes();
        var controllers = new Dictionary<string, MonoBehaviour>();
        // The camera that the GUI canvases render with (the UI layer only), kept across battles.
        var guiCamera = new GameObject("GuiCamera", typeof(Camera), typeof(DontDestroyOnLoad)) { tag = "GuiCamera" };
        guiCamera.GetComponent<Camera>().cullingMask = 1 << LayerMask.NameToLayer("UI");
        var sceneObjects = new List<GameObject> { new GameObject("EventSystem", typeof(EventSystem)), guiCamera };
        foreach (string name in StartUpControllers)
        {
            Type type = gameTypes.First(t => t.Name == name && typeof(MonoBehaviour).IsAssignableFrom(t));
            var go = new GameObject(name);
            go.SetActive(false);
            sceneObjects.Add(go);
            // The map's progression panel finds the map's camera by its tag.
            if (name == "HexMapCamera") go.tag = name;
            // The scene keeps its controllers across the battle scenes' loads with the game's
            // DontDestroyOnLoad component.
            go.AddComponent<DontDestroyOnLoad>();
            Type[] companions;
            if (Companions.TryGetValue(name, out companions))
                foreach (Type companion in companions) go.AddComponent(companion);
            var controller = (MonoBehaviour)go.AddComponent(type);
            SceneWiring.Fill(controller);
            controllers[name] = controller;
            // The tutorial dialog's Continue button carries its label, which the dialog writes.
            if (name == "FjordUIDialog")
            {
                var button = (GameObject)type.GetField("buttonContinue", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(controller);
                new GameObject("Label", typeof(Text)).transform.SetParent(button.transform, false);
            }
        }
        foreach (GameObject go in sceneObjects) go.SetActive(true);
        return controllers;
    }

    /// Starts the game as a player past the tutorial and runs frames until the main screen is
    /// open. A new player's first start goes into the tutorial's battle, which waits for the
    /// player's taps: this presses the tutorial dialog's skip button (development builds), which
    /// saves the finished tutorial, and starts the game again.
    public static Dictionary<string, MonoBehaviour> BootPastTutorial()
    {
        Dictionary<string, MonoBehaviour> controllers = Boot();
        EngineLoop.RunUntil(() => SaveController.Instance.SavegameLoaded, 300);
        if (TutorialController.Instance.IsInTutorial)
        {
            Debug.Log("GameStart: a new player starts in the tutorial; skipping it and starting the game again");
            TutorialController.Instance.SkipTutorial();
            Application.Quit();
            EngineLoop.Reset();
            controllers = Boot();
        }
        EngineLoop.RunUntil(() => MainUIController.Instance.CurrentGameScreen == GameScreen.MainScreen, 300);
        return controllers;
    }
}
