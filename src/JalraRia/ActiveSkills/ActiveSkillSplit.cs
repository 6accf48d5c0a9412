/*
 * Splits a swarm group's large swarms and relays shockwave stuns across the network. UseSkill
 * collects the ids of swarms large enough and sends them in an RPC to all clients. Every client
 * then splits those swarms. Only the owning client decides between restarting the cooldown and
 * marking the skill NotUsable. When the local player's group size changes, a NotUsable skill gets
 * its cooldown back once the group can split again. Stun hits reported by the shockwave collider
 * are sent to all clients, and each client slows the named swarms.
 */
using System.Collections.Generic;
using System.Linq;
using JalraRia.SwarmLogic;
using UnityEngine;

namespace JalraRia.ActiveSkills
{
    public class ActiveSkillSplit : ActiveSkill
    {
        public static event OnGroupSplitStartedHander OnGroupSplitStarted;

        public delegate void OnGroupSplitStartedHander(int groupId);

        public override bool UseSkill(object param)
        {
            if (!base.UseSkill(null))
                return false;

            // Each qualifying swarm id is collected once, from the group's current list.
            List<int> possibleSwarms = new List<int>();
            List<SwarmController> swarmControllers = SwarmGroupController.GetSwarms();
            foreach (SwarmController swarmController in swarmControllers)
            {
                if(swarmController != null && swarmController.BoidCount >= Balancing.Instance.MinSizeForSplit)
                {
                    possibleSwarms.Add(swarmController.GetSwarmId());
                }
            }
            // Returns false when no swarm reaches MinSizeForSplit. Nothing is sent in that case.
            if (!possibleSwarms.Any())
                return false;

            if (SwarmGroupController.AiVision != null)
            {
                // Keeps the AI from choosing another split for 1 second.
                SwarmGroupController.AiVision.SetAiActionCooldown(AiVision.AiAction.Split, 1f);
            }
            SendSplit(possibleSwarms.ToArray());

            return true;
        }

        public override bool CanUseSkill()
        {
            if (!base.CanUseSkill())
                return false;
            // For the player's group, an active input freeze blocks the skill. RequestOnSplit sets
            // that freeze after a split.
            if (SwarmGroupController.IsPlayerGroup() && InputController.Instance.ActionFreezeCoolDownIsActive)
                return false;
            if (!IsSwarmBigEnoughToBeSplitted())
                return false;
            return true;
        }

        public bool IsSwarmBigEnoughToBeSplitted()
        {
            var swarms = SwarmGroupController.GetSwarms();
            // Too many swarms blocks a split. For example, if MaxSplitAmount were 8, a group with
            // 5 swarms could not split.
            if (swarms.Count > Balancing.Instance.MaxSplitAmount/2)
            {
                return false;
            }
            var tooSmallCount = 0;
            for (var i = 0; i < swarms.Count; i++)
            {
                var swarm = swarms[i];
                if (swarm != null)
                {
                    if (swarm.GetCurrentBoidCount() < Balancing.Instance.MinSizeForSplit)
                        tooSmallCount++;
                }
            }
            // True when at least one entry is not too small. Null entries count toward the total
            // but never as too small, so a list holding a null also returns true.
            return tooSmallCount < swarms.Count;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SwarmGroupController.OnPlayerSwarmGroupSizeChanged += HandleOnPlayerSwarmGroupSizeChanged;
            SwarmSplitShockWaveCollider.OnSwarmsToStun += HandleOnSwarmsToStun;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            SwarmGroupController.OnPlayerSwarmGroupSizeChanged -= HandleOnPlayerSwarmGroupSizeChanged;
            SwarmSplitShockWaveCollider.OnSwarmsToStun -= HandleOnSwarmsToStun;
        }

        private void HandleOnPlayerSwarmGroupSizeChanged(int playerId, int newAmount, Color color)
        {
            // Only the local player's group size changes matter.
            if (playerId != PhotonNetwork.player.ID)
                return;

            // Re-arms only a skill that a split left NotUsable. Skills in other states are left
            // alone.
            if (skillState != ActiveSkillState.NotUsable)
                return;

            if (!IsSwarmBigEnoughToBeSplitted())
                return;

            StartCoolDown();
        }

        private void HandleOnSwarmsToStun(int[] swarmIds)
        {
            SendSwarmsToStun(swarmIds);
        }

        private void SendSwarmsToStun(int[] swarmIds)
        {
            // Every client applies the stun, the sender included.
            PhotonNetwork.RPC(photonView, "RequestOnSendSwarmsToStun", PhotonTargets.All, false, swarmIds);
        }

        private void SendSplit(int[] splitIds)
        {
            PhotonNetwork.RPC(photonView, "RequestOnSplit", PhotonTargets.All, false, splitIds);
        }

        [PunRPC]
        private void RequestOnSendSwarmsToStun(int[] swarmIds)
        {
            for (var i = 0; i < swarmIds.Length; i++)
            {
                // Ids with no matching controller on this client are skipped.
                var controller = SwarmsController.Instance.GetSwarmControllerOfSwarmId(swarmIds[i]);
                if (controller != null)
                {
                    controller.SlowDown();
                }
            }
        }

        [PunRPC]
        private void RequestOnSplit(int[] splitSwarmIds)
        {
            // These three steps run on every client, so all of them split the same ids.
            ReduceSkillHealth();
            SwarmGroupController.IsSplitActive = true;
            Split(splitSwarmIds);
            // Only the owner decides the skill state. The usability check runs after Split and
            // before the input freeze is set.
            if (photonView.isMine)
            {
                if (CanUseSkill())
                {
                    StartCoolDown();
                }
                else
                {
                    // The skill stays NotUsable until HandleOnPlayerSwarmGroupSizeChanged restarts
                    // the cooldown.
                    SkillState = ActiveSkillState.NotUsable;
                }
                if (SwarmGroupController.IsPlayerGroup())
                    InputController.Instance.ActionFreezeCoolDownIsActive = true;
            }

            // Only the master client pushes the group update over the network.
            if (PhotonNetwork.isMasterClient)
                SwarmGroupController.UpdateGroup(NetworkSwarmGroup.RequestType.Split, true);
        }


        private void Split(int[] splitSwarmIds)
        {
            List<SwarmController> swarms = SwarmGroupController.GetSwarms();

            for (int i = 0; i < swarms.Count; i++)
            {
                SwarmController sc = swarms[i];
                if (sc != null)
                {
                    // Only swarms named in the RPC split. Each gets the star level and the Damage
                    // value.
                    if (splitSwarmIds.Contains(sc.GetSwarmId()))
                    {
                        sc.HandleSwarmSplit(ActiveSkillData.Stars, ActiveSkillData.Damage);
                    }
                }
            }

            if (SwarmGroupController.IsPlayerGroup() && SwarmGroupController.IsOwner())
            {
                // The two missions are checked only for the local player's own group.
                if (swarms.Count == 2)
                {
                    MissionController.Instance.CheckMission(MissionType.Split, MissionTarget.SplitMaxUsage, 1);
                }

                if (SwarmGroupController.CurrentPowerUpManager.CurrentActivePowerUp ==
                    ConquerObject.PowerUp.PowerUpType.PowerStar)
                {
                    MissionController.Instance.CheckMission(MissionType.Split, MissionTarget.SplitUsageWhilePowerStar, 1);
                }
            }

            if (OnGroupSplitStarted != null)
            {
                OnGroupSplitStarted(SwarmGroupController.GetGroupId());
            }
        }
    }
}
