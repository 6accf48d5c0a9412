/*
 * Resizes a shockwave particle burst to a swarm and restarts it. Duration and lifetime come from
 * the collider scale, and the particle count comes from the swarm radius.
 */
using UnityEngine;

namespace JalraRia.SwarmLogic
{
    public class ActiveSkillSplitShockWaveFx : MonoBehaviour
    {
        [SerializeField]
        private ParticleSystem particleSystem;

        public void Init(float swarmRadius, float colliderScale)
        {
            // Unity's module structs write through to the particle system, so assigning their
            // fields changes the system directly.
            var particleMain = particleSystem.main;
            var particleShapeModule = particleSystem.shape;
            var particleEmission = particleSystem.emission;

            var duration = Helpers.FXLinear(colliderScale, 3f, 8f, 0.2f, 0.47f);
            // Burst counts are shorts, so the computed value is truncated by the cast.
            var burstAmount = (short) Helpers.FXLinear(swarmRadius, 3f, 30f, 20f, 80f);

            // Unity does not allow setting the main duration while the system plays, so it is
            // stopped first and played again after the changes.
            particleSystem.Stop();

            particleMain.duration = duration;
            particleMain.startLifetime = duration;
            particleShapeModule.radius = swarmRadius;
            particleEmission.SetBursts(new[]
                                       {
                                           new ParticleSystem.Burst(0f, burstAmount, burstAmount)
                                       });

            particleSystem.Play();
        }
    }
}
