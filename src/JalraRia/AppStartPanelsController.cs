/*
 * Runs the sequence of start-of-session popups and checks once the world map becomes active after
 * app start. A world-map event starts the CheckStartPopups coroutine, which works through region
 * lock, licensing, signature, player name, update and sale checks in order, waiting between steps
 * until no feedback screen is open. Any step can end the sequence early. Steps that show a
 * welcome-type panel set sawSomeKindOfWelcomePanel, which decides whether the final welcome dialog
 * is offered.
 */
using System.Collections;
using JalraRia.Tutorial;
using JalraRia.UI;
using SA.Common.Pattern;
using UnityEngine;

namespace JalraRia
{
	public class AppStartPanelsController : MonoBehaviour
	{
		/// <summary>
		/// Subscribing here and unsubscribing in OnDisable keeps the static event from calling this
		/// component while it is disabled or destroyed.
		/// </summary>
		private void OnEnable()
		{
			WorldMapController.OnWorldMapAnimationStateChanged += this.HandleOnWorldMapAnimationStateChanged;
		}

		private void OnDisable()
		{
			WorldMapController.OnWorldMapAnimationStateChanged -= this.HandleOnWorldMapAnimationStateChanged;
		}

		private void Awake()
		{
			AppStartPanelsController.Instance = this;
		}

		private void HandleOnWorldMapAnimationStateChanged(bool isActive)
		{
			if (!isActive)
			{
				return;
			}
			if (!(MainUIController.Instance != null) || !MainUIController.Instance.IsAfterAppStart())
			{
				return;
			}
			// The coroutine field is set only here and is never reset, so this component starts
			// the sequence at most once.
			if (this.checkStartPopupsTask == null)
			{
				this.checkStartPopupsTask = base.StartCoroutine(this.CheckStartPopups());
			}
		}

		private IEnumerator CheckStartPopups()
		{
			// Proceeds only when the app start counter has grown since the last check. Example: a
			// first pass with the counter at 3 and the stored value at -1 goes on and stores 3; a
			// later pass with the counter still at 3 stops at once.
			if (this.lastCheckedAppStartCounter < OptionController.Instance.AppStartCounter)
			{
				this.lastCheckedAppStartCounter = OptionController.Instance.AppStartCounter;
			}
			else
			{
				yield break;
			}
			this.lastCheckedAppStartCounter = OptionController.Instance.AppStartCounter;
			if (TutorialController.Instance != null && TutorialController.Instance.IsInTutorial)
			{
				yield break;
			}
			// Polls once a second until any open feedback screen has closed.
			while (UIFeedbackController.Instance.CurrentFeedbackScreen != FeedbackScreen.None)
			{
				yield return new WaitForSeconds(1f);
			}
			if (MainUIController.Instance == null || MainUIController.Instance.CurrentGameScreen != GameScreen.MainScreen)
			{
				yield break;
			}
			if (Balancing.Instance.AreNonEuropeUserBlocked)
			{
				// Yielding a nested IEnumerator runs it to completion before continuing, so
				// isRegionLocked holds its final value when it is checked.
				yield return this.CheckRegionLock();
				if (this.isRegionLocked)
				{
					yield break;
				}
			}
			if (Balancing.Instance.IsAppLicensingCheckEnabled)
			{
				// CheckAppLicensing only starts the request; isAppLicensed is set by the
				// LicenseRequestResult callback, which may arrive later, and the sequence goes on
				// after a short wait either way.
				yield return this.CheckAppLicensing();
				if (!this.isAppLicensed)
				{
					yield return new WaitForSeconds(0.1f);
				}
			}
			// A signature mismatch reuses the region lock screen and ends the sequence.
			if (Balancing.Instance.IsSignatureCheckEnabled && Helpers.GetSignatureHash() != Balancing.Instance.Signature)
			{
				UIFeedbackController.Instance.OpenRegionLock();
				yield break;
			}
			yield return this.CheckValidPlayername();
			yield return this.CheckUpdatePanel();
			if (Application.internetReachability != NetworkReachability.NotReachable)
			{
				// Runs only when online: it waits, checking each second, for server time before
				// the sale panels, then checks the main screen again because the player may have
				// left it during the wait.
				while (TimeController.Instance == null || !TimeController.Instance.ServerTimeIsAvailable)
				{
					yield return new WaitForSeconds(1f);
				}
				if (MainUIController.Instance == null || MainUIController.Instance.CurrentGameScreen != GameScreen.MainScreen)
				{
					yield break;
				}
				yield return this.CheckInappSalePanels();
			}
			// The welcome dialog is offered only if no change log or sale panel was shown earlier
			// in this run.
			if (!this.sawSomeKindOfWelcomePanel)
			{
				yield return this.CheckFjordDialog();
			}
			yield break;
		}

		private IEnumerator CheckRegionLock()
		{
			if (UIFeedbackController.Instance == null)
			{
				yield break;
			}
			// If the connection check fails, the lock screen opens and isRegionLocked stops the
			// caller; the method then waits frame by frame for any open screen to close.
			if (!Helpers.CanConnectToPhoton())
			{
				UIFeedbackController.Instance.OpenRegionLock();
				this.isRegionLocked = true;
			}
			while (UIFeedbackController.Instance.CurrentFeedbackScreen != FeedbackScreen.None)
			{
				yield return null;
			}
			yield break;
		}

