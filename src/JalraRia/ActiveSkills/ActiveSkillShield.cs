using System.Collections.Generic;
using JalraRia.SwarmLogic;
using UnityEngine;

namespace JalraRia.ActiveSkills
{
    /// <summary>
    /// Active skill that activates shields on all swarms
    /// </summary>
    public class ActiveSkillShield : ActiveSkill
    {
        public delegate void OnShieldActivateHandler(int shields);

        /// <summary>
        /// Raised when the shields are activated, passes the shield count
        /// </summary>
        public static event OnShieldActivateHandler OnShieldActivated;

        /// <summary>
        /// Uses this instance.
        /// </summary>
        public override bool UseSkill(object param = null)
        {
            if (!base.UseSkill(null))
            {
                return false;
            }

            SendActivateShield();

            return true;
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            List<SwarmController> swarms = SwarmGroupController.GetSwarms();
            foreach (var swarm in swarms)
            {
                // A count of 0 removes the shields when the skill is disabled.
                swarm.ActivateShield(0);
            }
        }

        #region Networking

        private void SendActivateShield()
        {
            PhotonNetwork.RPC(photonView, "RequestActivateShield", PhotonTargets.All, false);
        }

        [PunRPC]
        private void RequestActivateShield()
        {
            // Runs in the RPC, so health is reduced and the cool down started on every client,
            // keeping skill state matched across the network.
            ReduceSkillHealth();

            // activate for all swarms
            List<SwarmController> swarms = SwarmGroupController.GetSwarms();
            for (int i = 0; i < swarms.Count; i++)
            {
                if (swarms[i] != null)
                {
                    swarms[i].ActivateShield(ActiveSkillData.Stars); // shields depending on the mastery level (stars)
                }
            }

            // call event
            if (OnShieldActivated != null)
            {
                // Passes the star level, which is the shield count given to each swarm.
                OnShieldActivated(ActiveSkillData.Stars);
            }

            StartCoolDown();
        }

        #endregion
    }
}
