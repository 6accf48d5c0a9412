/*
 * Runs a sequence of main-menu popups after a save game loads: cloud-save prompts, changelog and
 * forced-update screens, then, if the device has network reach and server time is available, the
 * start package offer and daily ruby chest, and last the Fjord welcome dialog when no step counted
 * as a welcome. Each step is a nested coroutine, and most of them wait until UIFeedbackController
 * reports no open feedback screen. It runs only with the static UseDialogController flag on, the
 * main menu showing, no tutorial active and an app start counter higher than the one last checked.
 */
using UnityEngine;
using System.Collections;
using JalraRia;


public class DialogController : MonoBehaviour
{
    /// <summary>
    /// Main Menu Dialog Controller
    /// </summary>
    public static bool UseDialogController = false;

    /// <summary>
    /// The dialog controller singleton
    /// </summary>
    public static DialogController Instance = null;

    /// <summary>
    /// Set by the changelog, start package and daily ruby chest steps; when true, the closing Fjord
    /// welcome dialog is skipped.
    /// </summary>
    private bool sawSomeKindOfWelcomePanel = false;

    /// <summary>
    /// Assigned once and not reset in this class, so later save loads do not start the sequence
    /// again.
    /// </summary>
    private Coroutine checkStartPopupsTask = null;

    /// <summary>
    /// Starts at -1 so that any counter of 0 or more passes the first check in CheckStartPopups.
    /// </summary>
    private int lastCheckedAppStartCounter = -1;


    private void OnEnable()
    {
        SaveController.OnSaveGameLoaded += HandleOnOnSaveGameLoaded;
    }

    private void Awake()
    {
        Instance = this;
    }

    private void HandleOnOnSaveGameLoaded()
    {
        if (!UseDialogController)
            return;

        // Popups only belong on the main menu, so loads on other screens are ignored.
        if (MainUIController.Instance == null || MainUIController.Instance.CurrentGameScreen != GameScreen.MainMenu)
            return;

        if (checkStartPopupsTask == null)
        {
            checkStartPopupsTask = StartCoroutine(CheckStartPopups());
        }
    }


    private IEnumerator CheckStartPopups()
    {
        // Proceeds only if the counter rose: with last -1 and counter 3 it runs and records 3, and
        // a second run at 3 stops here.
        if (lastCheckedAppStartCounter < OptionController.Instance.AppStartCounter)
            lastCheckedAppStartCounter = OptionController.Instance.AppStartCounter;
        else
        {
            yield break;
        }

        lastCheckedAppStartCounter = OptionController.Instance.AppStartCounter;

        if (TutorialController.Instance != null && TutorialController.Instance.IsInTutorial)
        {
            yield break;
        }

        // Wait a second to make sure the Homemenu is fully loaded
        while (UIFeedbackController.Instance.CurrentFeedbackScreen != FeedbackScreen.NONE)
            yield return new WaitForSeconds(1.0f);

        // The screen is checked again because the player may have left the main menu during the
        // one-second waits.
        if (MainUIController.Instance == null || MainUIController.Instance.CurrentGameScreen != GameScreen.MainMenu)
        {
            yield break;
        }

        // Show fjord dialogs
        yield return CheckCloudSave();
        yield return CheckValidPlayername();

        yield return CheckUpdatePanel();

        // Show Internet dialogs
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            // Wait until the servertime has been loaded 
            while (TimeController.Instance == null || !TimeController.Instance.ServerTimeIsAvailable)
                yield return new WaitForSeconds(1.0f);

            // Rechecked after the server-time wait, which can last any number of seconds.
            if (MainUIController.Instance == null || MainUIController.Instance.CurrentGameScreen != GameScreen.MainMenu)
            {
                yield break;
            }

            yield return CheckInappSalePanels();

            yield return CheckDailyRubyChest();
        }