		private IEnumerator CheckAppLicensing()
		{
			if (UIFeedbackController.Instance != null)
			{
				AN_LicenseManager.OnLicenseRequestResult += this.LicenseRequestResult;
				Singleton<AN_LicenseManager>.Instance.StartLicenseRequest();
			}
			yield break;
		}

		private void LicenseRequestResult(AN_LicenseRequestResult result)
		{
			// Unsubscribes first, so each request's result is handled only once; any status other
			// than ALLOW opens the region lock screen.
			AN_LicenseManager.OnLicenseRequestResult -= this.LicenseRequestResult;
			if (result.Status == AN_LicenseStatusCode.ALLOW)
			{
				this.isAppLicensed = true;
			}
			else
			{
				UIFeedbackController.Instance.OpenRegionLock();
			}
		}

		/// <summary>
		/// Shows the cloud save dialog once if it has not been seen, then shows an override prompt
		/// when the save controller asks for one, waiting for each to close.
		/// </summary>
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
				while (FjordDialogController.Instance.IsFjordDialogOpen)
				{
					yield return null;
				}
			}
			if (SaveController.Instance.ShowCloudSaveOverrideFeedback())
			{
				UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.OverrideWithCloudSave, null);
			}
			while (UIFeedbackController.Instance.CurrentFeedbackScreen != FeedbackScreen.None)
			{
				yield return null;
			}
			yield break;
		}

		private IEnumerator CheckValidPlayername()
		{
			DebugController.Log("+++ DialogController - CheckValidPlayername() +++");
			if (UIFeedbackController.Instance == null)
			{
				yield break;
			}
			if (ServerCommunicationController.Instance == null)
			{
				yield break;
			}
			while (UIFeedbackController.Instance.CurrentFeedbackScreen != FeedbackScreen.None)
			{
				yield return null;
			}
			yield break;
		}

		private IEnumerator CheckUpdatePanel()
		{
			DebugController.Log("+++ DialogController - CheckUpdatePanel() +++");
			// The force-update check runs whether or not a change log screen was shown.
			if (UIFeedbackController.Instance.CheckForOpenChangeLogScreen())
			{
				this.sawSomeKindOfWelcomePanel = true;
			}
			while (UIFeedbackController.Instance.CurrentFeedbackScreen != FeedbackScreen.None)
			{
				yield return null;
			}
			// The second wait applies only when a force update screen was opened.
			if (!UIFeedbackController.Instance.CheckForOpenForceUpdate())
			{
				yield break;
			}
			while (UIFeedbackController.Instance.CurrentFeedbackScreen != FeedbackScreen.None)
			{
				yield return null;
			}
			yield break;
		}

		private IEnumerator CheckInappSalePanels()
		{
			DebugController.Log("+++ DialogController - CheckInappSalePanels() +++");
			// Waits for the end of the frame before asking for the start package offer; an opened
			// offer counts as a welcome panel.
			yield return new WaitForEndOfFrame();
			bool openedSalePanel = PlayerOfferController.Instance().CheckStartPackageOffer();
			if (openedSalePanel)
			{
				this.sawSomeKindOfWelcomePanel = true;
			}
			yield break;
		}

		private IEnumerator CheckDailyRubyChest()
		{
			if (Application.isEditor)
			{
				yield break;
			}
			if (FjordDialogController.Instance == null)
			{
				yield break;
			}
			// Waits frame by frame until the video ad has either loaded or failed.
			while (!FjordDialogController.Instance.IsVideoAdLoadedOrFailed)
			{
				yield return null;
			}
			if (AdsController.Instance == null || !AdsController.Instance.IsRewardedVideoReady())
			{
				yield return null;
			}
			if (MainUIController.Instance == null || MainUIController.Instance.CurrentGameScreen != GameScreen.MainScreen)
			{
				yield break;
			}
			if (!Balancing.Instance.DailyRubyChestsEnabled)
			{
				yield break;
			}
			this.sawSomeKindOfWelcomePanel = true;
			while (UIFeedbackController.Instance.CurrentFeedbackScreen != FeedbackScreen.None)
			{
				yield return null;
			}
			yield break;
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
			yield break;
		}

		private IEnumerator CheckDailyReward()
		{
			if (!Balancing.Instance.DailyReward7DaysEnabled)
			{
				yield break;
			}
			if (MainUIController.Instance == null || MainUIController.Instance.CurrentGameScreen != GameScreen.MainScreen)
			{
				yield return null;
			}
			// sawSomeKindOfWelcomePanel is set even when no daily reward screen opened.
			if (DailyRewardController.IsDailyRewardAvailable())
			{
				UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.DailyReward, null);
			}
			this.sawSomeKindOfWelcomePanel = true;
			while (UIFeedbackController.Instance.CurrentFeedbackScreen != FeedbackScreen.None)
			{
				yield return null;
			}
			yield break;
		}

		public static AppStartPanelsController Instance;

		/// <summary>
		/// Starts at -1 so the first check passes for any counter value of 0 or more.
		/// </summary>
		private int lastCheckedAppStartCounter = -1;

		private bool sawSomeKindOfWelcomePanel;

		private bool isRegionLocked;

		private bool isAppLicensed;

		private Coroutine checkStartPopupsTask;
	}
}
