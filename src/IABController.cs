using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Billing;
using CodeStage.AntiCheat.ObscuredTypes;
using JalraRia;
using JalraRia.Inapp_Billing;
using UnityEngine;

/// <summary>
/// The in-app shop: the catalogue of products by category, and buying them. A product priced in
/// rubies or gold is paid from the player's balance, a "Video" product with a rewarded video, any
/// other through the store's billing service; a paid product's content (IabResult of its
/// description) is given to the player. Owned packages (products bought for good) are saved.
/// The catalogue is the scene's list, or else the file Data/IabCatalogue.json next to the game;
/// the potions of the BuffController are sold as products named by their id.
/// </summary>
public class IABController : MonoBehaviour
{
    /// <summary>
    /// What a rewarded video is watched for: the ad chest, a skill card of the treasure room, or a
    /// catalogue product priced "Video".
    /// </summary>
    public enum VideoType
    {
        AdChest,
        VideoSkillCard,
        VideoItem,
    }

    public delegate void OnInappItemPurchasedHandler(string productId, DateTime purchaseTime);
    public delegate void OnVideoRewardAvailableHandler(VideoType videoType);

    /// <summary>
    /// A product was paid (or given) and its content handed out.
    /// </summary>
    public static event OnInappItemPurchasedHandler OnInappItemPurchased;

    /// <summary>
    /// A rewarded video was watched to its end; the reward of its type is due.
    /// </summary>
    public static event OnVideoRewardAvailableHandler OnVideoRewardAvailable;

    public static IABController Instance;

    private const string SaveKey = "IabData";

    [SerializeField]
    private List<IABItem> inAppProducts = new List<IABItem>();

    /// <summary>
    /// Products named by a potion's id, made from the BuffController's potions when first asked.
    /// </summary>
    private List<IABItem> potionProducts;

    private readonly List<string> ownedPackages = new List<string>();

    private readonly Queue<IABItem> boughtFeedbackQueue = new Queue<IABItem>();

    private string purchasingProductId;

    private VideoType? playingVideo;
    private IABItem playingVideoItem;

    public static string CatalogueFilePath
    {
        get { return Path.Combine(AppContext.BaseDirectory, "Data", "IabCatalogue.json"); }
    }

    void Awake()
    {
        Instance = this;
        if (inAppProducts == null || inAppProducts.Count == 0)
        {
            LoadCatalogue();
        }
    }

    void OnEnable()
    {
        AdsController.OnRewardedVideoFinished += HandleOnRewardedVideoFinished;
        AdsController.OnRewardedVideoClosed += HandleOnRewardedVideoClosed;
    }

    void OnDisable()
    {
        AdsController.OnRewardedVideoFinished -= HandleOnRewardedVideoFinished;
        AdsController.OnRewardedVideoClosed -= HandleOnRewardedVideoClosed;
    }

    #region Catalogue

    /// <summary>
    /// Replaces the catalogue with the products of the given JSON array, or, given null, of the
    /// catalogue file.
    /// </summary>
    public void LoadCatalogue(JSONObject json = null)
    {
        if (json == null)
        {
            if (!File.Exists(CatalogueFilePath))
            {
                DebugController.LogWarning("IABController: no catalogue at " + CatalogueFilePath);
                return;
            }
            json = new JSONObject(File.ReadAllText(CatalogueFilePath));
        }
        if (!json.IsArray)
        {
            DebugController.LogError("IABController: the catalogue is not a JSON array");
            return;
        }

        inAppProducts = new List<IABItem>();
        foreach (JSONObject jsonItem in json.list)
        {
            IABItem item = IABItem.Parse(jsonItem);
            if (!string.IsNullOrEmpty(item.ProductID))
            {
                inAppProducts.Add(item);
            }
        }
    }

