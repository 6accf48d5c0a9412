/*
 * Runs the respawn panel. On enable it shows the player's rubies and gold, then sets up each entry
 * in guiGameRespawnItems. Slot i stands for respawning with i + 1 legions, and it either costs
 * owned legions, has a ruby price, or is locked behind a nation level. Items call back into
 * ActionOnItemClick, which records the chosen slot's legion count and price, highlights it, and
 * enables the continue button only when the price is affordable. ActionOnContinueClick then spends
 * the recorded price, stores the pre-selected legions, raises OnRespawnWithAmountOfLegions and
 * asks the GUI controller to respawn.
 */
using System;
using CodeStage.AntiCheat.Detectors;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class GuiGameRespawn : MonoBehaviour
{
    [SerializeField] GuiGameRespawnItem[] guiGameRespawnItems;
    [SerializeField] UnityEngine.UI.Button continueButton;
    [SerializeField] UnityEngine.UI.Text continueText;
    [SerializeField] UnityEngine.UI.Text TextRubies;
    [SerializeField] UnityEngine.UI.Text TextGold;

    /// <summary>
    /// Price of the currently selected item. ActionOnItemClick copies it here and
    /// ActionOnContinueClick spends it.
    /// </summary>
    private RewardType continueCurrencyType;
    private int continueCurrencyValues;
    /// <summary>
    /// One-based legion count of the selected slot: the slot index plus one.
    /// </summary>
    private int selectedLegions;
    
    public delegate void OnRespawnWithAmountOfLegionsHandler(int selectedLegions);
    /// <summary>
    /// Static event raised after the price is paid, carrying the chosen legion count.
    /// </summary>
    public static event GuiGameRespawn.OnRespawnWithAmountOfLegionsHandler OnRespawnWithAmountOfLegions;

    public void ActionOnExitClick()
    {
      
    }

    public void ActionOnContinueClick()
    {
        // Any currency type other than Gold or Legion, including Rubies, falls to the default
        // branch, which charges rubies and also writes SelectedLegionCount.
        switch (continueCurrencyType)
        {
            case RewardType.Gold:   
                   Player.Instance.CurrentNation.RemoveGold(continueCurrencyValues);
               break; 
            case RewardType.Legion:    
                    LegionController.Instance.RemoveLegion(continueCurrencyValues);
                break;
            default:   
                LegionController.Instance.SelectedLegionCount = selectedLegions;
                Player.Instance.RemoveRubies(continueCurrencyValues, SinkType.Legion);
                break;
        }

        // GuiGameResult reads this flag when it opens and reports rank 0 while the flag is true.
        GameController.Instance.GameCanceled = false;
        LegionController.Instance.SetPreSelectedLegions(selectedLegions);

        // Static event with no subscribers is null, so it is checked before raising.
        if (OnRespawnWithAmountOfLegions != null)
        {
            OnRespawnWithAmountOfLegions(selectedLegions);
        }
        
        BuffController.Instance.UseSelectedPotion();
        GUIController.Instance.ActionRespawn();
    }
    
    /// <summary>
    /// Called by GuiGameRespawnItem with its slot and price, and once at the end of OnEnable for
    /// slot 0. Example: index 2 with Rubies and value 30 sets selectedLegions to 3, highlights only
    /// item 2, and leaves continue interactable only if HasEnoughRubies(30).
    /// </summary>
    public void ActionOnItemClick(int index, RewardType currencyType, int currencyValue)
    { 
        selectedLegions = index + 1;
        UpdateItems(index);
        SetContinueButtonValues(currencyType, currencyValue);

        continueCurrencyType = currencyType;
        continueCurrencyValues = currencyValue;
        
        // The label joins the value and the enum name, e.g. "LegionButton_3_30Rubies".
        AnalyticsController.Instance.LogEvent("GameRespawnAction", "Action", "LegionButton_" + selectedLegions + "_" + currencyValue + currencyType, true);
    }

    /// <summary>
    /// Reruns every time the panel is shown, so prices and lock states follow the player's current
    /// legions, rubies and level.
    /// </summary>
    private void OnEnable()
    {
        // The currency labels are optional and skipped when not assigned.
        if (TextRubies != null)
        {
            TextRubies.text = Player.Instance.Rubies.ToString();
        }

        if (TextGold != null)
        {
            TextGold.text = Player.Instance.CurrentNation.Gold.ToString();
        }
        
        for (int i = 0; i < guiGameRespawnItems.Length; i++)
        {
            if (LegionController.Instance.HasRequiredNationLevelForLegions(i +1))
            {
                switch (i)
                {
                    // Slot 0 is free. It costs 0 legions and is the only slot initialised as
                    // active, and a value of 0 makes the item show the localized respawn text
                    // instead of a price.
                    case 0:
                        guiGameRespawnItems[i].Init(this, i, true, true, RewardType.Legion, 0);
                        break;
                    case 1:
                        // The slot spends owned legions when the player has at least i + 1;
                        // otherwise it is priced in rubies from GetRubiesForLegion(i + 1).
                        if ((int) LegionController.Instance.Legions >= (i +1))
                        {
                            guiGameRespawnItems[i].Init(this, i, true, false, RewardType.Legion, i+1);
                        }
                        else
                        {
                            bool isEnabled = Player.Instance.HasEnoughRubies(i+1);
                            guiGameRespawnItems[i].Init(this, i, isEnabled, false, RewardType.Rubies, LegionController.Instance.GetRubiesForLegion(i + 1));                         
                        }
                        break;
                    default:
                        if ((int) LegionController.Instance.Legions >= (i +1))
                        {
                            guiGameRespawnItems[i].Init(this, i, true, false, RewardType.Legion, i+1);
                        }
                        else
                        {
                            bool isEnabled = Player.Instance.HasEnoughRubies(i+1);
                            guiGameRespawnItems[i].Init(this, i, isEnabled, false, RewardType.Rubies, LegionController.Instance.GetRubiesForLegion(i + 1));                         
                        }
                        break;
                }
            }
            else
            {
                Debug.Log("not required level for respawn with legion");
                // Locked slots pass RewardType.None and the required nation level as the value,
                // which the item turns into an unlock-level hint.
                guiGameRespawnItems[i].Init(this, i, false, false, RewardType.None, LegionController.Instance.GetRequiredLevelForLegions(i +1));
            }
           
        }
        
        // Preselects the free first slot, so the continue button state and the stored price are
        // set before any click.
        ActionOnItemClick(0, RewardType.Legion, 0);
    }

    /// <summary>
    /// Highlights only the item whose index matches and greys out all others.
    /// </summary>
    private void UpdateItems(int indexToActivate)
    {
        for (int i = 0; i < guiGameRespawnItems.Length; i++)
        {
            guiGameRespawnItems[i].SelectItem(i == indexToActivate);
        }
    }

    /// <summary>
    /// Enables continue only when the player can afford the price. Example: Legion with value 2
    /// while owning 1 legion gives false, so the label drops to half alpha and the button stops
    /// responding.
    /// </summary>
    private void SetContinueButtonValues(RewardType currencyType,int currencyValue)
    {
        bool isContinueEnabled = false;
        switch (currencyType)
        {
            case RewardType.Legion:
                isContinueEnabled = (int) LegionController.Instance.Legions >= currencyValue;
                break;
            case RewardType.Gold:
                isContinueEnabled = Player.Instance.CurrentNation.HasEnoughGold(currencyValue);
                break;
            default:
                isContinueEnabled = Player.Instance.HasEnoughRubies(currencyValue);
                break;
        }

        // Only alpha changes, so the label keeps its configured colour.
        if (!isContinueEnabled)
        {
            Color color = continueText.color;
            color.a = 0.5f;
            continueText.color = color;
        }
        else
        {
            Color color = continueText.color;
            color.a = 1f;
            continueText.color = color;
        }
        
        continueButton.interactable = isContinueEnabled;
    }
}
