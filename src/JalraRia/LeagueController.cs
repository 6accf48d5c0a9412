/*
 * Tracks the player's progress through a timed team league and persists it. It keeps all state in
 * static fields and raises static events so UI code can react. LoadValues restores state from JSON
 * or ObscuredPrefs and then calls UpdateLeagueTimes, which reads the phase boundaries from
 * Balancing and wipes per-season state when a newer season id appears. GetCurrentLeagueState
 * compares server UTC time with those boundaries, and most other queries build on it. Joining is a
 * two-step process: StartJoinTeamPeriode records the request, and ReportTeamJoinResult or
 * SetLeagueTeam stores the outcome. Invite-card slot states and local push notifications for the
 * join delay hang off the same saved data.
 */
#region Using Statements

using System;
using System.Linq;

using System.Collections.Generic;

using UnityEngine;

using CodeStage.AntiCheat.ObscuredTypes;

using JalraRia.SwarmLogic;

#endregion

namespace JalraRia
{
  public class LeagueController : MonoBehaviour
  {
    #region Events

    /// <summary>
    /// Parameterless handlers: listeners must re-read the static getters to see what changed.
    /// </summary>
    public delegate void OnLeagueTeamsUpdatedHandler();
    public delegate void OnLeagueTeamJoinedHandler();
    public delegate void OnLeagueTeamJoinFailedHandler();
    public delegate void OnLeagueTopPlayersUpdatedHandler();

    /// <summary>
    /// Raised after ParseTeams updates team data and after StartJoinTeamPeriode records a request.
    /// </summary>
    public static event OnLeagueTeamsUpdatedHandler OnLeagueTeamsUpdated;
    public static event OnLeagueTeamJoinedHandler OnLeagueTeamJoined;
    public static event OnLeagueTeamJoinFailedHandler OnLeagueTeamJoinFailed;
    public static event OnLeagueTopPlayersUpdatedHandler OnLeagueTopPlayersUpdated;

    #endregion


    #region Fields

    /// <summary>
    /// Season id that the saved state belongs to; UpdateLeagueTimes compares it with Balancing to
    /// detect a new season.
    /// </summary>
    private static int leagueSeasonId;
    /// <summary>
    /// The three phase boundaries: joining runs from leagueJoinStarted to leaguePlayingTime, and
    /// playing runs until leagueEndedTime. They stay default(DateTime) until UpdateLeagueTimes or
    /// TestLeagueState sets them.
    /// </summary>
    private static DateTime leagueJoinStarted;
    private static DateTime leaguePlayingTime;

    private static DateTime leagueEndedTime;
    /// <summary>
    /// Server time when the join request was made; default(DateTime) means no request. The
    /// verification delay and the notification times are measured from it.
    /// </summary>
    private static DateTime leagueJoinRequestDate;

    /// <summary>
    /// True from StartJoinTeamPeriode until ReportTeamJoinResult or a season reset.
    /// </summary>
    private static bool leagueJoinProcessStarted;
    private static bool leagueWelcomeModuleAboutSeen;

    private static bool leagueWelcomeModuleJoinSeen;
    private static bool leagueWelcomeModulePrewarmSeen;

    private static bool leagueWelcomeModulePlayingSeen;
    private static bool leagueWelcomeModuleRunningWithoutTeamSeen;
    private static bool leagueWelcomeModuleResultSeen;

    private static bool leagueSinglePlayerModeIntroduced;
    private static bool leagueOnlineModeIntroduced;

    /// <summary>
    /// -1 means no requested team.
    /// </summary>
    private static int leagueJoinRequestedTeamId;
    private static int leagueLastSeenNewsId = 0;
    
    /// <summary>
    /// Filled by ParseScoreResponse and ParseLeagueTeamTopPlayers and read by GetOwnLeaguePlayer.
    /// </summary>
    public static int TeamPlayerRank;
    public static int TeamPlayerScore;

    /// <summary>
    /// Rebuilt in server order by ParseLeagueTeamTopPlayers; GetTopPlayers returns this same list
    /// instance.
    /// </summary>
    private static List<LeaguePlayer> teamTopPlayers = new List<LeaguePlayer>();
    /// <summary>
    /// -1 is the "no team" marker used by IsPlayerInLeagueTeam, CanPlayerJoinTeam and
    /// GetSinglePlayerLeagueType.
    /// </summary>
    private static int leagueJoinedTeamId = -1;

    #endregion


    #region Properties

    public static bool LeagueJoinProcessStarted { get { return leagueJoinProcessStarted; } set { leagueJoinProcessStarted = value; } }
    public static int LeagueJoinRequestedTeamId { get { return leagueJoinRequestedTeamId; } set { leagueJoinRequestedTeamId = value; } }
    public static int LeagueJoinedTeamId { get { return leagueJoinedTeamId; } set { leagueJoinedTeamId = value; } }

    /// <summary>
    /// Backed by the "About" welcome flag, so ResetWelcomeModules also clears it.
    /// </summary>
    public static bool IsPlayerIntroducedToLeague { get { return leagueWelcomeModuleAboutSeen; } set { leagueWelcomeModuleAboutSeen = value; } }
    public static bool IsPlayerNotifiedAboutLeagueResult { get { return leagueWelcomeModuleResultSeen; } set { leagueWelcomeModuleResultSeen = value; } }

