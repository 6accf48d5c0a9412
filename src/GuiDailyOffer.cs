/*
 * Shows one daily shop offer and routes its buy and detail buttons. InitDailyOffer must run first.
 * It stores the offer and fills the name, prices, icon and badge from an in-app item, a buff or
 * the offerwall. It deactivates the whole GameObject when the backing data is missing, already
 * owned, or of an unknown type. ActionBuy checks affordability for gold and ruby prices, then
 * hands the purchase to BuffController or IABController, or opens the offerwall screen. SetPrice
 * resets its widgets on every call, so the component can be re-initialised with another offer.
 */
using UnityEngine;
using UnityEngine.UI;
using JalraRia.Inapp_Billing;

public class GuiDailyOffer : MonoBehaviour
{
	[SerializeField]
	private Button ButtonBuy;

	[SerializeField]
	private GameObject goOldPrice;

	[SerializeField]
	private GameObject goBadge;

	[SerializeField]
	private GameObject goCurrencyBone;

	[SerializeField]
	private Text TextName;

	[SerializeField]
	private Text TextPrice;

	[SerializeField]
	private Text TextPriceOld;

	[SerializeField]
	private Text TextBadge;

	[SerializeField]
	private Image ImageOfferIcon;

	[SerializeField]
	private Image ImageCurrency;

	[SerializeField]
	private Sprite SpriteRubies;

	[SerializeField]
	private Sprite SpriteGold;

	[SerializeField]
	private Sprite SpriteOfferwall;

	private DailyOffer dailyOffer;

	public void ActionBuy()
	{
		// None and IabItem prices count as affordable. Any other currency type, such as VideoAd,
		// leaves this false, and the method returns without doing anything.
		bool hasEnoughCurrency = false;
		
		switch (this.dailyOffer.CurrencyType)
		{
			case RewardType.Gold:
				hasEnoughCurrency = Player.Instance.CurrentNation.HasEnoughGold(this.dailyOffer.Price);
				break;
			case RewardType.Rubies:
				hasEnoughCurrency = Player.Instance.HasEnoughRubies(this.dailyOffer.Price);
				break;
			case RewardType.None:
			case RewardType.IabItem:
				hasEnoughCurrency = true;
				break;
		}
		
		if (hasEnoughCurrency == false)
		{
			return;
		}
		
		switch (this.dailyOffer.OfferType)
		{
			case DailyOfferType.Offerwall:
				MainUIController.Instance.OpenScreen(GameScreen.Offerwall);
				break;
			case DailyOfferType.Potion:
				BuffController.Instance.Purchase(this.dailyOffer.ProductID, this.dailyOffer.CurrencyType, this.dailyOffer.Price);
				break;
			case DailyOfferType.InAppProduct:
				IABItem item = IABController.Instance.GetItemInfo(this.dailyOffer.ProductID);
				if(item == null)
				{
					return;
				}

				// Items priced in rubies or gold go through PurchasePromoItem with the daily
				// offer's own currency and price; any other Currency string goes to the regular
				// Purchase call.
				switch (item.Currency)
				{
					case "Rubies":
					case "Ruby":
					case "Gold":
						IABController.Instance.PurchasePromoItem(this.dailyOffer.ProductID, this.dailyOffer.CurrencyType, this.dailyOffer.Price);
						break;
					default:
						IABController.Instance.Purchase(this.dailyOffer.ProductID);
						break;
				}

				break;
		}
	}

