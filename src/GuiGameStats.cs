/*
 * Fills the end-of-match statistics labels (kills, deaths, conquered buffs, camps and treasures)
 * from GameController each time the panel is enabled.
 */
using CodeStage.AntiCheat.Detectors;
using CodeStage.AntiCheat.ObscuredTypes;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class GuiGameStats : MonoBehaviour
{
    [SerializeField] Text TextKills;
    [SerializeField] Text TextDeaths;
    [SerializeField] Text TextBuffs;
    [SerializeField] Text TextCamps;
    [SerializeField] Text TextTreasure;

    private void OnEnable()
    {
        // Without a GameController, the labels keep whatever text they had before.
        if (GameController.Instance == null)
        {
            return;
        }

        TextKills.text = GameController.Instance.Kills.ToString("D");
        TextDeaths.text = GameController.Instance.Deaths.ToString("D");
        TextBuffs.text = GameController.Instance.ConqueredBuffs.ToString("D");
        TextCamps.text = GameController.Instance.ConqueredCamps.ToString("D");
        TextTreasure.text = GameController.Instance.ConqueredTreasures.ToString("D");
    }
}
