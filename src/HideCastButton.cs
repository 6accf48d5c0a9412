/*
 * Shows the cast UI only on the battle screen, switching it at each screen change; nothing is set
 * on enable before the first change.
 */
using UnityEngine;

public class HideCastButton : MonoBehaviour {

	[SerializeField]
	private GameObject castUI;

	private void OnEnable()
	{
		MainUIController.OnGameScreenChanged += HandleOnGameScreenChanged;
	}

	private void OnDisable()
	{
		MainUIController.OnGameScreenChanged -= HandleOnGameScreenChanged;
	}

	private void HandleOnGameScreenChanged(GameScreen gameScreen)
	{
		if (gameScreen == GameScreen.Battle) {
			castUI.SetActive (true);
		} else {
			castUI.SetActive (false);
		}
	}
}
