/*
 * Fills one row of a team ranking and animates it: after a one-second delay, the score text counts
 * up from 0 to the team score and the progress bar fills to its target, both over two seconds. The
 * rank-1 row gets the leader sprites and its own badge placement. isShort drops the localized
 * points suffix and leaves the rank badge position as it is.
 */
namespace JalraRia.UI
{
    using DG.Tweening;
    using UnityEngine;
    using UnityEngine.UI;

    public class UILeagueTeamScoreEntry : MonoBehaviour
    {
        [SerializeField] private Image teamImage;
        [SerializeField] private Image teamRankImage;
        [SerializeField] private Image teamProgressImage;
        [SerializeField] private Image playerteamImage;
        [SerializeField] private Text teamNameText;
        [SerializeField] private Text teamScoreText;
        [SerializeField] private Text teamRankText;
        [SerializeField] private Sprite teamProgressLeaderSprite;
        [SerializeField] private Sprite teamProgressSprite;
        [SerializeField] private Sprite teamRankLeaderSprite;
        [SerializeField] private Sprite teamRankSprite;

        private string locaPoints = string.Empty;
        private LeagueTeam leagueTeam;
        /// <summary>
        /// DoScoreTween reads this on every tween step to choose the suffix, so it is set before
        /// the tween starts.
        /// </summary>
        private bool isShort;

        public void InitTeamScoreEntry(LeagueTeam team, int rank, int minScore, int maxScore, bool isShort = false)
        {
            this.isShort = isShort;
            this.leagueTeam = team;

            this.teamNameText.text = this.leagueTeam.TeamName;
            locaPoints = I2.Loc.ScriptLocalization.Get("Score");
            this.teamRankText.text = rank + ".";
            teamScoreText.text = 0 + (isShort ? string.Empty : " " + locaPoints);
            this.teamProgressImage.fillAmount = 0;
            if (this.playerteamImage != null)
            {
                // The marker shows only on the row of the player's own team.
                this.playerteamImage.gameObject.SetActive(this.leagueTeam.TeamId == LeagueController.GetLeagueTeamId());
            }

            DOTween.To(new DG.Tweening.Core.DOSetter<float>(this.DoScoreTween), 0, team.TeamScore, 2f).SetDelay(1f);

            // A zero score leaves the bar empty; any other score is passed with the min and max
            // scores and the bounds 0.2 and 1 to Helpers.FXLinear.
            float targetFillAmount = 0f;
            if (this.leagueTeam.TeamScore != 0)
            {
                targetFillAmount = Helpers.FXLinear(team.TeamScore, minScore, maxScore, 0.2f, 1f, true);
            }
            this.teamProgressImage.DOFillAmount(targetFillAmount, 2f).SetDelay(1f);

            if (rank == 1)
            {
                this.teamProgressImage.sprite = this.teamProgressLeaderSprite;
                this.teamRankImage.sprite = this.teamRankLeaderSprite;
                if (!isShort)
                {
                    this.teamRankImage.transform.localScale = Vector3.one;
                    this.teamRankImage.rectTransform.localPosition = new Vector3(128, 0, 0);
                }
            }
            else
            {
                this.teamProgressImage.sprite = this.teamProgressSprite;
                this.teamRankImage.sprite = this.teamRankSprite;
                // Badges below rank 1 are scaled to 80% and, in full rows, sit 5 units higher than
                // the leader's.
                this.teamRankImage.transform.localScale = Vector3.one * 0.8f;
                if (!isShort)
                {
                    this.teamRankImage.rectTransform.localPosition = new Vector3(128, 5, 0);
                }
            }

            if (this.teamImage != null && !string.IsNullOrEmpty(this.leagueTeam.TeamImageUrl))
            {
                StartCoroutine(Helpers.LoadImage(this.teamImage, this.leagueTeam.TeamImageUrl));
            }
        }

        /// <summary>
        /// Tween setter: truncates the value to an int and formats it with group separators in the
        /// game's culture, e.g. 12345.6 becomes 12,345 in an English culture.
        /// </summary>
        private void DoScoreTween(float score)
        {
            teamScoreText.text = ((int)score).ToString("n0", GameController.CultureInfo) + (isShort ? string.Empty : " " + locaPoints);
        }
    }
}
