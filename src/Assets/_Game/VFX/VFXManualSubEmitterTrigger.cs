/*
 * Fires one sub-emitter of the attached particle system at a fixed interval while TurnedOn, also
 * in edit mode, and corrects an out-of-range index on Awake.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(ParticleSystem))]
public class VFXManualSubEmitterTrigger : MonoBehaviour
{
    public bool TurnedOn;
    public int SubEmitterIndex;
    public float Interval;
    private float timer;
    private ParticleSystem particles;

    private void Awake()
    {
        particles = GetComponent<ParticleSystem>();

        if (particles == null) {
            Destroy(this);
        }

        if (particles.subEmitters.subEmittersCount <= SubEmitterIndex)
        {
            Debug.LogWarning($"Manual Sub-emitter Trigger - Sub-emitter number \"{SubEmitterIndex}\" is invalid. Auto adjusting the emitter index.");
            // With zero sub-emitters this sets -1, which the next check raises to 0.
            SubEmitterIndex = particles.subEmitters.subEmittersCount - 1;
        }
        if (SubEmitterIndex < 0)
        {
            Debug.LogWarning($"Manual Sub-emitter Trigger - Sub-emitter number \"{SubEmitterIndex}\" is invalid. Auto adjusting the emitter index.");
            SubEmitterIndex = 0;
        }
    }

    private void Update()
    {
        if (!TurnedOn) {
            return;
        }

        // The floor keeps the while loop below from spinning without end on a zero or negative
        // interval.
        if (Interval <= 0.001f)
        {
            Debug.LogWarning($"Manual Sub-emitter Trigger - Trigger interval {Interval} is too short. Auto adjusting the interval to 0.001 seconds");
            Interval = 0.001f;
        }

        timer += Time.deltaTime;

        // Fires once per elapsed interval and keeps the remainder: Interval 0.05 and a 0.12 s
        // frame trigger twice and leave 0.02.
        while (timer >= Interval)
        {
            particles.TriggerSubEmitter(SubEmitterIndex);
            timer -= Interval;
        }
    }
}
