using System;
using System.Collections.Generic;
using System.Reflection;
using CodeStage.AntiCheat.ObscuredTypes;
using JalraRia;
using UnityEngine;

namespace Game.Tests
{
    /// The social jobs' tests start the game through GameStart.Boot and add the scene's controllers that
    /// the boot does not create yet, the way GameStart does (inactive, wired with placeholders, then woken).
    public abstract class SocialTest : GameTest
    {
        protected readonly List<string> Errors = new List<string>();
        readonly Action<string, LogType> collect;

        protected SocialTest()
        {
            collect = (message, type) => { if (type == LogType.Exception) Errors.Add(message); };
            Debug.logged += collect;
        }

        public override void Dispose()
        {
            Debug.logged -= collect;
            FirstLanguage();
            base.Dispose();
        }

        /// Nothing the game ran threw (the engine logs what its messages and coroutines throw).
        protected void AssertNoErrors()
        {
            Xunit.Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        /// Boots the game for a returning player (tutorial done, named, so registered on the server at
        /// the save load); beforeSaveLoad sets what the server sends first (balancing values).
        protected void BootReturningPlayer(Action beforeSaveLoad)
        {
            ObscuredPrefs.SetInt("TutorialStep", 6);
            ObscuredPrefs.SetString("PlayerName", "Frog");
            GameStart.Boot();
            EngineLoop.RunUntil(() => TimeController.Instance.CurrentServerUTCTime != default(DateTime));
            if (beforeSaveLoad != null) beforeSaveLoad();
            EngineLoop.RunUntil(() => SaveController.Instance.SavegameLoaded);
            EngineLoop.Run(0.1f);
        }

        /// Quits the game and starts it again on the same device: the saved data stays.
        protected void Restart()
        {
            EngineLoop.Reset();
            FirstLanguage();
            BootReturningPlayer(null);
        }

        // The localization keeps its language across games in the process; a started game has the first.
        static void FirstLanguage()
        {
            I2.Loc.LocalizationManager.CurrentLanguage = I2.Loc.LocalizationManager.GetAllLanguages()[0];
        }

        /// A player on another device, registered on the server stand-in; returns his id.
        protected static string OtherPlayer(string name)
        {
            return new JSONObject(GameServer.BackendServer.Instance.Register("device-" + name, name, "English (en)", 1, 0, "").Json).GetField("id").str;
        }

        /// The scene's behaviour of this type: the one there is, or else a new one as GameStart makes it.
        protected static T Need<T>() where T : MonoBehaviour
        {
            return (T)Need(typeof(T));
        }

        /// companions: the components the scene puts beside it (e.g. a PhotonView for its RPCs).
        protected static MonoBehaviour Need(Type type, params Type[] companions)
        {
            var found = (MonoBehaviour)UnityEngine.Object.FindObjectOfType(type);
            if (found != null) return found;
            var go = new GameObject(type.Name);
            go.SetActive(false);
            foreach (Type companion in companions) go.AddComponent(companion);
            var added = (MonoBehaviour)go.AddComponent(type);
            SceneWiring.Fill(added);
            go.SetActive(true);
            return added;
        }

        /// The placeholder that wiring gave the screen's field of this name (not a namesake that
        /// another component of its object was given).
        protected static GameObject Part(Component screen, string field)
        {
            FieldInfo info = null;
            for (Type type = screen.GetType(); info == null; type = type.BaseType)
                info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            object part = info.GetValue(screen);
            return part as GameObject ?? ((Component)part).gameObject;
        }

        /// Raises a static event of the game as the class that owns it does (e.g. a kill in the battle).
        protected static void Raise(Type owner, string eventName, params object[] args)
        {
            var handler = (Delegate)owner.GetField(eventName, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            if (handler != null) handler.DynamicInvoke(args);
        }

        /// Enters an offline room, as a match against bots does.
        protected static void EnterOfflineRoom()
        {
            PhotonNetwork.offlineMode = true;
            PhotonNetwork.CreateRoom("social-test", null, null);
        }

        /// A screen or panel of the scene: its behaviour on its own object, wired with placeholders (wire
        /// adds what the scene holds beyond them: prefabs' components, nesting) and woken.
        protected static T Screen<T>(Action<T> wire = null) where T : MonoBehaviour
        {
            var go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            T screen = go.AddComponent<T>();
            SceneWiring.Fill(screen);
            if (wire != null) wire(screen);
            go.SetActive(true);
            return screen;
        }
    }
}
