using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The potion wheel: a row of potion buttons (the potions the player owns, then empty slots) that
/// snaps to the button picked. The picked potion is the one used at the next respawn
/// (BuffController.SelectedPotionId; an empty slot picks none, -1).
/// </summary>
public class ScrollRectSnap : MonoBehaviour
{
	public static ScrollRectSnap Instance;

	[SerializeField]
	private RectTransform content;

	[SerializeField]
	private GuiPotionButton[] potionButtons = new GuiPotionButton[0];

	private void Awake()
	{
		Instance = this;
	}

	private void OnEnable()
	{
		BuffController.OnPotionInventoryChanged += HandleOnPotionInventoryChanged;
		InitButtons();
		MainUIController.PotionWheelVisibilityChanged(true);
	}

	private void OnDisable()
	{
		BuffController.OnPotionInventoryChanged -= HandleOnPotionInventoryChanged;
		MainUIController.PotionWheelVisibilityChanged(false);
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	public void ButtonSelected(int buttonIndex)
	{
		if (buttonIndex < 0 || buttonIndex >= potionButtons.Length)
		{
			return;
		}

		BuffController.Instance.SelectedPotionId = potionButtons[buttonIndex].PotionId;
		SnapTo(potionButtons[buttonIndex]);
	}

	private void HandleOnPotionInventoryChanged(int id, int amount)
	{
		InitButtons();
	}

	/// <summary>
	/// Fills the buttons from the inventory and snaps to the potion already picked; a picked
	/// potion that is no longer owned is dropped.
	/// </summary>
	private void InitButtons()
	{
		List<BuffController.PotionInventoryInfo> inventory = BuffController.Instance.GetPlayerPotionInventoryList();
		GuiPotionButton selectedButton = null;
		for (int i = 0; i < potionButtons.Length; i++)
		{
			potionButtons[i].Init(i, i < inventory.Count ? inventory[i] : null, i >= inventory.Count);
			if (potionButtons[i].PotionId != -1 && potionButtons[i].PotionId == BuffController.Instance.SelectedPotionId)
			{
				selectedButton = potionButtons[i];
			}
		}

		if (selectedButton != null)
		{
			SnapTo(selectedButton);
		}
		else if (BuffController.Instance.GetPotionAmount(BuffController.Instance.SelectedPotionId) <= 0)
		{
			BuffController.Instance.SelectedPotionId = -1;
		}
	}

	/// <summary>
	/// Moves the row so that the button stands in the middle of the wheel.
	/// </summary>
	private void SnapTo(GuiPotionButton button)
	{
		RectTransform buttonTransform = button.transform as RectTransform;
		if (content != null && buttonTransform != null)
		{
			content.anchoredPosition = new Vector2(-buttonTransform.anchoredPosition.x, content.anchoredPosition.y);
		}
	}
}
