/*
 * Writes a given player name into a serialized text label.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetSwarmPlayerName : MonoBehaviour
{
    [SerializeField]
    Text TextPlayerName;

    public void SetPlayerName(string playername)
    {
        TextPlayerName.text = playername;
    }
}