    public static bool LeagueSinglePlayerModeIntroduced { get { return leagueSinglePlayerModeIntroduced; } set { leagueSinglePlayerModeIntroduced = value; } }
    public static bool LeagueOnlineModeIntroduced { get { return leagueOnlineModeIntroduced; } set { leagueOnlineModeIntroduced = value; } }

    #endregion


    #region Methods - Savegame Load/Save

    /// <summary>
    /// Pass null to read the JSON that SaveValues stored under "LeagueSave" in ObscuredPrefs. Every
    /// field falls back to a default, so an empty or older save gives a fresh state with no team
    /// (-1) and all flags false.
    /// </summary>
    public static void LoadValues(JSONObject leagueSaveJson)
    {
      if (leagueSaveJson == null)
        leagueSaveJson = new JSONObject(ObscuredPrefs.GetString("LeagueSave"));

      leagueSaveJson.GetField(out leagueSeasonId, "LeagueSeasonId", 0);

      leagueSaveJson.GetField(out leagueJoinProcessStarted, "LeagueJoinProcessStarted", false);
      leagueSaveJson.GetField(out leagueJoinRequestedTeamId, "LeagueJoinRequestedTeamId", -1);
      leagueSaveJson.GetField(out leagueJoinedTeamId, "LeagueJoinedTeamId", -1);

      leagueSaveJson.GetField(out leagueWelcomeModuleAboutSeen, "LeagueWelcomeModuleAboutSeen", false);
      leagueSaveJson.GetField(out leagueWelcomeModuleJoinSeen, "LeagueWelcomeModuleJoinSeen", false);
      leagueSaveJson.GetField(out leagueWelcomeModulePrewarmSeen, "LeagueWelcomeModulePrewarmSeen", false);
      leagueSaveJson.GetField(out leagueWelcomeModulePlayingSeen, "LeagueWelcomeModulePlayingSeen", false);
      leagueSaveJson.GetField(out leagueWelcomeModuleRunningWithoutTeamSeen, "LeagueWelcomeModuleRunningWithoutTeamSeen", false);
      leagueSaveJson.GetField(out leagueWelcomeModuleResultSeen, "LeagueWelcomeModuleResultSeen", false);
      leagueSaveJson.GetField(out leagueLastSeenNewsId, "LeagueLastSeenNewsId", 0);

      leagueSaveJson.GetField(out leagueSinglePlayerModeIntroduced, "LeagueSinglePlayerModeIntroduced", false);
      leagueSaveJson.GetField(out leagueOnlineModeIntroduced, "LeagueOnlineModeIntroduced", false);

      int leagueJoinRequestDateUnixTimestamp;
      // -1 means no request date was stored. In that case leagueJoinRequestDate keeps its current
      // value, which is default(DateTime) after a reset.
      leagueSaveJson.GetField(out leagueJoinRequestDateUnixTimestamp, "LeagueJoinRequestDate", -1);
      if (leagueJoinRequestDateUnixTimestamp != -1)
        leagueJoinRequestDate = Helpers.TimeFromUnixTimestamp(leagueJoinRequestDateUnixTimestamp);

      var jsonLeagueCardInviteStates = leagueSaveJson.GetField("LeagueCardInviteStates");
      // Replaces all invite slots with the saved ones; a missing or non-array field leaves the
      // slots empty.
      ParseLeagueCardInviteStateJson(jsonLeagueCardInviteStates);

      // Must run after leagueSeasonId is loaded: if Balancing already has a higher season id, the
      // loaded team and join state are reset.
      UpdateLeagueTimes();
    }


    /// <summary>
    /// Copies the phase boundaries from Balancing. When Balancing reports a higher season id than
    /// the stored one, it clears the team, join request and invite slots. For example, stored
    /// season 4 and Balancing season 5 gives a reset and then leagueSeasonId = 5; an equal or lower
    /// id changes nothing.
    /// </summary>
    public static void UpdateLeagueTimes()
    {
      leagueJoinStarted = Helpers.TimeFromUnixTimestamp(Balancing.Instance.LeagueJoinStartedUnixTimestamp);
      leaguePlayingTime = Helpers.TimeFromUnixTimestamp(Balancing.Instance.LeaguePlayingStartUnixTimestamp);
      leagueEndedTime = Helpers.TimeFromUnixTimestamp(Balancing.Instance.LeagueEndedUnixTimestamp);

      if (Balancing.Instance.LeagueSeasonId > leagueSeasonId)
      {
        ResetLeagueSeason();
        leagueSeasonId = Balancing.Instance.LeagueSeasonId;
      }
    }


