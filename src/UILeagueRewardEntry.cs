/*
 * Fills one reward row: its counter number, a background only on even counters, a check mark when
 * done, the reward value with a plus sign, and the currency sprite for the reward type.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILeagueRewardEntry : MonoBehaviour
{
    [SerializeField] private Text counterText;
    [SerializeField] private Text rewardValueText;
    [SerializeField] private Image rewardBackgroundImage;
    [SerializeField] private Image rewardDoneCheckMarkImage;
    [SerializeField] private Image rewardImage;

    public void Init(int counter, JalraRia.Reward reward, bool isDone)
    {
        this.counterText.text = counter.ToString();
        this.rewardBackgroundImage.enabled = counter % 2 == 0;
        this.rewardDoneCheckMarkImage.enabled = isDone;
        this.rewardValueText.text = "+" + reward.GetRewardValue().ToString();
        this.rewardImage.sprite = JalraRia.UI.SpritePool.Instance.GetCurrencySprite(reward.RewardType);
    }
}
