/*
 * Passes enter and exit events from this object's trigger collider to whichever bomb script is
 * assigned.
 */
using UnityEngine;

public class BombEnterImpactZone : MonoBehaviour
{
    [SerializeField] private BombImpactZone bombScript;
    [SerializeField] private TerrorGoatBomb terrorGoatBombScript;

    #region Private Methods

    private void OnTriggerEnter(Collider otherCollider)
    {
        // If both scripts are assigned, only BombImpactZone is notified; with neither assigned,
        // the event is ignored.
        if (bombScript != null)
        {
            bombScript.OnColiderEnteredImpactZone(otherCollider);
        }
        else if (terrorGoatBombScript != null)
        {
            terrorGoatBombScript.OnColliderEnteredImpactZone(otherCollider);
        }
    }

    private void OnTriggerExit(Collider otherCollider)
    {
        if (bombScript != null)
        {
            bombScript.OnColiderLeftImpactZone(otherCollider);
        }
        else if (terrorGoatBombScript != null)
        {
            terrorGoatBombScript.OnColliderLeftImpactZone(otherCollider);
        }
    }

    #endregion
}
