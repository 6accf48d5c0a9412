// The host's entry: starts the game's first scene and runs frames through the engine stand-in's
// loop (30 a second), printing what the game logs.
using System;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        int frames = args.Length > 0 ? int.Parse(args[0]) : 300;
        Debug.logged += (message, type) => Console.WriteLine((type == LogType.Log ? "" : type + ": ") + message);
        foreach (string name in GameStart.Boot().Keys) Console.WriteLine("start-up controller: " + name);
        for (int i = 0; i < frames; i++) EngineLoop.Frame();
        Application.Quit();
        Console.WriteLine("ran " + frames + " frames, " + Time.time.ToString("F1") + " s of game time");
        return 0;
    }
}
