/*
 * Shows one league team in a team list: its image, name, member count and fill bar, plus one of
 * the apply, join, in-verification or team-full states. InitTeamEntry stores the team and picks
 * the state from LeagueController's join status through checks in a fixed order, each of which
 * ends the method once it matches. ActionOnApplyForTeam starts a join for the stored team; during
 * the last-minute period it also sends the team update to the server, and otherwise it opens a
 * verification feedback screen.
 */
namespace JalraRia.UI
{
    using SwarmLogic;
    using UnityEngine;
    using UnityEngine.UI;

    public class UILeagueTeamEntry : MonoBehaviour
    {
        [SerializeField] private Image teamBgImage;
        [SerializeField] private Image teamImage;
        [SerializeField] private Image teamProgressImage;
        [SerializeField] private Text teamNameText;
        [SerializeField] private Text teamMemberCountText;
        [SerializeField] private Button applyForTeamButton;
        [SerializeField] private GameObject inVerificationObject;
        [SerializeField] private Button joinTeamButton;
        [SerializeField] private GameObject goTeamFull;

        /// <summary>
        /// Set by InitTeamEntry; the actions and GetTeamEntryId read it, so InitTeamEntry must run
        /// first.
        /// </summary>
        private LeagueTeam leagueTeam;

        public void ActionOnApplyForTeam()
        {
            // In the last-minute join period the join starts and the team update goes to the
            // server at once; otherwise a verification feedback screen opens, and this method
            // makes no server call.
            if (LeagueController.IsLastMinuteJoinPeriode())
            {
                LeagueController.StartJoinTeamPeriode(leagueTeam.TeamId);
                ServerCommunicationController.Instance.UpdateLeagueTeam();
            }
            else
            {
                UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.LeagueApplicationVerification);
                LeagueController.StartJoinTeamPeriode(leagueTeam.TeamId);
            }

            // The tag is sent only when the OneSignal controller exists and reports itself
            // initialized; its value is "Team" followed by the id, e.g. Team7.
            if (OneSignalController.Instance != null && OneSignalController.Instance.IsOneSignalInit)
            {
                OneSignal.SendTag("ApplyForTeam", "Team" + leagueTeam.TeamId);
            }
        }

        public void ActionOnJoinTeam()
        {
            UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.LeagueJoinTeam);
        }

        public int GetTeamEntryId()
        {
            return leagueTeam.TeamId;
        }

        public void InitTeamEntry(LeagueTeam team)
        {
            leagueTeam = team;

            if (!string.IsNullOrEmpty(leagueTeam.TeamImageUrl))
            {
                StartCoroutine(Helpers.LoadImage(teamImage, leagueTeam.TeamImageUrl));
            }

            if (teamNameText != null)
            {
                teamNameText.text = leagueTeam.TeamName;
            }

            if (teamMemberCountText != null)
            {
                // The shown count is clamped to 0..max, so 12 members with a max of 10 reads
                // 10/10.
                teamMemberCountText.text = Mathf.Clamp(leagueTeam.MemberCount, 0, Balancing.Instance.MaxLeagueTeamSize)
                                            .ToString() + "/" + Balancing.Instance.MaxLeagueTeamSize;
            }

            // Every state object is turned off first so nothing from an earlier InitTeamEntry call
            // stays visible; each branch below turns on only its own.
            inVerificationObject.SetActive(false);
            applyForTeamButton.gameObject.SetActive(false);
            applyForTeamButton.interactable = true;
            joinTeamButton.gameObject.SetActive(false);
            goTeamFull.SetActive(false);

            // A full team gets the team-full marker, a full bar and a red background, and no
            // buttons.
            if (leagueTeam.MemberCount >= Balancing.Instance.MaxLeagueTeamSize)
            {
                goTeamFull.SetActive(true);
                teamProgressImage.fillAmount = 1;
                teamBgImage.color = new Color32(0xff, 0x35, 0x35, 0xFF);
                return;
            }

            teamBgImage.color = Color.white;
            // The fill is members over max, e.g. 3 of 10 gives 0.3.
            teamProgressImage.fillAmount = (float)leagueTeam.MemberCount / (float)Balancing.Instance.MaxLeagueTeamSize;

            // When the player may join now, the team already requested gets the join button and
            // every other team gets the apply button.
            if (LeagueController.CanPlayerJoinTeam())
            {
                if(team.TeamId == LeagueController.LeagueJoinRequestedTeamId)
                {
                    joinTeamButton.gameObject.SetActive(true);
                }
                else
                {
                    applyForTeamButton.gameObject.SetActive(true);
                }

                return;
            }

            // While a join process is running, only the requested team shows the in-verification
            // marker; every other team shows a disabled apply button.
            bool isProcessStarted = LeagueController.LeagueJoinProcessStarted;
            if (isProcessStarted)
            {
                if (team.TeamId == LeagueController.LeagueJoinRequestedTeamId)
                {
                    inVerificationObject.SetActive(true);
                }
                else
                {
                    applyForTeamButton.gameObject.SetActive(true);
                    applyForTeamButton.interactable = false;
                }
                return;
            }

            // When a team id is already assigned, the apply button is shown but disabled.
            bool hasAfterPeriodeTeam = (LeagueController.GetLeagueTeamId() != -1);
            if (hasAfterPeriodeTeam)
            {
                applyForTeamButton.gameObject.SetActive(true);
                applyForTeamButton.interactable = false;
                return;
            }

            bool isFull = (leagueTeam.MemberCount >= Balancing.Instance.MaxLeagueTeamSize);
            applyForTeamButton.gameObject.SetActive(true);
            applyForTeamButton.interactable = !isFull;
        }
    }
}
