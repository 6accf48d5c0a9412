/*
 * Fades the background image to 0.4 alpha over one second when enabled and back to 0 when
 * disabled, but only during the tutorial or while the Forge screen is current; otherwise alpha is
 * left alone.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class FadeInOutBackground : MonoBehaviour
{
    [SerializeField] private Image background;

    private void OnEnable()
    {
        if (TutorialController.Instance.IsInTutorial ||
            MainUIController.Instance.CurrentGameScreen == GameScreen.Forge)
        {
            DOTween.ToAlpha(() => background.color, x => background.color = x, 0.4f, 1f);
        }
    }

    private void OnDisable()
    {
        if (TutorialController.Instance.IsInTutorial ||
            MainUIController.Instance.CurrentGameScreen == GameScreen.Forge)
        {
            DOTween.ToAlpha(() => background.color, x => background.color = x, 0.0f, 1f);
        }
    }
}
