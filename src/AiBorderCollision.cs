using UnityEngine;
using JalraRia.SwarmLogic;

/// <summary>
/// Used for Swarms to Collide with the Borders
/// </summary>
public class AiBorderCollision : MonoBehaviour
{
    //normal of the border-plane
    //will be read from the tag or the name of this object
    Vector3 borderNormal = Vector3.zero;

    private void Awake()
    {
        // The tag wins; the object name is used only when the object is left Untagged.
        AssignBorderNormal((gameObject.tag.Equals("Untagged")) ? gameObject.name : gameObject.tag);
    }

    private void AssignBorderNormal(string tagged)
    {
        // Each normal points inward, away from its border; an unmatched tag or name leaves the
        // normal at zero.
        switch (tagged)
        {
            case "BorderLeft":
                borderNormal = Vector3.right;
                break;

            case "BorderRight":
                borderNormal = Vector3.left;
                break;

            case "BorderTop":
                borderNormal = Vector3.back;
                break;

            case "BorderBottom":
                borderNormal = Vector3.forward;
                break;
        }
    }

    public void OnCollisionEnter(Collision collision)
    {
        // Only whole-swarm colliders react, and the layer is looked up by name on every collision.
        if (collision.collider.gameObject.layer == LayerMask.NameToLayer("WholeSwarm"))
        {
            var wholeSwarmCircle = collision.collider.GetComponent<WholeSwarmCollider>();
            if (wholeSwarmCircle != null)
            {
                //let the group handle it
                wholeSwarmCircle.CurrentSwarmController.ParentGroup.HandleBorderCollision(borderNormal);
            }
        }
    }

    private void OnCollision(Collider otherCollider)
    {
        if (otherCollider.gameObject.layer == LayerMask.NameToLayer("WholeSwarm"))
        {
            var wholeSwarmCircle = otherCollider.GetComponent<WholeSwarmCollider>();
            if (wholeSwarmCircle != null)
            {
                //let the group handle it
                wholeSwarmCircle.CurrentSwarmController.ParentGroup.HandleBorderCollision(borderNormal);
            }
        }
    }
}
