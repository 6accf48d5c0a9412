/// <summary>
/// Pairs two swarm colliders in a contact and compares pairs position by position. IsSameSwarmGroup
/// matches when the two first colliders share a group id and the two second ones do too. Equals
/// also requires the collider types to match in the same positions, so a pair with its sides
/// swapped does not match. ToString prints both group ids with their types.
/// </summary>
public class SwarmCollision
{
	public SwarmCollider SwarmCollider1;
	public SwarmCollider SwarmCollider2;

	public SwarmCollision (SwarmCollider swarmCollider1, SwarmCollider swarmCollider2)
	{
		SwarmCollider1 = swarmCollider1;
		SwarmCollider2 = swarmCollider2;
	}

	public bool IsSameSwarmGroup (SwarmCollision swarmCollision)
	{
		// For example, pairs with group ids (3,5) and (3,5) match, while (3,5) and (5,3) do not.
		if (SwarmCollider1.CurrentSwarmController.GetGroupId () == swarmCollision.SwarmCollider1.CurrentSwarmController.GetGroupId () 
			&& SwarmCollider2.CurrentSwarmController.GetGroupId () == swarmCollision.SwarmCollider2.CurrentSwarmController.GetGroupId ())
		{ 
			return true;
		}
		return false;
	}

	/// <summary>
	/// This overloads rather than overrides object.Equals, so collections that compare through
	/// object.Equals, such as List.Contains, fall back to reference equality.
	/// </summary>
	public bool Equals (SwarmCollision swarmCollision)
	{
		if (SwarmCollider1.CurrentSwarmController.GetGroupId () == swarmCollision.SwarmCollider1.CurrentSwarmController.GetGroupId () && SwarmCollider2.CurrentSwarmController.GetGroupId () == swarmCollision.SwarmCollider2.CurrentSwarmController.GetGroupId () && SwarmCollider1.CurrentColliderType == swarmCollision.SwarmCollider1.CurrentColliderType && SwarmCollider2.CurrentColliderType == swarmCollision.SwarmCollider2.CurrentColliderType)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// This hides object.ToString instead of overriding it, so calls through an object reference or
	/// string formatting use the default text.
	/// </summary>
	public string ToString(){
		return SwarmCollider1.CurrentSwarmController.GetGroupId() + " (" + SwarmCollider1.CurrentColliderType + ") - " + SwarmCollider2.CurrentSwarmController.GetGroupId() + " (" + SwarmCollider2.CurrentColliderType + ") ";
	}
}
