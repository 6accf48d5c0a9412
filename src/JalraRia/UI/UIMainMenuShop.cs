/*
 * Chooses which offer the main menu shop panel shows: a hero sale with a countdown while a special
 * offer is active, otherwise an invite entry or a free-gold entry. TimeController's tick drives it
 * on every tick and once on enable. SpecialOfferController updates also push a new state, but only
 * while the main screen is current. SetSpecialOfferState rebuilds an entry only when the offer
 * type changes, then reapplies which objects are visible. The hero and invite builders fall back
 * to the free-gold entry when their data is missing.
 */
using System;
using JalraRia.Inapp_Billing;
using JalraRia.SwarmLogic;
using UnityEngine;
using UnityEngine.UI;

namespace JalraRia.UI {
	public class UIMainMenuShop : MonoBehaviour {

        [SerializeField]
        private UIStoreEntry goldOfferStoreEntry;
        [SerializeField]
        private GameObject specialOfferHeroContainerGo;
        [SerializeField]
        private Text specialOfferTimerText;
        [SerializeField]
        private UIStoreEntry storeEntryHeroSale;

        /// <summary>
        /// Offer type currently shown. It is compared against each requested type to skip
        /// rebuilding the store entry when nothing changed.
        /// </summary>
        private SpecialOfferType currentOfferType;
        private TimeSpan offerTimeLeft;

        private SpecialOfferType specialOfferEndedFallbackType = SpecialOfferType.Invite;

        private void OnEnable() {
            TimeController.OnTickAction += HandleOnTickAction;
            SpecialOfferController.OnSpecialOfferUpdated += HandleOnSpecialOfferUpdated;

            // Runs one tick at once so the panel is correct as soon as it is enabled, rather than
            // after the first tick.
            HandleOnTickAction();
        }

        private void OnDisable() {
            TimeController.OnTickAction -= HandleOnTickAction;
            SpecialOfferController.OnSpecialOfferUpdated -= HandleOnSpecialOfferUpdated;
        }

        /// <summary>
        /// Off the main screen the update is ignored, and a later tick brings the panel back in
        /// line.
        /// </summary>
        private void HandleOnSpecialOfferUpdated(bool isActive, string productId) {
            if(MainUIController.Instance != null && MainUIController.Instance.CurrentGameScreen == GameScreen.MainScreen) {
                SetSpecialOfferState(SpecialOfferController.IsSpecialOfferActive ? SpecialOfferController.ActiveSpecialOffer.Type : SpecialOfferType.RewardedVideo);
            }
        }

        private void SetSpecialOfferState(SpecialOfferType offerType) {
            // When the type is unchanged, no entry is rebuilt; only the visibility of the timer,
            // hero container and gold entry is reapplied.
            if (currentOfferType == offerType) {
                SetOfferItemsByState();
                return;
            }
            currentOfferType = offerType;

            switch (currentOfferType) {
                case SpecialOfferType.RewardedVideo:
                    SetSpecialOfferStateRewardedVideo();
                    break;
                case SpecialOfferType.Hero:
                    SetSpecialOfferStateHero();
                    break;
                case SpecialOfferType.Invite:
                    SetSpecialOfferStateInvite();
                    break;


                // An unhandled type shows the free-gold entry, and that builder records
                // RewardedVideo as the current type.
                default:
                    DebugController.LogWarning("MainMenu-ShopButton visualization for OfferType '" + currentOfferType + "' not implemented!");
                    SetSpecialOfferStateRewardedVideo();
                    break;
            }

            SetOfferItemsByState();
        }

        private void SetOfferItemsByState() {
            // The hero state shows the timer and hero container and hides the gold entry; every
            // other type does the reverse.
            specialOfferTimerText.gameObject.SetActive(currentOfferType == SpecialOfferType.Hero);
            specialOfferHeroContainerGo.SetActive(currentOfferType == SpecialOfferType.Hero);
            goldOfferStoreEntry.gameObject.SetActive(currentOfferType != SpecialOfferType.Hero);
        }

