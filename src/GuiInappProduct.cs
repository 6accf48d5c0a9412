/*
 * Fills one product tile from an IABItem. Setup keeps the ID and category, picks a background
 * sprite by category and looks up the localized title and description. It then sets the icon, or
 * downloads the app-of-the-day icon, and fills the price area and the tag bar. Both the
 * localization keys and the purchase route depend on whether the category's enum name starts with
 * "Buff".
 */
using System.Collections;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using JalraRia.Inapp_Billing;

public class GuiInappProduct : MonoBehaviour {

    [SerializeField] private Image ImageBg;
    [SerializeField] private Text TextTitle;
    [SerializeField] private Text TextPrice;
    [SerializeField] private GameObject InfoBar;
    [SerializeField] private Text TextInfoBar;
    [SerializeField] private Text TextDescription;
    [SerializeField] private Image ImageItem;
    [SerializeField] private GameObject realCurrencyContainer;
    [SerializeField] private GameObject inGameCurrencyContainer;
    [SerializeField] private Text inGameCurrencyText;
    [SerializeField] private Image inGameCurrencySymbol;
    [SerializeField] private Sprite RubieCurrencySprite;
    [SerializeField] private Sprite VideoAdSprite;
    [SerializeField] private Sprite GoldCurrencySprite;

    [SerializeField] private Sprite spriteBlueBg;
    [SerializeField] private Sprite spriteGreenBg;
    [SerializeField] private Sprite spriteRedBg;
    [SerializeField] private Sprite spriteBrownBg;
    [SerializeField] private Sprite spriteGoldBg;

    [SerializeField] private Image appOfTheDayPicture;
  
    /// <summary>
    /// Kept from Setup: the item goes to the package info screen, while the ID and category decide
    /// how a purchase is made.
    /// </summary>
    private IABItem iabItem;
    private string productId;
    private Enums.IABCategory iabCategory;

    public void Setup(IABItem iabProduct)
    {
        iabItem = iabProduct;
        productId=iabProduct.ProductID;
        iabCategory=iabProduct.IabCategory;

        // Background colour by category; any category not listed logs a warning and falls back to
        // the blue sprite.
        switch (iabCategory)
        {
            case Enums.IABCategory.Goldpack:
                ImageBg.sprite = spriteGoldBg;
                break;
            case Enums.IABCategory.Rubypack:
                ImageBg.sprite = spriteRedBg;
                break;
            case Enums.IABCategory.Special:
                ImageBg.sprite = spriteBlueBg;
                break;
            case Enums.IABCategory.FreeCoin:
            case Enums.IABCategory.FreeRubies:
                ImageBg.sprite = spriteGreenBg;
                break;
            case Enums.IABCategory.Pack:
                ImageBg.sprite = spriteBrownBg;
                break;
            case Enums.IABCategory.Legions:
            case Enums.IABCategory.LegionLimit:
                ImageBg.sprite = spriteBlueBg;
                break;
            case Enums.IABCategory.Heroes:
                ImageBg.sprite = spriteBlueBg;
                break;
            case Enums.IABCategory.BuffXp:
                ImageBg.sprite = spriteBrownBg;
                break;
            case Enums.IABCategory.BuffGold:
                ImageBg.sprite = spriteGoldBg;
                break;
            case Enums.IABCategory.BuffAttack:
                ImageBg.sprite = spriteRedBg;
                break;
            case Enums.IABCategory.BuffDefense:
                ImageBg.sprite = spriteBrownBg;
                break;
            case Enums.IABCategory.BuffSpeed:
                ImageBg.sprite = spriteGreenBg;
                break;
            case Enums.IABCategory.BuffEnergy:
                ImageBg.sprite = spriteBlueBg;
                break;
            case Enums.IABCategory.InappBuff:
                ImageBg.sprite = spriteBlueBg;
                break;
            default :
                DebugController.LogWarning("No case for category: " + iabCategory + " found!");
                ImageBg.sprite = spriteBlueBg;
                break;
        }
        //inappproducts use different localization than buffs
        if (iabCategory.ToString().StartsWith("Buff"))
        {
            TextTitle.text = ScriptLocalization.Get(iabProduct.Title);
            TextDescription.text = ScriptLocalization.Get(iabProduct.Description);
        }
        else
        {
            TextTitle.text = ScriptLocalization.Get(iabProduct.ProductID + ".Title");
            TextDescription.text = ScriptLocalization.Get(iabProduct.ProductID + ".Description");
        }
        
        // App-of-the-day items get their icon downloaded; if no app is available, the prefab's own
        // image stays.
        if (iabProduct.Type != null && iabProduct.Type.StartsWith("AppOfTheDay"))
            GetAppOfTheDay();
        else
            ImageItem.sprite = iabProduct.ShopIcon;

        SetPrice(iabProduct.Currency, iabProduct.Price, iabProduct.LocalizedPriceString);
        
        // With tag None the info bar is hidden. Otherwise the localized "IabItemTag.<Tag>" text
        // has [amount] replaced by the bonus, so a bonus of 50 shows 50.
        if (iabProduct.Tag == Enums.IabItemTag.None)
        {
            InfoBar.SetActive(false);
        }
        else
        {
            string tagText = ScriptLocalization.Get("IabItemTag." + iabProduct.Tag);
            TextInfoBar.text = tagText.Replace("[amount]", iabProduct.Bonus.ToString("D"));
        }
    }

