/*
 * Adjusts bot difficulty during a match on the master client. When the match countdown ends a
 * repeating tick starts; each tick compares the best human and best bot scores from the latest
 * leaderboard and strengthens or weakens every AI swarm group once a lead reaches its threshold.
 * Ticking stops when a round ends and follows master-client changes.
 */
using System.Collections.Generic;
using JalraRia;
using JalraRia.SwarmLogic;
using UnityEngine;
using JalraRia.UI;

public class AiDirector : Photon.MonoBehaviour {

    bool isTicking = false;

    /// <summary>
    /// Latest leaderboard from the change event, read by every tick; empty until the first event
    /// arrives.
    /// </summary>
    Dictionary<PhotonPlayer, PlayerScore> currentLeaderboard = new Dictionary<PhotonPlayer, PlayerScore>();

    public void OnEnable()
    {
        // These are static events, so OnDisable removes the same handlers to stop callbacks
        // reaching a disabled director.
        LogoAnimationCanvas.OnMatchCountdownEnded += HandleOnMatchCountdownEnded;
        LeaderboardController.OnRoundFinished += HandleOnRoundFinished;
        LeaderboardController.OnLeaderboardChanged += HandleOnLeaderboardChanged;
    }

    public void OnDisable()
    {
        LogoAnimationCanvas.OnMatchCountdownEnded -= HandleOnMatchCountdownEnded;
        LeaderboardController.OnRoundFinished -= HandleOnRoundFinished;
        LeaderboardController.OnLeaderboardChanged -= HandleOnLeaderboardChanged;
    }

    /// <summary>
    /// Only the master client starts ticking, and a repeated countdown end does not schedule a
    /// second tick.
    /// </summary>
    private void HandleOnMatchCountdownEnded(bool afterRespawn)
    {
        if (!PhotonNetwork.isMasterClient)
            return;

        if (isTicking)
            return;

        StartTicking();
    }

    private void HandleOnRoundFinished(PhotonPlayer playerWhoWon)
    {
        StopTicking();
    }

    private void HandleOnLeaderboardChanged(Dictionary<PhotonPlayer, PlayerScore> leaderboard)
    {
        currentLeaderboard = leaderboard;
    }

    private void StartTicking()
    {
        if (isTicking)
            return;

        // First tick after AiDirectorFirstTickDelay seconds, then every AiDirectorTickInSeconds;
        // the method is looked up by its name string.
        InvokeRepeating("TickAiDirector", Balancing.Instance.AiDirectorFirstTickDelay, Balancing.Instance.AiDirectorTickInSeconds);
        isTicking = true;
        DebugController.Log(" ### AiDirector: Start Ticking ### ");
    }

    private void StopTicking()
    {
        DebugController.Log(" ### AiDirector: Stop Ticking ### ");
        // Runs on every client when a round ends; with nothing scheduled the cancel does nothing.
        CancelInvoke("TickAiDirector");
        isTicking = false;
    }

    /// <summary>
    /// Photon callback: the new master starts ticking and every other client stops.
    /// </summary>
    private void OnMasterClientSwitched(PhotonPlayer newMasterClient)
    {
        if (newMasterClient.ID == PhotonNetwork.player.ID)
        {
            StartTicking();
        }
        else
        {
            StopTicking();
        }
    }

    /// <summary>
    /// Skips the tick without balancing data, with dynamic difficulty off, during the tutorial or
    /// with no bot on the leaderboard.
    /// </summary>
    private void TickAiDirector()
    {
        if (Balancing.Instance == null)
            return;

        if (Balancing.Instance.UseDynamicAiDifficulty == false)
            return;

        if (JalraRia.Tutorial.TutorialController.Instance != null
            && JalraRia.Tutorial.TutorialController.Instance.IsInTutorial == true)
            return;

        if (GetNumberOfBotsInGame() <= 0)
            return;

        uint bestUserScore = GetBestPlayerScore(false);
        uint bestBotScore = GetBestPlayerScore(true);

        // Comparing first keeps the unsigned subtraction from wrapping. Example: best human 120,
        // best bot 80 gives a lead of 40; with a buff threshold of 30 the bots are buffed, with 50
        // nothing changes.
        if (bestUserScore >= bestBotScore)
        {
            //users are equal or leading, see how much and if we should buff bots

            float leadingPoints = (bestUserScore - bestBotScore);
            if (leadingPoints >= Balancing.Instance.BestPlayerScoreLeadToBuffAi)
            {
                DebugController.Log(" ### AiDirector: Tick | Human leading with " + leadingPoints + "/" + Balancing.Instance.BestPlayerScoreLeadToBuffAi + " pts, increasing AiStrength now! ###");
                AdjustAiDifficulty(true);
            }
            else
            {
                DebugController.Log(" ### AiDirector: Tick | Human leading with " + leadingPoints + "/" + Balancing.Instance.BestPlayerScoreLeadToBuffAi + " pts, no AiStrength changed! ###");
            }
        }
        else
        {
            //bots are leading, see how much and if we should nerf bots

            float deficitPoints = (bestBotScore - bestUserScore);
            if (deficitPoints >= Balancing.Instance.BestPlayerScoreDeficitToNerfAi)
            {
                DebugController.Log(" ### AiDirector: Tick | Bot leading with " + deficitPoints + "/" + Balancing.Instance.BestPlayerScoreDeficitToNerfAi + " pts, lowering AiStrength now! ###");
                AdjustAiDifficulty(false);
            }
            else
            {
                DebugController.Log(" ### AiDirector: Tick | Bot leading with " + deficitPoints + "/" + Balancing.Instance.BestPlayerScoreDeficitToNerfAi + " pts, no AiStrength changed! ###");
            }
        }
    }

    private int GetNumberOfBotsInGame()
    {
        if (currentLeaderboard == null)
        {
            DebugController.Log(" ### AiDirector: Tick | Unable to get Number of Bots, Leaderboard is null!");
            return 0;
        }

        int botQuantity = 0;
        foreach (var score in currentLeaderboard.Values)
        {
            if (score.IsBot)
                botQuantity++;
        }

        return botQuantity;
    }

    /// <summary>
    /// Highest score among bots or among humans as chosen by isBot; with no matching entry, or none
    /// above zero, it returns 0.
    /// </summary>
    private uint GetBestPlayerScore(bool isBot)
    {
        if (currentLeaderboard == null)
            return 0;

        uint bestPlayerScore = 0;
        foreach (var score in currentLeaderboard.Values)
        {
            if (score.IsBot == isBot && score.Score > bestPlayerScore)
            {
                bestPlayerScore = (uint)score.Score;
            }
        }

        return bestPlayerScore;
    }

    /// <summary>
    /// Null groups and player-controlled groups are skipped; each AI group's vision steps its own
    /// difficulty up or down.
    /// </summary>
    private void AdjustAiDifficulty(bool increase)
    {
        foreach (var group in SwarmsController.Instance.GetAllSwarmGroups())
        {
            if (group == null)
                continue;

            // we only adjust the AI difficulty of Ai-groups
            if (group.IsPlayerGroup())
                continue;

            group.AiVision.BalanceAiDifficulty(increase);
        }
    }
}
