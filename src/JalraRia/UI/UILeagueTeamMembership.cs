/*
 * Shows the league team name of a given Photon player, read from that player's "Team" custom
 * property, only while the league is in its playing state. The panel is hidden when the league
 * isn't playing, the property is missing or null, or no team matches the id.
 */
namespace JalraRia.UI
{
    using SwarmLogic;
    using TMPro;
    using UnityEngine;

    public class UILeagueTeamMembership : MonoBehaviour
    {
        [SerializeField] private GameObject leagueObject;
        [SerializeField] private TextMeshProUGUI teamNameText;

        public void Init(PhotonPlayer killedByPhotonPlayer)
        {
            if (!LeagueController.IsLeagueInPlayingState())
            {
                this.leagueObject.SetActive(false);
                return;
            }

            this.leagueObject.SetActive(true);
            int teamId = -1;
            object tempTeam;
            // A missing key leaves tempTeam null, so teamId stays -1; a value that is present is
            // unboxed as an int.
            killedByPhotonPlayer.CustomProperties.TryGetValue("Team", out tempTeam);
            if (tempTeam != null)
            {
                teamId = (int)tempTeam;
            }

            if (teamId == -1)
            {
                this.leagueObject.SetActive(false);
                return;
            }

            LeagueTeam team = Balancing.Instance.GetLeagueTeamById(teamId);
            if (team == null)
            {
                this.leagueObject.SetActive(false);
                return;
            }

            this.teamNameText.text = "Team " + team.TeamName;
        }
    }
}
