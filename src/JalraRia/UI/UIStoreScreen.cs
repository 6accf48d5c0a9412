/*
 * Hosts two store tabs, currency and heroes, each a GameObject switched by a Toggle handler, and
 * broadcasts the chosen tab through the static OnStoreTabChanged event. When MainUIController
 * refreshes the Shop screen, InitScreen sets both toggles from an IabShopType parameter. It then
 * raises the event for the tab that is now on.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JalraRia.UI
{
    public class UIStoreScreen : MonoBehaviour 
    {
        public delegate void OnStoreTabChangedHandler(GameScreen gameScreen);

        /// <summary>
        /// Static, so listeners need no reference to this screen. Callers check it for null because
        /// it has no subscribers until one is added.
        /// </summary>
        public static event OnStoreTabChangedHandler OnStoreTabChanged;

        [SerializeField] private GameObject goCurrencyMenu;

        [SerializeField] private GameObject goHeroMenu;

        [SerializeField] private Toggle toggleCurrency;

        [SerializeField] private Toggle toggleHeroes;

        public void ActionClose()
        {
            MainUIController.Instance.OpenScreen(GameScreen.MainScreen);
        }

        /// <summary>
        /// Hides both tabs before showing this one. The StoreCurrency event is raised even when
        /// show is false.
        /// </summary>
        public void ActionShowCurrency(bool show)
        {
            HideAllTabScreens();
            goCurrencyMenu.SetActive(show);
            if (OnStoreTabChanged != null)
            {
                OnStoreTabChanged.Invoke(GameScreen.StoreCurrency);
            }
        }

        public void ActionShowHeroes(bool show)
        {
            HideAllTabScreens();
            goHeroMenu.SetActive(show);
            if (OnStoreTabChanged != null)
            {
                OnStoreTabChanged.Invoke(GameScreen.StoreHeroes);                
            }
        }

        /// <summary>
        /// A parameter that is not an IabShopType leaves the toggles untouched. For
        /// IabShopType.Currency, the currency toggle turns on, heroes turns off, and StoreCurrency
        /// is raised. Any other IabShopType raises StoreHeroes.
        /// </summary>
        public void InitScreen(object parameter, object parameter2)
        {
            if (parameter is Enums.IabShopType)
            {
                toggleCurrency.isOn = (Enums.IabShopType) parameter == Enums.IabShopType.Currency;
                toggleHeroes.isOn = (Enums.IabShopType) parameter == Enums.IabShopType.Heroes;

                if (toggleCurrency.isOn)
                {
                    if (OnStoreTabChanged != null)
                    {
                        OnStoreTabChanged.Invoke(GameScreen.StoreCurrency);
                    }
                }
                else
                {
                    if (OnStoreTabChanged != null)
                    {
                        OnStoreTabChanged.Invoke(GameScreen.StoreHeroes);
                    }
                }
            }

            if (parameter2 is Enums.IABCategory)
            {
            }
        }

        private void OnEnable()
        {
            MainUIController.OnRefreshScreen += HandleOnRefreshScreen;
        }

        private void OnDisable()
        {
            MainUIController.OnRefreshScreen -= HandleOnRefreshScreen;
        }

        /// <summary>
        /// Only refreshes of the Shop screen reach InitScreen.
        /// </summary>
        private void HandleOnRefreshScreen(GameScreen gameScreen, object parameter, object parameter2)
        {
            if (gameScreen == GameScreen.Shop)
            {
                InitScreen(parameter, parameter2);
            }
        }

        private void HideAllTabScreens()
        {
            goCurrencyMenu.SetActive(false);
            goHeroMenu.SetActive(false);
        }
    }
}
