/*
 * While two active merge colliders overlap, asks SwarmsController to finish merging their swarms;
 * OnTriggerStay may repeat this on every physics step that the overlap lasts.
 */
using JalraRia.SwarmLogic;
using UnityEngine;

public class MergeSwarmCollider : MonoBehaviour
{
	public SwarmController CurrentSwarmController;

	private void OnTriggerStay(Collider collider)
	{
		if (collider.gameObject.layer != LayerMask.NameToLayer("MergeSwarm"))
		{
			return;
		}
		MergeSwarmCollider component = collider.gameObject.GetComponent<MergeSwarmCollider>();
		if (!(component == null) && component.gameObject.activeInHierarchy)
		{
			SwarmsController.Instance.FinishMerge(CurrentSwarmController, component.CurrentSwarmController);
		}
	}
}
