/*
 * Passes swarm contact and terror goat hits on a bomb's trigger collider to its BombImpactZone.
 * Contact sets off the bomb, which still waits until it is armed.
 */
using UnityEngine;

namespace JalraRia.SwarmLogic
{
    public class BombTrigger : MonoBehaviour
    {
        public BombImpactZone bombScript;

        public void OnTriggerEnter (Collider  otherCollider)
        {
            if (otherCollider.gameObject.layer == LayerMask.NameToLayer ("WholeSwarm") )
            {
                if (bombScript != null)
                {
                    bombScript.TriggerBomb();
                }
                return;
            }
        }

        /// <summary>
        /// The terror goat path credits the attacker and survives swarms leaving the zone.
        /// </summary>
        public void TriggerBombByTerrorGoat ( int attackerId )
        {
            bombScript.TriggerBombByTerrorGoat(attackerId);
        }
    }
}
