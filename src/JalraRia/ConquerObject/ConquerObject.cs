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

        /// <summary>
        /// Seconds the biggest group must hold the zone alone to take the object.
        /// </summary>
        [SerializeField]
        protected float conquerTime = 3f;

        /// <summary>
        /// Seconds the object rests after it was taken.
        /// </summary>
        [SerializeField]
        protected float cooldownTime = 30f;

        /// <summary>
        /// Seconds the current owner has held the zone alone.
        /// </summary>
        protected float conquerProgress;

        /// <summary>
        /// Opens the object again at once, ending a cooldown or a conquering.
        /// </summary>
        public virtual void Reset()
        {
            ConquerState = ConquerState.Open;
            currentOwnerId = -1;
            conquerProgress = 0f;
            cooldownEndTime = 0f;
        }

        protected virtual void OnTriggerEnter(Collider other)
        {
            SwarmController swarm = GetSwarm(other);
            if (swarm != null && !swarmsInZone.Contains(swarm))
                swarmsInZone.Add(swarm);
        }

        protected virtual void OnTriggerExit(Collider other)
        {
            SwarmController swarm = GetSwarm(other);
            if (swarm != null)
                swarmsInZone.Remove(swarm);
        }

        /// <summary>
        /// The group of the biggest swarm in the zone conquers while no other group stands in it;
        /// a new biggest group starts from zero. The master client settles the conquest for all.
        /// </summary>
        protected virtual void Update()
        {
            swarmsInZone.RemoveAll(aSwarm => aSwarm == null || !aSwarm.IsAlive());

            if (ConquerState == ConquerState.CoolDown)
            {
                if (Time.time >= cooldownEndTime)
                    Reset();
                return;
            }

            SwarmController biggest = GetBiggestSwarmInZone();
            if (biggest == null)
            {
                if (ConquerState == ConquerState.Conquering)
                    Reset();
                return;
            }

            int groupId = biggest.GetGroupId();
            if (ConquerState != ConquerState.Conquering || groupId != currentOwnerId)
            {
                ConquerState = ConquerState.Conquering;
                currentOwnerId = groupId;
                conquerProgress = 0f;
            }

            if (swarmsInZone.Exists(aSwarm => aSwarm.GetGroupId() != groupId))
                return;

            conquerProgress += Time.deltaTime;
            if (conquerProgress >= conquerTime && PhotonNetwork.isMasterClient)
            {
                if (photonView != null)
                    photonView.RPC("Conquered", PhotonTargets.All, groupId);
                else
                    Conquered(groupId);
            }
        }

        [PunRPC]
        protected void Conquered(int groupId)
        {
            ConquerState = ConquerState.CoolDown;
            cooldownEndTime = Time.time + cooldownTime;
            currentOwnerId = -1;
            conquerProgress = 0f;
            OnConquered(groupId);
        }

        /// <summary>
        /// What the object gives to the group that took it; runs on every client.
        /// </summary>
        protected virtual void OnConquered(int groupId)
        {
        }

        private static SwarmController GetSwarm(Collider other)
        {
            if (other == null || other.tag != "Swarm")
                return null;

            SwarmCollider swarmCollider = other.GetComponent<SwarmCollider>();
            return swarmCollider != null ? swarmCollider.CurrentSwarmController : null;
        }
    }
}
