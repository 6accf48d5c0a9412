/*
 * Keeps the highlighted world on the map in step with the UI. Every GuiWorld is told to select one
 * world while the battle screen is current and no feedback screen covers it, and to unselect
 * otherwise. The selection made on enable is delayed through Invoke. Screen-change and feedback
 * events are subscribed in OnEnable and removed in OnDisable.
 */
using UnityEngine;

public class GuiWorldMenu : MonoBehaviour {


	[SerializeField]
	private GuiWorld[] guiWorlds;

	/// <summary>
	/// Makes only the first delayed Init wait 5 seconds; later enables wait 0.5 seconds.
	/// </summary>
	private bool firstStart  = true;

	private void OnEnable()
	{

		if (MainUIController.Instance.CurrentGameScreen == GameScreen.Battle) 
		{
			if (firstStart) 
			{
				Invoke ("Init", 5f);
			} 
			else 
			{
				Invoke ("Init", 0.5f);
			}
		}

		MainUIController.OnGameScreenChanged += HandleOnGameScreenChanged;
		UIFeedbackController.OnFeedbackScreenOpened += HandleOnFeedbackScreenOpened;
		UIFeedbackController.OnFeedbackScreenClosed += HandleOnFeedbackScreenClosed;
	}

	private void OnDisable()
	{
		MainUIController.OnGameScreenChanged -= HandleOnGameScreenChanged;
		UIFeedbackController.OnFeedbackScreenOpened -= HandleOnFeedbackScreenOpened;
		UIFeedbackController.OnFeedbackScreenClosed -= HandleOnFeedbackScreenClosed;
	}

	private void HandleOnGameScreenChanged(GameScreen currentScreen)
	{
		if (currentScreen == GameScreen.Battle) 
		{
			SelectWorld (WorldMapController.Instance.GetHighestUnlockedWorld());
		} 
		else 
		{
			UnSelectWorlds ();
		}
	}

	private void HandleOnFeedbackScreenOpened()
	{
		UnSelectWorlds ();
	}

	private void HandleOnFeedbackScreenClosed()
	{
		// After a feedback screen closes, the selection is worked out again for whichever screen
		// is current.
		HandleOnGameScreenChanged (MainUIController.Instance.CurrentGameScreen);
	}


	private void Init()
	{
		firstStart = false;

		//prevents world selection to override already open wold.
		if (UIFeedbackController.Instance.CurrentFeedbackScreen != FeedbackScreen.None) 
		{
			return;
		}
		
		// Intro story needs the first world to be selected
		if (TutorialController.Instance.CurrentTutorialStep < 3) 
		{
			SelectWorld (WorldMapController.World.Training);
		} 
		else 
		{
			SelectWorld (WorldMapController.Instance.GetHighestUnlockedWorld());
		}
	}

	private void SelectWorld(WorldMapController.World selectedWorld)
	{
		// The same world is passed to every GuiWorld in the array.
		for (int i = 0; i < guiWorlds.Length; i++) 
		{
			guiWorlds [i].SelectWorld (selectedWorld);
		}
	}

	private void UnSelectWorlds()
	{
		for (int i = 0; i < guiWorlds.Length; i++) 
		{
			guiWorlds [i].UnSelectWorld ();
		}
	}
}
