/*
 * Fills one entry of the single-player league list from a LeagueTeam and decides whether it shows
 * a full banner, an apply button, a join button or a verification marker. InitTeamEntry stores the
 * team and must run before the button handlers or GetTeamEntryId, which all read its TeamId. Image
 * and text references are null-checked, but the state objects and buttons are used without checks.
 * Applying opens the verification feedback screen, starts the join period on LeagueController and,
 * when OneSignal is ready, sends a tag naming the team.
 */
namespace JalraRia.UI
{
    using I2.Loc;
    using Telledor;
    using SwarmLogic;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Handles a league team entry in the single player league list.
    /// </summary>
    public class UISinglePlayerLeagueEntry : MonoBehaviour
    {
        [SerializeField]
        private Image leagueFrame;

        [SerializeField]
        private Image leagueImage;

        [SerializeField]
        private Image leagueRewardImage;

        [SerializeField]
        private Image teamProgressImage;

        [SerializeField]
        private Image leagueNameImage;

        [SerializeField]
        private Text teamNameText;

        [SerializeField]
        private Text teamMemberCountText;

        [SerializeField]
        private Text teamFullMemberCountText;

        [SerializeField]
        private Text leagueWinnerConditionText;

        [SerializeField]
        private Text leagueGoalText;

        [SerializeField]
        private Text leagueRequiredLevelText;

        [SerializeField]
        private Button applyForTeamButton;

        [SerializeField]
        private GameObject inVerificationObject;

        [SerializeField]
        private GameObject LeagueLockedObject;

        [SerializeField]
        private GameObject LeagueConditionObject;

        [SerializeField]
        private Button joinTeamButton;

        [SerializeField]
        private GameObject goProgressBar;

        [SerializeField]
        private GameObject goLeagueFull;

        [SerializeField]
        private GameObject goLeagueGoal;

        /// <summary>
        /// Null until InitTeamEntry runs.
        /// </summary>
        private LeagueTeam leagueTeam;


        /// <summary>
        /// This event handler is fired when the apply for team button is
        /// clicked.
        /// </summary>
        public void ActionOnApplyForTeam()
        {
            // The feedback screen opens before the join period starts for the stored team.
            UIFeedbackController.Instance.OpenFeedbackScreen(
                FeedbackScreen.LeagueApplicationVerification);
            LeagueController.StartJoinTeamPeriode(this.leagueTeam.TeamId);

            // The tag is skipped when the controller is missing or not initialised. For team 3 its
            // value is "Team3".
            if (OneSignalController.Instance != null &&
                OneSignalController.Instance.IsOneSignalInit)
            {
                OneSignal.SendTag(
                    "ApplyForSinglePlayerLeague",
                    "Team" + this.leagueTeam.TeamId);
            }
        }


        /// <summary>
        /// This event handler is fired when the join team button is clicked.
        /// </summary>
        public void ActionOnJoinTeam()
        {
            UIFeedbackController.Instance.OpenFeedbackScreen(
                FeedbackScreen.LeagueJoinTeam);
        }


        /// <summary>
        /// Returns the ID of the team stored by InitTeamEntry.
        /// </summary>
        public int GetTeamEntryId()
        {
            return this.leagueTeam.TeamId;
        }

