/*
 * Tests of the tutorial's menu dialogs and of the rating prompt, each driving one booted returning
 * player through simulated frames. BootAtTutorialStep puts the player at a saved tutorial step,
 * and TapDialog stands for one read-and-dismiss of the open dialog. The tests check which dialog
 * index comes next after each tap, what the dialogs change in the player's saved state, and that
 * the run logs no errors.
 */
using JalraRia.UI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class TutorialTests : SocialTest
    {
        // A player in the menu part of the tutorial (step 3: after the practice matches), on the main screen.
        void BootAtTutorialStep(int step)
        {
            // The step is written through the action that is handed to the boot. The rating test
            // instead writes its pref before booting and passes null.
            BootReturningPlayer(() => CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt("TutorialStep", step));
        }

        // The player reads the dialog to its end and taps it away.
        static void TapDialog()
        {
            // Three seconds of frames pass before the close, so the dialog is dismissed only after
            // it has played out.
            EngineLoop.Run(3f);
            FjordUIDialog.Instance.ActionCloseDialog();
        }

        [Fact]
        public void ChoosingAHeroAdvancesTheTutorialAndItsDialogsLeadThroughTheNameEntry()
        {
            BootAtTutorialStep(3);
            var nameForm = Part(UIFeedbackController.Instance, "PlayerName");
            // The name form is wired before it is used. It hangs under the feedback controller's
            // PlayerName part, where the dialogs look for it.
            SceneWiring.Fill(nameForm.AddComponent<GuiPlayerName>());

            // Raising the hero menu's switch event with the nation's current hero stands for
            // choosing a hero at step 3.
            Raise(typeof(GuiHeroMenu), "OnHeroSwitched", Player.Instance.CurrentNation.GetCurrentHero());
            Assert.Equal(4, TutorialController.Instance.CurrentTutorialStep);
            Assert.Equal(27, FjordUIDialog.Instance.CurrentDialogIndex);
            TapDialog();
            Assert.Equal(270, FjordUIDialog.Instance.CurrentDialogIndex);
            TapDialog();
            // Dismissing dialog 270 opens the name form instead of another dialog.
            Assert.True(nameForm.activeSelf);
            nameForm.GetComponent<GuiPlayerName>().OnEndEdit("Frog");
            Assert.Equal(271, FjordUIDialog.Instance.CurrentDialogIndex);
            TapDialog();
            // Two taps take the dialogs past 271. The index rests at 28 while no dialog stays
            // open.
            TapDialog();

            Assert.Equal(28, FjordUIDialog.Instance.CurrentDialogIndex);
            Assert.False(FjordUIDialog.Instance.IsDialogOpen());
            Assert.Equal("Frog", Player.Instance.PlayerName);
            AssertNoErrors();
        }

        [Fact]
        public void LowRatingAsksForFeedbackByMailAndTheRatingIsAskedOnce()
        {
            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt("AppStartCounter", 4);
            BootReturningPlayer(null);
            // Clearing the opened URLs first lets Assert.Single count only the URL this test
            // opens.
            Application.openedUrls.Clear();
            FjordUIDialog dialog = FjordUIDialog.Instance;

            FjordDialogController.Instance.CheckToOpenFjordWelcomeDialog();
            EngineLoop.Run(3f);
            Assert.True(Part(dialog, "ratingStars").activeSelf);
            dialog.ActionOnStar2Click();
            dialog.ActionAccept();
            // A two-star rating does not close the dialog after the first accept. A second dialog
            // opens and asks for mail feedback.
            Assert.True(dialog.IsDialogOpen());
            EngineLoop.Run(3f);
            dialog.ActionAccept();
            Assert.False(dialog.IsDialogOpen());
            Assert.StartsWith("mailto:", Assert.Single(Application.openedUrls));
            // The second check still opens the welcome dialog, but without the stars, so the
            // rating is asked only once.
            FjordDialogController.Instance.CheckToOpenFjordWelcomeDialog();
            EngineLoop.Run(3f);

            Assert.True(dialog.IsDialogOpen());
            Assert.False(Part(dialog, "ratingStars").activeSelf);
            AssertNoErrors();
        }

        [Fact]
        public void LastTutorialDialogAsksForNotificationsAndTheAnswerEndsAndSavesTheTutorial()
        {
            BootAtTutorialStep(4);
            // Tracked events and the notification option are reset first, so the asserts see only
            // what the last dialog's answer changes.
            com.adjust.sdk.Adjust.trackedEvents.Clear();
            OptionController.Instance.IsNotificationActivate = false;

            MainUIController.Instance.OpenScreen(GameScreen.Campaigns);
            EngineLoop.Run(0.5f);
            Assert.Equal(29, FjordUIDialog.Instance.CurrentDialogIndex);
            TapDialog();
            Assert.Equal(160, FjordUIDialog.Instance.CurrentDialogIndex);
            EngineLoop.Run(3f);
            // Accepting dialog 160 is the answer that turns notifications on. The following tap
            // ends the tutorial and saves step 6.
            FjordUIDialog.Instance.ActionAccept();
            TapDialog();

            Assert.True(OptionController.Instance.IsNotificationActivate);
            Assert.False(TutorialController.Instance.IsInTutorial);
            Assert.Equal(6, CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("TutorialStep"));
            Assert.Contains(com.adjust.sdk.Adjust.trackedEvents, e => e.eventToken == "ADJUST_EVENT_TOKEN_PLACEHOLDER");
            AssertNoErrors();
        }
    }
}
