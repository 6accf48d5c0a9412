/*
 * Renders one store product card and turns its buy button into either a plain purchase by product
 * ID or a promo purchase at an override price. InitProduct fills the shared fields iabItem,
 * itemPrice, itemStandardPrice, itemCurrency and itemIsPromo. SetPrice, SetActivated and
 * UpdatePurchasableState then read those fields to pick the visible price container and the price
 * colour, so InitProduct must run before them. While the card is enabled, static events from
 * OnEnable re-run InitProduct after purchases or offer changes and recolour the price after
 * balance changes. For the video-offer card, a per-tick handler swaps the buy area for a countdown
 * to the next daily reward and restores it when the countdown runs out.
 */
using System;
using DG.Tweening;
using JalraRia.ActiveSkills;
using JalraRia.Hero;
using JalraRia.Inapp_Billing;
using UnityEngine;
using UnityEngine.UI;

namespace JalraRia.UI
{
    public class UIStoreEntry : MonoBehaviour
    {
        [SerializeField] private Button ButtonBuy;

        [SerializeField] private Text TextProductName;
        [SerializeField] private Text TextIngamePrice;
        [SerializeField] private Text TextIngamePromoPriceNormal;
        [SerializeField] private Text TextIngamePromoPriceSale;
        [SerializeField] private Text TextProductPrice;
        [SerializeField] private Text TextProductValue;
        [SerializeField] private Text TexVideoOfferTimer;

        [SerializeField] private Image ImageProductIcon;
        [SerializeField] private Image ImageBgIcon;

        [SerializeField] private GameObject RealCurrencyContainer;
        [SerializeField] private GameObject IngameCurrencyContainer;
        [SerializeField] private GameObject IngameCurrencyContainerSale;
        [SerializeField] private GameObject VideoCurrencyContainer;
        [SerializeField] private GameObject OfferwallCurrencyContainer;
        [SerializeField] private GameObject VideoOfferTimerContainer;

        [SerializeField] private GameObject ImageDeactivatedOverlay;
        [SerializeField] private GameObject ImagePurchasedBadge;

        [SerializeField] private GameObject Badge;
        [SerializeField] private Text TextBadge;

        [SerializeField] private Color ColorItemSalePrice = new Color(255f, 144f, 0f, 255f);

        [SerializeField] private Image[] blueTintShaderImages;

        /// <summary>
        /// The product this card shows. It stays null until InitProduct receives a non-null item,
        /// and UpdatePurchasableState and the currency and purchase handlers return early while it
        /// is null.
        /// </summary>
        private IABItem iabItem;

        /// <summary>
        /// Set in InitProduct by comparing the product ID with one hard-coded ID. The daily-reward
        /// and tick handlers touch the countdown only while this is true.
        /// </summary>
        private bool isVideoOffer;

        /// <summary>
        /// Time left until the next daily reward, refreshed on each tick while this card is the
        /// video offer.
        /// </summary>
        private TimeSpan _videoOfferAvailableIn;

        /// <summary>
        /// itemPrice and itemCurrency are what the card shows and charges, and a special-offer
        /// override replaces both. itemStandardPrice keeps the product's list price so a promo
        /// layout can show the old and new price side by side. itemIsPromo marks the override and
        /// routes ActionBuy to PurchasePromoItem.
        /// </summary>
        private float itemPrice;
        private float itemStandardPrice;
        private string itemCurrency;
        private bool itemIsPromo;

        /// <summary>
        /// Starts true, so the SetActivated(true) call early in InitProduct does nothing on a fresh
        /// card. SetActivated only repaints when the state actually flips.
        /// </summary>
        private bool isEntryActivated = true;

