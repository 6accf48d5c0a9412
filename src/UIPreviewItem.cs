using DG.Tweening;
using I2.Loc;
using JalraRia.Inapp_Billing;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One possible content in the chest preview: its icon and what it gives. The item is created at
/// zero scale and grows in once its delay has passed.
/// </summary>
public class UIPreviewItem : MonoBehaviour
{
	[SerializeField]
	private Image imageItem;

	[SerializeField]
	private Text textItem;

	[SerializeField]
	private Sprite spriteGold;

	[SerializeField]
	private Sprite spriteRubies;

	[SerializeField]
	private float scaleDuration = 0.3f;

	/// <summary>
	/// Currencies show their range, e.g. "50-100 Gold" (a single value when min and max are
	/// equal); potions and in-app items their icon and name.
	/// </summary>
	public void Init(ChestContent item, float delay)
	{
		switch (item.Type)
		{
			case RewardType.Gold:
				this.imageItem.sprite = this.spriteGold;
				this.textItem.text = ScriptLocalization.Get("Chest.GoldReward").Replace("[value]", GetValueRange(item));
				break;
			case RewardType.Rubies:
				this.imageItem.sprite = this.spriteRubies;
				this.textItem.text = ScriptLocalization.Get("Chest.RubiesReward").Replace("[value]", GetValueRange(item));
				break;
			case RewardType.Potion:
				int buffId = -1;
				int.TryParse(item.ProductID, out buffId);
				Buff buff = BuffController.Instance.GetBuffByID(buffId);
				if (buff != null)
				{
					this.imageItem.sprite = buff.Icon;
					this.textItem.text = buff.BuffLoca(true);
				}
				break;
			case RewardType.IabItem:
				IABItem iabItem = IABController.Instance.GetItemInfo(item.ProductID);
				if (iabItem != null)
				{
					this.imageItem.sprite = iabItem.ShopIcon;
					this.textItem.text = ScriptLocalization.Get(iabItem.ProductID + ".Title");
				}
				break;
			default:
				this.textItem.text = item.Name;
				break;
		}

		transform.DOScale(Vector3.one, this.scaleDuration).SetDelay(delay);
	}

	private static string GetValueRange(ChestContent item)
	{
		if (item.MinValue == item.MaxValue)
		{
			return item.MinValue.ToString();
		}
		return item.MinValue + "-" + item.MaxValue;
	}
}
