/*
 * Stuns enemy swarms caught in a shock wave when this component's own swarm splits. On a split
 * event naming that swarm, owned locally as a player swarm in the local player's group, a box
 * trigger is switched on and stretched along its z axis for half a second. During that window,
 * each valid enemy whole-swarm collider it touches adds its swarm id to a list. When the window
 * ends, the ids are broadcast through a static event and the trigger is switched off.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace JalraRia.SwarmLogic
{
    /// <summary>
    /// Stun the enemy swarms hit by the shock wave, when this swarm splits
    /// </summary>
    public class SwarmSplitShockWaveCollider : MonoBehaviour
    {
        public delegate void OnSwarmsToStunHandler(int[] swarmIds);
        /// <summary>
        /// Static, so listeners hear waves from every instance; it is raised only when at least one
        /// id was collected.
        /// </summary>
        public static event OnSwarmsToStunHandler OnSwarmsToStun;


        [SerializeField]
        private SwarmController parentSwarmController;

        private BoxCollider boxCollider;
        private List<int> swarmsToStun;
        private Vector3 normalScale;


        private void Awake()
        {
            boxCollider = GetComponent<BoxCollider>();
        }

        private void OnEnable()
        {
            // Re-enabling cancels a wave in progress and leaves the collider off until the next
            // split.
            StopAllCoroutines();
            SetTrigger(false);

            SwarmController.OnSwarmSplit += HandleOnSwarmSplit;
        }

        private void OnDisable()
        {
            SwarmController.OnSwarmSplit -= HandleOnSwarmSplit;
        }

        private void OnTriggerEnter(Collider otherCollider)
        {
            if (!IsValidCollision(otherCollider))
                return;

            WholeSwarmCollider wholeSwarmCollider = otherCollider.gameObject.GetComponent<WholeSwarmCollider>();
            if (wholeSwarmCollider == null)
                return;

            SwarmController swarmController = wholeSwarmCollider.CurrentSwarmController;
            if (swarmController == null)
                return;

            // Repeated contacts with the same swarm within one wave are ignored, so each id is
            // sent once.
            if (!swarmsToStun.Contains(swarmController.GetSwarmId()))
                swarmsToStun.Add(swarmController.GetSwarmId());
        }

        private void HandleOnSwarmSplit(SwarmController swarmController, int shockWaveScale)
        {
            // Only the client that owns the swarm raises the stun event, so it is raised once and
            // not by every client.
            if (!PhotonNetwork.isMasterClient && !swarmController.IsMine())
                return;

            if (swarmController.GetGroupId() != PhotonNetwork.player.ID)
                return;

            if (!swarmController.IsMine() || !swarmController.IsPlayerSwarm())
                return;

            if (parentSwarmController.GetSwarmId() != swarmController.GetSwarmId())
                return;

            StartCoroutine(ActivateCollision(shockWaveScale));
        }

        private IEnumerator ActivateCollision(int shockWaveScale)
        {
            // The list is created before the collider is enabled, so trigger callbacks never add
            // to a previous wave's list.
            swarmsToStun = new List<int>();

            SetTrigger(true);

            normalScale = new Vector3(1f, 1f, shockWaveScale);
            // For example, a grandparent scale of (2,2,2) and a shockWaveScale of 3 give (3,3,5)/2
            // = (1.5,1.5,2.5).
            transform.localScale = (((transform.parent.parent.localScale + normalScale) / transform.parent.parent.localScale.x));

            // Contacts can only be collected while this wait runs; the list is read once it ends.
            yield return new WaitForSeconds(0.5f);

            if (swarmsToStun.Count > 0 && OnSwarmsToStun != null)
            {
                OnSwarmsToStun(swarmsToStun.ToArray());
            }

            SetTrigger(false);
        }

        private void SetTrigger(bool activate)
        {
            boxCollider.enabled = activate;
        }

        private bool IsValidCollision(Collider otherCollider)
        {
            if (otherCollider.gameObject.layer != LayerMask.NameToLayer("WholeSwarm"))
                return false;

            WholeSwarmCollider wholeSwarmCollider = otherCollider.gameObject.GetComponent<WholeSwarmCollider>();
            if (wholeSwarmCollider == null)
                return false;

            SwarmController swarmController = wholeSwarmCollider.CurrentSwarmController;
            if (swarmController == null)
                return false;

            // Swarms in the local player's own group are never stunned.
            if (swarmController.GetGroupId() == PhotonNetwork.player.ID)
                return false;

            if (swarmController.IsGoldenGoat)
                return false;

            if (swarmController.CurrentSubSwarmState == SwarmController.SubSwarmState.InCage)
                return false;

            return true;
        }
    }
}
