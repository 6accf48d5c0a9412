/*
 * Holds the player options and app-usage bookkeeping as a singleton, keeping values in
 * ObscuredPrefs and in a JSON save object. LoadValues reads from the save JSON, or from the
 * per-key prefs when none is given, and SaveValues writes both stores. When a save game loads, it
 * applies the stored language and runs a one-time quality guess from hardware. At a match start it
 * may run an FPS test whose average, reported once the game result is known, moves CurrentQuality
 * one step up or down. It also counts app starts and records UTC start and pause times, treating a
 * resume after more than 30 minutes as a new start.
 */
using UnityEngine;
using System;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using ExitGames.Client.Photon;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using JalraRia;

public class OptionController : MonoBehaviour
{
    public static OptionController Instance;
    /// <summary>
    /// Assigned by LoadValues, the hardware guess and the FPS test; SaveValues stores it as an int
    /// under QualitySettings.
    /// </summary>
    public Enums.Quality CurrentQuality;
    public Color PlayerColor;

    bool isSaveEnergyMode;
    /// <summary>
    /// The setter also writes Application.targetFrameRate; while this is true
    /// StartMatchFpsPerformanceTest refuses to run.
    /// </summary>
    public bool IsSaveEnergyMode
    {
        get
        {
            return isSaveEnergyMode;
        }
        set
        {
            isSaveEnergyMode = value;
            if (isSaveEnergyMode)
            {
                Application.targetFrameRate = 30;
            }
            else
            {
                Application.targetFrameRate = 30;
            }
        }
    }

    public bool IsNotificationActivate;

    /// <summary>
    /// Reads and writes go straight to ObscuredPrefs with no backing field, so ++AppStartCounter is
    /// a prefs read followed by a prefs write.
    /// </summary>
    public int AppStartCounter {
        get {
            return ObscuredPrefs.GetInt("AppStartCounter");
        }
        private set {
            ObscuredPrefs.SetInt("AppStartCounter", value);
        }
    }

    /// <summary>
    /// Stored as an int Unix timestamp. A missing key stores and returns the current server or
    /// local UTC time; a stored value of 0 or less returns the current time without storing it.
    /// </summary>
    public DateTime LastUtcAppStartTime
    {
        get
        {
            DateTime lastUtcAppStartTime;
            if (ObscuredPrefs.HasKey("LastUtcAppStartTime"))
            {
                int lastUtcAppStartTimestamp = ObscuredPrefs.GetInt("LastUtcAppStartTime");
                lastUtcAppStartTime = lastUtcAppStartTimestamp > 0 ? Helpers.TimeFromUnixTimestamp(lastUtcAppStartTimestamp) : TimeController.GetServerOrLocalUtcTime();
            }
            else
            {
                lastUtcAppStartTime = TimeController.GetServerOrLocalUtcTime();
                this.LastUtcAppStartTime = lastUtcAppStartTime;
            }
            return lastUtcAppStartTime;
        }
        set
        {
            ObscuredPrefs.SetInt("LastUtcAppStartTime", Helpers.UnixTimestampFromDateTime(value));
        }
    }

    /// <summary>
    /// Same encoding as LastUtcAppStartTime, but a missing key returns the current time without
    /// writing it back.
    /// </summary>
    public DateTime LastUtcAppPauseTime
    {
        get
        {
            if (ObscuredPrefs.HasKey("LastUtcAppPauseTime"))
            {
                int lastUtcAppPauseTimestamp = ObscuredPrefs.GetInt("LastUtcAppPauseTime");
                return lastUtcAppPauseTimestamp > 0 ? Helpers.TimeFromUnixTimestamp(lastUtcAppPauseTimestamp) : TimeController.GetServerOrLocalUtcTime();
            }
            return TimeController.GetServerOrLocalUtcTime();
        }
        set
        {
            ObscuredPrefs.SetInt("LastUtcAppPauseTime", Helpers.UnixTimestampFromDateTime(value));
        }
    }