    /// <summary>
    /// Ruby and gold prices show the number with a symbol, formatted in the current culture (2.5
    /// reads "2,5" under German settings). Video, Offerwall and AppOfTheDay treat
    /// localizedPriceString as a localization key and show the video icon. Any other currency is
    /// real money and shows the store's price string as is.
    /// </summary>
    private void SetPrice(string currency, float price, string localizedPriceString)
    {
        switch (currency)
        {
            case "Rubies":
            case "Ruby":
            case "Gold":
                realCurrencyContainer.SetActive(false);
                inGameCurrencyContainer.SetActive(true);
                inGameCurrencyText.text = price.ToString(CultureInfo.CurrentCulture);
                // "Rubies" and "Ruby" both get the ruby sprite; only the exact string "Gold" gets
                // the gold sprite.
                inGameCurrencySymbol.sprite = currency.Equals("Gold") ?  GoldCurrencySprite : RubieCurrencySprite;
                break;
            case "Video":
                realCurrencyContainer.SetActive(false);
                inGameCurrencyContainer.SetActive(true);
                inGameCurrencyText.text = ScriptLocalization.Get(localizedPriceString);
                inGameCurrencySymbol.sprite = VideoAdSprite;
                break;
            case "Offerwall":
                realCurrencyContainer.SetActive(false);
                inGameCurrencyContainer.SetActive(true);
                inGameCurrencyText.text = ScriptLocalization.Get(localizedPriceString);
                inGameCurrencySymbol.sprite = VideoAdSprite;
                break;
            case "AppOfTheDay":
                realCurrencyContainer.SetActive(false);
                inGameCurrencyContainer.SetActive(true);
                inGameCurrencyText.text = ScriptLocalization.Get(localizedPriceString);
                inGameCurrencySymbol.sprite = VideoAdSprite;
                break;
            default:
                realCurrencyContainer.SetActive(true);
                inGameCurrencyContainer.SetActive(false);
                TextPrice.text = localizedPriceString;
                break;
        }
    }

    private void GetAppOfTheDay()
    {
        if (FyberController.Instance.FyberAppOfTheDayAvailable)
        {
            InitApp();
        }
    }

    private void InitApp()
    {
        // The coroutine is started by name with the current app data, and it runs only while this
        // tile's object stays active.
        StartCoroutine("ShowApp", FyberController.Instance.Data);
    }

    /// <summary>
    /// Polls the request every 0.1 s until it is done, and on an error the previous sprite is kept.
    /// The new sprite spans the whole texture with a centred pivot, and the request is disposed
    /// when the using block ends.
    /// </summary>
    private IEnumerator ShowApp(AppOfTheDayData data) {
        using (var wwwIconRequest = new WWW(data.IconURL)){
            while(!wwwIconRequest.isDone){
                yield return new WaitForSeconds(.1f);
            }
            if(string.IsNullOrEmpty(wwwIconRequest.error)){
                ImageItem.sprite = Sprite.Create(wwwIconRequest.texture, 
                            new Rect(0, 0, wwwIconRequest.texture.width, wwwIconRequest.texture.height), 
                            new Vector2(0.5f, 0.5f));
            }
        }
    }

    public void ActionOpenInappPackageInfo()
    {
        UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.IABPackageInfo, iabItem);
    }

    /// <summary>
    /// Same name rule as for the titles: Buff* categories are bought through BuffController and all
    /// others through IABController.
    /// </summary>
    public void ActionPurchaseClicked()
    {
        if (iabCategory.ToString().StartsWith("Buff"))
            BuffController.Instance.Purchase(productId);
        else
            IABController.Instance.Purchase(productId);
    }
}
