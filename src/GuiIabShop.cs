/*
 * Drives the in-app shop screen: a shop type picks an IabShops entry, whose category and filter
 * arrays become the current state. UpdateShopView clears the content area, walks those categories,
 * skips any that do not match the current filter, and adds one product tile per item that passes
 * the ownership, video and legion checks. It then rebuilds the row of tab buttons. Each enable
 * subscribes to purchase events, takes fresh chest offers from Balancing and fills the chest and
 * daily tiles. OpenShop is the usual entry point and forces a rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using I2.Loc;
using JalraRia.Inapp_Billing;

public class GuiIabShop : MonoBehaviour
{
    /// <summary>
    /// Awake overwrites this with the awakening instance, and other code reaches the shop through
    /// it.
    /// </summary>
    public static GuiIabShop Instance;

    [SerializeField] private GameObject Panel;
    [SerializeField] private Sprite ButtonFilterNormalSprite;
    [SerializeField] private Sprite ButtonFilterSelectedSprite;
    [SerializeField] private GameObject InappProductPrefab;
    [SerializeField] private GameObject FilterButtonPrefab;
    [SerializeField] private Transform FilterPanel;
    [SerializeField] private GameObject Content;
    /// <summary>
    /// Per-tab configuration from the inspector. Lookups return the first entry whose ShopType
    /// matches, and one tab button is built for each entry.
    /// </summary>
    [SerializeField] private IabShop[] IabShops;

    /// <summary>
    /// OnEnable overwrites these serialized offers with the results of Balancing's Clone calls, so
    /// inspector values only matter to TestChest before the first enable.
    /// </summary>
    [SerializeField] private ChestOffer chestGold;
    [SerializeField] private ChestOffer chestXp;
    [SerializeField] private ChestOffer chestPowerUp;

    /// <summary>
    /// Assigned from Balancing.DailyOffers in OnEnable, so it is null until the first enable and
    /// then refers to that same list object.
    /// </summary>
    private List<DailyOffer> dailyOffers;
    
    /// <summary>
    /// UpdateShopView reads these four fields, so SetIabShopTypeAndUpdateView must fill them before
    /// the first rebuild.
    /// </summary>
    private Enums.IabShopType currentIabShopType;
    private Enums.InappShopFilter currentFilter;
    private Enums.IABCategory[] currentIabCategorieList;
    private Enums.InappShopFilter[] currentFilterList;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Editor check that logs each possible chest content with its probability and then logs 100
    /// random draws. It finally grants one drawn content to the player for real.
    /// </summary>
    [ContextMenu("TestChest")]
    void TestChest()
    {
        List<ChestContent> possibleChestContents = chestGold.GetPossibleChestContents();
        
        for (int i = 0; i < possibleChestContents.Count; i++)
        {
            Debug.Log("Possible: " + possibleChestContents[i].ProductID + " " + possibleChestContents[i].Probability + "%");
        }
        
        for (int i = 0; i < 100; i++)
        {
            Debug.Log( chestGold.GetRandomChestContent().ProductID);
        }
        
        Debug.Log("Give content");
        ChestContent chestContent=chestGold.GetRandomChestContent();
        chestContent.GiveContentToPlayer();
    }

    /// <summary>
    /// Logs the saving of each daily offer against the regular price: an offer price of 3 against a
    /// price of 4 gives 100 - 300/4 = 25%. A missing item or buff logs an error and returns, so the
    /// offers after it are not checked.
    /// </summary>
    [ContextMenu("TestDaily")]
    void TestDailyOffer()
    {
        foreach (DailyOffer offer in dailyOffers)
        {
            Debug.Log("Offer: " + offer.ProductName +" " +offer.ProductID);

            switch (offer.OfferType)
            {
                case DailyOfferType.InAppProduct:
                    IABItem iabItem=IABController.Instance.GetItemInfo(offer.ProductID);
                    if (iabItem == null)
                    {
                        Debug.LogError("DailyOffer "+ offer.ProductID +"not found!");
                        return;
                    }
                    Debug.Log("Save: " + (100 - (offer.Price * 100 / iabItem.Price))+"%");
                    break;
                case DailyOfferType.Potion:
                    int potion = -1;
                    int.TryParse(offer.ProductID, out potion);
                    Buff buff = BuffController.Instance.GetBuffByID(int.Parse(offer.ProductID));
                    if (buff == null)
                    {
                        Debug.LogError("DailyOffer " + offer.ProductID + " not found!");
                        return;
                    }
                    Debug.Log("Save: " + (100 - (offer.Price * 100 / buff.Price)) + "%");
                    break;
                case DailyOfferType.Offerwall:
                    break;
            }
        }
    }

    /// <summary>
    /// Runs each time the screen is shown. The handler added here is removed in OnDisable so
    /// re-enabling does not register it twice. The stay-time analytics event is paired with the end
    /// event there too.
    /// </summary>
    private void OnEnable()
    {
        IABController.OnInappItemPurchased += OnInappItemPurchased;
        AnalyticsController.Instance.LogTimedEvent("StayShopScreen");
        MainUIController.Instance.SetVideoOverlay(false);
        chestGold = Balancing.Instance.ChestGold.Clone();
        chestXp = Balancing.Instance.ChestXp.Clone();
        chestPowerUp = Balancing.Instance.ChestPowerUp.Clone();
        dailyOffers = Balancing.Instance.DailyOffers;

        // The screen's chest tiles show the gold, XP, power-up and ad chest, its daily tiles the
        // daily offers in their order; a tile without an offer stays hidden.
        GuiChestOffer[] chestTiles = GetComponentsInChildren<GuiChestOffer>(true);
        ChestOffer[] chests = { chestGold, chestXp, chestPowerUp, Balancing.Instance.ChestAd.Clone() };
        // Tiles and chests pair by index up to the shorter array; with only three chest tiles the
        // ad chest is shown nowhere.
        for (int i = 0; i < chestTiles.Length && i < chests.Length; i++)
            chestTiles[i].InitChestOffer(chests[i]);
        GuiDailyOffer[] dailyTiles = GetComponentsInChildren<GuiDailyOffer>(true);
        for (int i = 0; i < dailyTiles.Length; i++)
        {
            dailyTiles[i].gameObject.SetActive(i < dailyOffers.Count);
            if (i < dailyOffers.Count)
                dailyTiles[i].InitDailyOffer(dailyOffers[i]);
        }
    }

    /// <summary>
    /// Only purchases whose ID contains "legionLimit" trigger a rebuild, which re-runs the
    /// legion-limit and ownership checks in CreateIabProducts. Other purchases leave the shown
    /// tiles unchanged.
    /// </summary>
    void OnInappItemPurchased(string productid, DateTime pruchaseTime)
    {
        if (productid.Contains("legionLimit"))
        {
            UpdateShopView();
        }
    }

    private void OnDisable()
    {
        IABController.OnInappItemPurchased -= OnInappItemPurchased;
        AnalyticsController.Instance.LogEndTimedEvent("StayShopScreen");
    }

    /// <summary>
    /// Shows the panel and forces a rebuild even when the shop type is unchanged, applying
    /// preFiltered as the filter.
    /// </summary>
    public void OpenShop(Enums.IabShopType shopType, Enums.InappShopFilter preFiltered)
    {
        Panel.SetActive(true);
        SetIabShopTypeAndUpdateView(shopType, preFiltered, true);
    }

    /**
     * Find and instantiate all products of the selected- & filtered list.
     * If no specific filter is chosen the complete list is instantiated.
     * 
     */
    private void UpdateShopView()
    {
        // Every rebuild starts from an empty content area. It needs currentIabCategorieList, which
        // only SetIabShopTypeAndUpdateView sets.
        Helpers.ClearSlot(Content);

        foreach (Enums.IABCategory iabCategory in currentIabCategorieList)
        {

            // A continue inside this switch skips to the next category of the foreach, while break
            // keeps the category for instantiation. Example: filter InappGold over the categories
            // Special and Goldpack lists only the Goldpack items.
            switch (currentFilter)
            {
                case Enums.InappShopFilter.All:
                    break;
                case Enums.InappShopFilter.InappSpecials:
                    if (iabCategory != Enums.IABCategory.Special)
                        continue;
                    break;
                case Enums.InappShopFilter.InappRubies:
                    if (iabCategory != Enums.IABCategory.Rubypack)
                        continue;
                    break;
                case Enums.InappShopFilter.InappGold:
                    if (iabCategory != Enums.IABCategory.Goldpack)
                        continue;
                    break;
                case Enums.InappShopFilter.InappHeroes:
                    if (iabCategory != Enums.IABCategory.Heroes)
                        continue;
                    break;
                case Enums.InappShopFilter.InappBuffs:
                    if (iabCategory != Enums.IABCategory.InappBuff)
                        continue;
                    break;
                case Enums.InappShopFilter.InappLegions:
                    // In this inner switch, break only leaves the inner switch and keeps the
                    // category, while continue still skips it. InappLegions therefore lists both
                    // Legions and LegionLimit items.
                    switch (iabCategory)
                    {
                        case Enums.IABCategory.Legions:
                        case Enums.IABCategory.LegionLimit:
                            break;
                        default:
                            continue;
                    }
                    break;
                case Enums.InappShopFilter.BuffAttack:
                    if (iabCategory != Enums.IABCategory.BuffAttack)
                        continue;
                    break;
                case Enums.InappShopFilter.BuffCombo:
                    if (iabCategory != Enums.IABCategory.InappBuff)
                        continue;
                    break;
                case Enums.InappShopFilter.BuffDefense:
                    if (iabCategory != Enums.IABCategory.BuffDefense)
                        continue;
                    break;
                case Enums.InappShopFilter.BuffEnergy:
                    if (iabCategory != Enums.IABCategory.BuffEnergy)
                        continue;
                    break;
                case Enums.InappShopFilter.BuffGold:
                    if (iabCategory != Enums.IABCategory.BuffGold)
                        continue;
                    break;
                case Enums.InappShopFilter.BuffSpeed:
                    if (iabCategory != Enums.IABCategory.BuffSpeed)
                        continue;
                    break;
                case Enums.InappShopFilter.BuffXp:
                    if (iabCategory != Enums.IABCategory.BuffXp)
                        continue;
                    break;
                // An unhandled filter only logs a warning and keeps the category, so the view then
                // behaves like All.
                default:
                    DebugController.LogWarning("filter method for FiterType '" + currentFilter + "' not defined");
                    break;
            }

            List<IABItem> listOfIabCategory = IABController.Instance.GetInAppProductListOfIabCategory(iabCategory);
            CreateIabProducts(listOfIabCategory);
        }


        // The button row always ends up as one button per shop tab, with the current tab marked as
        // selected.
        CreateCategoryFilterButtons();
    }

    /// <summary>
    /// Replaces the contents of FilterPanel with one button per filter of the current tab. Each
    /// button is labelled with the enum name, and the filter is appended to its object name.
    /// </summary>
    private void CreateFilterButtons()
    {
        Helpers.ClearSlot(FilterPanel.gameObject);

        foreach(Enums.InappShopFilter inappShopFilter in currentFilterList)
        {
            GameObject newFilterButton = Instantiate(FilterButtonPrefab,Vector3.zero,gameObject.transform.rotation) as GameObject;
            // SetParent keeps the world position by default, so local position and scale are reset
            // afterwards to fit the panel's layout.
            newFilterButton.transform.SetParent(FilterPanel);
            newFilterButton.name += "_" + inappShopFilter;
            newFilterButton.transform.localPosition = Vector3.zero;
            newFilterButton.transform.localScale = Vector3.one;
            GuiShopFilterButton filterButton = newFilterButton.GetComponent<GuiShopFilterButton>();
            filterButton.Setup(inappShopFilter, inappShopFilter.ToString());
        }
    }

    private void CreateCategoryFilterButtons()
    {
        Helpers.ClearSlot(FilterPanel.gameObject);

        foreach (IabShop iabShop in IabShops)
        {
            GameObject newFilterButton = Instantiate(FilterButtonPrefab, Vector3.zero, gameObject.transform.rotation) as GameObject;
            newFilterButton.transform.SetParent(FilterPanel);
            newFilterButton.transform.localPosition = Vector3.zero;
            newFilterButton.transform.localScale = Vector3.one;
            GuiShopCategoryFilterButton filterButton = newFilterButton.GetComponent<GuiShopCategoryFilterButton>();
            filterButton.Setup(iabShop.ShopType, currentIabShopType == iabShop.ShopType);
        }
    }

    /// <summary>
    /// Instantiates one tile per item in the given category list, skipping the items that must not
    /// be offered right now.
    /// </summary>
    private void CreateIabProducts(List<IABItem> listOfIabCategory)
    {
        foreach (IABItem listIab in listOfIabCategory)
        {
            // Once the legion limit reaches 25, the product "tinyArmy.legionLimit.5" is no longer
            // offered; other LegionLimit products stay listed.
            if (LegionController.Instance.LegionLimit >= 25
                && listIab.IabCategory == Enums.IABCategory.LegionLimit
                && listIab.ProductID.Equals("tinyArmy.legionLimit.5"))
                continue;

            if (IABController.Instance.IsOwningPackage(listIab.ProductID))
                continue;

            // Items whose Type starts with "Video" appear only while a rewarded video is ready. A
            // null Type counts as not being a video item.
            if(listIab.Type != null && listIab.Type.StartsWith("Video") && !AdsController.Instance.IsRewardedVideoReady())
                continue;

            GameObject newInappProduct = Instantiate(InappProductPrefab, Vector3.zero, gameObject.transform.rotation) as GameObject;
            GuiInappProduct guiInappProduct = newInappProduct.GetComponent<GuiInappProduct>();
            guiInappProduct.Setup(listIab);
            newInappProduct.transform.SetParent(Content.transform);
            newInappProduct.transform.localPosition = Vector3.zero;
            newInappProduct.transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Without forced, choosing the current tab returns early and the filter argument is ignored.
    /// OpenShop passes forced; the context-menu shortcuts do not.
    /// </summary>
    public void SetIabShopTypeAndUpdateView(Enums.IabShopType newShopType, Enums.InappShopFilter filter = Enums.InappShopFilter.All, bool forced=false)
    {
        if (currentIabShopType == newShopType && !forced)
            return;

        currentIabShopType = newShopType;
        currentFilter = filter;

        currentIabCategorieList = GetIabCategoriesOfShopType(currentIabShopType);
        currentFilterList = GetFilterOfShopType(currentIabShopType);

        UpdateShopView();
    }

    /// <summary>
    /// Returns the Filter of the first matching IabShops entry, or an empty array so callers loop
    /// zero times instead of meeting null.
    /// </summary>
    private Enums.InappShopFilter[] GetFilterOfShopType(Enums.IabShopType shopType)
    {
        foreach (IabShop iabShop in IabShops)
        {
            if (iabShop.ShopType == shopType)
            {
                return iabShop.Filter;
            }
        }

        return (new Enums.InappShopFilter[0]);
    }

    /// <summary>
    /// Same first-match lookup for the listed categories; with no matching entry the rebuilt view
    /// stays empty.
    /// </summary>
    private Enums.IABCategory[] GetIabCategoriesOfShopType(Enums.IabShopType shopType)
    {
        foreach (IabShop iabShop in IabShops)
        {
            if (iabShop.ShopType == shopType)
            {
                return iabShop.ListedIabCategories;
            }
        }

        return (new Enums.IABCategory[0]);
    }

    //--------------------------------
    // ButtonHandling
    //--------------------------------
    public void ActionClose()
    {
        MainUIController.Instance.OpenScreen(GameScreen.MainScreen);
    }

    public void ActionFilterButtonClicked(Enums.InappShopFilter newFilter)
    {
        SetShopFilterTo(newFilter);
    }

    /// <summary>
    /// A click on the filter that is already active is ignored so the list is not rebuilt; the tab
    /// itself never changes here.
    /// </summary>
    private void SetShopFilterTo(Enums.InappShopFilter newFilter)
    {
        if(currentFilter == newFilter)
            return;

        currentFilter = newFilter;

        UpdateShopView();
    }

    /// <summary>
    /// Goes through OpenShop, so even the active tab is forced to rebuild and its filter resets to
    /// All.
    /// </summary>
    public void ActionCategoryFilterButtonClicked(Enums.IabShopType newFilter)
    {
        OpenShop(newFilter, Enums.InappShopFilter.All);
    }


    //--------------------------------
    // Code Button Handling
    //--------------------------------

    [ContextMenu("Set Legion Shop")]
    void SetLegionShop()
    {
        // These editor shortcuts are unforced, so picking the tab already shown does nothing;
        // otherwise the filter resets to All.
        SetIabShopTypeAndUpdateView(Enums.IabShopType.Legions);
    }
    [ContextMenu("Set Currency Shop")]
    void SetCurrencyShop()
    {
        SetIabShopTypeAndUpdateView(Enums.IabShopType.Currency);
    }
    [ContextMenu("Set Buff Shop")]
    void SetBuffShop()
    {
        SetIabShopTypeAndUpdateView(Enums.IabShopType.Buffs);
    }
    [ContextMenu("Set Packages Shop")]
    void SetPackagesShop()
    {
        SetIabShopTypeAndUpdateView(Enums.IabShopType.Packages);
    }
}

/// <summary>
/// Inspector data for one shop tab. ShopType identifies the tab, ListedIabCategories sets which
/// categories UpdateShopView walks and in what order, and Filter lists the filters belonging to the
/// tab.
/// </summary>
[System.Serializable]
public class IabShop
{
    public string Description;
    public Enums.IabShopType ShopType;
    public Enums.IABCategory[] ListedIabCategories;
    public Enums.InappShopFilter[] Filter;
}