    /// <summary>
    /// Writes the same keys that LoadValues reads and also stores the JSON string in ObscuredPrefs.
    /// The request date is written as a Unix timestamp even when it is still default(DateTime).
    /// </summary>
    public static JSONObject SaveValues()
    {
      var leagueSaveJson = new JSONObject();

      leagueSaveJson.AddField("LeagueSeasonId", leagueSeasonId);

      leagueSaveJson.AddField("LeagueJoinProcessStarted", LeagueJoinProcessStarted);
      leagueSaveJson.AddField("LeagueJoinRequestedTeamId", LeagueJoinRequestedTeamId);
      leagueSaveJson.AddField("LeagueJoinedTeamId", LeagueJoinedTeamId);
      leagueSaveJson.AddField("LeagueJoinRequestDate", Helpers.UnixTimestampFromDateTime(leagueJoinRequestDate));
      leagueSaveJson.AddField("LeagueJoinProcessStarted", LeagueJoinProcessStarted);

      leagueSaveJson.AddField("LeagueWelcomeModuleAboutSeen", leagueWelcomeModuleAboutSeen);
      leagueSaveJson.AddField("LeagueWelcomeModuleJoinSeen", leagueWelcomeModuleJoinSeen);
      leagueSaveJson.AddField("LeagueWelcomeModulePrewarmSeen", leagueWelcomeModulePrewarmSeen);
      leagueSaveJson.AddField("LeagueWelcomeModulePlayingSeen", leagueWelcomeModulePlayingSeen);
      leagueSaveJson.AddField("LeagueWelcomeModuleRunningWithoutTeamSeen", leagueWelcomeModuleRunningWithoutTeamSeen);
      leagueSaveJson.AddField("LeagueWelcomeModuleResultSeen", leagueWelcomeModuleResultSeen);
      
      leagueSaveJson.AddField("LeagueLastSeenNewsId", leagueLastSeenNewsId);

      leagueSaveJson.AddField("LeagueCardInviteStates", SerializeLeagueCardInviteState());
      
      leagueSaveJson.AddField("LeagueSinglePlayerModeIntroduced", LeagueSinglePlayerModeIntroduced);
      leagueSaveJson.AddField("LeagueOnlineModeIntroduced", LeagueOnlineModeIntroduced);

      ObscuredPrefs.SetString("LeagueSave", leagueSaveJson.ToString());

      // Saving also reschedules the join-delay notifications while a request is pending during the
      // joining window. Each save therefore may schedule them again for the same request.
      if (leagueJoinProcessStarted && GetCurrentLeagueState() == Phase.Joining && LeagueJoinedTeamId == -1)
        SetTeamJoinLocalNotifications(LeagueJoinRequestedTeamId);

      return leagueSaveJson;
    }

    #endregion


    #region Methods

    public static int GetLeagueTeamId()
    {
      return leagueJoinedTeamId;
    }


    /// <summary>
    /// Reads the "teams" array and copies each entry's member count and score onto the Balancing
    /// team with the same id. Member counts are clamped to 0..MaxLeagueTeamSize, so 120 with a
    /// maximum of 100 is stored as 100. Ids with no Balancing match are ignored. If there is no
    /// "teams" field, the method returns without raising OnLeagueTeamsUpdated.
    /// </summary>
    public static void ParseTeams(JSONObject json)
    {
      var jsonTeamList = json.GetField("teams");

      if (jsonTeamList == null)
        return;

      foreach (var jsonTeam in jsonTeamList.list)
      {
        var leagueTeam = new LeagueTeam();

        jsonTeam.GetField(out leagueTeam.TeamId, "id", 0);
        jsonTeam.GetField(out leagueTeam.MemberCount, "member_count", 0);
        jsonTeam.GetField(out leagueTeam.TeamScore, "score", 0);

        foreach (var balancingLeagueTeam in Balancing.Instance.LeagueTeams)
          if (balancingLeagueTeam.TeamId == leagueTeam.TeamId)
          {
            balancingLeagueTeam.MemberCount = Mathf.Clamp(leagueTeam.MemberCount, 0, Balancing.Instance.MaxLeagueTeamSize);
            balancingLeagueTeam.TeamScore = leagueTeam.TeamScore;
            break;
          }
      }

      if (OnLeagueTeamsUpdated != null)
        OnLeagueTeamsUpdated();
    }


    /// <summary>
    /// Phase is chosen by comparing server time with the stored boundaries. With joining at day 0,
    /// playing at day 4 and ended at day 10: day 2 gives Joining, or Prewarm once a team is set;
    /// day 6 gives Playing; day 11 gives Ended; day 12 and later gives NotActive. Ended lasts
    /// exactly two days after leagueEndedTime. If the boundaries were never set, the result is
    /// NotActive.
    /// </summary>
    public static Phase GetCurrentLeagueState()
    {
      if (leagueJoinStarted == default(DateTime))
        return Phase.NotActive;

      DateTime currentDate = TimeController.Instance.CurrentServerUTCTime;

      if (currentDate < leagueJoinStarted)
        return Phase.NotActive;

      if (currentDate >= leagueJoinStarted && currentDate < leaguePlayingTime)
      {
        // Side effect: while in the joining window, a query also syncs the stored season id to
        // Balancing, which affects the comparison in UpdateLeagueTimes.
        leagueSeasonId = Balancing.Instance.LeagueSeasonId;

        return LeagueJoinedTeamId == -1 ? Phase.Joining : Phase.Prewarm;
      }

      // Reaching this line means currentDate >= leaguePlayingTime, so only the upper bound needs
      // checking.
      if (currentDate < leagueEndedTime)
        return Phase.Playing;

      if (currentDate < leagueEndedTime.AddDays(2))
        return Phase.Ended;

      return Phase.NotActive;
    }


    public static TimeSpan GetTimeLeftInLeaguePhase()
    {
      return GetTimeLeftInLeaguePhase(GetCurrentLeagueState());
    }


