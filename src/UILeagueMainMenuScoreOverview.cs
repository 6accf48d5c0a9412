/*
 * Shows league teams ranked by score. When enabled it subscribes to team updates, clears the list
 * and asks the server for fresh teams. The list is built only when the OnLeagueTeamsUpdated event
 * arrives, so it stays empty until then. Every entry also receives the lowest and highest team
 * score.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using JalraRia;
using JalraRia.SwarmLogic;
using System.Collections.Generic;
using JalraRia.UI;

public class UILeagueMainMenuScoreOverview : MonoBehaviour
{
    [SerializeField]
    private GameObject scoreEntryPrefab;
    [SerializeField]
    private Transform scoreEntryOverview;

    void OnEnable()
    {
        LeagueController.OnLeagueTeamsUpdated += InitTeamScores;

        Helpers.ClearSlot(scoreEntryOverview.gameObject);
        // We should get the freshest teams - other teams are changing constantly
        ServerCommunicationController.Instance.GetLeagueTeams();
    }

    void OnDisable()
    {
        LeagueController.OnLeagueTeamsUpdated -= InitTeamScores;
    }

    void InitTeamScores()
    {
        Helpers.ClearSlot(scoreEntryOverview.gameObject);

        List<LeagueTeam> teams = Balancing.Instance.LeagueTeams;

        // OrderByDescending is stable, so tied teams keep their order from LeagueTeams. Ranks are
        // still counted one by one, so scores 50, 50 and 30 get ranks 1, 2 and 3.
        List<LeagueTeam> orderedTeams = teams.OrderByDescending(o => o.TeamScore).ToList();


        // Max and Min throw InvalidOperationException when the team list is empty.
        int maxScore = teams.Max(o => o.TeamScore);
        int minScore = teams.Min(o => o.TeamScore);

        int rank = 1;

        foreach (LeagueTeam team in orderedTeams)
        {
            CreateLeagueTeamScoreEntry(team,rank, minScore, maxScore);

            rank++;
        }
    }

    void CreateLeagueTeamScoreEntry(LeagueTeam team, int rank, int minScore, int maxScore)
    {
        GameObject newEntry = UnityEngine.Object.Instantiate(scoreEntryPrefab);
        newEntry.transform.SetParent(scoreEntryOverview);
        newEntry.transform.localScale = UnityEngine.Vector3.one;
        newEntry.transform.localPosition = Vector3.zero;

        UILeagueTeamScoreEntry entryGo = newEntry.GetComponent<UILeagueTeamScoreEntry>();
        // The final true is passed unchanged to every score entry created here.
        entryGo.InitTeamScoreEntry(team,rank, minScore, maxScore, true);
    }
}