    /// <summary>
    /// The category of a product: the catalogue's, or for a product it doesn't list, the one its
    /// id names (e.g. "tinyarmy.ruby.480" is a ruby pack, "tinyarmy.gold.free" free gold, a
    /// number a potion).
    /// </summary>
    public static Enums.IABCategory GetProductIDCategory(string productId)
    {
        if (Instance != null)
        {
            IABItem item = Instance.GetItemInfo(productId);
            if (item != null)
            {
                return item.IabCategory;
            }
        }

        string id = (productId ?? string.Empty).ToLowerInvariant();
        int number;
        if (int.TryParse(id, out number))
            return Enums.IABCategory.InappBuff;
        if (id.EndsWith(".free"))
            return id.Contains(".ruby") ? Enums.IABCategory.FreeRubies : Enums.IABCategory.FreeCoin;
        if (id.Contains(".legionlimit"))
            return Enums.IABCategory.LegionLimit;
        if (id.Contains(".legion"))
            return Enums.IABCategory.Legions;
        if (id.Contains(".gold."))
            return Enums.IABCategory.Goldpack;
        if (id.Contains(".ruby."))
            return Enums.IABCategory.Rubypack;
        if (id.Contains(".hero."))
            return Enums.IABCategory.Heroes;
        if (id.Contains(".pack."))
            return Enums.IABCategory.Pack;
        return Enums.IABCategory.Special;
    }

    /// <summary>
    /// The product with this id, or null if the catalogue has none.
    /// </summary>
    public IABItem GetItemInfo(string productId)
    {
        if (string.IsNullOrEmpty(productId))
        {
            return null;
        }

        foreach (IABItem item in inAppProducts)
        {
            if (item != null && item.ProductID == productId)
            {
                return item;
            }
        }
        foreach (IABItem item in GetPotionProducts())
        {
            if (item.ProductID == productId)
            {
                return item;
            }
        }
        return null;
    }

    /// <summary>
    /// The products of a category, in catalogue order.
    /// </summary>
    public List<IABItem> GetInAppProductListOfIabCategory(Enums.IABCategory iabCategory)
    {
        List<IABItem> items = new List<IABItem>();
        foreach (IABItem item in inAppProducts)
        {
            if (item != null && item.IabCategory == iabCategory)
            {
                items.Add(item);
            }
        }
        foreach (IABItem item in GetPotionProducts())
        {
            if (item.IabCategory == iabCategory)
            {
                items.Add(item);
            }
        }
        return items;
    }

    public IabResult GetIabResultFromProductId(string productId)
    {
        IABItem item = GetItemInfo(productId);
        return item != null ? new IabResult(item) : null;
    }

    /// <summary>
    /// The product that sells this hero: a hero pack before any other product containing it.
    /// </summary>
    public IABItem GetHeroIabItem(int heroId)
    {
        IABItem found = null;
        foreach (IABItem item in inAppProducts)
        {
            if (item == null || !new IabResult(item).HeroIds.Contains(heroId))
            {
                continue;
            }
            if (item.IabCategory == Enums.IABCategory.Heroes)
            {
                return item;
            }
            if (found == null)
            {
                found = item;
            }
        }
        return found;
    }

    /// <summary>
    /// The currency pack to offer for a missing amount of gold or rubies: the smallest regular
    /// pack that covers it, else the biggest. Null for other currencies or without packs.
    /// </summary>
    public IABItem GetIabItemOffer(Reward missingCurrency)
    {
        if (missingCurrency == null)
        {
            return null;
        }

        Enums.IABCategory category;
        switch (missingCurrency.GetRewardType())
        {
            case RewardType.Gold:
                category = Enums.IABCategory.Goldpack;
                break;
            case RewardType.Rubies:
                category = Enums.IABCategory.Rubypack;
                break;
            default:
                return null;
        }

        IABItem smallestCovering = null;
        int smallestCoveringAmount = int.MaxValue;
        IABItem biggest = null;
        int biggestAmount = -1;
        foreach (IABItem item in GetInAppProductListOfIabCategory(category))
        {
            if (item.ProductID.EndsWith(".sale"))
            {
                continue;
            }
            IabResult content = new IabResult(item);
            int amount = category == Enums.IABCategory.Goldpack ? content.Gold : content.Rubies;
            if (amount >= missingCurrency.GetRewardValue() && amount < smallestCoveringAmount)
            {
                smallestCovering = item;
                smallestCoveringAmount = amount;
            }
            if (amount > biggestAmount)
            {
                biggest = item;
                biggestAmount = amount;
            }
        }
        return smallestCovering ?? biggest;
    }

