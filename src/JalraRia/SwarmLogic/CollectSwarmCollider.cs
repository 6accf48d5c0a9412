/*
 * Holds a public SwarmController reference for code that finds this component.
 */
using UnityEngine;

namespace JalraRia.SwarmLogic
{
    public class CollectSwarmCollider : MonoBehaviour
    {
        public SwarmController CurrentSwarmController;
    }
}
