using System;
using CodeStage.AntiCheat.ObscuredTypes;
using JalraRia;
using UnityEngine;

/// <summary>
/// The running competition: reach Balancing's CompetitionTarget more of its statistic
/// (CompetitionType) than the player had when it started. Remembers the statistic's value and the
/// time at the start; a competition of another statistic starts anew.
/// </summary>
public class CompetitionController : MonoBehaviour
{
    public static CompetitionController Instance;

    private const string SaveKey = "CompetitionData";

    private bool isStarted;
    private PlayerStats.StatType competitionType;
    private long startedValue;
    private DateTime startedDateTime;

    void Awake()
    {
        Instance = this;
    }

    void OnEnable()
    {
        SaveController.OnSaveGameLoaded += CheckCompetition;
        Balancing.OnBalancingUpdated += CheckCompetition;
    }

    void OnDisable()
    {
        SaveController.OnSaveGameLoaded -= CheckCompetition;
        Balancing.OnBalancingUpdated -= CheckCompetition;
    }

    /// <summary>
    /// The competition statistic's value when the competition started.
    /// </summary>
    public long GetCompetitionStartedValue()
    {
        CheckCompetition();
        return startedValue;
    }

    public DateTime GetCompetitionStartedDateTime()
    {
        CheckCompetition();
        return startedDateTime;
    }

    /// <summary>
    /// Starts the competition Balancing names unless it is the one running.
    /// </summary>
    private void CheckCompetition()
    {
        if (Balancing.Instance == null || PlayerStats.Instance == null)
        {
            return;
        }
        if (isStarted && competitionType == Balancing.Instance.CompetitionType)
        {
            return;
        }

        isStarted = true;
        competitionType = Balancing.Instance.CompetitionType;
        startedValue = PlayerStats.Instance.GetScore(competitionType);
        startedDateTime = TimeController.Instance != null ? TimeController.Instance.CurrentServerUTCTime : DateTime.UtcNow;
    }

    /// <summary>
    /// Reads the running competition from the save game, or, given null, from ObscuredPrefs.
    /// </summary>
    public void LoadValues(JSONObject jsonCompetition = null)
    {
        if (jsonCompetition == null)
        {
            string saved = ObscuredPrefs.GetString(SaveKey, string.Empty);
            jsonCompetition = string.IsNullOrEmpty(saved) ? new JSONObject(JSONObject.Type.OBJECT) : new JSONObject(saved);
        }

        string type;
        isStarted = jsonCompetition.GetField(out type, "CompetitionType") && Enum.TryParse(type, out competitionType);
        jsonCompetition.GetField(out startedValue, "StartedValue", 0);
        long startedTimestamp;
        jsonCompetition.GetField(out startedTimestamp, "StartedDateTime", 0);
        startedDateTime = Helpers.TimeFromUnixTimestamp((int)startedTimestamp);
    }

    public JSONObject SaveValues()
    {
        JSONObject jsonCompetition = new JSONObject(JSONObject.Type.OBJECT);
        if (isStarted)
        {
            jsonCompetition.AddField("CompetitionType", competitionType.ToString());
            jsonCompetition.AddField("StartedValue", startedValue);
            jsonCompetition.AddField("StartedDateTime", Helpers.UnixTimestampFromDateTime(startedDateTime));
        }

        ObscuredPrefs.SetString(SaveKey, jsonCompetition.ToString());
        return jsonCompetition;
    }
}
