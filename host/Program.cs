// The host's entry: starts the game's first scene and runs frames through the engine stand-in's
// loop (30 a second), printing what the game logs and each change of screen and feedback panel.
// A new player's first start goes into the tutorial's battle, which waits for the player's taps:
// the host then skips the tutorial and starts the game again (GameStart.BootPastTutorial).
using System;
using System.Linq;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        int frames = args.Length > 0 ? int.Parse(args[0]) : 300;
        Debug.logged += (message, type) => Console.WriteLine((type == LogType.Log ? "" : type + ": ") + message);
        MainUIController.OnGameScreenChanged += screen => Console.WriteLine("screen: " + screen);
        UIFeedbackController.OnFeedbackScreenChanged += screen => Console.WriteLine("feedback screen: " + screen);
        string controllers = string.Join(", ", GameStart.BootPastTutorial().Keys.ToArray());
        for (int i = 0; i < frames; i++) EngineLoop.Frame();
        Application.Quit();
        Console.WriteLine("start-up controllers: " + controllers);
        Console.WriteLine("ran " + frames + " frames more, " + Time.time.ToString("F1") + " s of game time; screen "
            + MainUIController.Instance.CurrentGameScreen + ", feedback screen " + UIFeedbackController.Instance.CurrentFeedbackScreen);
        return 0;
    }
}
