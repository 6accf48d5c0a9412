/*
 * Sets off the linked BombImpactZone when a WholeSwarm-layer collider enters, and passes
 * terror-goat triggers on to it with the attacker id.
 */
using UnityEngine;

public class BombTrigger : MonoBehaviour
{
	public BombImpactZone bombScript;

	public void OnTriggerEnter(Collider otherCollider)
	{
		if (otherCollider.gameObject.layer == LayerMask.NameToLayer("WholeSwarm"))
		{
			if (bombScript != null)
			{
				bombScript.TriggerBomb();
			}
		}
	}

	public void TriggerBombByTerrorGoat(int attackerId)
	{
		bombScript.TriggerBombByTerrorGoat(attackerId);
	}
}
