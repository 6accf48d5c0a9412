/*
 * Drives the invite screen shown during the Prewarm phase. Init shows the welcome module the first
 * time only, fills the countdown at once and sets the page and info titles. These depend on team
 * membership and single-player mode. While the screen is enabled, each TimeController tick
 * refreshes the countdown. Once no time is left, it opens the league screen.
 */
using System;
using JalraRia.SwarmLogic;
using UnityEngine;
using UnityEngine.UI;
using System.Text;
using I2.Loc;

namespace JalraRia.UI
{
    public class UILeagueInviteScreen : MonoBehaviour
    {
        [SerializeField]
        private UIWelcomeModule WelcomeModule;

        [SerializeField]
        private Text TimerText;

		[SerializeField]
		private Text TextPageTitle;

		[SerializeField]
		private Text TextInfoTitle;

		[SerializeField]
		private GameObject goLeagueInfoTitle;

        /// <summary>
        /// Reused on every tick so the timer text does not build a new builder each second.
        /// </summary>
        private StringBuilder timeString = new StringBuilder(50);

        public void Init()
        {
			// we initialize the welcome module
			if( LeagueController.GetWelcomeModuleSeenState(Phase.Prewarm) == false )
			{
				if (WelcomeModule != null) {
					WelcomeModule.gameObject.SetActive (true);
				}
				// The seen flag is saved even if no WelcomeModule is assigned, so the module never
				// appears later for this phase.
				LeagueController.SetWelcomeModulSeenState (Phase.Prewarm, true);
			}

            // Called once here so the timer shows a value before the first tick arrives.
            HandleOnTickAction();

			string title = string.Empty;
			if (LeagueController.GetCurrentLeagueState () == Phase.Prewarm &&
				LeagueController.IsPlayerInLeagueTeam ()) {
				LeagueTeam team = Balancing.Instance.GetLeagueTeamById (LeagueController.LeagueJoinedTeamId);
				if (Balancing.Instance.IsSinglePlayerLeagueActive) {
					TextInfoTitle.text = ScriptLocalization.Get ("SinglePlayerLeague.Invite.Title");
					title = ScriptLocalization.Get ("SinglePlayerLeague.Team");
				} else {
					TextInfoTitle.text = ScriptLocalization.Get ("League.Invite.Title");
					title = ScriptLocalization.Get ("League.Team");
				}

				// This placeholder is lowercase "[team]", unlike the "[Name]" used by the invite
				// message.
				title = title.Replace ("[team]", team.TeamName);
				goLeagueInfoTitle.SetActive (true);
			} else {
				title = ScriptLocalization.Get ("League.Invite");
				goLeagueInfoTitle.SetActive (false);
			}

			TextPageTitle.text = title;
		}

        void OnEnable()
        {
            TimeController.OnTickAction += HandleOnTickAction;
        }

        void OnDisable()
        {
            TimeController.OnTickAction -= HandleOnTickAction;
        }

        void HandleOnTickAction()
        {
            // Outside Prewarm, or without a team, the timer text keeps whatever it last showed.
            if (LeagueController.GetCurrentLeagueState() != JalraRia.Phase.Prewarm) { return; }
            if (!LeagueController.IsPlayerInLeagueTeam()) { return; }

            // joining phase is over, display remaining time to start of league
            TimeSpan timeSpan = LeagueController.GetTimeLeftInLeaguePhase(Phase.Prewarm);

            // Setting Length to 0 empties the builder while keeping its capacity.
            timeString.Length = 0;
            timeString.Append(Helpers.GetLocalizedString("Panel.LeagueInvite.Timer.Text"));
            timeString.Append(" ");
            timeString.Append(Helpers.GetTimeStringFromTimeSpan(timeSpan));
            TimerText.text = timeString.ToString();

            // OpenLeague runs again on every tick while the time left is zero or less and this
            // screen stays enabled in Prewarm.
            if (timeSpan.TotalSeconds <= 0)
            {
                MainUIController.Instance.OpenLeague();
            }
        }

        public void ActionClose()
        {
            MainUIController.Instance.OpenScreen(GameScreen.MainScreen);
        }
		public void ActionOpenSupport()
		{
			Application.OpenURL(Balancing.Instance.UrlHelpCenter);
		}
		public void ActionOpenNews()
		{
			MainUIController.Instance.OpenWebviewer(Balancing.Instance.UrlNewsPage);
		}
	}
}