    private List<IABItem> GetPotionProducts()
    {
        if (BuffController.Instance == null)
        {
            return new List<IABItem>();
        }
        // Made again only when the potions changed (e.g. were loaded after the first request).
        List<Buff> buffs = BuffController.Instance.GetListOfBuffs().FindAll(buff => buff != null);
        if (potionProducts != null && potionProducts.Count == buffs.Count)
        {
            return potionProducts;
        }

        potionProducts = new List<IABItem>();
        foreach (Buff buff in buffs)
        {
            potionProducts.Add(new IABItem
            {
                ProductID = buff.Id.ToString(),
                IabCategory = GetPotionCategory(buff),
                Title = buff.Title,
                Description = buff.Description,
                Currency = buff.Currency == RewardType.Gold ? "Gold" : "Rubies",
                Price = buff.Price,
                LocalizedPriceString = buff.Price.ToString(),
                ShopIcon = buff.Icon,
            });
        }
        return potionProducts;
    }

    private static Enums.IABCategory GetPotionCategory(Buff buff)
    {
        switch (buff.Effect != null ? buff.Effect.EffectType : BuffEffect.BuffEffectType.None)
        {
            case BuffEffect.BuffEffectType.XP: return Enums.IABCategory.BuffXp;
            case BuffEffect.BuffEffectType.Gold: return Enums.IABCategory.BuffGold;
            case BuffEffect.BuffEffectType.Attack: return Enums.IABCategory.BuffAttack;
            case BuffEffect.BuffEffectType.Defense: return Enums.IABCategory.BuffDefense;
            case BuffEffect.BuffEffectType.Speed: return Enums.IABCategory.BuffSpeed;
            case BuffEffect.BuffEffectType.Energy: return Enums.IABCategory.BuffEnergy;
            default: return Enums.IABCategory.InappBuff;
        }
    }

    #endregion

    #region Ownership

    /// <summary>
    /// Whether the package was bought for good; a sale product counts as its regular product.
    /// </summary>
    public bool IsOwningPackage(string productId)
    {
        return !string.IsNullOrEmpty(productId) && ownedPackages.Contains(GetRegularProductId(productId));
    }

    public bool IsHeroPackage(IABItem item)
    {
        return item != null && (item.IabCategory == Enums.IABCategory.Heroes || new IabResult(item).HeroIds.Count > 0);
    }

    /// <summary>
    /// All heroes of a hero product owned, or a package owned; see IABItem.IsOwningContent.
    /// </summary>
    public bool IsOwningContent(IABItem item)
    {
        if (item == null)
        {
            return false;
        }

        List<int> heroIds = new IabResult(item).HeroIds;
        if (heroIds.Count > 0)
        {
            return heroIds.TrueForAll(IsHeroOwned);
        }
        return item.IabCategory == Enums.IABCategory.Pack && IsOwningPackage(item.ProductID);
    }

    private static bool IsHeroOwned(int heroId)
    {
        var hero = Player.Instance != null ? Player.Instance.GetNationHeroByID(heroId) : null;
        return hero != null && hero.Ownership == Ownership.Owning;
    }

    private static void GiveHero(int heroId)
    {
        var hero = Player.Instance.GetNationHeroByID(heroId);
        if (hero != null)
        {
            // A hero from the store is owned and marked as bought there (its skill has 3 stars).
            hero.UnlockHero(false, true);
        }
    }

    private static string GetRegularProductId(string productId)
    {
        return productId.EndsWith(".sale") ? productId.Substring(0, productId.Length - ".sale".Length) : productId;
    }

    private void AddOwnedPackage(string productId)
    {
        string regularId = GetRegularProductId(productId);
        if (!ownedPackages.Contains(regularId))
        {
            ownedPackages.Add(regularId);
        }
    }

    #endregion

    #region Purchases

    /// <summary>
    /// Buys a product for its catalogue price. A store purchase that is not paid ends here: the
    /// player gets nothing.
    /// </summary>
    public void Purchase(string productId)
    {
        IABItem item = GetItemInfo(productId);
        if (item == null)
        {
            DebugController.LogWarning("IABController: unknown product '" + productId + "'");
            OpenFeedbackScreen(FeedbackScreen.ShopError);
            return;
        }
        if (item.IsOwningContent())
        {
            DebugController.LogWarning("IABController: '" + productId + "' is owned already");
            return;
        }

        switch (item.Currency)
        {
            case "Rubies":
            case "Ruby":
                PurchaseWithIngameCurrency(item, RewardType.Rubies, item.Price);
                return;
            case "Gold":
                PurchaseWithIngameCurrency(item, RewardType.Gold, item.Price);
                return;
            case "Video":
                PlayVideo(VideoType.VideoItem, item);
                return;
            case "Offerwall":
                if (MainUIController.Instance != null)
                {
                    MainUIController.Instance.OpenScreen(GameScreen.Offerwall);
                }
                return;
            case "Invite":
                // An invite costs nothing: the player shares the invite link; the reward comes with
                // the server's confirmed invites (OfferController).
                if (ShareController.Instance != null)
                {
                    ShareController.Instance.NativeShare(Balancing.Instance.GetInviteLandingPage() + GameState.Instance.UserIdFromServer);
                }
                return;
        }

        PurchaseFromStore(item);
    }

