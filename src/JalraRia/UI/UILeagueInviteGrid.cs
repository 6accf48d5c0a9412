/*
 * Sets up every invite card each time the grid is enabled, passing its list index as the slot id
 * along with that slot's state and reward.
 */
using System.Collections.Generic;
using JalraRia.SwarmLogic;
using UnityEngine;

namespace JalraRia.UI
{
    public class UILeagueInviteGrid : MonoBehaviour
    {
        [SerializeField]
        private List<UILeagueInviteEntry> inviteEntries;

        void OnEnable()
        {
            UpdateLeagueInviteGrid();
        }

        private void UpdateLeagueInviteGrid()
        {
            // The index is used both as the slot id and to look up the reward, so
            // LeagueInviteRewards must have at least as many items as inviteEntries.
            for (int i = 0; i < inviteEntries.Count; i++)
            {
                UILeagueInviteEntry entry = inviteEntries[i];
                entry.Init(LeagueController.GetInviteSlotState(i), i, Balancing.Instance.LeagueInviteRewards[i]);
            }
        }
    }
}