    int languageId;
    /// <summary>
    /// When no LanguageId pref exists, the getter finds the index of the current localization
    /// language in the language list, stores it in prefs and returns it. Otherwise, or when no
    /// language matches, it returns the field, which only LoadValues and ChangeLanguage set.
    /// </summary>
    public int LanguageId
    {
        get
        {
            if (!ObscuredPrefs.HasKey("LanguageId"))
            {
                var languages = I2.Loc.LocalizationManager.GetAllLanguages();
                for (int i = 0; i < languages.Count; i++)
                {
                    if (languages[i].Equals((I2.Loc.LocalizationManager.CurrentLanguage)))
                    {
                        ObscuredPrefs.SetInt("LanguageId", i);
                        return i;
                    }
                }
            }

            return languageId;
        }
        private set
        {
            languageId = value;
        }
    }

    int playerColorId;
    /// <summary>
    /// The setter writes through to ObscuredPrefs at once; the getter returns only the field.
    /// </summary>
    public int PlayerColorId
    {
        get
        {
            return playerColorId;
        }
        private set
        {
            playerColorId = value;
            ObscuredPrefs.SetInt("PlayerColorId", value);
        }
    }

    CloudRegionCode preferedRegion = CloudRegionCode.none;

    /// <summary>
    /// Setting a different region calls ConnectToPhoton(true), while assigning the current value
    /// does nothing, so LoadValues can reapply a stored region without reconnecting.
    /// </summary>
    public CloudRegionCode PreferedRegion
    {
        get
        {
            return this.preferedRegion;
        }
        private set
        {
            //check if prevoius PreferedRegion not equal and if same then discard new PreferedRegion
            if (this.preferedRegion == value)
            {
                return;
            }
            this.preferedRegion = value;
            NetworkController.Instance.ConnectToPhoton(true);
        }
    }

    /// <summary>
    /// These values define in which FPS-Area the Game should stay
    /// For Example low = 30, high = 40 --> messured FPS below 30 lowers the quality, 40 or more raises it
    /// </summary>
    [SerializeField]
    private int lowFpsValue = 30;
    [SerializeField]
    private int highFpsValue = 50;

    /// <summary>
    /// When true, each test forces CurrentQuality to Medium first, so the result moves quality from
    /// Medium.
    /// </summary>
    [SerializeField]
    private bool userMediumQualityForPerfTest = true;

    /// <summary>
    /// One sample per second from FpsMessuringCoroutine; cleared at each test start.
    /// </summary>
    private List<float> messuredGameFps = new List<float>();

    /// <summary>
    /// Limits CheckDevicePerformance to one run per session, in addition to the persisted
    /// DidInitialPerformanceCheck.
    /// </summary>
    bool isDeviceSetup;

    // Use this for initialization
    void Awake()
    {
        // The save-load subscription is made here and removed in OnDestroy, so a load is seen even
        // while the component is disabled.
        Instance = this;
        SaveController.OnSaveGameLoaded += OnSaveGameLoaded;
        this.IsNotificationActivate = true;
    }

    /// <summary>
    /// Handle of the pending WaitToSetAppStartTime, null when none runs; SetInitialAppStartTime
    /// uses it to avoid starting a second one.
    /// </summary>
    Coroutine setAppStartTimeTask = null;

    void Start()
    {
        ++this.AppStartCounter;

        SetInitialAppStartTime();
    }

    private void SetInitialAppStartTime()
    {
        if (setAppStartTimeTask == null)
        {
            this.setAppStartTimeTask = StartCoroutine(WaitToSetAppStartTime());
        }
    }

    /// <summary>
    /// Polls once a second until the time controller exists and reports server time, then records
    /// that server time as the app start.
    /// </summary>
    IEnumerator WaitToSetAppStartTime()
    {
        while (TimeController.Instance == null || !TimeController.Instance.ServerTimeIsAvailable)
        {
            yield return new WaitForSeconds(1.0f);
        }

        LastUtcAppStartTime = TimeController.Instance.CurrentServerUTCTime;
        setAppStartTimeTask = null;
    }

