/*
 * Each time it is enabled, rebuilds the reward overview with eight entries, one per invite slot,
 * each marked with whether that slot has been rewarded.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using JalraRia;
using JalraRia.SwarmLogic;

public class UILeagueMainMenuRewardOverview : MonoBehaviour
{
    [SerializeField]
    private GameObject rewardEntryPrefab;
    [SerializeField]
    private Transform rewardEntryOverview;

    void OnEnable()
    {
        Helpers.ClearSlot(rewardEntryOverview.gameObject);

        // The count is fixed at 8, so LeagueInviteRewards needs at least eight items. Each entry
        // gets a number starting at 1, the slot's reward and whether that slot is Rewarded.
        for (int i = 0; i < 8; i++)
        {
            GameObject go = UnityEngine.Object.Instantiate(rewardEntryPrefab);
            go.transform.SetParent(rewardEntryOverview);
            go.transform.localScale = UnityEngine.Vector3.one;
            go.transform.localPosition = UnityEngine.Vector3.zero;
            go.GetComponent<UILeagueRewardEntry>().Init(i + 1, Balancing.Instance.LeagueInviteRewards[i], LeagueController.GetInviteSlotState(i) == LeagueController.InviteState.Rewarded);
        }
    }
}
