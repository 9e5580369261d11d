// The start: what Unity does at launch. It loads the startup scene and runs frames through the stand-in's
// frame driver until Application.Quit or the given number of seconds.
//   dotnet run --project host [seconds] [--data <persistent data folder>]
using System;
using System.Globalization;
using UnityEngine;

namespace Ixmezo.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            float seconds = 10f;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length) Environment.SetEnvironmentVariable("IXMEZO_PERSISTENT_DATA_PATH", args[++i]);
                else seconds = float.Parse(args[i], CultureInfo.InvariantCulture);
            }

            UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine($"Scene loaded: {scene.name}");
            Managers.LoadingManager loadingManager = StartupScene.Load();
            const float frameDuration = 1f / 30f;
            for (float elapsed = 0f; elapsed < seconds && !Application.HasQuit; elapsed += frameDuration)
            {
                FrameDriver.Step(frameDuration);
            }
            if (loadingManager && loadingManager._gameStateManager != null && loadingManager._gameStateManager.IsCurrentState<States.MainMenuState>())
            {
                Console.WriteLine("In the main menu (MainMenuState).");
            }
            Console.WriteLine(Application.HasQuit ? "Application quit." : $"Stopped after {seconds} s.");
            return 0;
        }
    }
}
