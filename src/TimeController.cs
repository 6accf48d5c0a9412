/*
 * Keeps the game's clocks. At startup it fetches UTC time from a web time service and then
 * advances it a second per tick, falling back to the device clock if the fetch or parse fails.
 * Either way it raises a once-a-second tick. During a match it derives the remaining round time
 * from the Photon server timestamp in the room properties and reports time-up to the leaderboard.
 * It also tracks match playtime and human versus bot playtime, which the master client turns into
 * analytics when a round finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class TimeController : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake; GetServerOrLocalUtcTime tolerates it being null.
    /// </summary>
    public static TimeController Instance;
    /// <summary>
    /// Meaningful only while ServerTimeIsAvailable is true, when UpdateUTCTime advances it one
    /// second per tick. After a failed fetch it holds the local UTC time taken when the request
    /// started.
    /// </summary>
    public DateTime CurrentServerUTCTime;
    /// <summary>
    /// Seconds left in the current round, recomputed from the server timestamp every second by
    /// SetBattleTime; 0 once the round time is used up.
    /// </summary>
    public uint LeftTimeInSeconds = 0;

    private bool serverTimeIsAvailable;
    private bool isBattleTimeRunning;
    /// <summary>
    /// Photon server timestamp in milliseconds, read from the room's OpenRoomServerTimestamp
    /// property; GetRemainingTime measures elapsed time from it.
    /// </summary>
    private int roomOpenSince;


    public delegate void ServerTimeAvailableAction(bool isAvailable, DateTime currentServerPSTTime);
    /// <summary>
    /// Raised once by SetUniversalTime with the fetch outcome and the time it stored.
    /// </summary>
    public static event ServerTimeAvailableAction OnServerTimeAvailable;

    public delegate void TimeIsRunningAction(bool isRunning);
    /// <summary>
    /// Raised with true when SetBattleTime starts and with false when the round time runs out.
    /// </summary>
    public static event TimeIsRunningAction OnTimeIsRunning;

    /// <summary>
    /// Raised once a second by the clock that UpdateUTCTime runs from Awake on, whether or not the
    /// server time is known; countdowns (offers, hero timers, leagues) refresh on it.
    /// </summary>
    public delegate void TickAction();
    public static event TickAction OnTickAction;

    /// <summary>
    /// The span that an expired countdown reports instead of a negative one.
    /// </summary>
    public static readonly TimeSpan NullTimeSpan = TimeSpan.Zero;

    /// <summary>
    /// True from the end of a match countdown until the round ends, time runs out, or the screen
    /// switches to Empty or Lobby. It gates Playtime accumulation and ReportPlaytime.
    /// </summary>
    public bool IsGameRunning { get; internal set; }

    /// <summary>
    /// Clearing the flag ends SetBattleTime's loop at its next one-second check. It also lets
    /// StartBattleTimer or a Battle screen change start a new timer.
    /// </summary>
    public void StopBattleTimer()
    {
        isBattleTimeRunning = false;
    }
    void Awake()
    {
        Instance = this;
        // Both coroutines run for this component's lifetime: the time fetch runs once and the tick
        // loop runs forever.
        StartCoroutine("SetUniversalTime");
        StartCoroutine("UpdateUTCTime");
    }

    void OnEnable()
    {
        MainUIController.OnGameScreenChanged += OnGameScreenChanged;
        LogoAnimationCanvas.OnMatchCountdownEnded += HandleOnMatchCountdownEnded;
        LeaderboardController.OnRoundFinished += HandleOnRoundFinished;
        GameController.OnPrepareCancelGame += HandleOnPrepareCancelGame;
    }

    void OnDisable()
    {
        MainUIController.OnGameScreenChanged -= OnGameScreenChanged;
        LogoAnimationCanvas.OnMatchCountdownEnded -= HandleOnMatchCountdownEnded;
        LeaderboardController.OnRoundFinished -= HandleOnRoundFinished;
        GameController.OnPrepareCancelGame -= HandleOnPrepareCancelGame;
    }

    void HandleOnMatchCountdownEnded(bool afterRespawn)
    {
        // Only the first countdown of a match announces the start and clears the playtime totals.
        // A countdown after a respawn keeps accumulating into the same totals.
        if (!IsGameRunning && !afterRespawn)
        {
            NetworkController.Instance.SendGameStartedRpc();
            ResetPlaytimes();
        }
        IsGameRunning = true;
    }

    void HandleOnRoundFinished(PhotonPlayer playerWhoWon)
    {
        // IsGameRunning is cleared first so ReportPlaytime ignores further deltas before the
        // totals are turned into statistics.
        IsGameRunning = false;
        StopCoroutine("SetBattleTime");
        SendPlaytimeStatistic();
        StopBattleTimer();

        // Send analytics, whether the match is played by at least 2 human opponents.
        int realPlayerCount = 0;        
        // Counts leaderboard entries whose player ID matches a player still in
        // PhotonNetwork.playerList.
        foreach (KeyValuePair<PhotonPlayer, PlayerScore> playerScore in LeaderboardController.Instance.GetCurrentLeaderboard())
        {
            foreach (PhotonPlayer player in PhotonNetwork.playerList)
            {
                if (player.ID == playerScore.Key.ID)
                {
                    realPlayerCount++;
                    break;
                }
            }
        }
        uint remainingTimeSeconds = GetRemainingTime();
        if (realPlayerCount >= 2)
        {
            if (remainingTimeSeconds < 0)
            {
                remainingTimeSeconds = 0;                
            }
            TimeSpan matchDuration = TimeSpan.FromSeconds(GetMaxRoundTimeInSeconds() - remainingTimeSeconds);
            // Rounds the duration to whole minutes, rounding up only past 30 seconds. Example: a
            // 600 s max with 155 s left gives 445 s (7 min 25 s) → 7. Likewise 7 min 45 s → 8, and
            // exactly 7 min 30 s → 7.
            int matchDurationMinutes = (int)matchDuration.TotalMinutes + (matchDuration.Seconds > 30 ? (1) : (0));
            AnalyticsController.Instance.LogEvent("MatchAtLeast2PlayersDuration", "Duration", matchDurationMinutes.ToString(), true);
        }
    }

    private void OnGameScreenChanged(GameScreen gameScreen)
    {
        // Switching to the Empty or Lobby screen ends the running game; only the Battle screen
        // goes on to start the timer.
        if (gameScreen == GameScreen.Empty || gameScreen == GameScreen.Lobby)
        {
            IsGameRunning = false;
        }
        if (gameScreen != GameScreen.Battle)
        {
            return;
        }
        // The battle timer may be already running or the client may just be reentering the battle screen. 
        if (isBattleTimeRunning)
        {
            return;
        }
        // Stopping by name before restarting keeps at most one SetBattleTime running. Stopping by
        // name only affects coroutines started by that same name.
        StopCoroutine("SetBattleTime");
        StartCoroutine("SetBattleTime");
    }

    private void HandleOnPrepareCancelGame()
    {
        StopBattleTimer();
    }

    public void StartBattleTimer()
    {
        if (isBattleTimeRunning)
        {
            return;
        }
        StopCoroutine("SetBattleTime");
        StartCoroutine("SetBattleTime");
    }

    IEnumerator SetBattleTime()
    {
        // Listeners learn the timer is running before the room timestamp is known.
        if (OnTimeIsRunning!=null)
        {
            OnTimeIsRunning(true);
        }

        if (PhotonNetwork.room != null)
        {
            // Wait until TimeStamp has been written to the room properties
            while (!PhotonNetwork.room.customProperties.ContainsKey("OpenRoomServerTimestamp"))
            {
                yield return new WaitForSeconds(1);
                if (PhotonNetwork.room == null)
                {
                    yield break;
                }
            }

            object openSinceObj;
            PhotonNetwork.room.customProperties.TryGetValue("OpenRoomServerTimestamp", out openSinceObj);
            if (openSinceObj != null)
            {
                // The property must hold a boxed int. isBattleTimeRunning is set only after a
                // non-null value is read; otherwise the loop below does not run.
                roomOpenSince = (int) openSinceObj;
                LeftTimeInSeconds = GetRemainingTime();
                isBattleTimeRunning = true;
            }
        }

        while (isBattleTimeRunning && PhotonNetwork.room != null)
        {
            yield return new WaitForSeconds(1f);

            LeftTimeInSeconds = GetRemainingTime();

            // With UsePlayTime off, the coroutine ends after one refresh while isBattleTimeRunning
            // stays set. Later StartBattleTimer calls and Battle screen changes then return early
            // until StopBattleTimer clears it.
            if (!Balancing.Instance.UsePlayTime)
            {
                yield break;
            }

            // The flag and room checks repeat the loop condition because either may have changed
            // during the one-second wait.
            if ((float) LeftTimeInSeconds <= 0f && isBattleTimeRunning && PhotonNetwork.room != null)
            {
                isBattleTimeRunning = false;
                IsGameRunning = false;

                if (OnTimeIsRunning!=null)
                {
                    OnTimeIsRunning(false);
                }

                // Time-up is only forwarded outside the tutorial. A missing TutorialController
                // counts as not in the tutorial.
                if ((TutorialController.Instance == null || 
                    !TutorialController.Instance.IsInTutorial) &&
                    LeaderboardController.Instance != null)
                {
                    LeaderboardController.Instance.TimeIsUp();
                }
            }
        }
    }

    private uint GetRemainingTime()
    {
        // Both values are Photon server milliseconds, and a negative difference is clamped so the
        // full round remains. Example: with a 600 s max, 125,400 ms elapsed → 125 s → 475 s left;
        // 600,000 ms or more → 0.
        int elapsedMilliseconds = PhotonNetwork.ServerTimestamp - roomOpenSince;
        if (elapsedMilliseconds < 0)
        {
            elapsedMilliseconds = 0;
        }
        uint duration = (uint)elapsedMilliseconds / 1000u;
        uint maxRoundTime = GetMaxRoundTimeInSeconds();
        if (duration >= maxRoundTime)
        {
            return 0;
        }
        duration = maxRoundTime - duration;
        return duration;
    }

    private uint GetMaxRoundTimeInSeconds()
    {
        if (Balancing.Instance != null)
        {
            return Balancing.Instance.RoundTimeInSeconds;
        }
        // Falls back to 600 seconds when no Balancing instance exists.
        return 600;
    }

    private IEnumerator SetUniversalTime()
    {
        DebugController.Log("#### SetUniversalTime");
        // Captured before the request so that a failed fetch still yields the local UTC time at
        // request start.
        DateTime timeNow = DateTime.UtcNow;
        WWW www = new WWW("http://nist.time.gov/actualtime.cgi");
        yield return www;

        // No error occured
        if (string.IsNullOrEmpty(www.error))
        {
            // Takes the quoted value of the first time= attribute in the response. An empty match
            // fails TryParse and takes the failure branch.
            string time = Regex.Match(www.text, @"(?<=\btime="")[^""]*").Value;

            double t = 0;
            if (double.TryParse(time, out t))
            {
                // The parsed value divided by 1000 is added as milliseconds to the Unix epoch.
                double milliseconds = t/1000.0;
                timeNow = new DateTime(1970, 1, 1).AddMilliseconds(milliseconds);
            }
            else
            {
                // The flag stays false, so UpdateUTCTime only raises ticks and
                // GetServerOrLocalUtcTime returns DateTime.UtcNow.
                serverTimeIsAvailable = false;
                if (OnServerTimeAvailable!=null)
                {
                    DebugController.Log("### TimeController - OnServerTimeAvailable false");
                    OnServerTimeAvailable(false, timeNow);
                }
                CurrentServerUTCTime = timeNow;
                yield break;
            }
        }
        else
        {
            serverTimeIsAvailable = false;
            if (OnServerTimeAvailable!=null)
            {
                DebugController.Log("### TimeController - OnServerTimeAvailable false");
                OnServerTimeAvailable(false, timeNow);
            }
            CurrentServerUTCTime = timeNow;
            yield break;
        }

        yield return new WaitForEndOfFrame();

        // On success, the time is stored, the flag set and the event raised only at the end of the
        // frame after the fetch.
        CurrentServerUTCTime = timeNow;
        serverTimeIsAvailable = true;

        if (OnServerTimeAvailable!=null)
        {
            OnServerTimeAvailable(true, timeNow);
        }
        DebugController.Log("### TimeController - OnServerTimeAvailable true: "+ CurrentServerUTCTime);
    }

    private IEnumerator UpdateUTCTime()
    {
        while (true)
        {
            // While server time is known, the stored time advances a second before each wait and a
            // tick is raised after it; otherwise only ticks are raised. A later successful fetch
            // is picked up on the next pass of the outer loop.
            while (serverTimeIsAvailable)
            {
                CurrentServerUTCTime = CurrentServerUTCTime.AddSeconds(1);
                yield return new WaitForSeconds(1);
                RaiseTick();
            }
            yield return new WaitForSeconds(1);
            RaiseTick();
        }
    }

    private static void RaiseTick()
    {
        if (OnTickAction != null)
        {
            OnTickAction();
        }
    }

    public bool ServerTimeIsAvailable
    {
        get
        {
            return serverTimeIsAvailable;
        }
    }



    void Update ()
    {
        if (IsGameRunning)
        {
            // Playtime grows by scaled frame time only while IsGameRunning, and it is the divisor
            // for both playtime factors in SendPlaytimeStatistic.
            Playtime += Time.deltaTime;
        }
    }

    public float AccumulatedPlaytimeHumans { get; private set; }
    public float AccumulatedPlayTimeBots { get; private set; }
    public float Playtime { get; private set; }

    private void ResetPlaytimes()
    {
        AccumulatedPlayTimeBots = 0f;
        AccumulatedPlaytimeHumans = 0f;
        Playtime = 0f;
    }

    /// <summary>
    /// Overwrites all three values rather than adding to them.
    /// </summary>
    public void UpdateCurrentPlaytimes(float accPlaytimeHumans, float accPlaytimeBots, float playtime)
    {
        AccumulatedPlaytimeHumans = accPlaytimeHumans;
        AccumulatedPlayTimeBots = accPlaytimeBots;
        Playtime = playtime;
    }

    /// <summary>
    /// Deltas are dropped while no game is running.
    /// </summary>
    public void ReportPlaytime(float playtimeDelta, bool isHuman)
    {
        if (!IsGameRunning)
        {
            return;
        }

        if (isHuman)
        {
            AccumulatedPlaytimeHumans += playtimeDelta;
        }
        else
        {
            AccumulatedPlayTimeBots += playtimeDelta;
        }
    }

    private void SendPlaytimeStatistic()
    {
        // The statistic is sent only by the master client, outside the tutorial, with some
        // accumulated playtime and a positive Playtime.
        if (!PhotonNetwork.isMasterClient)
        {
            return;
        }

        if (TutorialController.Instance != null && TutorialController.Instance.IsInTutorial)
        {
            return;
        }

        if (AccumulatedPlaytimeHumans <= 0f && AccumulatedPlayTimeBots <= 0f)
        {
            return; // There is no valid playtime factor
        }
        if (Playtime <= 0f)
        {
            return; // That would lead to a division by zero. Ignore this round;
        }

        float playtimeFactorHumans = AccumulatedPlaytimeHumans / Playtime;
        float playtimeFactorBots = AccumulatedPlayTimeBots/ Playtime;
        // Playtime cancels out, so realFactor is human time over bot time; for example, 180 s and
        // 60 s give 3. With no bot time it stays MaxPlayersPerRoomCount, which matches the last,
        // all-human category.
        float realFactor = Balancing.Instance.MaxPlayersPerRoomCount;
        if (playtimeFactorBots > 0f)
        {
            realFactor = playtimeFactorHumans/playtimeFactorBots;
        }
        string categoryName = GetPlayersVsBotsRatio(realFactor);

        // Equal totals count as Bots.
        string bwStronger = AccumulatedPlaytimeHumans > AccumulatedPlayTimeBots ? "Humans" : "Bots";
        string bwWinner = "Unknown";
        if (LeaderboardController.Instance != null)
        {
            bwWinner = LeaderboardController.Instance.DidAiWonMatch() ? "Bots" : "Humans";
        }

        DebugController.Log("AnalyticsEvent(*PlayerBotsRatio* | 'Ratio', "+ categoryName + ", 'StrongestParty', " + bwStronger + ", 'WinnerParty', " + bwWinner + ")");
        AnalyticsController.Instance.LogEvent("PlayerBotsRatio", "Ratio", categoryName, "StrongestParty", bwStronger, "WinnerParty", bwWinner);
    }

    private string GetPlayersVsBotsRatio(float playersPerBot)
    {
        // Find the best matching ratio for the given playerpercent.

        float[] ratios = new float[Balancing.Instance.MaxPlayersPerRoomCount];
        string[] categories = new string[Balancing.Instance.MaxPlayersPerRoomCount];
        // Builds one category per room slot: i+1 humans against X bots. With
        // MaxPlayersPerRoomCount 4 this gives 1:3 → 0.333, 2:2 → 1, 3:1 → 3, and 4:0, where X is
        // 0, gets ratio 4.
        int X = Balancing.Instance.MaxPlayersPerRoomCount - 1;
        for (int i = 0; i < Balancing.Instance.MaxPlayersPerRoomCount; i++)
        {
            if (X > 0)
            {
                ratios[i] = (i + 1.0f)/X;
            }
            else
            {
                ratios[i] = (float)Balancing.Instance.MaxPlayersPerRoomCount;
            }
            categories[i] = (i + 1) + ":" + X;
            X--;
        }

        int bestMatchingIndex = 0;
        float bestMatchingDiff = Mathf.Abs(playersPerBot - ratios[0]);
        for (int i = 1; i < ratios.Length; i++)
        {
            // Get distance
            float distance = Mathf.Abs(playersPerBot - ratios[i]);
            // The strict comparison keeps the earlier category on ties; for example, 2.0 lies
            // equally far from 1 and 3 and resolves to 2:2.
            if (distance < bestMatchingDiff)
            {
                bestMatchingIndex = i;
                bestMatchingDiff = distance;
            }
        }
        return categories[bestMatchingIndex];
    }

    public static DateTime GetServerOrLocalUtcTime()
    {
        // The fetched server time is used only after a successful fetch; otherwise the device's
        // UTC clock is returned.
        if (Instance != null && Instance.ServerTimeIsAvailable)
        {
            return Instance.CurrentServerUTCTime;
        }
        return DateTime.UtcNow;
    }
}
