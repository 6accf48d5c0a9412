/*
 * Clears a damage label whenever it is enabled; SetDamageText also clears it and does not use its
 * count.
 */
using UnityEngine;
using UnityEngine.UI;

public class SwarmDamageText : MonoBehaviour
{
    [SerializeField]
    Text damageText = null;

    public void SetDamageText(int damageCount)
    {
        damageText.text = string.Empty;
    }

    void OnEnable()
    {
        ResetText();
    }

    void ResetText()
    {
        damageText.text = string.Empty;
    }
}