        private void SetSpecialOfferStateHero() {
            int heroId = SpecialOfferController.ActiveSpecialOffer.GetHeroId();
            // A hero id of -1 means the offer has no hero, so the panel falls back to free gold.
            // This recursion ends because the free-gold builder calls nothing further.
            if (heroId == -1) {
                DebugController.LogError("Unable to create SpecialOffer-Info of type '" + SpecialOfferController.ActiveSpecialOffer.Type + "', no HeroId was found!");
                SetSpecialOfferState(SpecialOfferType.RewardedVideo);
                return;
            }

            IABItem heroIabItem = IABController.Instance.GetHeroIabItem(heroId);
            // The hero sale entry is given the active offer's price as a ruby reward.
            storeEntryHeroSale.InitProduct(heroIabItem, new Reward(RewardType.Rubies, SpecialOfferController.ActiveSpecialOffer.GetPrice()));
            currentOfferType = SpecialOfferType.Hero;
        }

        private void SetSpecialOfferStateInvite() {
            IABItem infoItem = IABController.Instance.GetItemInfo("tinyarmy.special.invite");
            // When the invite item is missing, the free-gold entry is built instead, yet the type
            // is still recorded as Invite below. A later Invite request is then treated as
            // unchanged.
            if(infoItem != null) {
                goldOfferStoreEntry.InitProduct(infoItem, null);
            } else {
                DebugController.LogWarning("No IabItem of type, 'tinyarmy.special.invite', falling back to SpecialOfferState 'none'!");
                SetSpecialOfferStateRewardedVideo();
            }
            currentOfferType = SpecialOfferType.Invite;
        }

        private void SetSpecialOfferStateRewardedVideo() {
            IABItem iabItem = IABController.Instance.GetItemInfo("tinyarmy.gold.free");

            // A missing free-gold item hides the gold entry entirely instead of showing an empty
            // one.
            if(iabItem != null) {
                goldOfferStoreEntry.gameObject.SetActive(true);
                goldOfferStoreEntry.InitProduct(iabItem, null);
            } else {
                goldOfferStoreEntry.gameObject.SetActive(false);
            }

            currentOfferType = SpecialOfferType.RewardedVideo;
        }

        /// <summary>
        /// Invite is chosen only when Balancing exists, offer validation is off and a daily reward
        /// is available. Every other case, including a missing Balancing instance, gives
        /// RewardedVideo.
        /// </summary>
        private SpecialOfferType GetNoSpecialOfferFallbackType() {
            if(Balancing.Instance != null && !Balancing.Instance.ValidateOffers) {
                return DailyRewardController.IsDailyRewardAvailable() ? SpecialOfferType.Invite : SpecialOfferType.RewardedVideo;
            } else {
                return SpecialOfferType.RewardedVideo;
            }
        }

        private void HandleOnTickAction() {
            // An active special offer switches to the hero state first. The early return means the
            // countdown text is written from the next tick onward.
            if (SpecialOfferController.IsSpecialOfferActive) {
                if(currentOfferType != SpecialOfferType.Hero) {
                    SetSpecialOfferState(SpecialOfferType.Hero);
                    return;
                }
            }

            switch (currentOfferType) {
                case SpecialOfferType.Hero:
                    // While time is left, the countdown text is refreshed every tick using
                    // Helpers' clock format. Once TotalSeconds reaches 0, the panel falls back to
                    // the non-offer type.
                    offerTimeLeft = SpecialOfferController.ActiveSpecialOffer.TimeLeft;
                    if (offerTimeLeft.TotalSeconds > 0) {
                        specialOfferTimerText.text = Helpers.GetFullClockTimerFormSpawn(offerTimeLeft);
                    } else {
                        SetSpecialOfferState(GetNoSpecialOfferFallbackType());
                    }
                    break;
                default:
                    // Non-hero states are re-evaluated every tick. When the chosen type matches
                    // the current one, this only reapplies visibility.
                    SetSpecialOfferState(GetNoSpecialOfferFallbackType());
                    break;
            }
        }

    }
}