	public void ActionShowDetail()
	{
		// InAppProduct and Potion both open IABPackageInfo with the daily offer itself. The item
		// and buff lookups only decide whether it opens, and log an error when one is missing.
		switch (this.dailyOffer.OfferType)
		{
			case DailyOfferType.InAppProduct:
				IABItem iabItem = IABController.Instance.GetItemInfo(this.dailyOffer.ProductID);
				if (iabItem == null)
				{
					Debug.LogError("DailyOffer " + this.dailyOffer.ProductID + "not found!");
					return;
				}

				UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.IABPackageInfo, this.dailyOffer);
				break;
			case DailyOfferType.Potion:
				int intId = -1;
				int.TryParse(this.dailyOffer.ProductID, out intId);
				Buff buff = BuffController.Instance.GetBuffByID(intId);
				if(buff == null)
				{
					Debug.LogError("DailyOffer " + this.dailyOffer.ProductID + " not found!");
					return;
				}

				IABItem potionIABItem = BuffController.Instance.GetGenericIabItemForBuff(buff);
				if (potionIABItem == null)
				{
					Debug.LogError("DailyOffer " + this.dailyOffer.ProductID + " not found!");
					return;
				}

				UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.IABPackageInfo, this.dailyOffer);
				break;
			case DailyOfferType.Offerwall:
				MainUIController.Instance.OpenScreen(GameScreen.Offerwall);
				break;
		}
	}

	public void InitDailyOffer(DailyOffer offer)
	{
		this.dailyOffer = offer;

		switch (this.dailyOffer.OfferType)
		{
			case DailyOfferType.InAppProduct:
				IABItem item = IABController.Instance.GetItemInfo(this.dailyOffer.ProductID);
				if (item == null)
				{
					Debug.LogError("DailyOffer " + this.dailyOffer.ProductID + " not found!");
					gameObject.SetActive(false);
					return;
				}

				this.TextName.text = I2.Loc.ScriptLocalization.Get(item.ProductID + ".Title");
				// The old price text is filled for every item type, but goOldPrice is made visible
				// only for Exchange items.
				this.TextPriceOld.text = item.Price.ToString();
				
				switch (item.Type)
				{
					// Exchange items show the item's price as the old price next to the daily
					// offer's price. Consumable and non-consumable items show the store's
					// localized price and no old price.
					case "Exchange":
						this.goOldPrice.SetActive(true);
						this.SetPrice(this.dailyOffer.CurrencyType, this.dailyOffer.Price.ToString());
						break;

					case "consumable":
						this.goOldPrice.SetActive(false);
						this.SetPrice(this.dailyOffer.CurrencyType, item.LocalizedPriceString);
						break;

					case "non-consumable":
						if (IABController.Instance.IsOwningPackage(item.ProductID))
						{
							// An owned non-consumable hides the offer; returning here also skips
							// SetBadge.
							gameObject.SetActive(false);
							return;
						}
						this.goOldPrice.SetActive(false);
						this.SetPrice(this.dailyOffer.CurrencyType, item.LocalizedPriceString);
						break;
					case "VideoAd":
						this.goOldPrice.SetActive(false);
						// Video ad offers show the localized free label; passing None hides the
						// currency icon and its bone.
						this.SetPrice(RewardType.None, I2.Loc.ScriptLocalization.Get("Shop.Free"));
						break;
					default:
						gameObject.SetActive(false);
						return;
				}
				this.ImageOfferIcon.sprite = item.ShopIcon;
				break;
			case DailyOfferType.Potion:
				int intId = -1;
				// TryParse stores 0 when ProductID is not numeric, overwriting the -1.
				int.TryParse(this.dailyOffer.ProductID, out intId);
				Buff buff = BuffController.Instance.GetBuffByID(intId);
				if(buff == null)
				{
					Debug.LogError("DailyOffer " + this.dailyOffer.ProductID + " not found!");
					gameObject.SetActive(false);
					return;
				}

				this.TextName.text = I2.Loc.ScriptLocalization.Get(buff.Title);
				this.TextPriceOld.text = buff.Price.ToString();
				this.SetPrice(this.dailyOffer.CurrencyType, this.dailyOffer.Price.ToString());
				this.goOldPrice.SetActive(true);
				this.ImageOfferIcon.sprite = buff.Icon;
				break;
			case DailyOfferType.Offerwall:
				// Hidden when FyberController is absent or reports no offers. Otherwise the
				// currency icon comes from the offer's RewardType, not from a cost.
				if (FyberController.Instance == null || !FyberController.Instance.FyberOffersAvailable)
				{
					gameObject.SetActive(false);
					return;
				}
				this.TextName.text = I2.Loc.ScriptLocalization.Get("RewardType." + this.dailyOffer.RewardType);
				this.SetPrice(this.dailyOffer.RewardType, I2.Loc.ScriptLocalization.Get("Shop.Free"));
				this.ImageOfferIcon.sprite = SpriteOfferwall;
				this.goOldPrice.SetActive(false);
				break;
		}

		SetBadge(this.dailyOffer.BadgeTag);
	}

	private void SetPrice(RewardType currency, string price)
	{
		// Re-enables the icon and its bone first, since the previous offer may have hidden them.
		// IabItem and None hide both again, and any currency without a case keeps the previous
		// sprite.
		this.ImageCurrency.enabled = true;
		this.goCurrencyBone.SetActive(true);
		this.TextPrice.text = price;
		switch (currency)
		{
			case RewardType.Rubies:
				this.ImageCurrency.sprite = this.SpriteRubies;
				break;
			case RewardType.Gold:
				this.ImageCurrency.sprite = this.SpriteGold;
				break;
			case RewardType.IabItem:
				this.ImageCurrency.enabled = false;
				this.goCurrencyBone.SetActive(false);
				break;
			case RewardType.None:
				this.ImageCurrency.enabled = false;
				this.goCurrencyBone.SetActive(false);
				break;
		}
	}

	private void SetBadge(Enums.IabItemTag badgTag)
	{
		if (badgTag == Enums.IabItemTag.None)
		{
			this.goBadge.SetActive(false);
			return;
		}

		this.goBadge.SetActive(true);
		// An enum's ToString gives the tag's name, so the key is "labItem." followed by that name.
		this.TextBadge.text = I2.Loc.ScriptLocalization.Get("labItem." + badgTag);
	}
}
