/*
 * Builds the league progression screen. Init subscribes to time ticks and to the two league update
 * events, shows a spinner, and asks the server for the league teams and, when a team is joined,
 * that team's top players. Each reply sets one of two flags and calls CheckWaitingSpinner, which
 * rebuilds the rows under Content only once both flags are set. With no joined team the player
 * flag is set at once, so only the teams reply is awaited. Each tick refreshes the remaining-time
 * label, and OnDisable removes all three subscriptions.
 */
namespace JalraRia.UI
{
    using System.Collections.Generic;
    using System.Linq;
    using SwarmLogic;
    using UnityEngine;
    using UnityEngine.UI;

    public class UILeagueProgressionScreen : MonoBehaviour
    {
        [SerializeField] private GameObject SinglePlayerRewardPrefab;
        [SerializeField] private GameObject TeamEntryPrefab;
        [SerializeField] private GameObject OwnPlayerEntryPrefab;
        [SerializeField] private GameObject LeaguePlayerEntryPrefab;
        /// <summary>
        /// Parent of every row; CheckWaitingSpinner destroys all its children before it builds new
        /// rows.
        /// </summary>
        [SerializeField] private Transform Content;
        [SerializeField] private Text timeLeftText;
        [SerializeField] private UIWelcomeModule welcomeModuleProgression;
        [SerializeField] private UIWelcomeModule welcomeModuleNoTeam;

        /// <summary>
        /// Readiness flags for the two server replies; both must be true before rows are built, and
        /// isSetPlayerScore is also set directly when no team is joined.
        /// </summary>
        private bool isSetTeamScore;
        private bool isSetPlayerScore;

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
            MainUIController.Instance.OpenWebviewer(Balancing.Instance.UrlHelpCenter);
        }

        public void Init()
        {
            // The replies of an earlier opening don't count; each opening waits for its own.
            isSetTeamScore = false;
            isSetPlayerScore = false;
            // Each Init adds these handlers, and OnDisable is the matching removal.
            TimeController.OnTickAction += this.HandleOnTickAction;
            LeagueController.OnLeagueTeamsUpdated += InitLeagueTeamScore;
            LeagueController.OnLeagueTopPlayersUpdated += InitLeaguePlayerScore;
            // The spinner stays until CheckWaitingSpinner sees both flags; the call at the end of
            // Init covers the case where both are already set by then.
            MainUIController.Instance.ShowWaitingSpinner();
            // -1 means no joined team; then no top-player request is sent, and the player flag is
            // marked done so that only the teams reply gates the screen.
            if (LeagueController.LeagueJoinedTeamId != -1)
            {
                ServerCommunicationController.Instance.GetLeagueTeamTopPlayer();
            }
            else
            {
                isSetPlayerScore = true;
            }
            // Teams are requested in every case, since both branches of CheckWaitingSpinner need
            // them to be loaded.
            ServerCommunicationController.Instance.GetLeagueTeams();

            // The [time] placeholder of the localized template gets the time left in the playing
            // phase, so the label is correct before the first tick repeats this.
            var locaTimeLeft = I2.Loc.ScriptLocalization.Get("League.EndsIn");
            locaTimeLeft = locaTimeLeft.Replace("[time]", Helpers.GetTimeStringFromTimeSpan(LeagueController.GetTimeLeftInLeaguePhase(Phase.Playing)));
            timeLeftText.text = locaTimeLeft;

            // Shows the welcome panel for the player's state only the first time; the seen state
            // is stored even when the panel reference is null.
            if (LeagueController.LeagueJoinedTeamId == -1)
            {
                if (!LeagueController.GetWelcomeModuleSeenState(Phase.RunningWithoutTeam))
                {
                    if (welcomeModuleNoTeam != null)
                    {
                        welcomeModuleNoTeam.gameObject.SetActive(true);
                    }

                    LeagueController.SetWelcomeModulSeenState(Phase.RunningWithoutTeam, true);
                }
            }
            else
            {
                if (!LeagueController.GetWelcomeModuleSeenState(Phase.Playing))
                {
                    if (welcomeModuleProgression != null)
                    {
                        welcomeModuleProgression.gameObject.SetActive(true);
                    }

                    LeagueController.SetWelcomeModulSeenState(Phase.Playing, true);
                }
            }

            CheckWaitingSpinner();
        }

        private void OnDisable()
        {
            LeagueController.OnLeagueTeamsUpdated -= InitLeagueTeamScore;
            LeagueController.OnLeagueTopPlayersUpdated -= InitLeaguePlayerScore;
            TimeController.OnTickAction -= this.HandleOnTickAction;
        }

        private void HandleOnTickAction()
        {
            var timeLeftSpan = LeagueController.GetTimeLeftInLeaguePhase(Phase.Playing);
            var locaTimeLeft = I2.Loc.ScriptLocalization.Get("League.EndsIn");
            locaTimeLeft = locaTimeLeft.Replace("[time]", Helpers.GetTimeStringFromTimeSpan(timeLeftSpan));
            timeLeftText.text = locaTimeLeft;

            // Zero or negative time left means the playing phase is over, so the screen switches
            // to the main screen.
            if (timeLeftSpan.TotalSeconds <= 0)
            {
                MainUIController.Instance.OpenScreen(GameScreen.MainScreen);
            }
        }

