/*
 * One slot in a potion selector. Init stores the button index and either marks the slot empty or
 * copies the buff's icon, background, type and text keys. Clicked reports the index to
 * ScrollRectSnap.
 */
using UnityEngine;
using UnityEngine.UI;

public class GuiPotionButton : MonoBehaviour
{
	[SerializeField] private Image imageIcon;
	[SerializeField] private Image imageBackground;

	public int PotionId;
	public int ButtonIndex { get; private set; }
	public int Amount;
	public Sprite Icon;
	public Sprite Background;
	public BuffEffect.BuffEffectType Type;
	public string TitleLocaKey;
	public string DescLocaKey;

	public void SetEmpty()
	{
		// PotionId -1 marks an empty slot; only the icon is hidden, other fields keep their
		// earlier values.
		PotionId = -1;
		Amount = 0;
		if (imageIcon != null) imageIcon.enabled = false;
	}

	public void Init(int btnIndex, BuffController.PotionInventoryInfo potionEntry, bool isEmpty = false)
	{
		ButtonIndex = btnIndex;

		if (isEmpty)
		{
			SetEmpty();
		}
		else
		{
			PotionId = potionEntry.Id;
			Amount = potionEntry.Amount;

			Buff buff = BuffController.Instance.GetBuffByID(PotionId);

			Icon = buff.Icon;
			Background = buff.Background;
			Type = buff.Effect.EffectType;
			DescLocaKey = buff.Description;
			TitleLocaKey = buff.Title;

			// A missing sprite leaves the previous icon and background in place.
			if (Icon != null && imageIcon != null)
			{
				imageIcon.enabled = true;
				imageIcon.sprite = Icon;
			}

			if (Background != null && imageBackground != null)
			{
				imageBackground.sprite = Background;
			}
		}

		// The object name shows type and amount, for example "Potion (CoolDown) [3]"; an empty
		// slot still shows the last Type.
		name = "Potion (" + Type + ") [" + Amount + "]";
	}

	public void Clicked()
	{
		if (ScrollRectSnap.Instance != null)
		{
			ScrollRectSnap.Instance.ButtonSelected(ButtonIndex);
		}
	}
}
