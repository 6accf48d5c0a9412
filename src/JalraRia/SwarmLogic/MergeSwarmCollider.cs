/*
 * While two merge colliders overlap, asks SwarmsController to finish merging their swarms.
 */
using UnityEngine;

namespace JalraRia.SwarmLogic
{
    public class MergeSwarmCollider : MonoBehaviour
    {
        public SwarmController CurrentSwarmController;

        /// <summary>
        /// OnTriggerStay fires on every physics step for both overlapping objects, so FinishMerge
        /// can be called repeatedly and with the swarms in either order.
        /// </summary>
        private void OnTriggerStay (Collider collider)
        {
            if (collider.gameObject.layer != LayerMask.NameToLayer("MergeSwarm"))
            {
                return;
            }

            MergeSwarmCollider mergeSwarmCollider = collider.gameObject.GetComponent<MergeSwarmCollider>();

            if (mergeSwarmCollider == null)
            {
                return;
            }

            if (!mergeSwarmCollider.gameObject.activeInHierarchy)
            {
                return;
            }
            
            SwarmsController.Instance.FinishMerge(CurrentSwarmController, mergeSwarmCollider.CurrentSwarmController);
        }
    }
}
