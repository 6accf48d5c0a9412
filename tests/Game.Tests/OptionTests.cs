/*
 * Checks the main menu's options screen: a chosen language retranslates localized text and is sent
 * to the backend user, toggles and dropdowns are back after a restart, and music follows battles,
 * live missions and the main screen. OptionScreen makes sure the options panel has a filled
 * GuiOptionMenu and adds a Text with a Localize term to watch translation, and Control fetches one
 * of the menu's named controls. The tests set a control's value and then call the menu's matching
 * Action method, and Volume reads an exposed mixer parameter to check the music levels.
 */
using System.Linq;
using GameServer;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class OptionTests : SocialTest
    {
        public OptionTests()
        {
            // xUnit builds a new instance for each test, so each test starts with an empty
            // BackendServer; the language test relies on this when it expects a single user.
            BackendServer.Instance = new BackendServer();
        }

        // The options screen of the main menu, with a localized label on it, as the scene holds them.
        static GuiOptionMenu OptionScreen(out Text label)
        {
            GameObject panel = Part(MainUIController.Instance, "PanelOptionScreen");
            var menu = panel.GetComponent<GuiOptionMenu>();
            if (menu == null)
            {
                // The panel is deactivated before AddComponent so that in Unity the menu's Awake
                // waits until the panel is opened, after SceneWiring.Fill has set its fields.
                panel.SetActive(false);
                menu = panel.AddComponent<GuiOptionMenu>();
                SceneWiring.Fill(menu);
            }
            // A label carrying the Button.Continue term shows whether a language change reaches
            // the localized texts on this panel.
            label = new GameObject("continueLabel", typeof(Text)).GetComponent<Text>();
            label.transform.SetParent(panel.transform);
            label.gameObject.AddComponent<Localize>().Term = "Button.Continue";
            return menu;
        }

        static T Control<T>(GuiOptionMenu menu, string field) where T : Component
        {
            return Part(menu, field).GetComponent<T>();
        }

        [Fact]
        public void LanguageChosenInTheOptionsTranslatesTheTextsAndReachesTheServer()
        {
            BootReturningPlayer(null);
            Text label;
            GuiOptionMenu menu = OptionScreen(out label);

            MainUIController.Instance.OpenScreen(GameScreen.Options);
            Assert.Equal("Continue", label.text);
            // The index of German is looked up in the localization's language list instead of
            // being fixed, so it matches the dropdown's order.
            Control<Dropdown>(menu, "LanguageDropdown").value = LocalizationManager.GetAllLanguages().IndexOf("German (de)");
            menu.ActionLanguageDropdownUsed();
            // A tenth of a second lets the label be retranslated before it is read.
            EngineLoop.Run(0.1f);

            Assert.Equal("Weiter", label.text);
            Assert.Equal("German (de)", BackendServer.Instance.Users.Single().Language);
            AssertNoErrors();
        }

        [Fact]
        public void OptionsChosenInTheMenuComeBackAfterARestart()
        {
            BootReturningPlayer(null);
            Text label;
            GuiOptionMenu menu = OptionScreen(out label);
            MainUIController.Instance.OpenScreen(GameScreen.Options);
            int german = LocalizationManager.GetAllLanguages().IndexOf("German (de)");

            Control<Toggle>(menu, "MusicToggle").isOn = false;
            menu.ActionToggleMusic();
            Control<Toggle>(menu, "SaveEnergyToggle").isOn = true;
            menu.ActionToggleSaveEnergy();
            Control<Dropdown>(menu, "LanguageDropdown").value = german;
            menu.ActionLanguageDropdownUsed();
            Control<Dropdown>(menu, "PlayerColorDropdown").value = 3;
            menu.ActionPlayerColorDropdownUsed();
            // The pause broadcast comes before Restart, as when the app goes to the background, so
            // that the chosen options can be read back after it.
            EngineLoop.Broadcast("OnApplicationPause", true);
            Restart();
            // The screen and label are fetched anew after the restart and opened again before
            // their values are read.
            menu = OptionScreen(out label);
            MainUIController.Instance.OpenScreen(GameScreen.Options);

            Assert.False(Control<Toggle>(menu, "MusicToggle").isOn);
            Assert.True(Control<Toggle>(menu, "SaveEnergyToggle").isOn);
            // Save-energy switched on brings the quality to Low and locks the quality dropdown.
            Assert.Equal(Enums.Quality.Low, OptionController.Instance.CurrentQuality);
            Assert.False(Control<Dropdown>(menu, "VideoSettingsQualityDropdown").interactable);
            Assert.Equal(german, Control<Dropdown>(menu, "LanguageDropdown").value);
            Assert.Equal("Weiter", label.text);
            Assert.Equal(3, Control<Dropdown>(menu, "PlayerColorDropdown").value);
            AssertNoErrors();
        }

        /// <summary>
        /// Reads an exposed mixer parameter by name; the value is in decibels, where -80 is the
        /// mixer's silence.
        /// </summary>
        static float Volume(AudioController audio, string channel)
        {
            float volume;
            audio.GetAudioMixer().GetFloat(channel, out volume);
            return volume;
        }

        [Fact]
        public void MusicFollowsTheLiveMissionsAndTheMainScreen()
        {
            BootReturningPlayer(null);
            var audio = (AudioController)AudioLocator.GetAudio();
            AudioSource battle = Part(audio, "musicBattleAudioSource").GetComponent<AudioSource>();
            AudioSource main = Part(audio, "musicMainAudioSource").GetComponent<AudioSource>();

            MainUIController.Instance.OpenScreen(GameScreen.Battle);
            Assert.Equal("BattleTheme02", battle.clip.name);
            // Starting the KillerKing live mission switches the battle music to the other theme;
            // after 5 seconds battle music is at 0 dB and the main music at -80.
            JalraRia.LiveMission.LiveMissionController.Instance.TriggerLiveMission(JalraRia.LiveMission.LiveMissionType.KillerKing);
            EngineLoop.Run(5f);
            Assert.Equal("BattleTheme01", battle.clip.name);
            Assert.Equal(0f, Volume(audio, "VolumeBattleMusic"));
            Assert.Equal(-80f, Volume(audio, "VolumeMainMusic"));
            // After ten raised OnPlayerKilled events the regular battle theme is expected back and
            // playing.
            for (int kill = 0; kill < 10; kill++)
                Raise(typeof(SwarmGroupController), "OnPlayerKilled", 7, 3, true, SwarmController.HitByType.Bomb);
            Assert.Equal("BattleTheme02", battle.clip.name);
            Assert.True(battle.isPlaying);
            MainUIController.Instance.OpenScreen(GameScreen.MainScreen);
            // Five seconds pass before the main screen's music is read: main at -3 dB, battle at
            // -80.
            EngineLoop.Run(5f);

            Assert.Equal("MainTheme", main.clip.name);
            Assert.Equal(-3f, Volume(audio, "VolumeMainMusic"));
            Assert.Equal(-80f, Volume(audio, "VolumeBattleMusic"));
            AssertNoErrors();
        }
    }
}
