/*
 * Shows a lock overlay with an unlock-level hint on the hero screen and on the heroes store tab
 * until hero logic is unlocked. It checks the current screen when enabled, then again on every
 * screen change and store tab change, each of which passes the screen now showing.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using I2.Loc;
using JalraRia.Hero;
using JalraRia.SwarmLogic;

namespace JalraRia.UI
{
    public class UIHeroLockOverlay : MonoBehaviour
    {
        [SerializeField]
        GameObject unlockObject;

        [SerializeField]
        Text unlockText;

        void OnEnable()
        {
            InitScreen(MainUIController.Instance.CurrentGameScreen);

            MainUIController.OnGameScreenChanged += HandleOnGameScreenChanged;
            UIStoreScreen.OnStoreTabChanged += HandleOnStoreTabChanged;
        }

        void OnDisable()
        {
            MainUIController.OnGameScreenChanged -= HandleOnGameScreenChanged;
            UIStoreScreen.OnStoreTabChanged -= HandleOnStoreTabChanged;
        }

        void HandleOnGameScreenChanged(GameScreen currentGameScreen)
        {
            InitScreen(currentGameScreen);
        }

        void HandleOnStoreTabChanged(GameScreen currentGameScreen)
        {
            InitScreen(currentGameScreen);
        }

        void InitScreen(GameScreen currentGameScreen)
        {
            // Check for unlock
            if (HeroSkillController.Instance.IsHeroLogicUnlocked())
            {
                // Once hero logic is unlocked, the overlay stays hidden on every screen and the
                // text is left unchanged.
                unlockObject.SetActive(false);
                return;
            }

            // Hide/show unlock overlay
            unlockObject.SetActive(currentGameScreen == GameScreen.Hero || currentGameScreen == GameScreen.StoreHeroes);

            // Set texts
            string unlockHeroDescriptionText = ScriptLocalization.Get("Panel.Overlay.Hero.Description");
            // The text is set even when the overlay is hidden; with HeroUnlockLevel 5, the [LEVEL]
            // tag becomes "5".
            unlockText.text = unlockHeroDescriptionText.Replace("[LEVEL]", Balancing.Instance.HeroUnlockLevel.ToString());
        }
    }
}
