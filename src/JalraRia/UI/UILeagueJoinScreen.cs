/*
 * Drives the team selection screen for the Joining phase. Init builds one entry per team from the
 * cached team list, shows the waiting spinner and asks the server for fresh teams. When
 * LeagueController raises OnLeagueTeamsUpdated, the matching entries are refreshed by team id and
 * the spinner is hidden. A failed join opens a failure notice and runs the same refresh. Each
 * entry is the same prefab, used either as a team entry or a single-player entry depending on the
 * mode when it was created. Timer ticks only refresh the countdown text.
 */
using System;
using System.Collections.Generic;
using JalraRia.SwarmLogic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

namespace JalraRia.UI
{
    public class UILeagueJoinScreen : MonoBehaviour
    {
        [SerializeField]
        private Text timeLeftText;

        [SerializeField]
        private Transform TeamContent;

        [SerializeField]
        private GameObject TeamEntryPrefab;

        [SerializeField]
        private UIWelcomeModule WelcomeModule;

        /// <summary>
        /// Only one of these two lists is filled by InitScreen, depending on
        /// IsSinglePlayerLeagueActive at that time.
        /// </summary>
        private List<UILeagueTeamEntry> leagueTeamEntries = new List<UILeagueTeamEntry>();
        private List<UISinglePlayerLeagueEntry> singlePlayerLeagueEntries = new List<UISinglePlayerLeagueEntry>();

        public void ActionClose()
        {
            MainUIController.Instance.OpenScreen(GameScreen.MainScreen);
        }
		public void ActionOpenNews()
		{
			MainUIController.Instance.OpenWebviewer(Balancing.Instance.UrlNewsPage);
		}
		public void ActionOpenHelpDesk()
		{
			MainUIController.Instance.OpenWebviewer( Balancing.Instance.UrlHelpCenter);
		}

        public void Init()
        {
            // We update the grid, but at the same time, we tell the backend that we would like to see the update
            InitScreen();
            // The spinner is hidden only in HandleOnLeagueTeamsUpdated, so it stays up until a
            // teams update or a join failure reaches this screen while it is enabled.
            MainUIController.Instance.ShowWaitingSpinner();
            ServerCommunicationController.Instance.GetLeagueTeams();

            string outputString = ScriptLocalization.Get("League.StartsIn");
            // The countdown is set here too so the text is correct before the first tick.
            outputString = outputString.Replace("[time]", Helpers.GetTimeStringFromTimeSpan(LeagueController.GetTimeLeftInLeaguePhase(Phase.Joining)));
            timeLeftText.text = outputString;

			// we initialize the welcome module
			if( LeagueController.GetWelcomeModuleSeenState(Phase.Joining) == false )
			{
				if (WelcomeModule != null) {
					WelcomeModule.gameObject.SetActive (true);
				}
				// The seen flag is saved even if no WelcomeModule is assigned, so the module is
				// shown at most once for this phase.
				LeagueController.SetWelcomeModulSeenState (Phase.Joining, true);
			}

			// lets check if there has been an application and the success feedback notice needs to appear
			if (LeagueController.LeagueJoinProcessStarted && !LeagueController.CanPlayerJoinTeam()) {
				UIFeedbackController.Instance.OpenFeedbackScreen (FeedbackScreen.LeagueApplicationVerification);
			}
        }

        void OnEnable()
        {
            TimeController.OnTickAction += HandleOnTickAction;
            LeagueController.OnLeagueTeamsUpdated += HandleOnLeagueTeamsUpdated;
            LeagueController.OnLeagueTeamJoinFailed += HandleOnLeagueTeamJoinFailed;
        }

		void OnDisable()
        {
            TimeController.OnTickAction -= HandleOnTickAction;
            LeagueController.OnLeagueTeamsUpdated -= HandleOnLeagueTeamsUpdated;
            LeagueController.OnLeagueTeamJoinFailed -= HandleOnLeagueTeamJoinFailed;
        }

        /// <summary>
        /// Reuses the update handler so entries reflect the current team data and the spinner shown
        /// for the join request is hidden.
        /// </summary>
        void HandleOnLeagueTeamJoinFailed()
        {
            UIFeedbackController.Instance.OpenFeedbackScreen (FeedbackScreen.LeagueJoinFailure);

            HandleOnLeagueTeamsUpdated();
        }

        void HandleOnTickAction()
        {
            TimeSpan timeSpan = LeagueController.GetTimeLeftInLeaguePhase(Phase.Joining);

            string outputString = ScriptLocalization.Get("League.StartsIn");
            outputString = outputString.Replace("[time]", Helpers.GetTimeStringFromTimeSpan(timeSpan));
            timeLeftText.text = outputString;

        }

        /// <summary>
        /// For each team, only the first entry with the same id is refreshed. Teams with no entry,
        /// such as ones added since InitScreen, are skipped, and entries with no matching team keep
        /// their old data.
        /// </summary>
        void HandleOnLeagueTeamsUpdated()
        {
            // we got the new team information from the backend. We should update the grid and hide the waiting spinner afterwards
            foreach (LeagueTeam team in Balancing.Instance.LeagueTeams)
            {
                foreach (UILeagueTeamEntry entry in leagueTeamEntries)
                {
                    if (entry.GetTeamEntryId() == team.TeamId)
                    {
                        entry.InitTeamEntry(team);
                        break;
                    }
                }
                foreach (UISinglePlayerLeagueEntry entry in singlePlayerLeagueEntries)
                {
                    if (entry.GetTeamEntryId() == team.TeamId)
                    {
                        entry.InitTeamEntry(team);
                        break;
                    }
                }
            }

            MainUIController.Instance.HideWaitingSpinner();
        }

        void InitScreen()
        {
            // Both lists are reset along with the content, so later team updates do not touch
            // entries from an earlier Init.
            Helpers.ClearSlot(TeamContent.gameObject);
            leagueTeamEntries.Clear();
            singlePlayerLeagueEntries.Clear();

            List<LeagueTeam> teams = Balancing.Instance.LeagueTeams;

            foreach (LeagueTeam team in teams)
            {
                CreateEntry(team);
            }
        }

        void CreateEntry(LeagueTeam team)
        {
            GameObject entry = GameObject.Instantiate(TeamEntryPrefab);
            entry.transform.SetParent(TeamContent);
            // SetParent keeps world scale by default, so the local scale is reset to one to keep
            // the prefab's intended size.
            entry.transform.localScale = Vector3.one;

            // The prefab must carry whichever entry component this mode needs; GetComponent
            // returns null otherwise, and the InitTeamEntry call would then fail.
            if (Balancing.Instance.IsSinglePlayerLeagueActive)
            {
                CreateSinglePlayerLeague(entry, team);
            }
            else
            {
                CreateLeagueTeam(entry, team);
            }
        }

        void CreateLeagueTeam(GameObject go, LeagueTeam team)
        {
            UILeagueTeamEntry leagueTeamEntry = go.GetComponent<UILeagueTeamEntry>();
            leagueTeamEntry.InitTeamEntry(team);

            leagueTeamEntries.Add(leagueTeamEntry);
        }

        void CreateSinglePlayerLeague(GameObject go, LeagueTeam team)
        {
            UISinglePlayerLeagueEntry singlePlayerEntry = go.GetComponent<UISinglePlayerLeagueEntry>();
            singlePlayerEntry.InitTeamEntry(team);

            singlePlayerLeagueEntries.Add(singlePlayerEntry);
        }
    }
}
