/*
 * When league objects may be shown, finds the player's league team, ranks it by descending team
 * score and fills the score entry. It then counts the player's game points down to zero over two
 * seconds after a one-second delay, then starts the level-up one second later.
 */
using DG.Tweening;
using System.Linq;
using JalraRia.SwarmLogic;
using UnityEngine;
using UnityEngine.UI;

namespace JalraRia.UI
{
    public class UIMatchResultLeaguePoints : MonoBehaviour
    {
        [SerializeField]
        private UIMatchResultRewards uiMatchResultRewards;
        [SerializeField]
        private UILeagueTeamScoreEntry uiLeagueTeamScoreEntry;
        [SerializeField]
        private Text achievedScoreText;

        private void OnEnable()
        {
            if (!LeagueController.CanShowLeagueObjects())
                return;
            Init();
        }

        private void Init()
        {
            int teamId = LeagueController.GetLeagueTeamId();
            LeagueTeam ownTeam = Balancing.Instance.GetLeagueTeamById(teamId);
            System.Collections.Generic.List<LeagueTeam> leagueTeams = Balancing.Instance.LeagueTeams;
            var orderedTeams = leagueTeams.OrderByDescending(o => o.TeamScore).ToList();

            // Rank is 1-based: one plus the number of teams ahead in score order;
            // OrderByDescending is stable, so tied teams keep their list order.
            int teamRankIndex = 1;
            foreach (LeagueTeam team in orderedTeams)
            {
                if (ownTeam.TeamId == team.TeamId)
                    break;
                teamRankIndex++;
            }

            int currentPoints = 0;
            int targetPoints = ownTeam.TeamScore;
            uiLeagueTeamScoreEntry.InitTeamScoreEntry(ownTeam, teamRankIndex, currentPoints, targetPoints, true);

            uint points = GameController.Instance.GamePoints;
            achievedScoreText.text = points.ToString();
            DOTween.To((score) => { DoPlayerScoreTween(score); }, points, 0.0f, 2f).SetDelay(1f).OnComplete(OnCompletePlayerScoreTween);
        }

        private void DoPlayerScoreTween(float score)
        {
            achievedScoreText.text = ((int)score).ToString("n0", GameController.CultureInfo);
        }

        private void OnCompletePlayerScoreTween()
        {
            // Invoke looks the method up by its name string, so renaming InvokedStartLevelUp
            // silently stops the level-up.
            Invoke("InvokedStartLevelUp", 1f);
        }

        private void InvokedStartLevelUp()
        {
            uiMatchResultRewards.StartLevelUp();
        }
    }
}
