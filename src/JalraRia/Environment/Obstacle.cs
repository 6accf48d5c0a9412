using UnityEngine;

namespace JalraRia.Environment
{
    /// <summary>
    /// A round obstacle of the scene that swarms keep away from (SwarmController pushes them out of
    /// its radius and reports the contact to the group).
    /// </summary>
    public class Obstacle : MonoBehaviour
    {
        [SerializeField]
        private float radius = 1f;

        public float GetRadius()
        {
            return radius;
        }

        public Vector3 GetPosition()
        {
            return transform.position;
        }
    }
}
