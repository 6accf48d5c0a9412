/*
 * Screen script whose only action returns to the main screen.
 */
using UnityEngine;

public class GuiShopLegionMenu : MonoBehaviour
{

    public void ActionClose()
    {
        MainUIController.Instance.OpenScreen(GameScreen.MainScreen);
    }
}
