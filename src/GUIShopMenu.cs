/*
 * Shop hub whose buttons route through MainUIController. Close returns to the main screen, and
 * each open action shows the same Shop screen with a different IabShopType for currency, packages,
 * legions or buffs.
 */
using UnityEngine;

public class GuiShopMenu : MonoBehaviour

{

    public void ActionClose()
    {
        MainUIController.Instance.OpenScreen(GameScreen.MainScreen);
    }

	public void ActionOpenCurrencyShop()
	{
		MainUIController.Instance.OpenScreen(GameScreen.Shop, Enums.IabShopType.Currency);
	}

	public void ActionOpenPackShop()
	{
		MainUIController.Instance.OpenScreen(GameScreen.Shop, Enums.IabShopType.Packages);
	}

	public void ActionOpenLegionShop()
	{
		MainUIController.Instance.OpenScreen(GameScreen.Shop, Enums.IabShopType.Legions);
	}

	public void ActionOpenPotionShop()
	{
		MainUIController.Instance.OpenScreen(GameScreen.Shop, Enums.IabShopType.Buffs);
	}
}
