using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine stand-in and the game's singletons are static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// Each test starts a fresh player: no objects, the clock at zero, PlayerPrefs in an empty folder.
    public abstract class GameTest : IDisposable
    {
        readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

        protected GameTest()
        {
            Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", dataPath);
            EngineLoop.Reset();
            PhotonNetwork.Disconnect();
            // A log listener that an earlier test added must not outlive it.
            typeof(Debug).GetField("logged", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        /// The open feedback screen.
        protected static FeedbackScreen OpenFeedback { get { return UIFeedbackController.Instance.CurrentFeedbackScreen; } }

        /// A feedback panel as the scene holds it: its behaviour on the feedback controller's panel
        /// of that field, its wiring filled, closed for the game to open.
        protected static T FeedbackPanel<T>(string field) where T : MonoBehaviour
        {
            GameObject panel = UIFeedbackController.Instance.transform.Find(field).gameObject;
            panel.SetActive(false);
            T screen = panel.AddComponent<T>();
            SceneWiring.Fill(screen);
            return screen;
        }

        public virtual void Dispose()
        {
            EngineLoop.Reset();
            // Leaves the offline room and connection, which Photon keeps across scenes.
            PhotonNetwork.Disconnect();
            if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
        }
    }
}
