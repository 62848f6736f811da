/*
 * Each frame, turns the object's movement since the previous frame into a speed in tiles per
 * second and publishes it as Strength, a 0 to 1 fraction of MaxSpeed, plus a unit Direction.
 */
using UnityEngine;

public class WindSource : MonoBehaviour
{
    [Header("Settings")]
    public float MaxSpeed = 1f;

    // 0 when standing still, 1 when moving with MaxSpeed (in tiles per second)
    public float Strength { get; private set; }
    public Vector2 Direction { get; private set; }

    private Vector3 lastPosition;

    private void OnEnable()
    {
        lastPosition = transform.position;
        Strength = 0f;
    }

    private void Update()
    {
        Vector2 movement = transform.position - lastPosition;
        lastPosition = transform.position;

        // On a zero-time frame the position is still recorded, but Strength and Direction keep
        // their previous values.
        if (Time.deltaTime <= 0f)
        {
            return;
        }

        float tileSize = GameController.Instance != null ? GameController.Instance.TileSize : 1f;
        float speed = movement.magnitude / Time.deltaTime / tileSize;

        Strength = MaxSpeed > 0f ? Mathf.Clamp01(speed / MaxSpeed) : 0f;
        Direction = movement.sqrMagnitude > 0f ? movement.normalized : Vector2.zero;
    }

    public void SetMaxSpeed(float maxSpeed)
    {
        MaxSpeed = maxSpeed;
    }
}
