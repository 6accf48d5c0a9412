using UnityEngine;

namespace JalraRia.FX
{
    /// <summary>
    /// Shows soldiers passing in a fight: the effect flies from the losing swarm to the winning
    /// one over its flight time, then removes itself.
    /// </summary>
    public class FightTransferFx : MonoBehaviour
    {
        [SerializeField] private float flightTime = 0.5f;

        private SwarmController from;
        private SwarmController to;
        private float elapsed;

        public void Init(SwarmController winningSwarm, SwarmController loosingSwarm)
        {
            to = winningSwarm;
            from = loosingSwarm;
            elapsed = 0f;
            transform.position = loosingSwarm.GetSwarmPosition();
        }

        void Update()
        {
            if (from == null || to == null)
            {
                Destroy(gameObject);
                return;
            }

            elapsed += Time.deltaTime;
            float t = flightTime > 0f ? Mathf.Clamp01(elapsed / flightTime) : 1f;
            transform.position = Vector3.Lerp(from.GetSwarmPosition(), to.GetSwarmPosition(), t);

            if (t >= 1f)
            {
                Destroy(gameObject);
            }
        }
    }
}