    /// <summary>
    /// Buys a product at an offer's price in an in-game currency instead of its catalogue price.
    /// </summary>
    public void PurchasePromoItem(string productId, RewardType currencyType, int price)
    {
        IABItem item = GetItemInfo(productId);
        if (item == null)
        {
            DebugController.LogWarning("IABController: unknown promo product '" + productId + "'");
            OpenFeedbackScreen(FeedbackScreen.ShopError);
            return;
        }
        if (currencyType == RewardType.IabItem)
        {
            Purchase(productId);
            return;
        }
        PurchaseWithIngameCurrency(item, currencyType, price);
    }

    /// <summary>
    /// Plays a rewarded video; when it was watched to its end, OnVideoRewardAvailable tells of
    /// the reward (an ad chest is opened here). Without a ready video nothing is given.
    /// </summary>
    public void PurchaseWithVideoAd(VideoType videoType)
    {
        PlayVideo(videoType, null);
    }

    /// <summary>
    /// Asks the store for the packages bought earlier and gives those not owned here.
    /// </summary>
    public void RestoreCompletedTransactions()
    {
        BillingService.RestorePurchases(HandleOnPurchasesRestored);
    }

    /// <summary>
    /// Gives a product's content without a purchase (e.g. from a chest); save also saves the game.
    /// </summary>
    public void AddGift(string productId, bool save = false)
    {
        IABItem item = GetItemInfo(productId);
        if (item == null)
        {
            DebugController.LogWarning("IABController: unknown gift '" + productId + "'");
            return;
        }

        GiveContent(item);
        RaiseInappItemPurchased(item.ProductID, TimeController.GetServerOrLocalUtcTime());
        if (save)
        {
            SaveGame();
        }
    }

    /// <summary>
    /// The bought screen was closed: the next waiting one is shown.
    /// </summary>
    public void IABFeedbackGuiClosed()
    {
        if (boughtFeedbackQueue.Count > 0)
        {
            // Waits a frame: the closing screen is switched off after this call.
            StartCoroutine(ShowNextBoughtFeedback());
        }
    }

    private IEnumerator ShowNextBoughtFeedback()
    {
        yield return null;
        if (boughtFeedbackQueue.Count > 0)
        {
            ShowBoughtFeedback(boughtFeedbackQueue.Dequeue());
        }
    }

    private void PurchaseWithIngameCurrency(IABItem item, RewardType currencyType, int price)
    {
        if (Player.Instance == null)
        {
            return;
        }

        switch (currencyType)
        {
            case RewardType.Rubies:
                if (!Player.Instance.HasEnoughRubies(price))
                {
                    OpenFeedbackScreen(FeedbackScreen.NotEnoughCurrency, new Reward(RewardType.Rubies, price - Player.Instance.Rubies));
                    return;
                }
                Player.Instance.RemoveRubies(price, GetSinkType(item));
                break;
            case RewardType.Gold:
                if (!Player.Instance.CurrentNation.HasEnoughGold(price))
                {
                    OpenFeedbackScreen(FeedbackScreen.NotEnoughCurrency, new Reward(RewardType.Gold, price - Player.Instance.CurrentNation.Gold));
                    return;
                }
                Player.Instance.CurrentNation.RemoveGold(price);
                break;
            default:
                DebugController.LogWarning("IABController: products are not sold for " + currencyType);
                OpenFeedbackScreen(FeedbackScreen.ShopError);
                return;
        }

        CompletePurchase(item, TimeController.GetServerOrLocalUtcTime());
    }

    private static SinkType GetSinkType(IABItem item)
    {
        switch (item.IabCategory)
        {
            case Enums.IABCategory.Goldpack:
                return SinkType.Gold;
            case Enums.IABCategory.Legions:
            case Enums.IABCategory.LegionLimit:
                return SinkType.Legion;
            case Enums.IABCategory.Heroes:
                return SinkType.Hero;
            case Enums.IABCategory.InappBuff:
            case Enums.IABCategory.BuffXp:
            case Enums.IABCategory.BuffGold:
            case Enums.IABCategory.BuffAttack:
            case Enums.IABCategory.BuffDefense:
            case Enums.IABCategory.BuffSpeed:
            case Enums.IABCategory.BuffEnergy:
                return SinkType.Potion;
            default:
                return SinkType.Promo;
        }
    }