        /// <summary>
        /// Buy-button handler. For ruby, gold and globe prices it compares the balance with
        /// itemPrice truncated to int, keyed on the product's own iabItem.Currency. A shortfall
        /// opens the not-enough-currency screen with the missing amount. Otherwise the purchase
        /// goes to IABController, by product ID alone, or for a promo with the override currency
        /// and price.
        /// </summary>
        public void ActionBuy()
        {
            bool checkRubies = false;
            Reward currencyMissing = null;

            switch (iabItem.Currency)
            {
                case "Rubies":
                case "Ruby":
                    checkRubies = CurrencyRuby.HasEnoughRubies((int) itemPrice);
                    if (checkRubies == false)
                    {
                        // The missing amount is rounded up: a price of 150 with 120 rubies gives
                        // CeilToInt(30) = 30. With a price of 150.5 the check uses 150, but the
                        // shortfall becomes 31.
                        currencyMissing = new Reward(RewardType.Rubies, Mathf.CeilToInt(itemPrice - CurrencyRuby.Rubies), string.Empty);
                    }

                    break;

                case "Gold":
                    checkRubies = CurrencyGold.HasEnoughGold((int) itemPrice);
                    if (checkRubies == false)
                    {
                        currencyMissing = new Reward(RewardType.Gold, Mathf.CeilToInt(itemPrice - CurrencyGold.Gold), string.Empty);
                    }

                    break;

                case "Globes":
                    checkRubies = CurrencyGlobe.HasEnoughGlobes((int) itemPrice);
                    if (checkRubies == false)
                    {
                        currencyMissing = new Reward(RewardType.Globes, Mathf.CeilToInt(itemPrice - CurrencyGlobe.Globes), string.Empty);
                    }

                    break;

                default:
                    checkRubies = true;
                    break;
            }

            if (!checkRubies)
            {
                UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.NotEnoughCurrency, currencyMissing);
            }
            else
            {
                // Open Ruby shop screen in background to be shown when returning to main ui.
                if (MainUIController.Instance != null && MainUIController.Instance.CurrentGameScreen != GameScreen.StoreCurrency &&
                    !iabItem.ProductID.Equals("tinyarmy.special.invite"))
                {
                    MainUIController.Instance.OpenScreen(GameScreen.Shop, Enums.IabShopType.Currency);
                }

                if (!itemIsPromo)
                {
                    IABController.Instance.Purchase(iabItem.ProductID);
                }
                else
                {
                    // itemCurrency holds RewardType.ToString() from the override set in
                    // InitProduct, so Enum.Parse turns it back into the same member, and it throws
                    // on any name that is not a RewardType. The price is rounded up, e.g. 49.2
                    // becomes 50.
                    var rewardType = (RewardType) Enum.Parse(typeof(RewardType), itemCurrency);
                    IABController.Instance.PurchasePromoItem(iabItem.ProductID, rewardType, Mathf.CeilToInt(itemPrice));
                }
            }
        }

        public void ActionShowDetail()
        {
        }

        /// <summary>
        /// Hero offers fetch the hero's item and pass the offer's Currency as an override, which
        /// turns the card into a promo. Every other offer is looked up by product ID and shown at
        /// its normal price.
        /// </summary>
        public void InitProduct(SpecialOffer specialOffer)
        {
            if (specialOffer.Type == SpecialOfferType.Hero)
            {
                var iabItem = IABController.Instance.GetHeroIabItem(specialOffer.GetHeroId());
                InitProduct(iabItem, specialOffer.Currency);
            }
            else
            {
                var iabItem = IABController.Instance.GetItemInfo(specialOffer.GetProductId());
                InitProduct(iabItem);
            }
        }

