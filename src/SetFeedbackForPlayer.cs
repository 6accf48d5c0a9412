/*
 * Shows a feedback message to the player by writing the text to a label and firing the
 * "StartFeedbackPlayer" animator trigger, if an animator is on the object.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetFeedbackForPlayer : MonoBehaviour 
{
    [SerializeField]
    Text textFeedbackPlayer;
    Animator animator;
    string feedbackText;

    void Awake()
    {
        animator = GetComponent<Animator>();
    }

    public void InitPlayerFeedback(string text)
    {
        feedbackText = text;
        PlayPlayerFeedbackAnimation();
    }

    void PlayPlayerFeedbackAnimation()
    {
        textFeedbackPlayer.text = feedbackText;
        // The label text is set even without an animator; only the trigger is skipped.
        if(animator != null)
        {
            animator.SetTrigger("StartFeedbackPlayer");
        }
        DebugController.Log("### feedbackText: " + feedbackText);
    }
}