    private void PurchaseFromStore(IABItem item)
    {
        if (purchasingProductId != null)
        {
            DebugController.LogWarning("IABController: the purchase of '" + purchasingProductId + "' is still running");
            return;
        }

        purchasingProductId = item.ProductID;
        BillingService.Purchase(item.ProductID, HandleOnStorePurchaseFinished);
    }

    private void HandleOnStorePurchaseFinished(PurchaseResult result)
    {
        purchasingProductId = null;

        if (!result.IsPaid)
        {
            DebugController.Log("IABController: purchase of '" + result.ProductId + "' not paid (" + result.State + ")");
            return;
        }

        IABItem item = GetItemInfo(result.ProductId);
        if (item == null)
        {
            DebugController.LogError("IABController: paid product '" + result.ProductId + "' is not in the catalogue");
            OpenFeedbackScreen(FeedbackScreen.ShopError);
            return;
        }
        CompletePurchase(item, result.PurchaseTime);
        // After the content was given: the log reads the balances after the purchase.
        AnalyticsController.Instance.LogIAP(item.ProductID, new IabResult(item));
    }

    private void HandleOnPurchasesRestored(List<string> productIds)
    {
        DateTime now = TimeController.GetServerOrLocalUtcTime();
        foreach (string productId in productIds)
        {
            IABItem item = GetItemInfo(productId);
            if (item == null || item.IsOwningContent())
            {
                continue;
            }
            GiveContent(item);
            RaiseInappItemPurchased(item.ProductID, now);
        }
        SaveGame();
        OpenFeedbackScreen(FeedbackScreen.ShopRestore);
    }

    private void CompletePurchase(IABItem item, DateTime purchaseTime)
    {
        GiveContent(item);
        RaiseInappItemPurchased(item.ProductID, purchaseTime);
        SaveGame();
        ShowBoughtFeedback(item);
    }

    /// <summary>
    /// Hands out the content of a product: a potion product gives its potion, any other the
    /// content its description lists.
    /// </summary>
    private void GiveContent(IABItem item)
    {
        if (GetPotionProducts().Contains(item))
        {
            AddPotion(int.Parse(item.ProductID));
            return;
        }

        IabResult content = new IabResult(item);
        if (Player.Instance != null)
        {
            if (content.Gold > 0)
                Player.Instance.AddReward(new Reward(RewardType.Gold, content.Gold));
            if (content.Rubies > 0)
                Player.Instance.AddReward(new Reward(RewardType.Rubies, content.Rubies));
            if (content.XP > 0)
                Player.Instance.AddReward(new Reward(RewardType.XP, content.XP));
            if (content.Legions > 0)
                Player.Instance.AddReward(new Reward(RewardType.Legion, content.Legions));
            foreach (int heroId in content.HeroIds)
            {
                GiveHero(heroId);
            }
        }
        if (content.LegionLimit > 0 && LegionController.Instance != null)
        {
            LegionController.Instance.IncreaseLegionLimit(content.LegionLimit);
        }
        foreach (int potionId in content.Potions)
        {
            AddPotion(potionId);
        }
        foreach (string package in content.Packs)
        {
            AddOwnedPackage(package);
        }
        if (item.IabCategory == Enums.IABCategory.Pack)
        {
            AddOwnedPackage(item.ProductID);
        }
    }

    /// <summary>
    /// One purchase of a potion: as many potions as its uses.
    /// </summary>
    private static void AddPotion(int potionId)
    {
        if (BuffController.Instance == null)
        {
            return;
        }
        Buff buff = BuffController.Instance.GetBuffByID(potionId);
        if (buff != null)
        {
            BuffController.Instance.AddPotionToInventory(buff.Id, Mathf.Max(1, buff.Usages));
        }
    }

