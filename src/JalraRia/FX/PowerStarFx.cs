/*
 * Plays every assigned particle system and, for a positive duration, schedules StopEmission by
 * name through Invoke; each start first cancels any pending stop.
 */
using UnityEngine;

namespace JalraRia.FX
{
    /// <summary>
    /// The sparkles of a power star: its particle systems emit for the power star's time, then stop.
    /// </summary>
    public class PowerStarFx : MonoBehaviour
    {
        [SerializeField] private ParticleSystem[] particleSystems;

        public void StartEmission(float duration)
        {
            // Without this cancel, an earlier call's shorter timer would stop the new emission
            // early.
            CancelInvoke("StopEmission");
            SetEmission(true);
            // A duration of zero or less keeps emitting until a later start's timer runs out.
            if (duration > 0f)
            {
                Invoke("StopEmission", duration);
            }
        }

        private void StopEmission()
        {
            SetEmission(false);
        }

        private void SetEmission(bool emit)
        {
            if (particleSystems == null)
            {
                return;
            }

            foreach (ParticleSystem particles in particleSystems)
            {
                if (particles == null)
                {
                    continue;
                }

                if (emit)
                {
                    particles.Play();
                }
                else
                {
                    particles.Stop();
                }
            }
        }
    }
}
