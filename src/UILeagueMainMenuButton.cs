/*
 * Main menu league button that shows one child object for the current league phase and mode. On
 * enable it rebuilds the display and subscribes to TimeController ticks. Each tick updates the
 * countdown texts and calls InitLeagueState, which only rebuilds when the phase differs from the
 * last one shown. While server time is unavailable, the button is shown as not active.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using I2.Loc;
using JalraRia;
using JalraRia.SwarmLogic;

public class UILeagueMainMenuButton : MonoBehaviour
{

    [SerializeField]
    private GameObject leagueJoining;
    [SerializeField]
    private GameObject leaguePrewarm;
    [SerializeField]
    private GameObject leagueRunning;
    [SerializeField]
    private GameObject leagueNotActive;
	[SerializeField]
	private GameObject leagueEnded;
	[SerializeField]
	private GameObject leagueAlreadyRunning;

    [SerializeField]
    private GameObject singlePlayerLeagueJoining;
    [SerializeField]
    private GameObject singlePlayerLeagueAlreadyRunning;
    [SerializeField]
    private GameObject singlePlayerLeagueEnded;
    [SerializeField]
    private GameObject singlePlayerLeaguePlaying;


    [SerializeField]
    private Text leagueJoiningTimerText;
    [SerializeField]
    private Text singlePlayerLeagueJoiningTimerText;
    [SerializeField]
    private Text leaguePrewarmTimerText;

    /// <summary>
    /// Last phase shown; it holds the enum's default value until OnEnable first sets it.
    /// </summary>
    private JalraRia.Phase currentPhase;

    void OnEnable()
    {
        InitLeagueState(LeagueController.GetCurrentLeagueState(),true);
        TimeController.OnTickAction += HandleOnTickAction;
    }

    void InitLeagueState(JalraRia.Phase phase, bool init)
    {
        // init is true only from OnEnable, forcing a rebuild. On ticks, changes with the same
        // phase are not reflected until the phase changes or the button is re-enabled, such as
        // joining a team during Playing or switching single-player mode.
        if (currentPhase == phase && !init)
        {
            return;
        }

        currentPhase = phase;

        // All ten objects are hidden first, so at most one is active after the switch.
        leagueJoining.SetActive(false);
        leaguePrewarm.SetActive(false);
        leagueRunning.SetActive(false);
        leagueNotActive.SetActive(false);
		leagueEnded.SetActive (false);
        singlePlayerLeagueJoining.SetActive(false);
        singlePlayerLeagueAlreadyRunning.SetActive(false);
        singlePlayerLeagueEnded.SetActive(false);
        singlePlayerLeaguePlaying.SetActive(false);
		leagueAlreadyRunning.SetActive (false);

        bool singlePlayerLeagueActive = Balancing.Instance.IsSinglePlayerLeagueActive;

        switch (phase)
        {
            case Phase.NotActive:
                leagueNotActive.SetActive(true);
                break;
            case Phase.Joining:
                if (singlePlayerLeagueActive)
                {
                    singlePlayerLeagueJoining.SetActive(true);
                }
                else
                {
                    leagueJoining.SetActive(true);
                }
                break;
            // Prewarm has a single object that is used whether or not single-player mode is on.
            case Phase.Prewarm:
                leaguePrewarm.SetActive(true);
                break;
            case Phase.Playing:
                if (!LeagueController.IsPlayerInLeagueTeam())
                {
                    if (singlePlayerLeagueActive)
                    {
                        singlePlayerLeagueAlreadyRunning.SetActive(true);
                    }
                    else
                    {
						leagueAlreadyRunning.SetActive(true);
                    }
                }
                else
                {
                    if(singlePlayerLeagueActive)
                    {
                        singlePlayerLeaguePlaying.SetActive(true);
                    }
                    else
                    {
                        leagueRunning.SetActive(true);
                    }
                }
                break;
			// Any phase value not listed leaves every object hidden.
			case JalraRia.Phase.Ended:
				if(singlePlayerLeagueActive)
				{
					singlePlayerLeagueEnded.SetActive(true);
				}
				else
				{
					leagueEnded.SetActive(true);
				}
                break;
        }
    }

    void OnDisable()
    {
        TimeController.OnTickAction -= HandleOnTickAction;
    }

    void HandleOnTickAction()
    {
        // Without server time the phase cannot be trusted, so the not-active object is shown and
        // the timers are left untouched.
        if (!TimeController.Instance.ServerTimeIsAvailable) { 
            // We don't know enough about the state of a league at this point
            InitLeagueState(JalraRia.Phase.NotActive, false);
            return;
        }

        // This local hides the field of the same name; the field is only updated inside
        // InitLeagueState.
        JalraRia.Phase currentPhase = LeagueController.GetCurrentLeagueState();

        if (currentPhase == JalraRia.Phase.Joining)
        {
            TimeSpan joiningLeft = LeagueController.GetTimeLeftInLeaguePhase(Phase.Joining);
            string timeStringFromTimeSpan = Helpers.GetTimeStringFromTimeSpan(joiningLeft);
            leagueJoiningTimerText.text = timeStringFromTimeSpan;
            // Both joining texts get the same string, because only one of the two objects is
            // visible at a time.
            singlePlayerLeagueJoiningTimerText.text = timeStringFromTimeSpan;
        }
        if (currentPhase == JalraRia.Phase.Prewarm)
        {
            TimeSpan joiningLeft = LeagueController.GetTimeLeftInLeaguePhase(Phase.Prewarm);
            leaguePrewarmTimerText.text = Helpers.GetTimeStringFromTimeSpan(joiningLeft);
        }

        // Runs after the timer texts are set; it only rebuilds the objects when the phase has
        // changed.
        InitLeagueState(currentPhase,false);
    }
}
