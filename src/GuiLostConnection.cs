/*
 * Button targets for the lost-connection screen: one retries the connection, the other cancels the
 * game with false.
 */
using UnityEngine;

public class GuiLostConnection : MonoBehaviour
{

    public void ActionTryToReconnect()
    {
        NetworkController.Instance.TryToReconnect();
    }

    public void ActionLeaveBattle()
    {
        GameController.Instance.CancelGame(false);
    }


}