        /// <summary>
        /// This method is used to populate the team entry in the ladder, or
        /// init useful text.
        /// </summary>
        public void InitTeamEntry(LeagueTeam team)
        {
            this.leagueTeam = team;

            if (this.leagueFrame != null)
            {
                // The team name also serves as the key into SpritePool for both the frame sprite
                // and the name colour.
                this.leagueFrame.sprite =
                    SpritePool.Instance.GetSinglePlayerLeagueSprite(team.TeamName);
            }

            if (this.leagueNameImage != null)
            {
                this.leagueNameImage.color =
                    SpritePool.Instance.GetSinglePlayerLeagueColor32(
                        team.TeamName);
            }

            if ((this.leagueImage != null) &&
                !string.IsNullOrEmpty(this.leagueTeam.TeamImageUrl))
            {
                // Images load asynchronously in coroutines on this object, and a null or empty URL
                // skips the load.
                StartCoroutine(Helpers.LoadImage(
                    this.leagueImage,
                    this.leagueTeam.TeamImageUrl));
            }

            if ((this.leagueRewardImage != null) &&
                !string.IsNullOrEmpty(this.leagueTeam.RewardIconUrl))
            {
                StartCoroutine(
                    Helpers.LoadImage(
                        this.leagueRewardImage,
                        this.leagueTeam.RewardIconUrl));
            }

            if (this.teamNameText != null)
            {
                this.teamNameText.text = this.leagueTeam.TeamName;
            }

            if (this.teamMemberCountText != null)
            {
                // Shows members against the configured maximum, so 3 members with a maximum of 5
                // reads "3/5".
                this.teamMemberCountText.text =
                    this.leagueTeam.MemberCount +
                    "/" +
                    Balancing.Instance.MaxLeagueTeamSize;
            }

            if (this.leagueWinnerConditionText != null)
            {
                // The localisation key is "League.Condition." followed by LeagueType. The
                // description uses the same key with ".Desc" appended.
                this.leagueWinnerConditionText.text =
                    ScriptLocalization.Get(
                        "League.Condition." + team.LeagueType + ".Desc");
            }

            if (this.leagueGoalText != null)
            {
                this.leagueGoalText.text =
                    ScriptLocalization.Get(
                        "League.Condition." + team.LeagueType);
            }

            if (this.leagueRequiredLevelText != null)
            {
                string reqLevelText = ScriptLocalization.Get(
                    "League.Locked.Desc");
                // Replaces the "[level]" placeholder in the localised text with the team's
                // required level.
                reqLevelText = reqLevelText.Replace(
                    "[level]",
                    team.RequiredLevel.ToString());
                this.leagueRequiredLevelText.text = reqLevelText;
            }

            // Unlocked when prestige is above 1 or the player level is strictly above
            // RequiredLevel. With RequiredLevel 10, a player at prestige 1 needs level 11, and
            // level 10 stays locked.
            bool isUnlocked = (Level.PrestigeLevel > 1 ||
                              Level.PlayerLevel > this.leagueTeam.RequiredLevel);

            this.LeagueLockedObject.SetActive(!isUnlocked);
            this.LeagueConditionObject.SetActive(isUnlocked);
            this.applyForTeamButton.interactable = isUnlocked;

            // Every state element is reset before the branches below, so a reused entry keeps
            // nothing from an earlier team.
            this.inVerificationObject.SetActive(false);
            this.applyForTeamButton.gameObject.SetActive(false);
            this.joinTeamButton.gameObject.SetActive(false);
            this.goLeagueFull.SetActive(false);
            this.goLeagueGoal.SetActive(true);

            // A full team shows max/max, hides the team image and progress bar, and returns early,
            // so no button is shown at all.
            if (this.leagueTeam.MemberCount >= Balancing.Instance.MaxLeagueTeamSize)
            {
                this.goLeagueFull.SetActive(true);
                this.goLeagueGoal.SetActive(false);
                this.teamFullMemberCountText.text =
                    Balancing.Instance.MaxLeagueTeamSize + "/" + Balancing.Instance.MaxLeagueTeamSize;

                if (this.leagueImage != null)
                {
                    this.leagueImage.enabled = false;
                }

                this.goProgressBar.SetActive(false);
                return;
            }

            this.goProgressBar.SetActive(true);
            if (this.leagueImage != null)
            {
                this.leagueImage.enabled = true;
            }

            // The float cast avoids integer division, so 3 of 5 members fills 0.6 of the bar.
            this.teamProgressImage.fillAmount =
                (float)this.leagueTeam.MemberCount / Balancing.Instance.MaxLeagueTeamSize;

            // When the player can join, the team they requested gets the join button. Every other
            // team gets the apply button, whose interactable state was already set from
            // isUnlocked.
            if (LeagueController.CanPlayerJoinTeam())
            {
                if (team.TeamId == LeagueController.LeagueJoinRequestedTeamId)
                {
                    this.joinTeamButton.gameObject.SetActive(true);
                }
                else
                {
                    this.applyForTeamButton.gameObject.SetActive(true);
                }
            }
            else
            {
                // While a join request is pending, the requested team shows the verification
                // marker and all other teams show a disabled apply button.
                bool hasLeagueJoinProcessStarted = LeagueController.LeagueJoinProcessStarted;
                if (hasLeagueJoinProcessStarted)
                {
                    if (team.TeamId == LeagueController.LeagueJoinRequestedTeamId)
                    {
                        this.inVerificationObject.SetActive(true);
                    }
                    else
                    {
                        this.applyForTeamButton.gameObject.SetActive(true);
                        this.applyForTeamButton.interactable = false;
                    }
                }
                else
                {
                    // A team ID of -1 means the player belongs to no team.
                    bool isPlayerInTeam = LeagueController.GetLeagueTeamId() != -1;
                    if (isPlayerInTeam)
                    {
                        this.applyForTeamButton.gameObject.SetActive(true);
                        this.applyForTeamButton.interactable = false;
                    }
                    else
                    {
                        // This point is reached only for teams below the maximum, since full teams
                        // returned earlier, so the button follows isUnlocked.
                        bool isTeamFull = this.leagueTeam.MemberCount >= Balancing.Instance.MaxLeagueTeamSize;
                        this.applyForTeamButton.gameObject.SetActive(true);
                        this.applyForTeamButton.interactable = isTeamFull ? false : isUnlocked;
                    }
                }
            }
        }
    }
}
