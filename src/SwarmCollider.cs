/*
 * Marks an attacking or defending trigger collider of a swarm and forwards contacts with other
 * swarm colliders to SwarmsController, which starts and stops the collisions. When its swarm's
 * invincibility ends, it shrinks the collider to 1% scale and restores it after 0.2 s.
 */
using JalraRia.SwarmLogic;
using UnityEngine;

public class SwarmCollider : MonoBehaviour
{
	public enum ColliderType
	{
		Attacking = 1,
		Defending = 2
	}

	public SwarmController CurrentSwarmController;
	public ColliderType CurrentColliderType;

	Collider myCollider;
    Vector3 normalScale = Vector3.one;
    Vector3 smallScale = Vector3.one * 0.01f;

    void Awake(){
		myCollider = GetComponent<Collider>();
	}


	void OnEnable()
	{
		tag = "Swarm";

		// Cancels a pending restore so that re-enabling always starts at full scale.
		CancelInvoke ("ResetColliderTransformScale");
		ResetColliderTransformScale ();
		SwarmController.OnInvincibleSwarm += HandleOnInvincibleSwarm;
	}

	void OnDisable ()
	{
		SwarmController.OnInvincibleSwarm -= HandleOnInvincibleSwarm;
	}

	void HandleOnInvincibleSwarm (SwarmController swarmController, bool isInvicible)
	{
		if (CurrentSwarmController != swarmController)
		{
			return;
		}

		// Only the end of invincibility (false) shrinks the collider; becoming invincible does
		// nothing here.
		if(isInvicible)
		{
			return;
		}
		
		ReduceColliderTransformScale();
	}

	void OnTriggerEnter (Collider collider)
	{
		if (collider.gameObject.layer != LayerMask.NameToLayer ("Swarm"))
		{
			return;
		}

		SwarmCollider swarmCollider = collider.gameObject.GetComponent<SwarmCollider> ();
		if (swarmCollider == null)
		{
			return;
		}

		// Inactive colliders are skipped on enter, but exit has no such check, so the stop call
		// goes through either way.
		if (!swarmCollider.gameObject.activeInHierarchy)
		{
			return;
		}

		SwarmsController.Instance.StartSwarmCollision (this, swarmCollider);
	}

	void OnTriggerExit (Collider collider)
	{
		if (collider.gameObject.layer != LayerMask.NameToLayer ("Swarm"))
		{
			return;
		}

		SwarmCollider swarmCollider = collider.gameObject.GetComponent<SwarmCollider> ();
		if (swarmCollider == null)
		{
			return;
		}

		SwarmsController.Instance.StopSwarmCollision (this, swarmCollider);
	}


    void ReduceColliderTransformScale(){
		myCollider.transform.localScale = smallScale;
		
		// Repeated calls restart the 0.2 s timer instead of stacking restores.
		CancelInvoke ("ResetColliderTransformScale");
		Invoke ("ResetColliderTransformScale", 0.2f);
	}

	void ResetColliderTransformScale()
	{
        myCollider.transform.localScale = normalScale;
	}
}
