/*
 * Particle system modifier that holds a serialized reference to its parent VFX.
 */
using UnityEngine;

public class VFXParticles : ParticleSystemModifier
{
    [SerializeField] internal VFX parentVfx;
}
