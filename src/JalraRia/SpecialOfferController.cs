/*
 * Keeps a single time-limited special offer in static state and saves it as JSON in ObscuredPrefs.
 * A new offer is created when a hero timer ends, but only if the player has not unlocked that hero
 * through in-app purchase, no other offer is running, and the hero has an IAB item. The offer ends
 * either on a time tick after its end time passes or when the matching product is bought. Each new
 * offer is announced once, on a qualifying game screen, and only while no other feedback screen is
 * open. Listeners of OnSpecialOfferUpdated get true with the product id when an offer is created
 * and false when it ends.
 */
using System;
using JalraRia.Inapp_Billing;
using JalraRia.SwarmLogic;
using JalraRia.UI;
using JalraRia.LiveMission;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// This class handles 'special offers' for any kind of item. It has its own save system.
/// In addition it handles the creation and announcement of 'special offers'.
/// </summary>

namespace JalraRia
{
    public class SpecialOfferController : MonoBehaviour
    {
        /// <summary>
        /// Delegate used for 'special offer' status updates.
        /// </summary>
        public delegate void OnSpecialOfferUpdatedHandler(bool isActive, string productId);
        /// <summary>
        /// Raised with true and the new product id when an offer is created, and with false and the
        /// ended offer's product id when it ends.
        /// </summary>
        public static event OnSpecialOfferUpdatedHandler OnSpecialOfferUpdated = null;

        /// <summary>
        /// True once the announcer screen has actually opened for the current offer; it is reset to
        /// false only when a new hero offer is created.
        /// </summary>
        private static bool _specialOfferAnnounced = false;
        public static bool SpecialOfferAnnounced { get { return _specialOfferAnnounced; } private set { _specialOfferAnnounced = value; } }

        private static SpecialOffer _activeSpecialOffer = null;
        /// <summary>
        /// When the field is null, the getter returns a fresh empty SpecialOffer, so callers check
        /// IsNull() instead of comparing to null.
        /// </summary>
        public static SpecialOffer ActiveSpecialOffer { get { return _activeSpecialOffer ?? new SpecialOffer(); } private set { _activeSpecialOffer = value; } }

        public static bool IsSpecialOfferActive { get { return (!ActiveSpecialOffer.IsNull() && !ActiveSpecialOffer.HasEnded()); } }

        /// <summary>
        /// Special offer save system keys.
        /// </summary>
        private const string key_SpecialOfferSave = "SpecialOfferSave";

        /// <summary>
        /// Takes the offer node from the given root JSON, or from the locally stored string when no
        /// root is passed. If there is no ActiveSpecialOffer field, it returns before reading the
        /// announced flag, so both values keep what they held in memory.
        /// </summary>
        public static void LoadValues(JSONObject jsonSave = null)
        {
            /* the jsonSave value represent the root JSON-Save point */
            if (jsonSave == null)
            {
                string localSaveString = ObscuredPrefs.GetString(key_SpecialOfferSave, string.Empty);
                jsonSave = new JSONObject(localSaveString);
            }

            if (!jsonSave.HasField("ActiveSpecialOffer")) { return; }
            JSONObject jsonActiveSpecialOffer = jsonSave.GetField("ActiveSpecialOffer");
            ActiveSpecialOffer = SpecialOffer.Parse(jsonActiveSpecialOffer);

            // The announced flag defaults to false when the field is missing, so a loaded offer
            // without the flag is treated as not yet announced.
            jsonSave.GetField(out _specialOfferAnnounced, "SpecialOfferAnnounced", false);
        }

        /// <summary>
        /// Writes a null offer node when there is no offer, which LoadValues then parses back. The
        /// same JSON is both stored locally and returned, so a caller can nest it inside a larger
        /// save.
        /// </summary>
        public static JSONObject SaveValues()
        {
            JSONObject json = new JSONObject();

            /* ATTENTION: when saving a class (object), DO NOT forget to call it's ToJson methode! */
            json.AddField("ActiveSpecialOffer", ActiveSpecialOffer.IsNull() ? null : ActiveSpecialOffer.Serialize());

            /* some key/value for simple start up values used a lot, so you can use the json like a dictionary */
            json.AddField("SpecialOfferAnnounced", SpecialOfferAnnounced);//bool

            ObscuredPrefs.SetString(key_SpecialOfferSave, json.ToString());

            /* return JSONObject, so you can give this as a whole to an other json as one part only if you like */
            return json;
        }

        /// <summary>
        /// Sets the announced flag only when the announcer screen really opened. An attempt blocked
        /// by another open feedback screen is therefore retried on the next qualifying screen
        /// change.
        /// </summary>
        public static bool CheckToShowSpecialOfferAnnouncer()
        {
            if (ActiveSpecialOffer.IsNull() || ActiveSpecialOffer.HasEnded() || SpecialOfferAnnounced) { return false; }

            if (ShowSpecialOfferAnnouncer())
            {
                SpecialOfferAnnounced = true;
                return true;
            }

            return false;
        }

        private static bool ShowSpecialOfferAnnouncer()
        {
            if (ActiveSpecialOffer.IsNull() || ActiveSpecialOffer.HasEnded()) { return false; }

            // The announcer is never stacked over another feedback screen; it opens only when none
            // is showing.
            if (UIFeedbackController.Instance.CurrentFeedbackScreen != FeedbackScreen.None) { return false; }

            UIFeedbackController.Instance.OpenFeedbackScreen(FeedbackScreen.SpecialOfferAnnouncer);

            return true;
        }