    /// <summary>
    /// Joining and Prewarm count down to playing start, and Playing counts down to the end. Other
    /// phases give zero. Negative differences are clamped to zero, so a boundary 5 seconds in the
    /// past reads as 00:00:00.
    /// </summary>
    public static TimeSpan GetTimeLeftInLeaguePhase(Phase leaguePhase)
    {
      TimeSpan difference = new TimeSpan();

      switch (leaguePhase)
      {
        case Phase.Joining:
          difference = leaguePlayingTime.Subtract(TimeController.Instance.CurrentServerUTCTime);
          break;
        case Phase.Prewarm:
          difference = leaguePlayingTime.Subtract(TimeController.Instance.CurrentServerUTCTime);
          break;
        case Phase.Playing:
          difference = leagueEndedTime.Subtract(TimeController.Instance.CurrentServerUTCTime);
          break;
      }

      return difference.TotalSeconds > 0 ? difference : new TimeSpan();
    }


    /// <summary>
    /// Refuses outside the joining window and returns false. Otherwise it records the requested
    /// team and the request time; the join completes only when ReportTeamJoinResult is called.
    /// </summary>
    public static bool StartJoinTeamPeriode(int teamToJoinId)
    {
      if (!Helpers.DateInTimeFrame(TimeController.Instance.CurrentServerUTCTime, leagueJoinStarted, leaguePlayingTime))
        return false;

      LeagueJoinProcessStarted = true;
      LeagueJoinRequestedTeamId = teamToJoinId;
      leagueJoinRequestDate = TimeController.Instance.CurrentServerUTCTime;

      if (OnLeagueTeamsUpdated != null)
        OnLeagueTeamsUpdated();

      return true;
    }


    /// <summary>
    /// Success means the server-confirmed team id matches the requested one. On success the team is
    /// stored and, if OneSignal is initialised, sent as a tag such as "Team3". On any mismatch the
    /// request is cleared and OnLeagueTeamJoinFailed is raised. Either way the join process flag is
    /// cleared first.
    /// </summary>
    public static void ReportTeamJoinResult(int teamId)
    {
      LeagueJoinProcessStarted = false;

      Debug.Log("### ReportTeamJoinResult - teamId: " + teamId + " LeagueJoinRequestedTeamId: " + LeagueJoinRequestedTeamId);

      // team join successful
      if (teamId == LeagueJoinRequestedTeamId)
      {
        LeagueJoinedTeamId = teamId;

        if (OneSignalController.Instance != null && OneSignalController.Instance.IsOneSignalInit)
          OneSignal.SendTag("JoinedTeam", "Team" + LeagueJoinedTeamId);

        if (OnLeagueTeamJoined != null)
          OnLeagueTeamJoined();
      }
      else
      {
        LeagueJoinRequestedTeamId = -1;
        if (OnLeagueTeamJoinFailed != null)
          OnLeagueTeamJoinFailed();
      }
    }


    public static List<LeaguePlayer> GetTopPlayers()
    {
      return teamTopPlayers;
    }

    /// <summary>
    /// Builds a new LeaguePlayer on each call from the player profile and the last parsed
    /// TeamPlayerScore and TeamPlayerRank.
    /// </summary>
    public static LeaguePlayer GetOwnLeaguePlayer()
    {
      var ownLeaguePlayer = new LeaguePlayer();
      ownLeaguePlayer.PlayerName = Player.Instance.PlayerName;
      ownLeaguePlayer.Score = TeamPlayerScore;
      ownLeaguePlayer.Rank = TeamPlayerRank;
      ownLeaguePlayer.PrestigeLevel = Level.PrestigeLevel;
      ownLeaguePlayer.Level = Level.PlayerLevel;
      ownLeaguePlayer.FacebookId = FacebookController.Instance.FacebookID;

      return ownLeaguePlayer;
    }

    
    /// <summary>
    /// Only the score is updated; rank and the top-player list are left as they were.
    /// </summary>
    public static void ParseScoreResponse(JSONObject json)
    {
      var jsonUser = json.GetField("user");

      if (jsonUser != null)
        jsonUser.GetField(out TeamPlayerScore, "score", 0);
    }


    /// <summary>
    /// Reads the player's own score and rank, then rebuilds teamTopPlayers from "best" in server
    /// order. Ranks are 1, 2, 3… by position, clamped to 1..MaxLeagueTeamSize; a server rank of 0
    /// is stored as 1. Names keep only the part before the first underscore, so "abc_42" becomes
    /// "abc". A JSON null returns early without clearing the list or raising the event.
    /// </summary>
    public static void ParseLeagueTeamTopPlayers(JSONObject json)
    {
      if (json.IsNull)
        return;

      json.GetField(out TeamPlayerScore, "score", 0);
      json.GetField(out TeamPlayerRank, "rank", 0);
      TeamPlayerRank = Mathf.Clamp(TeamPlayerRank, 1, Balancing.Instance.MaxLeagueTeamSize);

      teamTopPlayers.Clear();

      var jsonBestList = json.GetField("best");

      if (jsonBestList != null)
      {
        teamTopPlayers.Clear();

        var leaguePlayerRank = 1;
        foreach (var jsonBestPlayer in jsonBestList.list)
        {
          var leaguePlayer = new LeaguePlayer();

          var playerName = string.Empty;
          jsonBestPlayer.GetField(out playerName, "name", string.Empty);
          leaguePlayer.PlayerName = playerName.Split('_')[0];

          jsonBestPlayer.GetField(out leaguePlayer.Score, "score", 0);
          jsonBestPlayer.GetField(out leaguePlayer.Level, "level", 1);
          jsonBestPlayer.GetField(out leaguePlayer.PrestigeLevel, "prestige_level", 0);
          jsonBestPlayer.GetField(out leaguePlayer.FacebookId, "facebook_id", string.Empty);

          leaguePlayer.Rank = Mathf.Clamp(leaguePlayerRank, 1, Balancing.Instance.MaxLeagueTeamSize);

          teamTopPlayers.Add(leaguePlayer);
          leaguePlayerRank++;
        }
      }

      if (OnLeagueTopPlayersUpdated != null)
        OnLeagueTopPlayersUpdated();
    }
    