        /// <summary>
        /// Returns without changes on null. Otherwise it resets the price fields to the product's
        /// list values and clears itemIsPromo on every call, so handlers that call it without an
        /// override return a promo card to its normal price. It then fills the texts, deactivates
        /// an owned hero pack or shows the price, and recolours the price.
        /// </summary>
        public void InitProduct(IABItem iabProduct, Reward currencyOverride = null)
        {
            Debug.Log("### InitProduct(" + iabProduct + ")");
            if (iabProduct == null)
            {
                DebugController.LogWarning("Unable to initialize UIStoreEntry, given IABItem is null!");
                return;
            }

            iabItem = iabProduct;

            itemStandardPrice = iabProduct.Price;
            itemPrice = iabProduct.Price;
            itemCurrency = iabProduct.Currency;
            itemIsPromo = false;

            ImageProductIcon.sprite = iabProduct.ShopIcon;

            SetActivated(true);

            //change localization
            var iabResult = IABController.Instance.GetIabResultFromProductId(iabItem.ProductID);

            // Hero packs take their name from the first hero ID in the purchase result. With no
            // hero IDs they fall back to the product ID key and the item title.
            if (iabItem.IabCategory == Enums.IABCategory.Heroes)
            {
                if (iabResult.HeroIds.Count > 0)
                {
                    var heroid = (global::Hero.HeroIds) iabResult.HeroIds[0];
                    TextProductName.text = Helpers.GetLocalizedHeroNameFormHeroId(heroid);

                    // The level-1 skill lookup only gates the text. When it returns null,
                    // TextProductValue keeps whatever text it already had, such as the prefab's or
                    // a previous product's.
                    var heroSkill = SkillCardController.Instance.GetHeroSkillDataByHeroId((int) heroid, 1);
                    if (heroSkill != null)
                    {
                            var heroEnumName = Helpers.GetHeroEnumNameFromHeroId(heroid);
                            TextProductValue.text = Helpers.GetLocalizedString("Shop.Hero." + heroEnumName + ".Skill");
                    }
                }
                else
                {
                    TextProductName.text = I2.Loc.ScriptLocalization.Get(iabProduct.ProductID);
                    TextProductValue.text = iabProduct.Title;
                }
            }
            else
            {
                TextProductName.text = I2.Loc.ScriptLocalization.Get(iabProduct.ProductID);
                string value;
                switch (iabProduct.IabCategory)
                {
                    // Gold and ruby packs show the granted amount with group separators through
                    // the N0 format in the game's culture, e.g. 25000 becomes 25,000 under an
                    // English culture.
                    case Enums.IABCategory.Goldpack:
                        value = iabResult.Gold.ToString("N0", GameController.CultureInfo);
                        break;
                    case Enums.IABCategory.Rubypack:
                        value = iabResult.Rubies.ToString("N0", GameController.CultureInfo);
                        break;
                    case Enums.IABCategory.Special:
                        value = Helpers.GetLocalizedString(iabProduct.ProductID + ".Value");
                        // Special products overwrite LocalizedPriceString on the shared IABItem
                        // with a localized button label. The default branch of SetPrice then shows
                        // that label in place of a price.
                        iabProduct.LocalizedPriceString = Helpers.GetLocalizedString(iabProduct.ProductID + ".Btn");
                        break;
                    default:
                        // IDs ending in .free, in any letter case, use the lower-cased title as a
                        // localization key. Any other title is shown as it is, trimmed.
                        if (iabProduct.ProductID.ToLower().EndsWith(".free"))
                        {
                            value = Helpers.GetLocalizedString(iabProduct.Title.ToLower()).Trim();
                        }
                        else
                        {
                            value = iabProduct.Title.Trim();
                        }

                        break;
                }

                TextProductValue.text = value;
            }

            // Turn off purchase buttons of owned hero packs (the packs also contain currencies and or potions but when owning the hero you dont need the additional rewards).
            if (iabItem.IabCategory == Enums.IABCategory.Heroes && iabItem.IsOwningContent())
            {
                // SetPrice is skipped here. SetActivated(false) instead shows the real-currency
                // container and hides the buy button, and because the content is owned it writes
                // the purchased text into the price field.
                SetActivated(false);
            }
            else
            {
                // Special case: special offer item may show a different price than it will cost! 
                if (currencyOverride != null)
                {
                    // The override replaces currency and price but not itemStandardPrice. For
                    // example, a 300-ruby product with a 200-ruby override shows 300 as the normal
                    // text and 200 as the sale text.
                    itemCurrency = currencyOverride.RewardType.ToString();
                    itemPrice = currencyOverride.RewardValue;
                    itemIsPromo = true;
                }

                SetPrice(itemCurrency, itemPrice, iabProduct.LocalizedPriceString);
            }

            UpdatePurchasableState();

            // Video offer has a timer set, will be enabled when no video offer is available.
            isVideoOffer = iabItem.ProductID.Equals("tinyarmy.gold.free");
            if (isVideoOffer && !DailyRewardController.IsDailyRewardAvailable())
            {
                EnableVideoOfferTimerState();
            }
        }

