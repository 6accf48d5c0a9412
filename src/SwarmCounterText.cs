using UnityEngine;
using UnityEngine.UI;

public class SwarmCounterText : MonoBehaviour
{
    [SerializeField]
    Text swarmCounterText = null;

    /// <summary>
    /// Set the counter text to the given value
    /// </summary>
    public void SetCounterText(int count)
    {
        // Release builds always show an empty counter.
        if (Debug.isDebugBuild == false)
        {
            swarmCounterText.text = string.Empty;
            return;
        }

        if (swarmCounterText == null)
        {
            return;
        }

        // -1 clears the text rather than showing a value.
        if (count == -1)
        {
            swarmCounterText.text = string.Empty;
            return;
        }

        swarmCounterText.text = count.ToString();
    }

    /// <summary>
    /// Return the currently displayed value
    /// </summary>
    public int GetEnergyText()
    {
        if (string.IsNullOrEmpty(swarmCounterText.text))
        {
            return -1;
        }

        return int.Parse(swarmCounterText.text);
    }
}