    /// <summary>
    /// Sets the team directly, bypassing the request check in ReportTeamJoinResult.
    /// </summary>
    public static void SetLeagueTeam(int teamId)
    {
      LeagueJoinedTeamId = teamId;
    }


    /// <summary>
    /// True only during Playing and only with a joined team.
    /// </summary>
    public static bool CanShowLeagueObjects()
    {
      return IsLeagueInPlayingState() && IsPlayerInLeagueTeam();
    }


    public static bool IsLeagueInPlayingState()
    {
      return GetCurrentLeagueState() == Phase.Playing;
    }


    public static bool IsPlayerInLeagueTeam()
    {
      return LeagueJoinedTeamId != -1;
    }


    /// <summary>
    /// Returns None when no team is joined or Balancing has no team with that id.
    /// </summary>
    public static SinglePlayerLeagueType GetSinglePlayerLeagueType()
    {
      if (LeagueJoinedTeamId != -1)
      {
        var leagueTeam = Balancing.Instance.GetLeagueTeamById(LeagueJoinedTeamId);
        if (leagueTeam != null)
          return leagueTeam.LeagueType;
      }

      return SinglePlayerLeagueType.None;
    }


    /// <summary>
    /// Clears the team, the join request and the invite slots, and re-arms only the result welcome
    /// screen. The other welcome flags and the news id are kept.
    /// </summary>
    public static void ResetLeagueSeason()
    {
      //Reset values;
      LeagueJoinedTeamId = -1;
      LeagueJoinProcessStarted = false;
      LeagueJoinRequestedTeamId = -1;
      leagueJoinRequestDate = new DateTime();

      //Reset modules
      leagueWelcomeModuleResultSeen = false;
      leagueInviteCardStates.Clear();
    }

    #endregion

    /// <summary>
    /// The conditions are checked in order, and all of them must pass. The player must have no team
    /// and a started join, the local verification delay since the request must be over, and a
    /// requested team id must still be stored.
    /// </summary>
    public static bool CanPlayerJoinTeam()
    {
      //Is already in team
      if (LeagueJoinedTeamId != -1)
        return false;
      //Join process not started
      if (!LeagueJoinProcessStarted)
        return false;
      //Last-Minute-Join-Verification is not over yet
      if (!IsApplicationVerificationTimeOver())
        return false;
      //League-Join-Application-state is lost
      if (LeagueJoinRequestedTeamId == -1)
        return false;

      return true;
    }


    /// <summary>
    /// False when no request date is set. Otherwise true once the delay has passed: a request at T
    /// with a 3600 s delay passes from T+1h.
    /// </summary>
    private static bool IsApplicationVerificationTimeOver()
    {
      if (leagueJoinRequestDate == default(DateTime))
        return false;
      else
        return TimeController.Instance.CurrentServerUTCTime >= leagueJoinRequestDate.AddSeconds(Balancing.Instance.LeagueJoinTeamLocalDelayInSeconds);
    }


    /// <summary>
    /// True when the join delay, counted from the request time or from now if no request exists,
    /// would end after playing starts. For example, with a 3600 s delay and playing at 18:00, a
    /// request at 17:30 gives 18:30 &gt; 18:00, so true; at 16:30 it gives 17:30, so false.
    /// </summary>
    public static bool IsLastMinuteJoinPeriode()
    {
      var verifiedTimePoint = LeagueJoinProcessStarted ? leagueJoinRequestDate : TimeController.GetServerOrLocalUtcTime();
      return verifiedTimePoint.AddSeconds(Balancing.Instance.LeagueJoinTeamLocalDelayInSeconds) > leaguePlayingTime;
    }


