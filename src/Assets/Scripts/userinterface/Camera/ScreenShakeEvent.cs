/*
 * Produces one running shake. Each Update advances a timer and two Perlin noise samples, and Value
 * becomes a direction in XY of length Amplitude, weighted by the lifetime curve. The owner must
 * call Update every frame and drop the event once IsAlive returns false.
 */
using UnityEngine;

[System.Serializable]
public class ShakeEvent
{
    public Vector3 Value { get; private set; }

    private const float MAX_OFFSET = 32;

    private float duration;
    private float timer;
    private Vector3 noiseOffset;

    private ShakeEventData data;

    public ShakeEvent(ShakeEventData data)
    {
        this.data = data;
        duration = data.Duration;
        timer = 0.0f;
        // Random start points between 0 and 32 make separate events read different stretches of
        // noise.
        noiseOffset = new Vector3(Random.Range(0.0f, MAX_OFFSET), Random.Range(0.0f, MAX_OFFSET), 0.0f);
    }

    public void Update()
    {
        timer += Time.deltaTime;
        float blend = data.BlendOverLifetime.Evaluate(timer / duration);
        float delta = Time.deltaTime * data.Frequency;
        noiseOffset.x += delta;
        noiseOffset.y += delta;
        Vector3 shakeValue;
        shakeValue.x = Mathf.Lerp(-1.0f, 1.0f, Mathf.PerlinNoise(noiseOffset.x, 0));
        shakeValue.y = Mathf.Lerp(-1.0f, 1.0f, Mathf.PerlinNoise(noiseOffset.y, 1));
        shakeValue.z = 0.0f;
        // Normalizing removes the noise magnitude, so only the direction varies.
        Value = shakeValue.normalized * data.Amplitude * blend;
    }

    public bool IsAlive()
    {
        return timer < data.Duration;
    }
}
