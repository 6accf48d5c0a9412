/*
 * Plays ruby animations for the top bar on the Animator attached to the same object, in response
 * to static events. It fires a "StartGet" trigger when rubies increase or when leaderboard rubies
 * are collected, and a "StartNotEnough" trigger when the player lacks rubies. Handlers are
 * subscribed while the object is enabled and removed when it is disabled.
 */
using UnityEngine;

public class TriggerTopBarRubiesAnimation : MonoBehaviour
{
    Animator currentAnimator = null;

    void Awake()
    {
        currentAnimator = this.GetComponent<Animator>();
    }

    void OnEnable()
    {
        Player.OnPlayerRubiesChanged += HandleOnPlayerRubiesChanged;
        Player.OnPlayerNotEnoughRubies += HandleOnPlayerNotEnoughRubies;
        GuiLeaderboardResult.OnLeaderboardRubiesCollected += HandleOnPlayerNotEnoughRubiesSimple;
    }

    void OnDisable()
    {
        Player.OnPlayerRubiesChanged -= HandleOnPlayerRubiesChanged;
        Player.OnPlayerNotEnoughRubies -= HandleOnPlayerNotEnoughRubies;
        GuiLeaderboardResult.OnLeaderboardRubiesCollected -= HandleOnPlayerNotEnoughRubiesSimple;
    }

    void HandleOnPlayerNotEnoughRubiesSimple()
    {
        // Passing increase as true makes a leaderboard collection play the same gain animation.
        // The ruby amount is ignored by the handler.
        HandleOnPlayerRubiesChanged(0, true);
    }

    void HandleOnPlayerNotEnoughRubies()
    {
        if (currentAnimator != null)
        {
            currentAnimator.SetTrigger("StartNotEnough");
        }
    }

    void HandleOnPlayerRubiesChanged(int rubies, bool increase)
    {
        if (currentAnimator != null && increase)
        {
            currentAnimator.SetTrigger("StartGet");
        }
    }
}
