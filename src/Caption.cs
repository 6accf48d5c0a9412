using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A heading row in the lobby's friend and invite lists, e.g. "Online" above the online friends.
/// </summary>
public class Caption : MonoBehaviour
{
    [SerializeField]
    private Text textCaption;

    /// <summary>
    /// Shows the localized text of the key, e.g. "Caption.Online".
    /// </summary>
    public void InitCaption(string locaKey)
    {
        this.textCaption.text = ScriptLocalization.Get(locaKey);
    }
}
