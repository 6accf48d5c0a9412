using UnityEngine;
using UnityEngine.UI;

public class GuiWorld : MonoBehaviour
{
	#region EVENTS

	public delegate void OnWorldSelectedHandler(WorldMapController.World selectedWorld);
	public static event OnWorldSelectedHandler OnWorldSelected;		//Dipanggil Ketika World Button Terpilih

	public delegate void OnLockedWorldTappedHandler();
	public static event OnLockedWorldTappedHandler OnLockedWorldTapped;		//Dipanggil Ketika LOCKED World Button Terpilih

	#endregion
	#region PRIVATE  SERIALIZABLE FIELDS

	[SerializeField] private Animator animator;
	[SerializeField] private Animator worldAnimator;
	
	[SerializeField] private int requiredNationLevel;			// Required Level untuk Membuka World nya
	[SerializeField] private WorldMapController.World currentWorld;			// World yang Dipilih

	[SerializeField] private Image overlay;			// World Button Overlay
	[SerializeField] private GameObject worldFX;			// World Button FX

	[SerializeField] private Image worldButtonImage;			// World Button Image
	[SerializeField] private Text unlockLevelText;				// World Level Unlock

	#endregion
	#region PRIVATE FIELDS

	private bool isSelectedWorld;
	private bool isCurrentWorldUnlocked;

	private Color normalWorldButtonImageColor = Color.white;
	private Color notSelectedWorldButtonImageColor = new Color(120.0f / 255, 120.0f / 255, 120.0f / 255, 1);
	private Color lockedWorldButtonImageColor = new Color(65.0f / 255, 65.0f / 255, 65.0f / 255, 120.0f / 255);

	#endregion
	#region PUBLIC METHODS

	//Memilih World
	public void ActionSelectWorld()
	{
		//Hanya Ketika World Layer Pertama yang Dapat Dipilih
		if (MainUIController.Instance.CurrentGameScreen != GameScreen.MainScreen)
		{
			return;
		}

		//Hanya Ketika Tutorial Selesai yang Dapat Memilih World
		if (TutorialController.Instance.CurrentTutorialStep < 3)
		{
			return;
		}

		if (!isCurrentWorldUnlocked)
		{
			if (OnLockedWorldTapped != null)
			{
				OnLockedWorldTapped();
			}

			//Send Analytics Report
			AnalyticsController.Instance.LogEvent(
				"MainScreenAction",
				"Action", currentWorld + "Locked", true);

			return;
		}

		// Drops any delayed selection queued by SelectWorld(world) so a tap does not select this
		// world a second time when the timer fires.
		CancelInvoke("SelectWorld");
		SelectWorld();

		//Send Analytics Report
		AnalyticsController.Instance.LogEvent(
			"MainScreenAction",
			"Action", currentWorld.ToString(), true);
	}
	
	//Memilih World Sesuai Perintah Script
	public void SelectWorld(WorldMapController.World worldToSelect)
	{
		if (worldToSelect != currentWorld)
		{
			return;
		}

		CancelInvoke("SelectWorld");
		// Restarts the half-second delay, so repeated calls within 0.5 s select the world only
		// once, 0.5 s after the last call. Calls naming another world are ignored.
		Invoke("SelectWorld", 0.5f);
	}

	//Batal Memilih World
	public void UnSelectWorld() 
	{
		CancelInvoke("SelectWorld");

		if (overlay == null)
		{
			return;
		}

		var overlayColor = overlay.color;
		overlayColor.a = 0;
		overlay.color = overlayColor;
		worldFX.SetActive(false);
		isSelectedWorld = false;
	}
	
	#endregion
	#region PRIVATE METHODS

	/// <summary>
	/// Handlers are added here and removed in OnDisable, so a disabled button does not react to
	/// level-ups or selections.
	/// </summary>
	private void OnEnable()
	{
		Nation.OnNationLevelUp += HandleOnNationLevelUp;
		WorldMapController.OnSelectedWorld += HandleOnWorldSelected;
		GuiMainscreen.OnJoinLobbyOrTrainingClick += HandleOnJoinLobbyOrTrainingClick;

		if (worldAnimator == null)
		{
			worldAnimator = GetComponent<Animator>();
		}

		// Init runs before CheckNationLevelUp so that a world already unlocked returns early and
		// does not animate again each time it is enabled.
		Init();
		CheckNationLevelUp();
	}

	private void OnDisable()
	{
		Nation.OnNationLevelUp -= HandleOnNationLevelUp;
		WorldMapController.OnSelectedWorld -= HandleOnWorldSelected;
		GuiMainscreen.OnJoinLobbyOrTrainingClick -= HandleOnJoinLobbyOrTrainingClick;
	}
	
	private void HandleOnNationLevelUp(int nationLevel)
	{
		UnlockWorld(nationLevel);
	}

