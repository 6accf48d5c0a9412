/*
 * Confirmation panel for leaving a live match. On enable it marks the first N chest slots as
 * collected and the rest as empty, where N is the chest count from TreasureChestController.
 * Closing resumes the match; ActionLeaveGame closes first, so the resume steps run, and then
 * cancels the game and logs the leave event.
 */
using JalraRia;
using JalraRia.UI;
using UnityEngine;
using UnityEngine.UI;

public class UILeaveLiveGame : UIFeedbackPanelBase
{
    [SerializeField] private Image[] chestsConqueredCheckboxes;
    [SerializeField] private Sprite chestSlotCollectedSprite;
    [SerializeField] private Sprite chestSlotEmptySprite;

    protected override void OnEnable()
    {
        base.OnEnable();
        SetConqueredChests();
    }

    public override void ActionClose()
    {
        base.ActionClose();
        GameController.Instance.GameCanceled = false;
        InputController.Instance.IsInMatch = true;
        GUIController.Instance.ActionContinueGame();
    }

    private void SetConqueredChests()
    {
        int chests = TreasureChestController.Instance.GetNumberOfChests();
        for (int i = 0; i < chestsConqueredCheckboxes.Length; i++)
        {
            if (i > chestsConqueredCheckboxes.Length)
            {
                continue;
            }

            // Slots below the chest count show as collected; e.g. 2 chests on 4 slots give
            // collected, collected, empty, empty.
            Sprite image = GetChestStateImage(i < chests);
            if (image != null)
            {
                chestsConqueredCheckboxes[i].sprite = image;
            }
        }
    }

    private Sprite GetChestStateImage(bool hasChest)
    {
        return hasChest ? chestSlotCollectedSprite : chestSlotEmptySprite;
    }

    public void ActionLeaveGame()
    {
        ActionClose();
        GameController.Instance.CancelGame(true, false);
        MainUIController.Instance.CheckRepairAtSkillCardMenu = true;
        AnalyticsController.Instance.LogEvent("LeaveMatchWithButton");
    }
}
