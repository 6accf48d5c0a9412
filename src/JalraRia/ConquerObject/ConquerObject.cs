using System.Collections.Generic;
using UnityEngine;

namespace JalraRia.ConquerObject
{
    /// <summary>
    /// Base of the objectives that swarms take by standing in their zone (rune stones, mercenary
    /// camps, power-ups). The kinds fill the zone, the owner and the cooldown; the AI reads them here.
    /// </summary>
    public class ConquerObject : Photon.MonoBehaviour
    {
        public ConquerState ConquerState { get; protected set; }

        /// <summary>
        /// Group id of the group taking the object; -1 while none is.
        /// </summary>
        protected int currentOwnerId = -1;

        /// <summary>
        /// Time (Time.time) at which the cooldown ends.
        /// </summary>
        protected float cooldownEndTime;

        protected readonly List<SwarmController> swarmsInZone = new List<SwarmController>();

        public int GetCurrentOwnerId()
        {
            return currentOwnerId;
        }

        /// <summary>
        /// The strongest live swarm in the zone, or null when none is; of equal ones, the first in.
        /// </summary>
        public SwarmController GetBiggestSwarmInZone()
        {
            SwarmController biggest = null;
            for (int i = 0; i < swarmsInZone.Count; i++)
            {
                SwarmController swarm = swarmsInZone[i];
                if (swarm == null || !swarm.IsAlive())
                    continue;

                if (biggest == null || swarm.GetSwarmStrength() > biggest.GetSwarmStrength())
                    biggest = swarm;
            }
            return biggest;
        }

        /// <summary>
        /// Seconds until the cooldown ends; 0 outside the CoolDown state.
        /// </summary>
        public float GetTimeLeftInCooldown()
        {
            if (ConquerState != ConquerState.CoolDown)
                return 0f;

            return Mathf.Max(0f, cooldownEndTime - Time.time);
        }
    }
}