        // Show fjord dialog as default
        if (!sawSomeKindOfWelcomePanel)
        {
            yield return CheckFjordDialog();
        }
    }

    private IEnumerator CheckCloudSave()
    {
        DebugController.Log("+++ DialogController - CheckCloudSave() +++");

        if (FjordDialogController.Instance == null)
        {
            DebugController.LogWarning("+++ unable to check CloudSave-Task, FjordDialogController is null +++");
            yield break;
        }

        if (!FjordDialogController.Instance.HasSeenCloudSaveDialog())
        {
            FjordDialogController.Instance.ShowCloudSaveDialog();

            // Polled each frame until the player closes the cloud-save dialog.
            while (FjordDialogController.Instance.IsFjordDialogOpen)
                yield return null;
        }

        // The override feedback opens after the cloud-save dialog closes, and the wait below
        // covers whichever screen is up.
        if (SaveController.Instance.ShowCloudSaveOverrideFeedback())
        {
            UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.OverrideWithCloudSave, null);
        }

        while (UIFeedbackController.Instance.CurrentFeedbackScreen != FeedbackScreen.NONE)
            yield return null;
    }

    private IEnumerator CheckValidPlayername()
    {
        DebugController.Log("+++ DialogController - CheckValidPlayername() +++");

        // Only logs, so the step finishes at once.
        yield break;
    }

    private IEnumerator CheckUpdatePanel()
    {
        DebugController.Log("+++ DialogController - CheckUpdatePanel() +++");

        // If no changelog opened, the forced-update check is never reached.
        if (!UIFeedbackController.Instance.CheckForOpenChangeLogScreen())
            yield break;

        sawSomeKindOfWelcomePanel = true;

        while (UIFeedbackController.Instance.CurrentFeedbackScreen != FeedbackScreen.NONE)
            yield return null;

        // new version available?
        if (!UIFeedbackController.Instance.CheckForOpenForceUpdate())
            yield break;

        while (UIFeedbackController.Instance.CurrentFeedbackScreen != FeedbackScreen.NONE)
            yield return null;
    }

    private IEnumerator CheckInappSalePanels()
    {
        DebugController.Log("+++ DialogController - CheckInappSalePanels() +++");

        if (PlayerOfferController.Instance() == null)
        {
            DebugController.LogWarning("+++ unable to check InappSalePanels-Task, PlayerOfferController is null +++");
            yield break;
        }

        // while the start package offer is open wait
        bool openedSalePanel = PlayerOfferController.Instance().CheckStartPackageOffer();

        if (openedSalePanel)
        {
            sawSomeKindOfWelcomePanel = true;

            while (UIFeedbackController.Instance.CurrentFeedbackScreen != FeedbackScreen.NONE)
                yield return null;
        }
    }

    private IEnumerator CheckDailyRubyChest()
    {
        DebugController.Log("+++ DialogController - CheckDailyRubyChest() +++");

        if (!Balancing.Instance.DailyRubyChestsEnabled)
            yield break;

        if (PlayerOfferController.Instance() == null)
        {
            DebugController.LogWarning("+++ unable to check DailyRubyChest-Task, PlayerOfferController is null +++");
            yield break;
        }

        if (PlayerOfferController.Instance().IsDailyRubyVideoChestAvailable())
            UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.DailyRubyChest, null);

        // This is set whenever the feature is enabled and the offer controller exists, even when
        // no chest screen opened, so online sessions that meet those conditions skip the Fjord
        // welcome dialog.
        sawSomeKindOfWelcomePanel = true;
    }

    private IEnumerator CheckFjordDialog()
    {
        DebugController.Log("+++ DialogController - CheckFjordDialog() +++");

        if (FjordDialogController.Instance == null)
        {
            DebugController.LogWarning("+++ unable to check FjordDialog-Task, FjordDialogController is null +++");
            yield break;
        }

        FjordDialogController.Instance.CheckToOpenFjordWelcomeDialog();
    }
}