        /// <summary>
        /// Handler for OnLeagueTeamsUpdated: marks the teams reply as arrived and tries to build
        /// the rows.
        /// </summary>
        private void InitLeagueTeamScore()
        {
            isSetTeamScore = true;
            CheckWaitingSpinner();
        }

        /// <summary>
        /// Handler for OnLeagueTopPlayersUpdated: marks the top-players reply as arrived and tries
        /// to build the rows.
        /// </summary>
        private void InitLeaguePlayerScore()
        {
            isSetPlayerScore = true;
            CheckWaitingSpinner();
        }

        /// <summary>
        /// Runs up to three times, but only the call that finds both flags set creates entries and
        /// hides the spinner; the rows built before are removed first.
        /// </summary>
        private void CheckWaitingSpinner()
        {
            if (isSetPlayerScore && isSetTeamScore)
            {
                foreach (Transform row in Content)
                {
                    Destroy(row.gameObject);
                }

                // In single-player league mode only the reward panel of the joined team is shown
                // instead of a team ranking; if GetLeagueTeamById finds no team for the joined id,
                // no reward row is added.
                if (Balancing.Instance.IsSinglePlayerLeagueActive)
                {
                    LeagueTeam ownLeague = Balancing.Instance.GetLeagueTeamById(LeagueController.LeagueJoinedTeamId);
                    if (ownLeague != null)
                    {
                        CreateSinglePlayerRewardEntry(ownLeague);
                    }
                }
                else
                {
                    InitTeamScores();
                }

                // The own player row and then the top-player rows come after the team or reward
                // rows, since SetParent appends each row as the last child of Content.
                if (LeagueController.LeagueJoinedTeamId != -1)
                {
                    CreateOwnLeaguePlayerEntry(LeagueController.GetOwnLeaguePlayer());
                    InitPlayerScores();
                }

                MainUIController.Instance.HideWaitingSpinner();
            }
        }

        /// <summary>
        /// Each Create method instantiates a prefab under Content and resets local scale and
        /// position, because SetParent keeps the world transform by default and the row would
        /// otherwise be scaled or offset.
        /// </summary>
        private void CreateSinglePlayerRewardEntry(LeagueTeam league)
        {
            GameObject instance = (GameObject)Instantiate(this.SinglePlayerRewardPrefab);
            instance.transform.SetParent(this.Content);
            instance.transform.localScale = Vector3.one;
            instance.transform.localPosition = Vector3.zero;

            UISinglePlayerLeagueReward leagueReward = instance.GetComponent<UISinglePlayerLeagueReward>();
            leagueReward.Init(league);
        }


        /// <summary>
        /// Ranks teams by score, highest first, with ranks starting at 1; ties keep list order,
        /// since OrderByDescending is stable. Each row also gets the minimum and maximum scores of
        /// all teams for its progress bar. Example: scores 50, 200 and 120 give rank 1 to 200, rank
        /// 2 to 120 and rank 3 to 50, with min 50 and max 200. Max and Min throw on an empty list.
        /// </summary>
        private void InitTeamScores()
        {
            List<LeagueTeam> teams = Balancing.Instance.LeagueTeams;
            List<LeagueTeam> sortedTeams = teams.OrderByDescending(o => o.TeamScore).ToList();
            int maxScore = teams.Max(o => o.TeamScore);
            int minScore = teams.Min(o => o.TeamScore);

            int i = 1;
            foreach (LeagueTeam team in sortedTeams)
            {
                CreateLeagueTeamScoreEntry(team, i, minScore, maxScore);
                i++;
            }
        }

        private void InitPlayerScores()
        {
            // One row per top player, in the order GetTopPlayers returns them.
            List<LeaguePlayer> players = LeagueController.GetTopPlayers();
            foreach (LeaguePlayer player in players)
            {
                CreateLeaguePlayerEntry(player);
            }
            gameObject.SetActive(true);
        }

        private void CreateLeagueTeamScoreEntry(LeagueTeam team, int rank, int minScore, int maxScore)
        {
            GameObject instance = (GameObject)Instantiate(this.TeamEntryPrefab);
            instance.transform.SetParent(this.Content);
            instance.transform.localScale = Vector3.one;
            instance.transform.localPosition = Vector3.zero;
            UILeagueTeamScoreEntry scoreEntry = instance.GetComponent<UILeagueTeamScoreEntry>();
            scoreEntry.InitTeamScoreEntry(team, rank, minScore, maxScore);
        }

        private void CreateLeaguePlayerEntry(LeaguePlayer player)
        {
            GameObject instance = (GameObject)Instantiate(this.LeaguePlayerEntryPrefab);
            instance.transform.SetParent(this.Content);
            instance.transform.localScale = Vector3.one;
            instance.transform.localPosition = Vector3.zero;
            UILeaguePlayerEntry scoreEntry = instance.GetComponent<UILeaguePlayerEntry>();
            scoreEntry.InitPlayerScore(player);
            // The row is activated only after InitPlayerScore has filled it.
            instance.SetActive(true);
        }

        private void CreateOwnLeaguePlayerEntry(LeaguePlayer player)
        {
            GameObject instance = (GameObject)Instantiate(this.OwnPlayerEntryPrefab);
            instance.transform.SetParent(this.Content);
            instance.transform.localScale = Vector3.one;
            instance.transform.localPosition = Vector3.zero;
            UILeaguePlayerEntry scoreEntry = instance.GetComponent<UILeaguePlayerEntry>();
            scoreEntry.InitPlayerScore(player);
            instance.SetActive(true);
        }
    }
}
