using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the waiting screen's list of players joining the room.
/// </summary>
public class GuiConnectingPlayer : MonoBehaviour
{
    [SerializeField]
    private Text textPlayerName;

    public void Init(string playerName)
    {
        this.textPlayerName.text = playerName;
    }
}
