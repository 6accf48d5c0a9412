/*
 * Base for pickups decided on the master client. When a Swarm-tagged collider enters and the
 * subclass accepts its swarm, the pickup is applied locally in offline mode, or sent as an RPC
 * carrying the swarm's view id. Each receiver looks the view up and checks CanBePickedUpBy again
 * before calling the subclass OnPickup.
 */
using UnityEngine;

public abstract class PickupBase : Photon.MonoBehaviour {

    public abstract bool CanBePickedUpBy(SwarmController swarmController);

    public abstract void OnPickup(SwarmController swarmController);

    void OnTriggerEnter(Collider collider)
    {
        if (!PhotonNetwork.isMasterClient)
        {
            return;
        }

        if (collider.tag == "Swarm")
        {
            SwarmCollider swarmCollider = collider.gameObject.GetComponent<SwarmCollider>();
            if (swarmCollider == null)
            {
                return;
            }
            if (CanBePickedUpBy(swarmCollider.CurrentSwarmController))
            {
                PickupObject(swarmCollider.CurrentSwarmController);
            }
        }
    }

    void PickupObject(SwarmController swarmController)
    {
        if (PhotonNetwork.offlineMode)
        {
            this.OnPickup(swarmController);
        }
        else
        {
            // Sent to all clients through the server and buffered, so late joiners replay the
            // pickup too and the sender runs the same path as everyone else.
            photonView.RPC("OnPickup", PhotonTargets.AllBufferedViaServer, swarmController.photonView.viewID);
            Debug.Log("Send by : " + this.photonView + " parameter " + swarmController.photonView.viewID);
        }
    }

    [PunRPC]
    protected void OnPickup(int viewId)
    {
        PhotonView view = PhotonView.Find(viewId);
        if (view != null)
        {
            SwarmController swarmController = view.GetComponent<SwarmController>();
            if (CanBePickedUpBy(swarmController))
            {
                this.OnPickup(swarmController);
            }
        }
    }
}
