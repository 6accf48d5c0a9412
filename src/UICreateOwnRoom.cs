using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lobby switch between creating an own room and joining a random one; every click tells the
/// lobby through a static event which of the two is chosen.
/// </summary>
public class UICreateOwnRoom : MonoBehaviour
{
    public delegate void OnCreateOnRoomClickedHandler(bool newRoom);
    public static event OnCreateOnRoomClickedHandler OnCreateOnRoomClicked;

    [SerializeField]
    private Toggle toggleCreateOwnRoom;

    void OnEnable()
    {
        toggleCreateOwnRoom.onValueChanged.AddListener(HandleOnToggleChanged);
    }

    void OnDisable()
    {
        toggleCreateOwnRoom.onValueChanged.RemoveListener(HandleOnToggleChanged);
    }

    private void HandleOnToggleChanged(bool newRoom)
    {
        if (OnCreateOnRoomClicked != null)
        {
            OnCreateOnRoomClicked(newRoom);
        }
    }
}
