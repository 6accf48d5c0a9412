/*
 * Fills one row of a league player list from a LeaguePlayer, skipping any text or prestige field
 * that is not assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using JalraRia.SwarmLogic;
using JalraRia.UI;
using I2.Loc;

namespace JalraRia.UI
{
    public class UILeaguePlayerEntry : MonoBehaviour
    {
		[SerializeField]
		private Text playerNameText;

		[SerializeField]
		private Text playerRankText;

		[SerializeField]
		private Text playerScoreText;

		[SerializeField]
		private UIPrestigeLevel uiPrestigeLevel;

        private LeaguePlayer leaguePlayer;

        public void InitPlayerScore(LeaguePlayer player)
        {
            leaguePlayer = player;
            
            // update the name field
            if (playerNameText != null)
            {
                playerNameText.text = leaguePlayer.PlayerName;
            }

            // update the rank field
            if (playerRankText != null)
            {
                // The rank gets a trailing period, so rank 3 shows as "3.".
                playerRankText.text = leaguePlayer.Rank + ".";
            }

            // update the score field
            if (playerScoreText != null)
            {
                // "n0" adds group separators and no decimals in GameController.CultureInfo. For
                // example, 12345 shows as "12,345" in an English culture, followed by a space and
                // the localized "Score".
                playerScoreText.text = leaguePlayer.Score.ToString( "n0", GameController.CultureInfo) + " " + ScriptLocalization.Get("Score");
            }

            // update the PrestigeLevel
            if (uiPrestigeLevel != null)
            {
                // The final false and the player's Facebook id are passed on as given; how the
                // avatar and level are drawn is decided by UIPrestigeLevel.
                uiPrestigeLevel.SetPrestigeLevel(leaguePlayer.PrestigeLevel, leaguePlayer.Level, false);
                uiPrestigeLevel.SetOtherPlayerFacebookAvatar(leaguePlayer.FacebookId);
            }
        }
    }
}
