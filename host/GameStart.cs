// The start: does the Unity player's part for the game's first scene. It creates the GameObjects of
// the game's start-up controllers, fills their scene wiring with placeholders (and the data files of
// Data/Scene), and wakes them in the scene's order, as the scene's load does. The host's Main and
// the tests start the game through it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class GameStart
{
    // The singletons whose Instance other code reads at start, in the order the scene holds them.
    static readonly string[] StartUpControllers =
    {
        "Balancing", "GameState", "Player", "SaveController", "NetworkController", "AudioController",
        "TimeController", "OptionController", "UpgradeController", "HeroSkillController", "IABController",
        "BuffController", "MissionController", "TutorialController", "GUIController", "UIFeedbackController",
        "MainUIController"
    };

    // Components the scene puts beside a controller, which its Awake reads with GetComponent.
    static readonly Dictionary<string, Type[]> Companions = new Dictionary<string, Type[]>
    {
        { "MainUIController", new[] { typeof(GraphicRaycaster) } },
    };

    /// Creates and wakes the start-up controllers; returns them by type name.
    public static Dictionary<string, MonoBehaviour> Boot()
    {
        Type[] gameTypes = Assembly.Load("Game").GetTypes();
        var controllers = new Dictionary<string, MonoBehaviour>();
        var sceneObjects = new List<GameObject> { new GameObject("EventSystem", typeof(EventSystem)) };
        foreach (string name in StartUpControllers)
        {
            Type type = gameTypes.First(t => t.Name == name && typeof(MonoBehaviour).IsAssignableFrom(t));
            var go = new GameObject(name);
            go.SetActive(false);
            sceneObjects.Add(go);
            Type[] companions;
            if (Companions.TryGetValue(name, out companions))
                foreach (Type companion in companions) go.AddComponent(companion);
            var controller = (MonoBehaviour)go.AddComponent(type);
            SceneWiring.Fill(controller);
            controllers[name] = controller;
        }
        foreach (GameObject go in sceneObjects) go.SetActive(true);
        return controllers;
    }
}
