/*
 * Panel shown when the player lacks currency. InitScreen stores the missing reward and looks up a
 * matching purchase offer. Both actions close the panel and then buy that offer or open the
 * currency shop, so InitScreen must run first.
 */
using UnityEngine;
using JalraRia.Inapp_Billing;
using Enums;

namespace JalraRia.UI.Feedback
{
	public class UINotEnoughCurrency : UIFeedbackPanelBase
	{
		[SerializeField]
		private UIStoreEntry storeEntry;

		private Reward reward;
		private JalraRia.Inapp_Billing.IABItem offer;

		public void InitScreen(Reward notEnoughReward)
		{
			reward = notEnoughReward;

			offer = IABController.Instance.GetIabItemOffer(notEnoughReward);

			// With no offer, the store entry is hidden and offer stays null, so ActionPurchase
			// opens the shop instead of buying.
			if (offer == null)
			{
				storeEntry.gameObject.SetActive(false);

				return;
			}

			storeEntry.InitProduct(offer, null);

			storeEntry.gameObject.SetActive(true);
		}

		public void ActionPurchase()
		{
			ActionClose();

			if (offer == null)
			{
				MainUIController.Instance.OpenScreen(GameScreen.Shop, IabShopType.Currency);
			}
			else
			{
				IABController.Instance.Purchase(offer.ProductID);
			}
		}

		public void ActionOpenShop()
		{
			ActionClose();

			switch (reward.GetRewardType())
			{
				case RewardType.Gold:
					MainUIController.Instance.OpenScreen(GameScreen.Shop, IabShopType.Currency, IABCategory.Goldpack);
					break;
				case RewardType.Globes:
					MainUIController.Instance.OpenScreen(GameScreen.Shop, IabShopType.Currency, IABCategory.Rubypack);
					break;
				// Any reward type other than Gold uses the Rubypack category, the same as Globes.
				default:
					MainUIController.Instance.OpenScreen(GameScreen.Shop, IabShopType.Currency, IABCategory.Rubypack);
					break;
			}
		}
	}
}