    private void ShowBoughtFeedback(IABItem item)
    {
        if (UIFeedbackController.Instance == null)
        {
            return;
        }
        if (UIFeedbackController.Instance.GetCurrentFeedbackScreen() == FeedbackScreen.ShopBought)
        {
            boughtFeedbackQueue.Enqueue(item);
            return;
        }
        UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.ShopBought, item);
    }

    private static void RaiseInappItemPurchased(string productId, DateTime purchaseTime)
    {
        if (OnInappItemPurchased != null)
        {
            OnInappItemPurchased(productId, purchaseTime);
        }
    }

    private static void OpenFeedbackScreen(FeedbackScreen feedbackScreen, object param = null)
    {
        if (UIFeedbackController.Instance != null)
        {
            UIFeedbackController.Instance.OpenFeedbackScreen(feedbackScreen, param);
        }
    }

    private static void SaveGame()
    {
        if (SaveController.Instance != null)
        {
            SaveController.Instance.Save();
        }
    }

    #endregion

    #region Videos

    private void PlayVideo(VideoType videoType, IABItem item)
    {
        // Set before the video plays: its reward may come before ShowRewardedAd returns.
        playingVideo = videoType;
        playingVideoItem = item;

        if (AdsController.Instance == null || !AdsController.Instance.ShowRewardedAd())
        {
            playingVideo = null;
            playingVideoItem = null;
            DebugController.LogWarning("IABController: no rewarded video ready for " + videoType);
            OpenFeedbackScreen(FeedbackScreen.ShopError);
        }
    }

    private void HandleOnRewardedVideoFinished()
    {
        if (playingVideo == null)
        {
            return;
        }

        VideoType videoType = playingVideo.Value;
        IABItem item = playingVideoItem;
        playingVideo = null;
        playingVideoItem = null;

        switch (videoType)
        {
            case VideoType.AdChest:
                if (Balancing.Instance != null && Balancing.Instance.ChestAd != null)
                {
                    OpenFeedbackScreen(FeedbackScreen.ChestResult, Balancing.Instance.ChestAd.Clone());
                }
                break;
            case VideoType.VideoItem:
                GiveVideoItem(item);
                break;
        }

        if (OnVideoRewardAvailable != null)
        {
            OnVideoRewardAvailable(videoType);
        }
    }

    /// <summary>
    /// A video closed before its reward: nothing is due.
    /// </summary>
    private void HandleOnRewardedVideoClosed()
    {
        playingVideo = null;
        playingVideoItem = null;
    }

    /// <summary>
    /// A free currency product is the daily reward, once a day; any other video product is
    /// bought.
    /// </summary>
    private void GiveVideoItem(IABItem item)
    {
        if (item == null)
        {
            return;
        }

        if (item.IabCategory == Enums.IABCategory.FreeCoin || item.IabCategory == Enums.IABCategory.FreeRubies)
        {
            IabResult content = new IabResult(item);
            bool rubies = item.IabCategory == Enums.IABCategory.FreeRubies;
            if (DailyRewardController.ReceiveDailyReward(rubies ? RewardType.Rubies : RewardType.Gold, rubies ? content.Rubies : content.Gold))
            {
                RaiseInappItemPurchased(item.ProductID, TimeController.GetServerOrLocalUtcTime());
            }
            return;
        }
        CompletePurchase(item, TimeController.GetServerOrLocalUtcTime());
    }

    #endregion

    #region Save

    /// <summary>
    /// Reads the owned packages from the save game, or, given null, from ObscuredPrefs.
    /// </summary>
    public void LoadValues(JSONObject jsonIab = null)
    {
        if (jsonIab == null)
        {
            string saved = ObscuredPrefs.GetString(SaveKey, string.Empty);
            jsonIab = string.IsNullOrEmpty(saved) ? new JSONObject(JSONObject.Type.OBJECT) : new JSONObject(saved);
        }

        ownedPackages.Clear();
        JSONObject jsonPackages = jsonIab.GetField("OwnedPackages");
        if (jsonPackages != null && jsonPackages.IsArray)
        {
            foreach (JSONObject jsonPackage in jsonPackages.list)
            {
                if (jsonPackage.type == JSONObject.Type.STRING)
                {
                    AddOwnedPackage(jsonPackage.str);
                }
            }
        }
    }

    public JSONObject SaveValues()
    {
        JSONObject jsonIab = new JSONObject(JSONObject.Type.OBJECT);
        JSONObject jsonPackages = new JSONObject(JSONObject.Type.ARRAY);
        foreach (string package in ownedPackages)
        {
            jsonPackages.Add(package);
        }
        jsonIab.AddField("OwnedPackages", jsonPackages);

        ObscuredPrefs.SetString(SaveKey, jsonIab.ToString());
        return jsonIab;
    }

    #endregion
}
