/*
 * Each late update copies the living particles into a reused buffer, moves each toward the
 * target's current position by its elapsed lifetime fraction, and writes them back. Without a
 * Target it does nothing.
 */
using UnityEngine;

/// <summary>
/// Pulls the living particles of its ParticleSystem towards a target transform, so they reach it by the end of their lifetime.
/// </summary>
[RequireComponent(typeof(ParticleSystem))]
public class ParticleMoveToTransform : MonoBehaviour
{
    public Transform Target;

    private ParticleSystem system;
    private ParticleSystem.Particle[] particles;

    private void Awake()
    {
        system = GetComponent<ParticleSystem>();
    }

    public void SetTarget(Transform target)
    {
        Target = target;
    }

    private void LateUpdate()
    {
        if (Target == null)
        {
            return;
        }

        int maxParticles = system.main.maxParticles;
        // The buffer is reallocated only when missing or smaller than maxParticles, so
        // GetParticles can fill it.
        if (particles == null || particles.Length < maxParticles)
        {
            particles = new ParticleSystem.Particle[maxParticles];
        }

        int count = system.GetParticles(particles);
        Vector3 targetPosition = Target.position;
        for (int i = 0; i < count; i++)
        {
            // With startLifetime 2 and remainingLifetime 0.5, age is 0.75, so the particle covers
            // 75% of its remaining distance this frame.
            float age = 1f - particles[i].remainingLifetime / particles[i].startLifetime;
            particles[i].position = Vector3.Lerp(particles[i].position, targetPosition, Mathf.Clamp01(age));
        }
        system.SetParticles(particles, count);
    }
}