    /// <summary>
    /// Forces a phase by moving the boundaries relative to server time and, for some phases,
    /// setting a fixed team id of 2. Ended keeps the current team and puts leagueEndedTime at now,
    /// so Ended holds for the following two days. NotActive changes nothing. These values are
    /// overwritten the next time UpdateLeagueTimes runs.
    /// </summary>
    public static void TestLeagueState(Phase phase)
    {
      switch (phase)
      {
        case Phase.NotActive:
          break;
        case Phase.Joining:
          LeagueController.leagueJoinedTeamId = -1;
          LeagueController.leagueJoinStarted = TimeController.Instance.CurrentServerUTCTime;
          LeagueController.leaguePlayingTime = TimeController.Instance.CurrentServerUTCTime.AddDays(4);
          LeagueController.leagueEndedTime = TimeController.Instance.CurrentServerUTCTime.AddDays(10);
          break;
        case Phase.Prewarm:
          LeagueController.leagueJoinedTeamId = 2;
          LeagueController.leagueJoinStarted = TimeController.Instance.CurrentServerUTCTime;
          LeagueController.leaguePlayingTime = TimeController.Instance.CurrentServerUTCTime.AddDays(4);
          LeagueController.leagueEndedTime = TimeController.Instance.CurrentServerUTCTime.AddDays(10);
          break;
        case Phase.Playing:
          LeagueController.leagueJoinedTeamId = 2;
          LeagueController.leagueJoinStarted = TimeController.Instance.CurrentServerUTCTime.Subtract(new TimeSpan(5, 0, 0, 0));
          LeagueController.leaguePlayingTime = TimeController.Instance.CurrentServerUTCTime;
          LeagueController.leagueEndedTime = TimeController.Instance.CurrentServerUTCTime.AddDays(10);
          break;
        case Phase.Ended:
          LeagueController.leagueJoinStarted =  TimeController.Instance.CurrentServerUTCTime.Subtract(new TimeSpan(10, 0, 0, 0));
          LeagueController.leaguePlayingTime = TimeController.Instance.CurrentServerUTCTime.Subtract(new TimeSpan(5, 0, 0, 0));
          LeagueController.leagueEndedTime = TimeController.Instance.CurrentServerUTCTime;
          break;
        default:
          throw new ArgumentOutOfRangeException("phase");
      }
    }


    #region WelcomeModuleSeenState

    /// <summary>
    /// Phases without a flag, such as NotActive or Ended, log a warning and report true, so callers
    /// treat their welcome module as already seen.
    /// </summary>
    public static bool GetWelcomeModuleSeenState(Phase phase)
    {
      switch (phase)
      {
        case Phase.Joining: return leagueWelcomeModuleJoinSeen;
        case Phase.Prewarm: return leagueWelcomeModulePrewarmSeen;
        case Phase.Playing: return leagueWelcomeModulePlayingSeen;
        case Phase.RunningWithoutTeam: return leagueWelcomeModuleRunningWithoutTeamSeen;
      }

      DebugController.LogWarning("Unable to get Welcome-Modul-SeenState for League-Phase '" + phase + "'");
      return true;
    }
    

    /// <summary>
    /// Unsupported phases only log a warning; no flag changes.
    /// </summary>
    public static void SetWelcomeModulSeenState(Phase phase, bool isSeen)
    {
      switch (phase)
      {
        case Phase.Joining: leagueWelcomeModuleJoinSeen = isSeen; break;
        case Phase.Prewarm: leagueWelcomeModulePrewarmSeen = isSeen; break;
        case Phase.Playing: leagueWelcomeModulePlayingSeen = isSeen; break;
        case Phase.RunningWithoutTeam: leagueWelcomeModuleRunningWithoutTeamSeen = isSeen; break;
        default:
          DebugController.LogWarning("Unable to set Welcome-Modul-SeenState for League-Phase '" + phase + "'");
          return;
      }
    }

    #endregion



    #region NewsBadge

    /// <summary>
    /// Returns 1 while Balancing has a newer news id than the last one viewed, and 0 otherwise; it
    /// never counts beyond one.
    /// </summary>
    public static int GetNewsBadgeCount()
    {
      var isNewsNew = leagueLastSeenNewsId < Balancing.Instance.LeagueNewsId;
      return isNewsNew ? 1 : 0;
    }
    

    public static void SetUserViewedLatestNews()
    {
      leagueLastSeenNewsId = Balancing.Instance.LeagueNewsId;
    }

    #endregion


    /// <summary>
    /// The result welcome screen is offered during the two-day Ended window until it is marked
    /// seen. ResetLeagueSeason clears that mark when a new season starts.
    /// </summary>
    public static bool ShowLeagueResultWelcomeScreen()
    {
      return GetCurrentLeagueState() == Phase.Ended && !IsPlayerNotifiedAboutLeagueResult;
    }


    /// <summary>
    /// Clears every welcome flag, including the one behind IsPlayerIntroducedToLeague.
    /// </summary>
    public static void ResetWelcomeModules()
    {
      leagueWelcomeModuleJoinSeen = false;
      leagueWelcomeModulePrewarmSeen = false;
      leagueWelcomeModulePlayingSeen = false;
      leagueWelcomeModuleRunningWithoutTeamSeen = false;
      leagueWelcomeModuleResultSeen = false;
      leagueWelcomeModuleAboutSeen = false;
    }


    #region Card-Invite

    /// <summary>
    /// Stored as int in saves, so the order of members matters for saved data.
    /// </summary>
    public enum InviteState
    {
      Open, Checking, Rewarded
    }


    /// <summary>
    /// One invite-card slot. TimeStamp is the server time of the last state change and drives the
    /// Checking timeout.
    /// </summary>
    public class InviteStateData
    {
      public int Id;
      public InviteState State;
      public DateTime TimeStamp;


      public InviteStateData()
      {

      }


      public JSONObject Serialize()
      {
        var json = new JSONObject();

        json.AddField("Id", Id);
        json.AddField("State", (int)State);
        json.AddField("TimeStamp", Helpers.UnixTimestampFromDateTime(TimeStamp));

        return json;
      }

