/*
 * Handles the goat's trigger contacts. Obstacles and whole-swarm colliders make the goat change
 * direction, and range-attack targets that carry a BombTrigger are set off. lastCollisionGameOject
 * stops the goat from reacting twice in a row to the same obstacle or swarm until Reset runs.
 * Reset is called on enable and disable, and by TerrorGoat on timed and border direction changes.
 * Touching a swarm also starts a collision in SwarmsController, and leaving it stops that
 * collision.
 */
using JalraRia.SwarmLogic;
using UnityEngine;

public class TerrorGoatCollider : MonoBehaviour
{
    public TerrorGoat CurrentTerrorGoat;

    private GameObject lastCollisionGameOject;

    public void Reset()
    {
        lastCollisionGameOject = null;
    }

    private void OnEnable()
    {
        Reset();
    }

    private void OnDisable()
    {
        Reset();
    }

    private void OnTriggerEnter(Collider otherCollider)
    {
        if (otherCollider.gameObject.layer == LayerMask.NameToLayer("Obstacle")) {
            if (lastCollisionGameOject == otherCollider.gameObject) {
                return;
            }

            lastCollisionGameOject = otherCollider.gameObject;

            CurrentTerrorGoat.InvertDirection(TerrorGoat.ChangeDirectionCause.HitObstacle);

            return;
        } else if (otherCollider.gameObject.layer == LayerMask.NameToLayer("RangeAttackTarget")) {
            var bombTrigger = otherCollider.GetComponent<BombTrigger>();

            if (bombTrigger != null) {
                bombTrigger.TriggerBombByTerrorGoat(CurrentTerrorGoat.GroupId);
            }

            return;
        } else if (otherCollider.gameObject.layer != LayerMask.NameToLayer("WholeSwarm")) {
            return;
        }

        var swarmCollider = otherCollider.gameObject.GetComponent<WholeSwarmCollider>();

        if (swarmCollider == null) {
            return;
        }

        // Inactive swarm objects are ignored before they can be stored as the last collision.
        if (!swarmCollider.gameObject.activeInHierarchy) {
            return;
        }

        if (lastCollisionGameOject == otherCollider.gameObject) {
            return;
        }

        lastCollisionGameOject = otherCollider.gameObject;

        CurrentTerrorGoat.InvertDirection(TerrorGoat.ChangeDirectionCause.HitSwarm);

        // The turn is requested before the collision is reported to SwarmsController.
        SwarmsController.Instance.StartTerrorGoatCollision(this, swarmCollider);
    }

    private void OnTriggerExit(Collider otherCollider)
    {
        if (otherCollider.gameObject.layer != LayerMask.NameToLayer("WholeSwarm")) {
            return;
        }

        var swarmCollider = otherCollider.gameObject.GetComponent<SwarmCollider>();

        if (swarmCollider == null) {
            return;
        }

        SwarmsController.Instance.StopTerrorGoatCollision(this, swarmCollider);
    }
}
