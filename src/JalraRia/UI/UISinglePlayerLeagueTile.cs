/*
 * Shows the player's current single-player league team and their own score. Enabling checks the
 * league phase: during Playing it fills the tile only if the player is in a team, and in Ended it
 * always does. Both paths subscribe to top-player updates, request the top players from the server
 * and fill the team visuals looked up from Balancing by the player's team ID. Each update
 * refreshes the own-player entry with the player's current score, and disabling removes the
 * subscription.
 */
namespace JalraRia.UI
{
    using I2.Loc;
    using Telledor;
    using SwarmLogic;
    using UnityEngine;
    using UnityEngine.Profiling;
    using UnityEngine.UI;

    /// <summary>
    /// Shows the player's current single player league and own score.
    /// </summary>
    public class UISinglePlayerLeagueTile : MonoBehaviour
    {
        [SerializeField]
        private Image singlePlayerRewardImage;

        [SerializeField]
        private Image singlePlayerLeagueNameImage;

        [SerializeField]
        private Image singlePlayerLeagueFrameImage;

        [SerializeField]
        private Text singlePlayerLeagueNameText;

        [SerializeField]
        private Text singlePlayerLeagueConditionText;

        [SerializeField]
        private Text singlePlayerLeagueConditionDescText;

        [SerializeField]
        private UILeaguePlayerEntry uiLeaguePlayerEntry;
        
        /// <summary>
        /// Any phase other than Playing or Ended leaves the tile as it was.
        /// </summary>
        private void OnEnable()
        {
            switch (LeagueController.GetCurrentLeagueState())
            {
                case Phase.Playing:
                    {
                        // Returning here skips the subscription, so no score refresh follows.
                        if (!LeagueController.IsPlayerInLeagueTeam())
                        {
                            return;
                        }

                        SetLeaguePlaying();
                        break;
                    }

                case Phase.Ended:
                {
                    
                    // The Ended phase has no team check and runs the same path as Playing.
                    SetLeaguePhaseEnded();
                    break;
                }
            }
        }


        private void OnDisable()
        {
            // Matches the subscription in SetLeaguePlaying. Removing a handler that was never
            // added has no effect on a C# event.
            LeagueController.OnLeagueTopPlayersUpdated -= HandleOnLeaguePlayersUpdated;
        }


        #region Private

        private void SetLeaguePhaseEnded()
        {
            this.SetLeaguePlaying();
        }

        private void SetRewardImage()
        {
            if (this.singlePlayerRewardImage == null)
            {
                return;
            }

            // A missing team still returns before the texts, leaving them as they were, and the
            // reward icon loads only when the team has an icon URL.
            int teamId = LeagueController.GetLeagueTeamId();
            LeagueTeam team =
                Balancing.Instance.GetLeagueTeamById(
                    teamId);
            if (team != null && !string.IsNullOrEmpty(team.RewardIconUrl))
            {
                StartCoroutine(
                    Helpers.LoadImage(
                        this.singlePlayerRewardImage,
                        team.RewardIconUrl));
            }

            if (team == null)
            {
                return;
            }

            if (this.singlePlayerLeagueNameText != null)
            {
                this.singlePlayerLeagueNameText.text =
                    team.TeamName;
            }

            if (this.singlePlayerLeagueNameImage != null)
            {
                this.singlePlayerLeagueNameImage.color =
                    SpritePool.Instance.GetSinglePlayerLeagueColor32(
                        team.TeamName);
            }

            if (this.singlePlayerLeagueFrameImage != null)
            {
                this.singlePlayerLeagueFrameImage.sprite =
                    SpritePool.Instance.GetSinglePlayerLeagueSprite(
                        team.TeamName);
            }

            if (this.singlePlayerLeagueConditionText != null)
            {
                this.singlePlayerLeagueConditionText.text =
                    ScriptLocalization.Get(
                        "League.Condition." + team.LeagueType);
            }

            if (this.singlePlayerLeagueConditionDescText != null)
            {
                this.singlePlayerLeagueConditionDescText.text =
                    ScriptLocalization.Get(
                        "League.Condition." + team.LeagueType + ".Desc");
            }
        }

        private void SetLeaguePlaying()
        {
            // Subscribing before the request puts the handler in place even if the update is
            // raised during the call.
            LeagueController.OnLeagueTopPlayersUpdated += HandleOnLeaguePlayersUpdated;
            ServerCommunicationController.Instance.GetLeagueTeamTopPlayer();
            
            SetRewardImage();
        }

        #endregion

        private void HandleOnLeaguePlayersUpdated()
        {
            // Reads the player's own league entry from LeagueController and passes it to the score
            // display, and does nothing if no entry is assigned.
            if(uiLeaguePlayerEntry != null)
            {
                var player = LeagueController.GetOwnLeaguePlayer();
                uiLeaguePlayerEntry.InitPlayerScore(player);
            }
        }
    }
}
