/*
 * Builds the in-app currency shop list each time the menu is enabled or the filter changes.
 * UpdateShopView walks the configured categories, skips any the current filter excludes, asks
 * IABController for each remaining category's items, and instantiates one product prefab per item
 * under Content. The four filter actions all go through SetShopFilterTo, which swaps the button
 * sprites and rebuilds the list. The filter is kept across disable and enable, so reopening the
 * menu shows the last chosen tab.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using JalraRia.Inapp_Billing;

public class GuiShopCurrencyMenu : MonoBehaviour
{
  
    public enum InappShopFilter
    {
        All,
        Offers,
        Rubies,
        Gold
    }


    public static GuiShopCurrencyMenu Instance;

    [SerializeField] private Image ButtonFilterAllImage;
    [SerializeField] private Image ButtonFilterOfferImage;
	[SerializeField] private Image ButtonFilterRubyImage;
	[SerializeField] private Image ButtonFilterGoldImage;
    [SerializeField] private Sprite ButtonFilterNormalSprite;
    [SerializeField] private Sprite ButtonFilterSelectedSprite;

    [SerializeField] private GameObject InappProductPrefab;

    /// <summary>
    /// Starts at All, the enum's first value, so the first build shows every listed category.
    /// </summary>
    private InappShopFilter filter;

    [SerializeField] private GameObject Content;

    /// <summary>
    /// The order of this list is the order categories appear in the shop, and a category listed
    /// twice is built twice.
    /// </summary>
    [SerializeField] private List<Enums.IABCategory> ListedIabCategories = new List<Enums.IABCategory>();


    private void Awake()
    {
        Instance = this;
    }

    private void OnEnable()
    {
        UpdateShopView();
    }

    private void UpdateShopView()
    {
        Helpers.ClearSlot(Content);

        foreach (var iabCategory in ListedIabCategories)
        {
            // Each non-All filter lets through only one category. For example, with Gold and a
            // list of Special, Goldpack, Rubypack, only Goldpack passes. Categories other than
            // these three appear only under All.
            if (filter != InappShopFilter.All)
            {
                if (filter == InappShopFilter.Gold && iabCategory != Enums.IABCategory.Goldpack)
                    continue;
                if (filter == InappShopFilter.Offers && iabCategory != Enums.IABCategory.Special)
                    continue;
                if (filter == InappShopFilter.Rubies && iabCategory != Enums.IABCategory.Rubypack)
                    continue;
            }

            List<IABItem> listOfIabCategory = IABController.Instance.GetInAppProductListOfIabCategory(iabCategory);

            CreateIabProducts(listOfIabCategory);
        }
    }

	private void CreateIabProducts(List<IABItem> listOfIabCategory)
    {
		foreach(var iabItem in listOfIabCategory)
        {
			// The prefab must carry a GuiInappProduct, because Setup is called on it without a
			// null check.
			GameObject go = Instantiate(InappProductPrefab, Vector3.zero, this.gameObject.transform.rotation) as GameObject;
			GuiInappProduct guiProduct = go.GetComponent<GuiInappProduct>();
			guiProduct.Setup(iabItem);
			// Passing false keeps the prefab's local position, rotation and scale relative to
			// Content instead of preserving its world transform.
			go.transform.SetParent(Content.transform, false);
        }
    }
    public void ActionClose()
    {
        MainUIController.Instance.OpenScreen(GameScreen.MainScreen);
    }

    public void ActionShopFilterAll()
    {
        SetShopFilterTo(InappShopFilter.All);
    }

    public void ActionShopFilterOffers()
    {
        SetShopFilterTo(InappShopFilter.Offers);
    }

    public void ActionShopFilterRubies()
    {
        SetShopFilterTo(InappShopFilter.Rubies);
    }

    public void ActionShopFilterGold()
    {
        SetShopFilterTo(InappShopFilter.Gold);
    }

    private void SetShopFilterTo(InappShopFilter newFilter)
    {
        // Re-selecting the current filter skips both the sprite swap and the rebuild. Because the
        // filter starts at All, the buttons keep their existing sprites until another filter is
        // picked.
        if (filter == newFilter)
            return;

        filter = newFilter;

        // All four buttons are reset first, so exactly one of them shows the selected sprite after
        // the switch.
        ButtonFilterAllImage.sprite = ButtonFilterNormalSprite;
        ButtonFilterOfferImage.sprite = ButtonFilterNormalSprite;
        ButtonFilterRubyImage.sprite = ButtonFilterNormalSprite;
        ButtonFilterGoldImage.sprite = ButtonFilterNormalSprite;

        switch (filter)
        {
            case InappShopFilter.All:
                ButtonFilterAllImage.sprite = ButtonFilterSelectedSprite;
                break;
            case InappShopFilter.Offers:
                ButtonFilterOfferImage.sprite = ButtonFilterSelectedSprite;
                break;
            case InappShopFilter.Rubies:
                ButtonFilterRubyImage.sprite = ButtonFilterSelectedSprite;
                break;
            case InappShopFilter.Gold:
                ButtonFilterGoldImage.sprite = ButtonFilterSelectedSprite;
                break;
            default:
                break;
        }

        UpdateShopView();
    }
}
