/*
 * Shows the swarm state and sub-state as text such as "State A (B)", and does nothing without an
 * assigned Text.
 */
using UnityEngine;
using UnityEngine.UI;

public class SwarmStateText : MonoBehaviour {

	[SerializeField] Text swarmStateText;

	public void SetSwarmState(SwarmController.SwarmState swarmState, SwarmController.SubSwarmState subState) {
		if (swarmStateText != null)
			swarmStateText.text = "State " + swarmState + " (" + subState + ")";
	}
}
