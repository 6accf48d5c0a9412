/*
 * Fills a reward panel from a LeagueTeam: the reward icon loads asynchronously from its URL, and
 * the frame sprite and name colour are picked from SpritePool by team name. The title and
 * description come from localisation keys built from LeagueType. Optional references are
 * null-checked except rewardImage.
 */
namespace JalraRia.UI
{
    using I2.Loc;
    using Telledor;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Shows the reward, name and condition of a single player league.
    /// </summary>
    public class UISinglePlayerLeagueReward : MonoBehaviour
    {
        [SerializeField]
        private Image rewardImage;

        [SerializeField]
        private Text leagueTitleText;

        [SerializeField]
        private Text leagueDescText;

        [SerializeField]
        private Text leagueNameText;

        [SerializeField]
        private Image leagueNameImage;

        [SerializeField]
        private Image leagueFrameImage;
        
        public void Init(LeagueTeam league)
        {
            // Without a URL no load starts and rewardImage keeps whatever sprite it had before.
            if (!string.IsNullOrEmpty(league.RewardIconUrl))
            {
                StartCoroutine(Helpers.LoadImage(this.rewardImage, league.RewardIconUrl));
            }

            if (this.leagueFrameImage != null)
            {
                this.leagueFrameImage.sprite =
                    SpritePool.Instance.GetSinglePlayerLeagueSprite(
                        league.TeamName);
            }

            if (this.leagueNameImage != null)
            {
                this.leagueNameImage.color =
                    SpritePool.Instance.GetSinglePlayerLeagueColor32(
                        league.TeamName);
            }

            if (this.leagueNameText != null)
            {
                this.leagueNameText.text = league.TeamName;
            }

            if (this.leagueTitleText != null)
            {
                // The title uses the LeagueType key and the description uses the same key with
                // ".Desc" appended, the same keys as in the league list entry.
                this.leagueTitleText.text =
                    ScriptLocalization.Get("League.Condition." + league.LeagueType);
            }

            if (this.leagueDescText != null)
            {
                this.leagueDescText.text =
                    ScriptLocalization.Get(
                        "League.Condition." + league.LeagueType + ".Desc");
            }
        }
    }
}
