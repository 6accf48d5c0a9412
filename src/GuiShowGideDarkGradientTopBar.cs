/*
 * Shows the gradient image only while the main UI is on the main screen. It checks once on enable,
 * covering any change made while it was disabled, and again on every screen change.
 */
using UnityEngine;
using UnityEngine.UI;

public class GuiShowGideDarkGradientTopBar : MonoBehaviour {

  [SerializeField]
  private Image gradientImage;
  
  private void OnEnable() {
    MainUIController.OnGameScreenChanged += HandleOnGameScreenChanged;
    HandleOnGameScreenChanged(MainUIController.Instance.CurrentGameScreen);
  }
  
  private void OnDisable() {
    MainUIController.OnGameScreenChanged -= HandleOnGameScreenChanged;
  }

  private void HandleOnGameScreenChanged(GameScreen gameScreen) {
    gradientImage.enabled = gameScreen == GameScreen.MainScreen;
  }
}
