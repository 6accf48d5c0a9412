/*
 * Shows a dark backdrop image behind overlay screens, updating it on every screen change that
 * arrives while this object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class GuiShowDarkBackground : MonoBehaviour
{
    [SerializeField] private Image image;

    void OnEnable()
    {
        MainUIController.OnGameScreenChanged += MainUIController_OnGameScreenChanged;
    }

    void OnDisable()
    {
        MainUIController.OnGameScreenChanged -= MainUIController_OnGameScreenChanged;
    }

    void MainUIController_OnGameScreenChanged(GameScreen gameScreen)
    {
        // Only these seven screens get the backdrop; any other screen, including the main screen,
        // turns it off.
        if (gameScreen == GameScreen.Forge || gameScreen == GameScreen.ForgeVideoMiniGame || gameScreen == GameScreen.Hero || gameScreen == GameScreen.Leaderboard || gameScreen == GameScreen.Shop || gameScreen == GameScreen.Options || gameScreen == GameScreen.Lobby)
        {
            image.enabled = true;
        }
        else
        {
            image.enabled = false;
        }
    }
}