        /// <summary>
        /// Shows the badge when the item's Tag is not None and fills its text from the key labItem.
        /// plus badgeTag. Visibility follows iabItem.Tag while the text follows the parameter, so
        /// the two can differ. Needs iabItem set; missing badge objects are skipped.
        /// </summary>
        private void SetBadge(Enums.IabItemTag badgeTag)
        {
            // Detect if the Iab Item has a TAG assigned.
            if (iabItem.Tag == Enums.IabItemTag.None)
            {
                // If the TAg has no text, keep the card badge disabled.
                if (Badge != null)
                {
                    Badge.SetActive(false);
                }
            }
            else
            {
                // If the IabItem has a TAG assigned, activate the card badge.
                if (Badge != null)
                {
                    Badge.SetActive(true);
                }

                // Localize the TAG and display it on the card badge.
                if (TextBadge != null)
                {
                    TextBadge.text = I2.Loc.ScriptLocalization.Get("labItem." + badgeTag);
                }
            }
        }

        /// <summary>
        /// Colours the price by affordability: white when affordable (ColorItemSalePrice for the
        /// sale text), red otherwise. Only ruby and gold prices are compared, using itemCurrency
        /// and itemPrice, so a promo override is what counts. Other currencies and owned content
        /// count as affordable; for example, 120 rubies against a price of 150 turns the price red.
        /// </summary>
        private void UpdatePurchasableState()
        {
            if (iabItem == null)
            {
                return;
            }

            var checkCurrency = true;

            switch (itemCurrency)
            {
                case "Rubies":
                case "Ruby":
                    checkCurrency = CurrencyRuby.Rubies >= itemPrice;
                    break;
                case "Gold":
                    checkCurrency = CurrencyGold.Gold >= itemPrice;
                    break;
            }

            if (iabItem.IsOwningContent())
            {
                checkCurrency = true;
            }

            if (TextIngamePrice != null)
            {
                TextIngamePrice.color = checkCurrency ? Color.white : Color.red;
            }

            if (TextIngamePromoPriceSale != null)
            {
                TextIngamePromoPriceSale.color = checkCurrency ? ColorItemSalePrice : Color.red;
            }
        }

        /// <summary>
        /// Picks the visible price container by currency name and fills its text. Gold has no case
        /// of its own and falls into the default branch, which shows the real-currency container
        /// with localizedPriceString.
        /// </summary>
        private void SetPrice(string currency, float price, string localizedPriceString)
        {
            switch (currency)
            {
                case "Rubies":
                case "Ruby":
                    RealCurrencyContainer.SetActive(false);
                    VideoCurrencyContainer.SetActive(false);
                    // Prefabs with a sale container switch between the plain and sale containers
                    // by itemIsPromo. Prefabs without one always use the plain container.
                    if (IngameCurrencyContainerSale != null)
                    {
                        IngameCurrencyContainer.SetActive(!itemIsPromo);
                        IngameCurrencyContainerSale.SetActive(itemIsPromo);
                    }
                    else
                    {
                        IngameCurrencyContainer.SetActive(true);
                    }

                    OfferwallCurrencyContainer.SetActive(false);
                    TextIngamePrice.text = price.ToString(System.Globalization.CultureInfo.CurrentCulture);
                    if (TextIngamePromoPriceNormal != null)
                    {
                        TextIngamePromoPriceNormal.text = itemStandardPrice.ToString(System.Globalization.CultureInfo.CurrentCulture);
                    }

                    if (TextIngamePromoPriceSale != null)
                    {
                        TextIngamePromoPriceSale.text = price.ToString(System.Globalization.CultureInfo.CurrentCulture);
                    }

                    break;
                case "Video":
                    RealCurrencyContainer.SetActive(false);
                    IngameCurrencyContainer.SetActive(false);
                    VideoCurrencyContainer.SetActive(true);
                    OfferwallCurrencyContainer.SetActive(false);
                    TextIngamePrice.text = I2.Loc.ScriptLocalization.Get(localizedPriceString);
                    break;
                case "Offerwall":
                    RealCurrencyContainer.SetActive(false);
                    IngameCurrencyContainer.SetActive(false);
                    VideoCurrencyContainer.SetActive(false);
                    OfferwallCurrencyContainer.SetActive(true);
                    TextProductPrice.gameObject.SetActive(true);
                    TextProductPrice.text = I2.Loc.ScriptLocalization.Get("Shop.Free");

                    break;
                default:
                    RealCurrencyContainer.SetActive(true);
                    IngameCurrencyContainer.SetActive(false);
                    VideoCurrencyContainer.SetActive(false);
                    OfferwallCurrencyContainer.SetActive(false);
                    TextProductPrice.gameObject.SetActive(true);
                    TextProductPrice.text = localizedPriceString;
                    // Check if special offer UI element is active - else deactivate the gameObject.
                    if (VideoOfferTimerContainer != null)
                    {
                        VideoOfferTimerContainer.SetActive(false);
                    }

                    SetTextProductPriceDefaults();
                    break;
            }
        }