	private void HandleOnWorldSelected(WorldMapController.World selectedWorld)
	{
		//Apabila Terdapat World Animator
		//Selected World	->	Animate
		//Other World		->	Snap to End
		if (worldAnimator != null)
		{
			if (selectedWorld == currentWorld)
			{
				worldAnimator.speed = 1;
				worldAnimator.SetTrigger("StartAnimation");
			}
			else
			{
				if (overlay != null)
				{
					overlay.enabled = false;
				}
				// A very high speed makes every other world's animator jump to the end of its clip
				// almost at once rather than playing it.
				worldAnimator.speed = 10000;
			}
		}
		
		if (overlay == null)
		{
			return;
		}

		var overlayColor = overlay.color;

		//Apabila World ini Terpilih
		if (isSelectedWorld)
		{
			overlay.enabled = true;

			overlayColor.a = 1;
			if (TutorialController.Instance.CurrentTutorialStep >= 3 && !WorldMapController.Instance.IsHeroCutsceneActive)
			{
				worldFX.SetActive(true);
			}

			worldButtonImage.color = normalWorldButtonImageColor;
		}
		//Apabila Bukan
		else
		{
			overlayColor.a = 0;
			worldFX.SetActive(false);

			worldButtonImage.color = notSelectedWorldButtonImageColor;
		}

		overlay.color = overlayColor;
		// The flag is cleared after each selection event, so only the button that raised the event
		// shows its overlay; the next event greys it out unless it selects again.
		isSelectedWorld = false;
	}
	
	private void HandleOnJoinLobbyOrTrainingClick(bool joinLobby)
	{
		//Disable Overlay
		if (overlay != null)
		{
			var overlayColor = overlay.color;
			overlayColor.a = 0;
			overlay.color = overlayColor;
		}
		//Disable FX
		if (worldFX != null)
		{
			worldFX.SetActive(false);
		}
		isSelectedWorld = false;
	}
	
	private void Init()
	{
		//Nation Level sebagai Parameter Unlock World
		if (requiredNationLevel >= 0)
		{
			unlockLevelText.text = requiredNationLevel.ToString();
			isCurrentWorldUnlocked = WorldMapController.Instance.IsWorldUnlocked(currentWorld);
		}
		else
		{
			unlockLevelText.text = "?";
			isCurrentWorldUnlocked = false;
		}
		// The Candy world always counts as unlocked, whatever requiredNationLevel holds.
		if (currentWorld == WorldMapController.World.Candy)
		{
			isCurrentWorldUnlocked = true;
		}

		if (!isCurrentWorldUnlocked)
		{
			animator.gameObject.SetActive(true);
			worldButtonImage.color = lockedWorldButtonImageColor;
		}
		else
		{
			animator.gameObject.SetActive(false);
			worldButtonImage.color = notSelectedWorldButtonImageColor;
		}
	}
	
	//Memilih World yang Telah Diset
	private void SelectWorld()
	{
		if (OnWorldSelected != null)
		{
			// The flag is set before the event is raised, because this button's own
			// HandleOnWorldSelected reads it to show the overlay. With no listeners it stays
			// false, but the world still loads.
			isSelectedWorld = true;
			OnWorldSelected(currentWorld);
		}

		WorldMapController.Instance.LoadWorld(currentWorld);
	}
	
	private void CheckNationLevelUp()
	{
		if (Player.Instance != null)
		{
			UnlockWorld((int) Player.Instance.CurrentNation.Level);
		}
	}

	private void UnlockWorld(int currentNationLevel)
	{
		//Apabila Parameter World Unlock Bukan Nation   <=>   Do Not Unlock
		if (requiredNationLevel < 0)
		{
			return;
		}
		//Apabila Kurang Level Nation   <=>   Do Not Unlock
		if (currentNationLevel < requiredNationLevel)
		{
			return;
		}
		//Apabila Telah Unlocked  <=>  Return
		if (isCurrentWorldUnlocked)
		{
			return;
		}

		WorldMapController.Instance.UnlockWorld(currentWorld);
		
		//Apabila Terdapat UnlockLevel Animator	=	Animate
		if (animator != null)
		{
			animator.SetTrigger("StartUnlock");
			// The unlock panel is hidden one second after the trigger, giving the unlock animation
			// time to play.
			Invoke("HideUnlockPanel", 1);
		}
		//Apabila Tidak Terdapat	=>	Instant Hide	=>	Continue
		else
		{
			HideUnlockPanel();
		}
		
		worldButtonImage.color = normalWorldButtonImageColor;
		isCurrentWorldUnlocked = true;
	}

	private void HideUnlockPanel()
	{
		if (animator != null)
		{
			animator.GetComponent<Image>().color = new Color(1, 1, 1, 0);
		}
	}

	#endregion
}
