/*
 * Tracks timed in-app sales and decides when to show the starter-package offer, saving the sale
 * list across app restarts. Purchases, screen changes and the logo idle event come in through
 * handlers subscribed in OnEnable. They feed an activeSales list of ActiveSale entries that is
 * written to ObscuredPrefs as a JSON array by SaveValues and read back by LoadValues. ActiveSale
 * works out its own expiry from server-or-local UTC time. Reading its HasEnded property can end
 * the sale and move SaleEnd to now, so many queries here also change sale state. A separate region
 * stores a last-use time for the daily ruby video chest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using JalraRia.Inapp_Billing;

/// <summary>
/// this class handles all active player offers, that have a delay.
/// </summary>
public class PlayerOfferController : MonoBehaviour {
    /// <summary>
    /// Set by Awake, or created on demand by Instance() when no component has woken yet.
    /// </summary>
    private static PlayerOfferController _instance;

    /// <summary>
    /// Holds at most one entry per sale product id, because AddNewSale skips ids already present.
    /// Ended entries are kept, so IsSaleAdded still sees them.
    /// </summary>
    private List<ActiveSale> activeSales = new List<ActiveSale>();

    /// <summary>
    /// Also serves as a first-run marker: HasKey on this key tells a fresh install apart from a
    /// stored 0.
    /// </summary>
    private const string STARTER_PACKAGE_KEY = "StarterPackageExpired";
    private static readonly string STARTER_PACKAGE_SKU = "tinyarmy.pack.norrofen";

    public delegate void OnPlayerOfferStateChangedHandler();
    /// <summary>
    /// Raised when a sale is added, when a purchase ends one, and after a load, so listeners can
    /// refresh.
    /// </summary>
    public static event OnPlayerOfferStateChangedHandler OnPlayerOfferStateChanged;
    /// <summary>
    /// Returns the existing instance, or else attaches a new component to the object named
    /// "GameController". Returns null if that object doesn't exist.
    /// </summary>
    public static PlayerOfferController Instance() {
        if (_instance != null) {
            return _instance;
        }

        GameObject managerGo = GameObject.Find("GameController");
        if (managerGo != null) {
            _instance = managerGo.AddComponent<PlayerOfferController>();
            return _instance;
        }

        return _instance;
    }

    void Awake() {
        _instance = this;
    }

    void OnEnable() {
        IABController.OnInappItemPurchased += HandleOnInappItemPurchased;
        MainUIController.OnGameScreenChanged += HandleOnGameScreenChanged;
        LogoAnimationCanvas.OnLogoAnimationInIdle += HandleOnLogoAnimationInIdle;
    }

    void OnDisable() {
        IABController.OnInappItemPurchased -= HandleOnInappItemPurchased;
        MainUIController.OnGameScreenChanged -= HandleOnGameScreenChanged;
        LogoAnimationCanvas.OnLogoAnimationInIdle -= HandleOnLogoAnimationInIdle;
    }

    void HandleOnLogoAnimationInIdle() {
        if (!DialogController.UseDialogController) {
            CheckStartPackageOffer();
        }
    }

    /// <summary>
    /// Stored as 1 or 0, and any value above 0 reads as true. Both the setter and a missing key
    /// read as false, but only the setter creates the key.
    /// </summary>
    private bool StarterPackageExpired {
        get {
            return ObscuredPrefs.GetInt(STARTER_PACKAGE_KEY) > 0;
        }
        set {
            ObscuredPrefs.SetInt(STARTER_PACKAGE_KEY, value ? 1 : 0);
        }
    }

    /// <summary>
    /// Returns true only when the starter offer is opened for the first time. Showing an
    /// already-added starter sale again still returns false. The checks run in order: old-player
    /// cutoff, expiry, tutorial, app starts (at least 2), ownership, competing sale, main screen,
    /// then remaining time.
    /// </summary>
    public bool CheckStartPackageOffer() {
        // first time branch and userdata with player above tutorial!
        if (!ObscuredPrefs.HasKey(STARTER_PACKAGE_KEY) && !TutorialController.Instance.IsInTutorial && Player.Instance.CurrentNation.Level >= Balancing.Instance.StarterPackagePlayerLevelCap) {
            // no offer at all => set expired to true
            StarterPackageExpired = true;
            DebugController.Log("+++ Old player with save game and lvl >= 5, no Starter-Package offer! +++");
            // EXIT => no starter package offer - old player!
            return false;
        }

        // if expired, don't offer anymore
        if (StarterPackageExpired) {
            // EXIT => starter package offer already expired!
            return false;
        }

        // set expired to false or let in as false
        StarterPackageExpired = false;

        if (TutorialController.Instance.IsInTutorial) {
            // EXIT => currently in tutorial, show no offer!
            return false;
        }

        // only if OptionsController exists, should be always exist
        if (OptionController.Instance != null) {
            // session counter reached?
            if (OptionController.Instance.AppStartCounter >= 2) {
                // package not owned
                if (!UserOwnsFirstStartOfferPackage()) {
                    // ready for Offer? Other sale active?
                    if (IsOtherSaleActive(STARTER_PACKAGE_SKU)) {
                        // Only the soonest-ending sale is compared, so a different sale that ends
                        // later does not hold the offer back.
                        DebugController.Log("+++ StartPackage-Offer would show up now, but other Sale is active, so holding it back! +++");
                        return false;
                    }

                    // Before the starter sale is added this is the full balancing window. After
                    // that it is the time left on the stored sale.
                    TimeSpan offerPurchaseTimeLeft = GetTimeForStarterOfferPurchaseLeft();

                    // MainUI exists?
                    if (MainUIController.Instance == null) {
                        return false;
                    }

                    // only on the main screen
                    if (MainUIController.Instance.CurrentGameScreen != GameScreen.MainScreen) {
                        DebugController.Log("+++ PlayerOfferController.CheckStartPackageOffer() - in " + MainUIController.Instance.CurrentGameScreen + " screen, skip sale-panel! +++");
                        return false;
                    }

                    // if timespan left get string for Info button
                    if (offerPurchaseTimeLeft.TotalSeconds > 0.0f) {
                        // Not yet in activeSales means this is the first showing. The screen gets
                        // only the SKU here, while the repeat branch below gets the stored sale
                        // object.
                        if (!StarterPackageOffered) {
                            // this is kind of workaround, with setting this here again, we can add a new starter package offer after older-starter package was expired!
                            StarterPackageExpired = false;

                            DebugController.Log("+++ Now first time offering Starter-Package to player! +++");
                            UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.IABSalePackage, STARTER_PACKAGE_SKU);
                            // EXIT => open up offer for first time!
                            return true;
                        }
                        else {
                            ActiveSale starterSale = GetActiveSale(STARTER_PACKAGE_SKU);
                            // Reading HasEnded can end the sale itself if its time has run out
                            // since offerPurchaseTimeLeft was computed.
                            if (!starterSale.HasEnded) {
                                DebugController.Log("+++ Should open Starter-Package Offer now, " + offerPurchaseTimeLeft.Hours + ":" + offerPurchaseTimeLeft.Minutes + ":" + offerPurchaseTimeLeft.Seconds + " left +++");
                                UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.IABSalePackage, starterSale);

                            }
                            else {
                                DebugController.LogWarning("Asynchrone StarterPackage SaleEnd dates detected!");
                            }
                        }
                    }
                    // if no time left, set offer to expired
                    else {
                        // Once the window has run out, the StarterPackageExpired check above stops
                        // every later call early.
                        StarterPackageExpired = true;
                    }
                }
            }
        }

        return false;
    }



    private bool StarterPackageOffered {
        get {
            return IsSaleAdded(STARTER_PACKAGE_SKU);
        }
    }

    /// <summary>
    /// Check, if hero with id 102 is unlocked or the starter package is owned.
    /// </summary>
    /// <returns></returns>
    public bool UserOwnsFirstStartOfferPackage() {
        // An unlocked hero 102 counts as owning the package. In that case the offer is also marked
        // expired for good, as a side effect of this check.
        Hero qingnianunlocked = Player.Instance.GetNationHeroByID(102);
        if (qingnianunlocked != null && qingnianunlocked.LockState == LockState.Unlocked) {
            StarterPackageExpired = true;
            return true;
        }

        // Without an IABController the method falls through to the warning and reports the package
        // as not owned.
        if (IABController.Instance != null) {
            return IABController.Instance.IsOwningPackage(STARTER_PACKAGE_SKU);
        }
        DebugController.LogWarning("Unknown ownership state for Starter-Package because IABController is null!");
        return false;
    }

    /// <summary>
    /// For example, with StarterPackageAvailableHours at 48 and no stored sale, this returns
    /// 48:00:00. A stored sale returns SaleEnd minus now, which turns negative once the sale has
    /// passed.
    /// </summary>
    public TimeSpan GetTimeForStarterOfferPurchaseLeft() {
        ActiveSale starterSale = GetActiveSale(STARTER_PACKAGE_SKU);
        if (starterSale == null) {
            return new TimeSpan(0, Balancing.Instance.StarterPackageAvailableHours, 0, 0);
        }
        return starterSale.GetTimeLeft();
    }

    #region CHECK FUNCTIONS

    /// <summary>
    /// Open the next ending sale, when entering the shop.
    /// </summary>
    /// <param name="gameScreen"></param>
    private void HandleOnGameScreenChanged(GameScreen gameScreen) {
        // Coming back from the forge video minigame does not reopen the sale panel.
        if (gameScreen == GameScreen.Shop && MainUIController.Instance.PreviousGameScreen != GameScreen.ForgeVideoMiniGame) {
            ActiveSale sale;
            sale = GetNextEndingSale();
            if (sale != null) {
                UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.IABSalePackage, sale);
            }
        }
    }

    /// <summary>
    /// Add new sale, if not already added.
    /// </summary>
    /// <param name="newSaleProductId"></param>
    /// <param name="saleEnd"></param>
    public void AddNewSale(string newSaleProductId, DateTime saleEnd) {
        // A repeated id is ignored, so the first SaleEnd given for a product is kept.
        if (IsSaleAdded(newSaleProductId)) {
            return;
        }

        activeSales.Add(new ActiveSale(newSaleProductId, saleEnd));
        
        OnPlayerOfferStateChanged?.Invoke();
        // save it, so it's available even after app closing!
        SaveValues();
    }

    /// <summary>
    /// Checks, if given sale-package is found in activeSales list.
    /// Expired flag doesn't matter!
    /// </summary>
    public bool IsSaleAdded(string saleProductId) {
        return activeSales.Any(sale => sale.SaleProductId == saleProductId);
    }

    /// <summary>
    /// Checks, if given sale-package is found in activeSales list and not expired.
    /// </summary>
    public bool IsSaleActive(string saleProductId) {
        // Unlike IsSaleAdded, an entry only counts while its time left is above zero.
        return activeSales.Any(sale => sale.SaleProductId == saleProductId && !sale.IsSaleExpired());
    }

    /// <summary>
    /// Checks, if a sale for the given product can be offered now:
    /// no other sale active, sale package available and not added yet.
    /// </summary>
    public bool CanGetSaleNow(string nonSaleProductId) {
        if (IsAnySaleActive()) {
            return false;
        }

        if (!SalePackageAvailable(nonSaleProductId)) {
            return false;
        }

        // The sale id is the plain id with ".sale" appended, so "gold" is checked as "gold.sale".
        // A sale that was ever added blocks a new one, even if it has ended.
        return !IsSaleAdded(nonSaleProductId + ".sale");
    }

    public bool SalePackageAvailable(string nonSaleProductId) {
        // Availability only means the store knows an item with the ".sale" id.
        IABItem itemInfo = IABController.Instance.GetItemInfo(nonSaleProductId + ".sale");
        return (itemInfo != null);
    }

    /// <summary>
    /// Checks, if any sale is neither ended nor expired.
    /// </summary>
    public bool IsAnySaleActive() {
        if (activeSales.Count == 0) {
            return false;
        }
        else {
            foreach (ActiveSale sale in activeSales) {
                // Reading HasEnded here ends and updates any sale whose time has just run out.
                if (sale.HasEnded) {
                    continue;
                }
                if (!sale.IsSaleExpired()) {
                    return true;
                }
            }
        }
        return false;
    }


    /// <summary>
    /// Is checking any other active sale but sale with given sale product id
    /// </summary>
    /// <param name="saleProductId"></param>
    /// <returns></returns>
    public bool IsOtherSaleActive(string saleProductId) {
        ActiveSale nextSale = GetNextEndingSale();
        if (nextSale == null) {
            return false;
        }
        return !nextSale.SaleProductId.Equals(saleProductId);
    }

    /// <summary>
    /// Returns the sale with the earliest SaleEnd among those not ended, or null. With ends at
    /// 10:00 and 08:00, the 08:00 sale is returned. On equal ends the earlier entry in the list
    /// wins.
    /// </summary>
    public ActiveSale GetNextEndingSale() {
        ActiveSale firstSale = null;
        foreach (ActiveSale sale in activeSales) {
            if (sale.HasEnded) {
                continue;
            }

            if (firstSale == null) {
                firstSale = sale;
            }

            if (sale.SaleEnd < firstSale.SaleEnd) {
                firstSale = sale;
            }
        }
        return firstSale;
    }

    public ActiveSale GetActiveSale(string productID) {
        return activeSales.FirstOrDefault(activeSale => activeSale.SaleProductId.Equals(productID));
    }

    /// <summary>
    /// Only the first matching sale that hasn't ended is marked. The change is kept in memory until
    /// SaveValues runs.
    /// </summary>
    private void HandleOnInappItemPurchased(string productId, DateTime purchasetime) {
        foreach (ActiveSale sale in activeSales) {
            if (!sale.HasEnded && sale.SaleProductId.Equals(productId)) {
                sale.HasEnded = true;
                OnPlayerOfferStateChanged?.Invoke();
                return;
            }
        }
    }

    /// <summary>
    /// Calls EndSale on every sale whose time has run out, which also sets its SaleEnd to now.
    /// </summary>
    private void CheckAllActiveSaleStates() {
        foreach (ActiveSale sale in activeSales) {
            if (sale.HasEnded) {
                continue;
            }
            if (sale.IsSaleExpired()) {
                sale.EndSale();
            }
        }
    }
    #endregion

    #region SAVE AND LOAD

    /// <summary>
    /// Load sale items.
    /// </summary>
    public void LoadValues(JSONObject jsonActiveSale = null) {
        // With no argument, the list saved under "PlayerOffers" is parsed. A caller can pass a
        // JSON array from another source instead.
        if (jsonActiveSale == null) {
            var savedActiveSales = ObscuredPrefs.GetString("PlayerOffers", string.Empty);
            jsonActiveSale = new JSONObject(savedActiveSales);
        }

        // The current list is cleared only when the input is an array, so any other input leaves
        // the loaded sales untouched.
        if (jsonActiveSale.IsArray) {
            activeSales.Clear();
            foreach (JSONObject jsonSale in jsonActiveSale.list) {
                ActiveSale sale = ActiveSale.Deserialize(jsonSale);
                if (sale != null) {
                    activeSales.Add(sale);
                }
            }
            // after load update all states
            CheckAllActiveSaleStates();

            OnPlayerOfferStateChanged?.Invoke();
        }
        else {
            DebugController.LogWarning("Unable to load PlayerOffers, given JSONObject is an Array!");
        }
    }

    public JSONObject SaveValues() {
        // Each sale's Serialize reads HasEnded, so saving can itself end expired sales and store
        // their SaleEnd as now.
        JSONObject jsonActiveSale = new JSONObject(JSONObject.Type.ARRAY);
        foreach (ActiveSale sale in activeSales) {
            jsonActiveSale.Add(sale.Serialize());
        }

        ObscuredPrefs.SetString("PlayerOffers", jsonActiveSale.ToString());
        return jsonActiveSale;
    }

    private void PrintAllSales() {
        foreach (ActiveSale sale in activeSales) {
            Debug.Log(sale.GetPrintString());
        }
    }

    #endregion

    #region DailyRubieVideoChest (shop-button for daily free ruby-video)

    /// <summary>
    /// Stored as a Unix timestamp. A missing or zero value reads as default(DateTime).
    /// </summary>
    public DateTime LastUseDailyRubieVideoChestUtc {
        get {
            int lastUseUnixStamp = ObscuredPrefs.GetInt("LastUseDailyRubieVideoChestUtc", 0);
            return lastUseUnixStamp > 0 ? Helpers.TimeFromUnixTimestamp(lastUseUnixStamp) : default(DateTime);
        }
        private set {
            ObscuredPrefs.SetInt("LastUseDailyRubieVideoChestUtc", Helpers.UnixTimestampFromDateTime(value));
        }
    }

    public bool IsDailyRubyVideoChestAvailable() {
        DateTime dateToTest;
        // The editor tests against the local clock. On a device the chest stays unavailable until
        // server time is known.
        if (Application.isEditor) {
            dateToTest = DateTime.UtcNow;
        }
        else {
            if (TimeController.Instance == null || !TimeController.Instance.ServerTimeIsAvailable) {
                return false;
            }
            else {
                dateToTest = TimeController.Instance.CurrentServerUTCTime;
            }
        }
        return Helpers.IsAtLeastOneDayLater(LastUseDailyRubieVideoChestUtc, dateToTest);
    }

    public void UpdateDailyRubyVideoUsage() {
        if (Application.isEditor) {
            LastUseDailyRubieVideoChestUtc = DateTime.UtcNow;
            return;
        }
        // Outside the editor this takes whichever UTC time TimeController supplies, server or
        // local.
        LastUseDailyRubieVideoChestUtc = TimeController.GetServerOrLocalUtcTime();
    }

    #endregion
}

/// <summary>
/// A single timed sale keyed by its ".sale" product id. Its end time can be changed when the sale
/// ends.
/// </summary>
public class ActiveSale {

	public string NonSaleProductId;
	public string SaleProductId;
	public DateTime SaleEnd;

	private bool hasEnded;
	/// <summary>
	/// A cached true is returned as is. Otherwise the getter checks expiry, and on the first
	/// expired read it calls EndSale, which moves SaleEnd to now. The setter only stores the flag
	/// and has no side effects.
	/// </summary>
	public bool HasEnded {
		get {
			if (hasEnded) {
				return hasEnded;
			}

			// check async to view state to save this!
			hasEnded = IsSaleExpired();
			if (hasEnded) {
				EndSale();
			}

			return hasEnded;
		}
		set {
			hasEnded = value;
		}
	}

	/// <summary>
	/// Used by Deserialize, which fills only the fields found in the JSON.
	/// </summary>
	public ActiveSale() {

	}

	public ActiveSale(string saleProductId, DateTime saleEnd) {
		SaleProductId = saleProductId;
		// Replace removes every ".sale" occurrence, so "gold.sale" becomes "gold".
		NonSaleProductId = saleProductId.Replace(".sale", string.Empty);
		SaleEnd = saleEnd;
	}

	public void EndSale() {
		HasEnded = true;
		DebugController.Log("+++ Sale for " + SaleProductId + " ended +++");
		
		// also to clean up, set sale end back to utc now
		DateTime utcNow = TimeController.GetServerOrLocalUtcTime();
		// SaleEnd is moved to now, so after this GetTimeLeft returns roughly zero or less.
		SaleEnd = utcNow;
	}

	public bool IsSaleExpired() {
		// Exactly zero seconds left already counts as expired.
		return GetTimeLeft().TotalSeconds <= 0;
	}

	public TimeSpan GetTimeLeft() {
		return SaleEnd - TimeController.GetServerOrLocalUtcTime();
	}

	public JSONObject Serialize() {
		JSONObject resultJson = new JSONObject();
		resultJson.AddField("NonSaleProductId", NonSaleProductId);
		resultJson.AddField("SaleProductId", SaleProductId);
		// Stored as a whole-second Unix timestamp, so sub-second precision is lost on a round
		// trip.
		resultJson.AddField("SaleEnd", Helpers.UnixTimestampFromDateTime(SaleEnd));
		resultJson.AddField("HasEnded", HasEnded);
		return resultJson;
	}

	public static ActiveSale Deserialize(JSONObject jsonObject) {
		ActiveSale saleToReturn = new ActiveSale();

		string valueString;
		// Empty or missing strings leave the field null, since the parameterless constructor sets
		// nothing.
		jsonObject.GetField(out valueString, "NonSaleProductId", string.Empty);
		if (!string.IsNullOrEmpty(valueString)) {
			saleToReturn.NonSaleProductId = valueString;
		}

		jsonObject.GetField(out valueString, "SaleProductId", string.Empty);
		if (!string.IsNullOrEmpty(valueString)) {
			saleToReturn.SaleProductId = valueString;
		}

		int valueInt;
		jsonObject.GetField(out valueInt, "SaleEnd", 0);
		// A zero or missing timestamp leaves SaleEnd at default(DateTime). Such a sale reads as
		// expired the first time HasEnded is checked.
		if (valueInt > 0) {
			saleToReturn.SaleEnd = Helpers.TimeFromUnixTimestamp(valueInt);
		}

		bool valueBool;
		jsonObject.GetField(out valueBool, "HasEnded", false);
		// A stored false still lets the HasEnded getter re-check expiry on its next read.
		saleToReturn.HasEnded = valueBool;

		return saleToReturn;
	}
	
	public string GetPrintString() {
		string ret = string.Empty;
		ret += "SaleProductId: " + SaleProductId;
		ret += "\n";
		// The field is read instead of HasEnded, so printing never ends a sale or changes SaleEnd.
		ret += "HasEnded: " + hasEnded;
		ret += "\n";
		ret += "SaleEnd: " + SaleEnd;
		ret += "\n";
		ret += "TimeLeft: " + GetTimeLeft();
		return ret;
	}

}