        /// <summary>
        /// Does nothing if the state is unchanged. Images using the blue-tint material turn white
        /// when active and cyan when inactive. Deactivating shows the real-currency container and
        /// centres the price text; activating re-runs SetPrice from the stored fields. The buy
        /// button is hidden and non-interactable whenever the entry is inactive.
        /// </summary>
        private void SetActivated(bool isActivated)
        {
            if (isEntryActivated == isActivated)
            {
                return;
            }

            isEntryActivated = isActivated;

            var col = isActivated ? Color.white : new Color(0.0f, 1.0f, 1.0f);
            foreach (var image in blueTintShaderImages)
            {
                if (Equals(image.material.name, "BlueTintSprite_Mat"))
                {
                    image.color = col;
                }
            }

            if (!isActivated)
            {
                RealCurrencyContainer.SetActive(true);
                VideoCurrencyContainer.SetActive(false);
                IngameCurrencyContainer.SetActive(false);
                TextProductPrice.resizeTextForBestFit = true;
                TextProductPrice.alignment = TextAnchor.MiddleCenter;
            }
            else
            {
                SetPrice(itemCurrency, itemPrice, iabItem.LocalizedPriceString);
            }

            // Set overlay and purchased badge visibility of store entries; depending on hero owning or not.
            if (iabItem.IsOwningContent() && TextProductPrice != null)
            {
                // Runs after SetPrice so the purchased label replaces any price text SetPrice just
                // wrote.
                TextProductPrice.text = Helpers.GetLocalizedString("Shop.State.Purchased");
            }

            if (ImagePurchasedBadge != null)
            {
                ImagePurchasedBadge.SetActive(iabItem.IsOwningContent());
            }

            ButtonBuy.interactable = isActivated;
            ButtonBuy.gameObject.SetActive(isActivated);
        }

        private void Awake()
        {
            if (VideoOfferTimerContainer != null)
            {
                VideoOfferTimerContainer.SetActive(false);
            }
        }

        /// <summary>
        /// Every subscription here is removed in OnDisable, so a disabled or destroyed card stops
        /// reacting to these static events. The final UpdatePurchasableState catches balance
        /// changes made while the card was disabled.
        /// </summary>
        private void OnEnable()
        {
            CurrencyRuby.OnPlayerRubiesChanged += HandleOnPlayerRubiesChanged;
            CurrencyGold.OnPlayerGoldChanged += HandleOnPlayerGoldChanged;
            DailyRewardController.OnDailyRewardReceived += HandleOnDailyRewardReceived;
            IABController.OnInappItemPurchased += HandleOnInappItemPurchased;
            SpecialOfferController.OnSpecialOfferUpdated += HandleOnSpecialOfferUpdated;
            TimeController.OnTickAction += HandleOnTimerTickAction;
            UpdatePurchasableState();
        }

        private void OnDisable()
        {
            IABController.OnInappItemPurchased -= HandleOnInappItemPurchased;
            CurrencyRuby.OnPlayerRubiesChanged -= HandleOnPlayerRubiesChanged;
            CurrencyGold.OnPlayerGoldChanged -= HandleOnPlayerGoldChanged;
            TimeController.OnTickAction -= HandleOnTimerTickAction;
            DailyRewardController.OnDailyRewardReceived -= HandleOnDailyRewardReceived;
            SpecialOfferController.OnSpecialOfferUpdated -= HandleOnSpecialOfferUpdated;
        }

        /// <summary>
        /// The product ID is not compared, so any offer ending returns every promo card to its list
        /// price by re-running InitProduct without an override.
        /// </summary>
        private void HandleOnSpecialOfferUpdated(bool isActive, string productId)
        {
            if (itemIsPromo && !isActive)
            {
                InitProduct(iabItem);
            }
        }

