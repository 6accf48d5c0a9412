/*
 * Forwards trigger enter and exit events from this collider to the assigned PoisonCloudZone, which
 * decides what counts; nothing happens when no zone is assigned.
 */
using UnityEngine;

namespace JalraRia.SwarmLogic
{
    public class PoisonCloudEnterZone : MonoBehaviour
    {
        [SerializeField] private PoisonCloudZone poisonCloudScript;

        private void OnTriggerEnter(Collider collider)
        {
            if (poisonCloudScript != null)
            {
                poisonCloudScript.OnColiderEnteredPoisonZone(collider);
            }
        }

        private void OnTriggerExit(Collider collider)
        {
            if (poisonCloudScript != null)
            {
                poisonCloudScript.OnColiderLeftPoisonZone(collider);
            }
        }
    }
}