        public static bool IsSpecialOfferAnnouncerPending()
        {
            if (ActiveSpecialOffer.IsNull() || ActiveSpecialOffer.HasEnded()) { return false; }

            return !SpecialOfferAnnounced;
        }

        private void OnEnable()
        {
            HeroTimer.OnHeroTimerEnded += HandleOnHeroTimerEnded;
            TimeController.OnTickAction += HandleOnTickAction;
            MainUIController.OnGameScreenChanged += HandleOnGameScreenChanged;
            IABController.OnInappItemPurchased += HandleOnInappItemPurchased;
        }

        private void OnDisable()
        {
            HeroTimer.OnHeroTimerEnded -= HandleOnHeroTimerEnded;
            TimeController.OnTickAction -= HandleOnTickAction;
            MainUIController.OnGameScreenChanged -= HandleOnGameScreenChanged;
            IABController.OnInappItemPurchased -= HandleOnInappItemPurchased;
        }

        /// <summary>
        /// Only these screens trigger the announcer check; any other screen leaves a pending
        /// announcement waiting.
        /// </summary>
        private void HandleOnGameScreenChanged(GameScreen gamescreen)
        {
            switch (gamescreen)
            {
                case GameScreen.Shop:
                case GameScreen.StoreCurrency:
                case GameScreen.Potions:
                case GameScreen.Hero:
                case GameScreen.TreasureChamber:
                case GameScreen.SkillCardMenu:
                case GameScreen.MainScreen:
                    CheckToShowSpecialOfferAnnouncer();
                    break;
            }
        }

        private void HandleOnTickAction()
        {
            CheckActiveOfferEnded();
        }

        /// <summary>
        /// Builds a hero offer that runs for HeroOfferDurationInMinutes from the server time, or
        /// from local UTC time. For example, a 60-minute setting gives an offer that ends one hour
        /// after the hero timer ran out.
        /// </summary>
        private void HandleOnHeroTimerEnded(int heroId)
        {
            global::Hero hero = Player.Instance.CurrentNation.GetHeroByID(heroId);
            if (hero.IapUnlocked)
            {
                DebugController.Log("UserTimerEnded, no offer create, because he is already owning the hero!");
                return;
            }

            if (!ActiveSpecialOffer.IsNull() && !ActiveSpecialOffer.HasEnded())
            {
                DebugController.Log("UserTimerEnded, hero not owned, but other offer active!");
                return;
            }

            IABItem heroIAB = IABController.Instance.GetHeroIabItem(heroId);
            if (heroIAB == null)
            {
                /* This is possible, cause not every hero is connected with an IAB */
                DebugController.LogWarning("Unable to create SpecialOffer for Hero '" + heroId + "', no IABItem to offer found!");
                return;
            }

            /* hero IAB item found, let's create the special offer */
            SpecialOffer specialOffer = new SpecialOffer
            {
                Type = SpecialOfferType.Hero,
                EndTime = TimeController.GetServerOrLocalUtcTime().AddMinutes(Balancing.Instance.HeroOfferDurationInMinutes),
                Reward = new Reward
                {
                    RewardType = RewardType.IabItem,
                    RewardValue = 1, /* no value */
                    Payload = heroIAB.ProductID
                },
                Currency = Balancing.Instance.HeroOfferFixedDiscount
            };

            // Replaces any ended offer. The early return above guarantees no running offer is
            // overwritten.
            ActiveSpecialOffer = specialOffer;

            // Clears the flag so the new offer gets its own announcement.
            SpecialOfferAnnounced = false;

            DebugController.LogWarning("Successful created new SpecialOffer for Hero '" + Helpers.GetLocalizedHeroNameFormHeroId(heroId) + "'");

            if (OnSpecialOfferUpdated != null)
            {
                OnSpecialOfferUpdated(true, ActiveSpecialOffer.GetProductId());
            }
        }

        private void HandleOnInappItemPurchased(string productId, DateTime purchaseTime)
        {
            if (ActiveSpecialOffer.IsNull()) { return; }

            // The offer's reward payload holds the hero IAB ProductID, so buying that product ends
            // the offer at once.
            if (_activeSpecialOffer.Reward.Payload.Equals(productId))
            {
                EndActiveSpecialOffer();
            }
        }

        /// <summary>
        /// Reads the product id before clearing the offer, so the false notification still names
        /// the offer that just ended.
        /// </summary>
        private static void EndActiveSpecialOffer()
        {
            string currProductId = string.Empty;
            if (!ActiveSpecialOffer.IsNull())
            {
                currProductId = ActiveSpecialOffer.GetProductId();
            }

            ActiveSpecialOffer = new SpecialOffer();

            if (OnSpecialOfferUpdated != null) { OnSpecialOfferUpdated(false, currProductId); }
        }

        /// <summary>
        /// Runs on every time tick and ends the offer during the first tick after HasEnded() turns
        /// true.
        /// </summary>
        private static void CheckActiveOfferEnded()
        {
            if (ActiveSpecialOffer.IsNull() || ActiveSpecialOffer.IsNull()) { return; }

            if (ActiveSpecialOffer.HasEnded())
            {
                EndActiveSpecialOffer();
            }
        }
    }
}
