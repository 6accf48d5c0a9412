/*
 * Shows the pending room invitation when enabled. With no invitation pending it declines and hides
 * at once; accepting or declining also hides it.
 */
using UnityEngine;
using UnityEngine.UI;

public class GuiInvitation : MonoBehaviour
{
    [SerializeField] private Text textPlayer;
    [SerializeField] private Text textRoom;

    private RoomInfo roomInfo;
    private void OnEnable()
    {
        RoomInfo roomInvite = NetworkController.Instance.GetCurrentRoomInvitation();
        if(roomInvite == null)
        {
            ActionClose();
            return;
        }
        InitInvitation(roomInvite);
    }

    private void InitInvitation(RoomInfo roomInvite)
    {
        roomInfo = roomInvite;
        // Reads as the room name followed by players over capacity, for example "Arena 3/4".
        textRoom.text = roomInfo.name + " " + roomInfo.playerCount + "/" + roomInfo.maxPlayers;
    }

    public void ActionClose()
    {
        NetworkController.Instance.DeclineInvitation();
        gameObject.SetActive(false);
    }

    public void ActionAccept()
    {
        NetworkController.Instance.AcceptInvitation();
        gameObject.SetActive(false);
    }
}
