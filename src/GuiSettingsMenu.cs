/*
 * Closes the settings menu by opening the main screen instead.
 */
using UnityEngine;
using UnityEngine.UI;

public class GuiSettingsMenu : MonoBehaviour 
{

	public void ActionClose()
	{
		MainUIController.Instance.OpenScreen(GameScreen.MainScreen, null, null, null);
	}
}
