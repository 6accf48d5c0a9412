/*
 * Screen script whose only action returns to the main screen.
 */
using UnityEngine;

public class GuiShopPotionsMenu : MonoBehaviour
{

    public void ActionClose()
    {
        MainUIController.Instance.OpenScreen(GameScreen.MainScreen);
    }

}