      /// <summary>
      /// Id is set to -1 when State or TimeStamp is missing, and ParseLeagueCardInviteStateJson
      /// drops such entries. A missing Id also stays -1.
      /// </summary>
      public static InviteStateData Parse(JSONObject jsonObject)
      {
        var inviteStateData = new InviteStateData();

        jsonObject.GetField(out inviteStateData.Id, "Id", -1);

        int readState;
        jsonObject.GetField(out readState, "State", -1);
        if (readState == -1)
        {
          inviteStateData.Id = -1;
        }
        else
        {
          inviteStateData.State = (InviteState)readState;
        }

        int readTimeStamp;
        jsonObject.GetField(out readTimeStamp, "TimeStamp", -1);
        if (readTimeStamp != -1)
        {
          inviteStateData.TimeStamp = Helpers.TimeFromUnixTimestamp(readTimeStamp);
        }
        else
        {
          inviteStateData.Id = -1;
        }
        return inviteStateData;
      }

      /// <summary>
      /// Only Checking slots move. Once LeagueInviteCardCheckingLockedInMinutes have passed since
      /// TimeStamp, they fall back to Open, e.g. Checking at T with 30 minutes reverts after T+30.
      /// Returns true only when the state changed.
      /// </summary>
      public bool UpdateStateProgress()
      {
        if (State != InviteState.Checking)
          return false;

        if (TimeController.Instance.CurrentServerUTCTime > TimeStamp.AddMinutes(Balancing.Instance.LeagueInviteCardCheckingLockedInMinutes))
        {
          State = InviteState.Open;
          return true;
        }

        return false;
      }

      /// <summary>
      /// Setting the same state again keeps the old TimeStamp, so a Checking timeout is not
      /// restarted.
      /// </summary>
      public void SetState(InviteState state)
      {
        if (State == state)
          return;

        State = state;
        TimeStamp = TimeController.Instance.CurrentServerUTCTime;
      }
    }


    /// <summary>
    /// Keyed by slot id, and each value's Id equals its key. ResetLeagueSeason and
    /// ParseLeagueCardInviteStateJson clear it.
    /// </summary>
    static readonly Dictionary<int, InviteStateData> leagueInviteCardStates = new Dictionary<int, InviteStateData>();


    /// <summary>
    /// Counts Rewarded slots, whatever their ids.
    /// </summary>
    public static int GetRewardedLeagueInvites()
    {
      return leagueInviteCardStates.Values.Count(cardInviteState => cardInviteState.State == InviteState.Rewarded);
    }


    /// <summary>
    /// Marks one more invite as rewarded. With no slots it creates slot 0. Otherwise it converts
    /// the first non-rewarded slot found while enumerating, and only if all are rewarded does it
    /// add a slot at the lowest free id. For example, slots {0,1} both Rewarded with 3 rewards in
    /// Balancing add slot 2; with 3 slots already, nothing happens.
    /// </summary>
    public static void IncreaseRewardedLeagueInvites()
    {
      if (leagueInviteCardStates.Count == 0)
        leagueInviteCardStates.Add(0, new InviteStateData { Id = 0, State = InviteState.Rewarded, TimeStamp = TimeController.Instance.CurrentServerUTCTime });
      else
      {
        //Update first available state

        foreach(var cardInviteState in leagueInviteCardStates.Values)
        {
          if (cardInviteState.State == InviteState.Rewarded)
            continue;

          cardInviteState.SetState(InviteState.Rewarded);
          return;
        }

        //Create new state

        var newId = 0;
        while (leagueInviteCardStates.ContainsKey(newId))
          newId++;
        if (leagueInviteCardStates.Count < Balancing.Instance.LeagueInviteRewards.Count)
          leagueInviteCardStates.Add(newId, new InviteStateData { Id = newId, State = InviteState.Rewarded, TimeStamp = TimeController.Instance.CurrentServerUTCTime });
      }
    }


    /// <summary>
    /// Creates the slot if needed. For an existing slot, the timestamp updates only when the state
    /// actually changes.
    /// </summary>
    public static void SetInviteSlotState(InviteState state, int slotID)
    {
      if (!leagueInviteCardStates.ContainsKey(slotID))
        leagueInviteCardStates.Add(slotID, new InviteStateData { Id = slotID, State = state, TimeStamp = TimeController.Instance.CurrentServerUTCTime });
      else
      {
        var currentSlotState = leagueInviteCardStates[slotID];
        currentSlotState.SetState(state);
        leagueInviteCardStates[slotID] = currentSlotState;
      }
    }
    

    /// <summary>
    /// Querying an unknown index creates an Open slot as a side effect. That slot then counts
    /// toward the limit in IncreaseRewardedLeagueInvites and is saved. For existing slots, an
    /// expired Checking state is turned back to Open before it is returned.
    /// </summary>
    public static InviteState GetInviteSlotState(int index)
    {
      if (!leagueInviteCardStates.ContainsKey(index))
      {
        var newState = new InviteStateData { Id = index, State = InviteState.Open, TimeStamp = TimeController.Instance.CurrentServerUTCTime };
        leagueInviteCardStates.Add(index, newState);
        return newState.State;
      }

      var currentSlotState = leagueInviteCardStates[index];
      if (currentSlotState.UpdateStateProgress())
        leagueInviteCardStates[index] = currentSlotState;
      
      return currentSlotState.State;
    }

    #endregion


    #region Parsing