    void OnEnable()
    {
        NetworkController.OnMatchStated += HandleOnMatchStated;
        GuiLeaderboardResult.OnGameResultKnown += this.OnGameResultKnown;
    }

    void OnDisable()
    {
        NetworkController.OnMatchStated -= HandleOnMatchStated;
        GuiLeaderboardResult.OnGameResultKnown -= this.OnGameResultKnown;
    }

    void OnDestroy()
    {
        SaveController.OnSaveGameLoaded -= OnSaveGameLoaded;
    }

    void OnSaveGameLoaded()
    {
        ChangeLanguage(LanguageId);

        this.CheckDevicePerformance();
    }

    /// <summary>
    /// On pause, stops any pending start-time wait and records the pause time. On resume, more than
    /// 30 minutes since the recorded pause counts as a new app start. For example, a pause at 10:00
    /// and a resume at 10:31 UTC is 31 minutes, so the counter rises; a resume at 10:20 leaves it
    /// alone.
    /// </summary>
    public void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            if (setAppStartTimeTask != null)
            {
                this.StopCoroutine(this.setAppStartTimeTask);
                this.setAppStartTimeTask = null;
            }
            this.LastUtcAppPauseTime = TimeController.GetServerOrLocalUtcTime();
        }
        else
        {
            if ((TimeController.GetServerOrLocalUtcTime() - this.LastUtcAppPauseTime).TotalMinutes > 30.0)
            {
                this.LastUtcAppStartTime = TimeController.GetServerOrLocalUtcTime();
                ++this.AppStartCounter;
            }
        }
    }

    /// <summary>
    /// Skipped once an FPS test has ever completed (persisted flag) or once it has already run this
    /// session.
    /// </summary>
    void CheckDevicePerformance()
    {
        if (this.DidInitialPerformanceCheck)
        {
            return;
        }

        if (this.isDeviceSetup)
        {
            return;
        }

        this.DetectAndroidDevicePerformanceAndSetupDevice();
        this.isDeviceSetup = true;
    }

    /// <summary>
    /// A negative memory value is treated as 2048 MB. Memory below 400 MB lowers Unity's quality
    /// level twice, and below 600 MB once. CurrentQuality then depends only on core count: two or
    /// fewer cores give Low, more give Medium.
    /// </summary>
    void DetectAndroidDevicePerformanceAndSetupDevice()
    {
        int memory = SystemInfo.systemMemorySize;
        DebugController.Log("SystemInfo.systemMemorySize = " + memory);
        if (memory < 0)
        {
            memory = 2048;
        }
        if (memory < 400) // 'Galaxy Ace'
        {
            QualitySettings.DecreaseLevel();       // set on low
        }
        if (memory < 600) // 'Nexus One - 512MB, Huawei Ideos - 458MB'
        {
            QualitySettings.DecreaseLevel();       // go furhter down to really low
        }

        if (SystemInfo.processorCount <= 2)
        {
            this.CurrentQuality = Enums.Quality.Low;
        }
        else
        {
            this.CurrentQuality = Enums.Quality.Medium;
        }
    }

    public bool IsRunningPerformanceTest { get; private set; }

    bool DidInitialPerformanceCheck
    {
        get
        {
            return ObscuredPrefs.GetInt("DidInitialPerformanceCheck") > 0;
        }
        set
        {
            ObscuredPrefs.SetInt("DidInitialPerformanceCheck", value ? 1 : 0);
        }
    }
    bool DidRealMatchPerformanceCheck
    {
        get
        {
            return ObscuredPrefs.GetInt("DidRealMatchPerformanceCheck") > 0;
        }
        set
        {
            ObscuredPrefs.SetInt("DidRealMatchPerformanceCheck", value ? 1 : 0);
        }
    }

    float previousTargetFrameRate = 0.0f;

    internal void ReportUserChangedQualitySettings(Enums.Quality oldQualitySettings)
    {
        // Relies on enum order, where a larger value means lower quality (High = 0, as the options
        // dropdown lists them). Only a downgrade by the user re-arms the real-match test.
        if (CurrentQuality > oldQualitySettings)
        {
            this.DidRealMatchPerformanceCheck = false;
        }
    }

    /// <summary>
    /// A test runs if no test has ever completed, or outside the tutorial while the real-match test
    /// is still pending, either because it never ran or because a user downgrade re-armed it.
    /// </summary>
    void HandleOnMatchStated()
    {
        if (!DidInitialPerformanceCheck || ((!TutorialController.Instance.IsInTutorial) && !this.DidRealMatchPerformanceCheck))
        {
            this.StartMatchFpsPerformanceTest();
        }
    }

    void StartMatchFpsPerformanceTest()
    {
        if (this.IsSaveEnergyMode)
        {
            DebugController.Log("Unable to start Performance Test during SaveEnergyMode!");
            return;
        }

        // The frame rate is saved only when no test is running, so a restart during a test does
        // not save the uncapped -1 as the value to restore.
        if (!this.IsRunningPerformanceTest)
        {
            previousTargetFrameRate = Application.targetFrameRate;
        }
        // -1 removes the frame cap so the measured FPS shows what the device can reach.
        Application.targetFrameRate = -1;

        if (this.userMediumQualityForPerfTest)
        {
            this.CurrentQuality = Enums.Quality.Medium;
        }
        this.IsRunningPerformanceTest = true;

        // Restarting stops the old sampler and clears the samples, so each test averages only its
        // own readings.
        if (fpsMessuringCoroutine != null)
        {
            this.StopCoroutine(fpsMessuringCoroutine);
        }
        messuredGameFps.Clear();
        fpsMessuringCoroutine = this.StartCoroutine(this.FpsMessuringCoroutine());
    }

    Coroutine fpsMessuringCoroutine = null;

    IEnumerator FpsMessuringCoroutine()
    {
        DebugController.Log("Starting Performance test now!");

        // The do-while always takes at least one sample and ends on the next tick after
        // IsRunningPerformanceTest turns false.
        do
        {
            messuredGameFps.Add((float)NetworkController.Instance.Fps);
            yield return new WaitForSeconds(1.0f);
        }
        while (this.IsRunningPerformanceTest);
    }

    /// <summary>
    /// Restores the saved frame rate and averages the samples only when there are at least 20,
    /// about 20 seconds at one sample per second. For example, 25 samples summing to 1000 give 40
    /// FPS. The running flag is cleared even when no test was running.
    /// </summary>
    void OnGameResultKnown(int rank)
    {
        if (this.IsRunningPerformanceTest)
        {
            Application.targetFrameRate = (int)this.previousTargetFrameRate;
            if (messuredGameFps.Count >= 20)
            {
                float avgFps = messuredGameFps.Sum();
                avgFps /= messuredGameFps.Count;
                ReportFpsMessuringResult(avgFps, messuredGameFps.Count);
            }
            else
            {
                DebugController.Log("Performance test ended to early. More than 20 Samples are required for a valid test!");
            }
        }
        this.IsRunningPerformanceTest = false;
    }

    void ReportFpsMessuringResult(float avgFps, int samples)
    {
        DebugController.Log("Performance-Test result is an average of " + avgFps + " FPS calculated out of " + samples + " samples");
        // With the defaults 30 and 50, an average of 28 lowers quality, 50 or more raises it, and
        // anything from 30 up to just under 50 keeps it.
        if (avgFps < lowFpsValue)
        {
            DebugController.Log("FPS below " + lowFpsValue + ", lower Quality now!");
            LowerQualitySettings();
        }
        else if (avgFps >= highFpsValue)
        {
            DebugController.Log("FPS over " + highFpsValue + ", increase Quality now");
            IncreaseQualitySettings();
        }
        else
        {
            DebugController.Log("FPS within optimal area of " + (lowFpsValue + 1) + " and " + highFpsValue + ", stay at " + CurrentQuality + " Quality!");
        }

        // The initial check is marked done even in the tutorial; the real-match flag is set only
        // outside it.
        DidInitialPerformanceCheck = true;
        if ((!TutorialController.Instance.IsInTutorial) && !this.DidRealMatchPerformanceCheck)
        {
            this.DidRealMatchPerformanceCheck = true;
        }
        fpsMessuringCoroutine = null;
    }

    /// <summary>
    /// Moves one level up, and High stays High; only CurrentQuality changes here.
    /// </summary>
    void IncreaseQualitySettings()
    {
        switch (CurrentQuality)
        {
            case Enums.Quality.Medium:
                CurrentQuality = Enums.Quality.High;
                break;
            case Enums.Quality.Low:
                CurrentQuality = Enums.Quality.Medium;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Moves one level down, and Low stays Low.
    /// </summary>
    void LowerQualitySettings()
    {
        switch (CurrentQuality)
        {
            case Enums.Quality.High:
                CurrentQuality = Enums.Quality.Medium;
                break;
            case Enums.Quality.Medium:
                CurrentQuality = Enums.Quality.Low;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Multiplies both sides of the current screen resolution by factor, rounds them and applies
    /// the result fullscreen; for example, 2048x1536 at 0.5 becomes 1024x768.
    /// </summary>
    private void ScaleResolution(float factor)
    {
        Resolution res = Screen.currentResolution;
        res.height = Mathf.RoundToInt(res.height * factor);
        res.width = Mathf.RoundToInt(res.width * factor);
        Screen.SetResolution(res.width, res.height, true);

        DebugController.Log("iPad detected, set resolution to " + res.width + "x" + res.height + ", factor x" + factor);
    }

    /// <summary>
    /// Without JSON, values come from the per-key prefs and the method returns early without
    /// touching the app-start data. With JSON, each missing field falls back to the current value
    /// or to 0 or none. Timestamps are applied only when positive, so a missing time leaves the
    /// stored one unchanged.
    /// </summary>
    public void LoadValues(JSONObject jsonOptions)
    {
        #region backwards Compatibility
        if (jsonOptions == null)
        {
            this.CurrentQuality = (Enums.Quality)ObscuredPrefs.GetInt("QualitySettings", (int)Enums.Quality.Medium);
            this.LanguageId = ObscuredPrefs.GetInt("LanguageId");
            this.IsSaveEnergyMode = ObscuredPrefs.GetInt("IsSaveEnergyMode", 0) != 0;
            this.IsNotificationActivate = ObscuredPrefs.GetInt("IsNotificationActivate", this.IsNotificationActivate ? 1 : 0) != 0;
            this.PlayerColorId = ObscuredPrefs.GetInt("PlayerColorId");
            // Assigning PreferedRegion reconnects only when the value differs from the current
            // one.
            this.PreferedRegion = (CloudRegionCode)ObscuredPrefs.GetInt("PreferedRegion", (int)CloudRegionCode.none);
            return;
        }
        #endregion

        int qualitySettings;
        jsonOptions.GetField(out qualitySettings, "QualitySettings", (int)CurrentQuality);
        this.CurrentQuality = (Enums.Quality)qualitySettings;

        int languageId;
        // Reading LanguageId as the default may first store the current language index in prefs.
        jsonOptions.GetField(out languageId, "LanguageId", (int)this.LanguageId);
        LanguageId = languageId;

        int isSaveEnergyMode;
        jsonOptions.GetField(out isSaveEnergyMode, "IsSaveEnergyMode", 0);
        this.IsSaveEnergyMode = isSaveEnergyMode != 0;

        int isNotificationActivate;
        jsonOptions.GetField(out isNotificationActivate, "IsNotificationActivate", this.IsNotificationActivate ? 1 : 0);
        IsNotificationActivate = isNotificationActivate != 0;

        int playerColorId;
        jsonOptions.GetField(out playerColorId, "PlayerColorId", this.PlayerColorId);
        this.PlayerColorId = playerColorId;

        int preferedRegion;
        jsonOptions.GetField(out preferedRegion, "PreferedRegion", (int)CloudRegionCode.none);
        this.PreferedRegion = (CloudRegionCode)preferedRegion;

        int appStartCounter;
        jsonOptions.GetField(out appStartCounter, "AppStartCounter", 0);
        this.AppStartCounter = appStartCounter;

        int appStartTimestamp;
        jsonOptions.GetField(out appStartTimestamp, "LastUtcAppStartTime", 0);
        if (appStartTimestamp > 0)
        {
            this.LastUtcAppStartTime = Helpers.TimeFromUnixTimestamp(appStartTimestamp);
        }

        int appPauseTimestamp;
        jsonOptions.GetField(out appPauseTimestamp, "LastUtcAppPauseTime", 0);
        if (appPauseTimestamp > 0)
        {
            this.LastUtcAppPauseTime = Helpers.TimeFromUnixTimestamp(appPauseTimestamp);
        }
    }

    /// <summary>
    /// Writes each option to both ObscuredPrefs and the JSON. The app-start counter and times go
    /// only into the JSON, since their properties already write prefs on every set. Reading
    /// LastUtcAppStartTime here may itself store the current time when none is stored.
    /// </summary>
    public JSONObject SaveValues()
    {
        JSONObject jsonOptions = new JSONObject();

        ObscuredPrefs.SetInt("QualitySettings", (int)CurrentQuality);
        jsonOptions.AddField("QualitySettings", (int)CurrentQuality);

        ObscuredPrefs.SetInt("LanguageId", LanguageId);
        jsonOptions.AddField("LanguageId", LanguageId);

        ObscuredPrefs.SetInt("IsSaveEnergyMode", this.IsSaveEnergyMode ? 1 : 0);
        jsonOptions.AddField("IsSaveEnergyMode", this.IsSaveEnergyMode ? 1 : 0);

        ObscuredPrefs.SetInt("IsNotificationActivate", this.IsNotificationActivate ? 1 : 0);
        jsonOptions.AddField("IsNotificationActivate", this.IsNotificationActivate ? 1 : 0);

        ObscuredPrefs.SetInt("PlayerColorId", PlayerColorId);
        jsonOptions.AddField("PlayerColorId", PlayerColorId);

        ObscuredPrefs.SetInt("PreferedRegion", (int)this.PreferedRegion);
        jsonOptions.AddField("PreferedRegion", (int)this.PreferedRegion);
 
        jsonOptions.AddField("AppStartCounter", AppStartCounter);
        jsonOptions.AddField("LastUtcAppStartTime", Helpers.UnixTimestampFromDateTime(LastUtcAppStartTime));
        jsonOptions.AddField("LastUtcAppPauseTime", Helpers.UnixTimestampFromDateTime(LastUtcAppPauseTime));

        return jsonOptions;
    }

    /// <summary>
    /// Clamps the index into the language list, so 7 with five languages becomes 4, and applies
    /// that language. Only when the index differs from LanguageId does it notify the server and
    /// then store the new id.
    /// </summary>
    public void ChangeLanguage(int newLanguageId)
    {
        string previousLanguage = I2.Loc.LocalizationManager.CurrentLanguage;

        var languages = I2.Loc.LocalizationManager.GetAllLanguages();
        newLanguageId = Mathf.Clamp(newLanguageId, 0, languages.Count - 1);

        I2.Loc.LocalizationManager.CurrentLanguage = languages[newLanguageId];

        if (LanguageId != newLanguageId)
        {
            ServerCommunicationController.Instance.UpdateUser(string.Empty);
            LanguageId = newLanguageId;
        }
    }

    public void ChangePlayerColor(int newPlayerColorId)
    {
        this.PlayerColorId = newPlayerColorId;
    }

    public void ChangePreferedRegion(CloudRegionCode regionCode)
    {
        this.PreferedRegion = regionCode;
    }
}
