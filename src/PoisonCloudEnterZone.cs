/*
 * Forwards trigger enter and exit events to a linked PoisonCloudZone, which filters them and
 * tracks swarm targets; if the link is unset, the events are ignored.
 */
using UnityEngine;

public class PoisonCloudEnterZone : MonoBehaviour
{
	[SerializeField]
	private PoisonCloudZone poisonCloudScript;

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
