using UnityEngine;

/// <summary>
/// Base for components that change the ParticleSystem on their GameObject.
/// </summary>
[RequireComponent(typeof(ParticleSystem))]
public abstract class ParticleSystemModifier : MonoBehaviour
{
}