    /// <summary>
    /// Generates a JSON like:
    /// [ { "Id": 0, "State": 0, "TimeStamp": 0 }, { "Id": 1, "State": 2, "TimeStamp": 0 }, ... ]
    /// </summary>
    static JSONObject SerializeLeagueCardInviteState()
    {
      // Slot order in the array follows dictionary enumeration; LoadValues re-keys by Id, so order
      // carries no meaning.
      var jsonLeagueCardInviteStates = new JSONObject(JSONObject.Type.ARRAY);

      foreach (var leagueCardInviteState in leagueInviteCardStates.Values)
        jsonLeagueCardInviteStates.Add(leagueCardInviteState.Serialize());
      
      return jsonLeagueCardInviteStates;
    }

    /// <summary>
    /// Always clears the slots first, so invalid input leaves them empty rather than stale. Entries
    /// that Parse marked with Id -1 are skipped.
    /// </summary>
    static void ParseLeagueCardInviteStateJson(JSONObject jsonLeagueCardInviteStates)
    {
      leagueInviteCardStates.Clear();

      if (jsonLeagueCardInviteStates == null || !jsonLeagueCardInviteStates.IsArray)
      {
        Debug.LogWarning(" ### Unable to parse LeagueCardInviteStates-JSON, object NULL or no ARRAY!");
        return;
      }

      foreach (var jsonCardInviteState in jsonLeagueCardInviteStates.list)
      {
        var leagueCardInviteState = InviteStateData.Parse(jsonCardInviteState);
        if (leagueCardInviteState.Id != -1)
          leagueInviteCardStates.Add(leagueCardInviteState.Id, leagueCardInviteState);
      }
    }

    #endregion


    #region LocalPushNotifications
    
    /// <summary>
    /// Seconds from now until the request time plus the delay. The result is negative once that
    /// moment has passed, and callers skip non-positive values. These helpers use
    /// GetServerOrLocalUtcTime rather than CurrentServerUTCTime.
    /// </summary>
    private static int GetSecondsTillTeamJoinMainNotification()
    {
      return (int)(leagueJoinRequestDate.AddSeconds(Balancing.Instance.LeagueJoinTeamLocalDelayInSeconds) - TimeController.GetServerOrLocalUtcTime()).TotalSeconds;
    }

    private static int GetSecondsTillTeamJoinFirstNotification()
    {
      return (int)(leagueJoinRequestDate.AddSeconds(Balancing.Instance.LeagueJoinTeamFirstNotificationDelayInSeconds) - TimeController.GetServerOrLocalUtcTime()).TotalSeconds;
    }

    private static int GetSecondsTillTeamJoinSecondNotification()
    {
      return (int)(leagueJoinRequestDate.AddSeconds(Balancing.Instance.LeagueJoinTeamSecondNotificationDelayInSeconds) - TimeController.GetServerOrLocalUtcTime()).TotalSeconds;
    }


    /// <summary>
    /// Stored in ObscuredPrefs rather than the league save; -1 when no main notification has been
    /// recorded.
    /// </summary>
    public static int LastJoinTeamMainNotificationId
    {
      get { return ObscuredPrefs.GetInt("LastJoinTeamMainNotificationId", -1); }
      set { ObscuredPrefs.SetInt("LastJoinTeamMainNotificationId", value); }
    }


    /// <summary>
    /// Schedules up to three local notifications for a pending join: the main one at the end of the
    /// verification delay and two at their own configured delays. Only those still in the future
    /// are scheduled. Text comes from localization keys built from the team id, for example team 3
    /// gives "Push.JoinedTeam3.Title".
    /// </summary>
    private static void SetTeamJoinLocalNotifications(int teamId)
    {
      // No local notification controller or notifications disabled
      if (LocalNotificationController.Instance == null || !OptionController.Instance.IsNotificationActivate)
        return;

      // Only the main notification's id is retained. The First and Second notifications below are
      // scheduled without keeping their ids.
      var seconds = GetSecondsTillTeamJoinMainNotification();

      //The Main local Push Notification
      if (seconds > 0)
      {
        string pushTitle = I2.Loc.ScriptLocalization.Get("Push.JoinedTeam" + teamId + ".Title");
        string pushDescription = I2.Loc.ScriptLocalization.Get("Push.JoinedTeam" + teamId + ".Description");

        //Retain value -> used to cancel push notification later on
        LastJoinTeamMainNotificationId = LocalNotificationController.Instance.SetLocalNotification(pushTitle, pushDescription, seconds);
      }



      seconds = GetSecondsTillTeamJoinFirstNotification();

      //The First local Push Notification
      if (seconds > 0)
      {
        string pushTitle = I2.Loc.ScriptLocalization.Get("Push.JoinedTeam" + teamId + ".First.Title");
        string pushDescription = I2.Loc.ScriptLocalization.Get("Push.JoinedTeam" + teamId + ".First.Description");
        LocalNotificationController.Instance.SetLocalNotification(pushTitle, pushDescription, seconds);
      }



      seconds = GetSecondsTillTeamJoinSecondNotification();

      //The Second local Push Notification
      if (seconds > 0)
      {
        string pushTitle = I2.Loc.ScriptLocalization.Get("Push.JoinedTeam" + teamId + ".Second.Title");
        string pushDescription = I2.Loc.ScriptLocalization.Get("Push.JoinedTeam" + teamId + ".Second.Description");
        LocalNotificationController.Instance.SetLocalNotification(pushTitle, pushDescription, seconds);
      }
    }
    
    #endregion
  }
}
