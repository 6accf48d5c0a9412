// The start: does the Unity player's part for the game's first scene. It creates the GameObjects of
// the game's start-up controllers that are in the build, fills their scene wiring with placeholders,
// wakes them as the scene's load does, and runs frames through the engine stand-in's loop, printing
// what the game logs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;

public static class Program
{
    // The singletons whose Instance other code reads at start, in the order the scene holds them.
    static readonly string[] StartUpControllers =
    {
        "Balancing", "DebugController", "GameState", "Player", "SaveController", "NetworkController",
        "AudioController", "TimeController", "OptionController", "UpgradeController", "HeroSkillController",
        "IABController", "BuffController", "MissionController", "TutorialController", "GUIController",
        "UIFeedbackController", "MainUIController"
    };

    public static int Main(string[] args)
    {
        int frames = args.Length > 0 ? int.Parse(args[0]) : 300;
        Debug.logged += (message, type) => Console.WriteLine((type == LogType.Log ? "" : type + ": ") + message);

        Type[] gameTypes = Assembly.Load("Game").GetTypes();
        var sceneObjects = new List<GameObject> { new GameObject("EventSystem", typeof(EventSystem)) };
        foreach (string name in StartUpControllers)
        {
            Type type = gameTypes.FirstOrDefault(t => t.Name == name && typeof(MonoBehaviour).IsAssignableFrom(t));
            if (type == null) continue;
            var go = new GameObject(name);
            go.SetActive(false);
            sceneObjects.Add(go);
            SceneWiring.Fill(go.AddComponent(type));
            Console.WriteLine("start-up controller: " + type.FullName);
        }
        foreach (GameObject go in sceneObjects) go.SetActive(true);

        for (int i = 0; i < frames; i++) EngineLoop.Frame();
        Application.Quit();
        Console.WriteLine("ran " + frames + " frames, " + Time.time.ToString("F1") + " s of game time");
        return 0;
    }
}
