/*
 * Plays the pre-match countdown when the panel is enabled and announces it through three static
 * events: started, each remaining second, and ended. Outside tutorial step 0 it counts 3, 2, 1 and
 * GO one second apart with a punch-scale on the text, spawns the player's units at GO and opens
 * the game UI one second later. At step 0 it only raises started and, after one second, ended.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GuiMatchStart : MonoBehaviour
{
    [SerializeField]
    private Animator animator;

    [SerializeField]
    private Text TextCountdown;

    public delegate void OnMatchCountdownStartedHandler();
    public static event OnMatchCountdownStartedHandler OnMatchCountdownStarted;

    public delegate void OnMatchCountdownTimerChangedHandler(int secondsToStartLeft);
    public static event OnMatchCountdownTimerChangedHandler OnMatchCountdownTimerChanged;

    public delegate void OnMatchCountdownEndedHandler();
    public static event OnMatchCountdownEndedHandler OnMatchCountdownEnded;

    private void OnEnable()
    {
        TextCountdown.text = string.Empty;

        // The coroutines are started by name, so they are stopped by name; re-enabling the panel
        // restarts the countdown instead of running a second one alongside.
        StopCoroutine("Animate");
        StopCoroutine("AnimateTutorial");

        if (TutorialController.Instance.CurrentTutorialStep == 0) {
            StartCoroutine("AnimateTutorial");
        } else {
            StartCoroutine("Animate");
        }

        if (animator != null) {
            animator.SetTrigger("Start");
        }
    }

    private IEnumerator Animate()
    {
        if (OnMatchCountdownStarted != null) {
            OnMatchCountdownStarted();
        }

        TextCountdown.transform.localScale = Vector3.one;
        TextCountdown.text = "3";
        iTween.PunchScale(TextCountdown.gameObject, new Vector3(2f, 1f, 1f), 0.95f);

        if (OnMatchCountdownTimerChanged != null) {
            OnMatchCountdownTimerChanged(3);
        }

        yield return new WaitForSeconds(1f);

        // Scale is reset and the running tween stopped, and the next punch starts only after the
        // end of the frame.
        TextCountdown.text = "2";
        TextCountdown.transform.localScale = Vector3.one;
        iTween.Stop(TextCountdown.gameObject);
        yield return new WaitForEndOfFrame();
        iTween.PunchScale(TextCountdown.gameObject, new Vector3(2f, 1f, 1f), 0.95f);

        if (OnMatchCountdownTimerChanged != null) {
            OnMatchCountdownTimerChanged(2);
        }

        yield return new WaitForSeconds(1f);

        TextCountdown.text = "1";
        TextCountdown.transform.localScale = Vector3.one;
        iTween.Stop(TextCountdown.gameObject);
        yield return new WaitForEndOfFrame();
        iTween.PunchScale(TextCountdown.gameObject, new Vector3(2f, 1f, 1f), 0.95f);

        if (OnMatchCountdownTimerChanged != null) {
            OnMatchCountdownTimerChanged(1);
        }

        yield return new WaitForSeconds(1f);

        // Create swarm
        if (SwarmGroupController.Instance != null) {
            SwarmGroupController.Instance.Respawn(NetworkController.Instance.UsedSlot, false);
        } else {
            UnitCreator.Instance.StartCreatePlayer(true);
        }

        TextCountdown.text = "GO!!";
        TextCountdown.transform.localScale = Vector3.one;
        iTween.PunchScale(TextCountdown.gameObject, new Vector3(2f, 1f, 1f), 0.95f);

        // Listeners get 0 at GO, so the timer values run 3, 2, 1, 0, about a second apart.
        if (OnMatchCountdownTimerChanged != null) {
            OnMatchCountdownTimerChanged(0);
        }

        yield return new WaitForSeconds(1f);

        if (OnMatchCountdownEnded != null) {
            OnMatchCountdownEnded();
        }

        this.ShowGameUI();
    }

    /// <summary>
    /// The tutorial version shows no numbers, spawns nothing and does not call ShowGameUI.
    /// </summary>
    private IEnumerator AnimateTutorial()
    {
        if (OnMatchCountdownStarted != null) {
            OnMatchCountdownStarted();
        }

        yield return new WaitForSeconds(1f);

        if (OnMatchCountdownEnded != null) {
            OnMatchCountdownEnded();
        }
    }

    private void ShowGameUI()
    {
        GUIController.Instance.StartGameUI(false);
    }
}
