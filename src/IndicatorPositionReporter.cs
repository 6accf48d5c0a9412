/*
 * Reports this object's position to the swarm indicator controller once per update interval, under
 * an id taken once in Awake, and removes the indicator when disabled.
 */
using UnityEngine;

public class IndicatorPositionReporter : MonoBehaviour {

	private float nextPosSendTimer = 0f;

	private int swarmId;

	public SwarmIndicatorController.IndicatorType IndiciatorType = SwarmIndicatorController.IndicatorType.RuneStone;

	private void Awake()
	{
		swarmId = SwarmIndicatorController.GetUniqueNonPlayerIdForIndicator ();
	}

	// Update is called once per frame
	void Update ()
	{
		if (SwarmIndicatorController.Instance != null) 
		{	
			// Time builds up until it reaches the interval; the frame that reaches it sends a
			// report and restarts the count at zero, dropping any overshoot.
			if (nextPosSendTimer < SwarmIndicatorController.Instance.UpdateInterval) 
			{
				nextPosSendTimer += Time.deltaTime;
			} 
			else 
			{
				nextPosSendTimer = 0;
				SwarmIndicatorController.Instance.NewSwarmPositionReported(swarmId, IndiciatorType,transform.position, Balancing.Instance.MaxBoidAmount, false, 10);
			}
		}
	}

	private void OnDisable()
	{
		if (SwarmIndicatorController.Instance != null) 
		{
				SwarmIndicatorController.Instance.RemoveSwarmInidicator(swarmId);
		}
	}
}
