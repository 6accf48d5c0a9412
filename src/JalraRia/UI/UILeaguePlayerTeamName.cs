/*
 * Each time it is enabled, sets a heading to the localized top players text for the current mode,
 * with "[Team]" replaced by the name of the player's league team.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using JalraRia;

namespace JalraRia.UI
{
    public class UILeaguePlayerTeamName : MonoBehaviour
    {
        [SerializeField]
        private Text playerTeamNameText;

        void OnEnable()
        {
            // we need to determine the phase
            string textValue = string.Empty;

            if (Balancing.Instance.IsSinglePlayerLeagueActive)
            {
                textValue = ScriptLocalization.Get("SinglePlayerLeague.Progression.TopPlayers");
            }
            else
            {
                textValue = ScriptLocalization.Get("League.Progression.TopPlayers");
            }

            int teamId = LeagueController.GetLeagueTeamId();

            LeagueTeam team = Balancing.Instance.GetLeagueTeamById(teamId);

            string teamName = string.Empty;
            // An id with no matching team gives an empty name instead of failing.
            if (team != null)
            {
                teamName = team.TeamName;
            }


            // If the localized text is empty, the team name alone is shown.
            if (string.IsNullOrEmpty(textValue)) {
                textValue = teamName;
            } else {
                textValue= textValue.Replace("[Team]", teamName);
            }




            playerTeamNameText.text = textValue;
        }
    }
}
