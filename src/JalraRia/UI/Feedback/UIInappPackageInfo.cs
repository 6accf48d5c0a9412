/*
 * A popup shows one shop package, which is either a store item or a daily offer, with its title,
 * description, icon and price. InitPackageInfo fills the texts from an IABItem.
 * InitPromoPackageInfo first turns an offer into such an item, then replaces the price with the
 * offer's own. SetPrice switches between the in-game currency block and the real-money block. The
 * buy button sends the purchase to BuffController or IABController, depending on the item's
 * category and on whether an offer was set up.
 */
using System.Globalization;
using I2.Loc;
using JalraRia.Inapp_Billing;
using UnityEngine;
using UnityEngine.UI;

namespace JalraRia.UI.Feedback
{
	public class UIInappPackageInfo : MonoBehaviour
	{
		[SerializeField]
		private Text TextTitle;

		[SerializeField]
		private Text TextDescription;

		[SerializeField]
		private Text TextRealCurrency;

		[SerializeField]
		private Text TextInAppCurrency;

		[SerializeField]
		private Image ImageCurrency;

		[SerializeField]
		private GameObject RealCurrency;

		[SerializeField]
		private GameObject InAppCurrency;

		[SerializeField]
		private Image ImagePackage;

		[SerializeField]
		private Image ImagePackageBg;

		[SerializeField]
		private Sprite SpriteVideoAd;

		private IABItem iabItem;

		private bool isOffer;

		private DailyOffer dailyOffer;

		public void InitPackageInfo(IABItem item)
		{
			iabItem = item;
			// Buff items use their own Title key. A numeric ProductID is read as a buff ID, and
			// its description comes from the buff itself; any other ProductID falls back to the
			// Description key.
			if (iabItem.IabCategory == Enums.IABCategory.InappBuff)
			{
				TextTitle.text = ScriptLocalization.Get(iabItem.Title);
				int result = 0;
				if (int.TryParse(iabItem.ProductID, out result))
				{
					Buff buffByID = BuffController.Instance.GetBuffByID(result);
					TextDescription.text = buffByID.BuffLoca(true);
				}
				else
				{
					TextDescription.text = ScriptLocalization.Get(iabItem.Description);
				}
			}
			else
			{
				// Other items build their keys from the ProductID. For example, a Pack with id "x"
				// reads "x.PopUp" and "x.Title", while other categories read "x.Description".
				if (iabItem.IabCategory == Enums.IABCategory.Pack)
				{
					TextDescription.text = ScriptLocalization.Get(iabItem.ProductID + ".PopUp");
				}
				else
				{
					TextDescription.text = ScriptLocalization.Get(iabItem.ProductID + ".Description");
				}
				TextTitle.text = ScriptLocalization.Get(iabItem.ProductID + ".Title");
			}
			ImagePackage.sprite = iabItem.ShopIcon;
			SetPrice(iabItem.Currency, iabItem.Price);
		}

		public void InitPromoPackageInfo(DailyOffer offer)
		{
			isOffer = true;
			dailyOffer = offer;
			DailyOfferType offerType = offer.OfferType;
			if (offerType == DailyOfferType.Potion)
			{
				int result = -1;
				int.TryParse(offer.ProductID, out result);
				Buff buffByID = BuffController.Instance.GetBuffByID(result);
				IABItem genericIabItemForBuff = BuffController.Instance.GetGenericIabItemForBuff(buffByID);
				// InitPackageInfo also sets iabItem and calls SetPrice with the item's own price,
				// so the call after this branch must come last.
				InitPackageInfo(genericIabItemForBuff);
			}
			else if (offerType == DailyOfferType.IabItem)
			{
				IABItem itemInfo = IABController.Instance.GetItemInfo(offer.ProductID);
				InitPackageInfo(itemInfo);
			}
			// This overrides the price that InitPackageInfo wrote, so the offer's currency and
			// amount are what the popup shows.
			SetPrice(offer.CurrencyType.ToString(), offer.Price);
		}

		/// <summary>
		/// The price is matched by name. RewardType.Rubies becomes "Rubies" and shows the number in
		/// the current culture. Any name not listed here, including null, shows the store's
		/// localized price string in the real-money block.
		/// </summary>
		private void SetPrice(string currency, float price)
		{
			if (currency != null)
			{
				switch (currency)
				{
				case "Rubies":
				case "Ruby":
					RealCurrency.SetActive(false);
					InAppCurrency.SetActive(true);
					TextInAppCurrency.text = price.ToString(CultureInfo.CurrentCulture);
					ImageCurrency.sprite = SpritePool.Instance.GetCurrencySprite(RewardType.Rubies);
					return;
				case "Gold":
					RealCurrency.SetActive(false);
					InAppCurrency.SetActive(true);
					TextInAppCurrency.text = price.ToString(CultureInfo.CurrentCulture);
					ImageCurrency.sprite = SpritePool.Instance.GetCurrencySprite(RewardType.Gold);
					return;
				case "Video":
					RealCurrency.SetActive(false);
					InAppCurrency.SetActive(true);
					// For video items the price string is used as a localization key, not shown
					// directly.
					TextInAppCurrency.text = ScriptLocalization.Get(iabItem.LocalizedPriceString);
					ImageCurrency.sprite = SpriteVideoAd;
					return;
				}
			}
			RealCurrency.SetActive(true);
			InAppCurrency.SetActive(false);
			TextRealCurrency.text = iabItem.LocalizedPriceString;
		}

		public void ActionClose()
		{
			CloseScreen();
		}

		public void ActionBuyPackage()
		{
			// The test uses the enum name's prefix, so only categories whose names begin with
			// "Buff" reach BuffController. InappBuff does not match and goes through
			// IABController.
			if (iabItem.IabCategory.ToString().StartsWith("Buff"))
			{
				if (isOffer)
				{
					BuffController.Instance.Purchase(dailyOffer.ProductID, dailyOffer.CurrencyType, dailyOffer.Price);
				}
				else
				{
					BuffController.Instance.Purchase(iabItem.ProductID, RewardType.None, 0);
				}
			}
			else if (isOffer)
			{
				// An offer priced in IabItem is a real-money purchase. Any other currency goes
				// through PurchasePromoItem, which receives the offer's currency and price.
				if (dailyOffer.CurrencyType == RewardType.IabItem)
				{
					IABController.Instance.Purchase(iabItem.ProductID);
				}
				else
				{
					IABController.Instance.PurchasePromoItem(iabItem.ProductID, dailyOffer.CurrencyType, dailyOffer.Price);
				}
			}
			else
			{
				IABController.Instance.Purchase(iabItem.ProductID);
			}
			// Buying closes only this screen, while ActionClose closes every feedback screen.
			UIFeedbackController.Instance.CloseFeedbackScreen(base.gameObject);
		}

		private void CloseScreen()
		{
			UIFeedbackController.Instance.CloseAllFeedbackScreens();
		}
	}
}
