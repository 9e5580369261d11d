using System;
using System.Collections.Generic;
using System.IO;
using Ixmezo.Ui.Screens;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ixmezo.Tests
{
    /// <summary>
    /// Base of the tests: each starts a fresh "process" of the stand-in with its own persistent data folder,
    /// and records what the game logs.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "ixmezo-tests", Guid.NewGuid().ToString("N"));
        protected readonly List<(string message, LogType type)> Log = new List<(string, LogType)>();

        protected GameTest()
        {
            Environment.SetEnvironmentVariable("IXMEZO_PERSISTENT_DATA_PATH", DataPath);
            FrameDriver.Reset();
            // What earlier tests left behind is finalized now, before this test listens to the log (the game's
            // event helpers assert in their finalizer when never destroyed, as a dropped "process" leaves them).
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Application.logMessageReceived += (condition, stackTrace, type) => Log.Add((condition + "\n" + stackTrace, type));
        }

        /// <summary>Errors, asserts and exceptions logged so far.</summary>
        protected IEnumerable<string> Errors()
        {
            foreach (var (message, type) in Log)
            {
                if (type != LogType.Log && type != LogType.Warning) yield return message;
            }
        }

        protected void AssertNoError() => Assert.Empty(Errors());

        protected static void Frames(float seconds, float frameDuration = 1f / 30f) => FrameDriver.Run(seconds, frameDuration);

        /// <summary>Clicks the button the owner's field holds, then runs frames for 0.2 s.</summary>
        protected static void Click(object owner, string button)
        {
            GameScene.Field<Button>(owner, button).onClick.Invoke();
            Frames(0.2f);
        }

        /// <summary>F10: the pause menu.</summary>
        protected static PauseMenuScreenLayout PressMenuKey()
        {
            Keyboard.current[Key.F10].Tap();
            Frames(0.2f);
            return UnityEngine.Object.FindObjectOfType<PauseMenuScreenLayout>();
        }

        public void Dispose()
        {
            FrameDriver.Reset();
            try
            {
                Directory.Delete(DataPath, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