        /// <summary>
        /// Only cards whose own currency is rubies and whose content is not owned recolour here.
        /// The check uses iabItem.Currency, not the override in itemCurrency.
        /// </summary>
        private void HandleOnPlayerRubiesChanged(int rubies, bool increase)
        {
            if (iabItem == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(iabItem.Currency))
            {
                if (iabItem.Currency.Equals("Ruby") || iabItem.Currency.Equals("Rubies"))
                {
                    if (!iabItem.IsOwningContent())
                    {
                        UpdatePurchasableState();
                    }
                }
            }
        }

        private void HandleOnPlayerGoldChanged(int gold, bool increase)
        {
            if (iabItem == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(iabItem.Currency) && iabItem.Currency.Equals("Gold"))
            {
                UpdatePurchasableState();
            }
        }

        /// <summary>
        /// Only a purchase of this card's product re-runs InitProduct, which rechecks ownership and
        /// can deactivate a hero pack that is now owned.
        /// </summary>
        private void HandleOnInappItemPurchased(string productId, DateTime purchaseTime)
        {
            if (iabItem == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(iabItem.ProductID) && iabItem.ProductID.Equals(productId))
            {
                InitProduct(iabItem);
            }
        }

        /// <summary>
        /// SetActivated(false) runs first because it hides the buy button and shows containers that
        /// the next lines override. The button comes back, the price text is hidden and laid out
        /// for the timer, and an immediate tick fills in the countdown without waiting for the next
        /// one.
        /// </summary>
        private void EnableVideoOfferTimerState()
        {
            SetActivated(false);
            VideoCurrencyContainer.SetActive(false);
            VideoOfferTimerContainer.SetActive(true);
            ButtonBuy.gameObject.SetActive(true);
            TextProductPrice.gameObject.SetActive(false);
            TextProductPrice.fontSize = 39;
            TextProductPrice.resizeTextForBestFit = false;
            TextProductPrice.alignment = TextAnchor.MiddleLeft;
            TextProductPrice.horizontalOverflow = HorizontalWrapMode.Overflow;
            HandleOnTimerTickAction();
        }

        private void SetTextProductPriceDefaults()
        {
            TextProductPrice.fontSize = 44;
            TextProductPrice.resizeTextForBestFit = true;
            TextProductPrice.alignment = TextAnchor.MiddleCenter;
            TextProductPrice.horizontalOverflow = HorizontalWrapMode.Wrap;
        }

        /// <summary>
        /// SetActivated(true) runs last and re-runs SetPrice, whose default branch hides the timer
        /// container again and restores the price text layout.
        /// </summary>
        private void DisableVideoOfferTimerState()
        {
            if (VideoCurrencyContainer != null)
            {
                VideoCurrencyContainer.SetActive(true);
            }

            VideoOfferTimerContainer.SetActive(false);
            TextProductPrice.gameObject.SetActive(true);
            SetActivated(true);
        }

        private void HandleOnDailyRewardReceived()
        {
            if (isVideoOffer)
            {
                EnableVideoOfferTimerState();
            }
        }

        /// <summary>
        /// Each tick fetches the remaining time. A positive value is shown through the clock
        /// formatter, and zero or less restores the offer. Once the time is up this path runs on
        /// every tick, with SetActivated returning early after the first time.
        /// </summary>
        private void HandleOnTimerTickAction()
        {
            // Only update timer if there is a timer.
            if (!isVideoOffer)
            {
                return;
            }

            _videoOfferAvailableIn = DailyRewardController.TimeTillNextDailyReward();
            if (_videoOfferAvailableIn.TotalSeconds > 0)
            {
                if (TexVideoOfferTimer != null)
                {
                    if (VideoOfferTimerContainer != null && !VideoOfferTimerContainer.gameObject.activeSelf)
                    {
                        VideoOfferTimerContainer.SetActive(true);
                    }

                    TexVideoOfferTimer.text = Helpers.GetFullClockTimerFormSpawn(_videoOfferAvailableIn);
                }
            }
            else
            {
                DisableVideoOfferTimerState();
            }
        }
    }
}
