/*
 * While the player is inside this object's trigger, sets the player's z on each physics step from
 * how far they are along the collider's horizontal or vertical extent. Entering only raises a
 * flag; exiting applies one last update before clearing it.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class PlayerPositionInterpolator : MonoBehaviour
{
    public enum InterpolationDirection { Horizontal, Vertical }
    
    [Header("Settings")]
    public float MinZ;
    public float MaxZ;
    public AnimationCurve InterpolationCurve;
    public InterpolationDirection Direction;
    
    bool playerIsInBounds;
    Collider2D bounds;
    
    void Awake()
    {
        bounds = GetComponent<Collider2D>();
    }
    void FixedUpdate()
    {
        if (!playerIsInBounds) return;
        UpdatePlayerPosition();
    }

    void UpdatePlayerPosition()
    {
        Transform player = PlayerMovementController.Instance.transform;

        float min = 0;
        float max = 0;
        float x = 0;
        switch(Direction)
        {
            case InterpolationDirection.Horizontal:
                min = bounds.bounds.min.x;
                max = bounds.bounds.max.x;
                x = player.position.x;
                break;
            case InterpolationDirection.Vertical:
                min = bounds.bounds.min.y;
                max = bounds.bounds.max.y;
                x = player.position.y;
                break;
        }
        
        Vector3 position = player.position;
        // Example: bounds x from 0 to 100, player x 25, a linear curve, MinZ 0 and MaxZ 3 give t
        // 0.25 and z 0.75; clamping holds z at an end value outside the bounds.
        position.z = Mathf.Lerp(MinZ, MaxZ, InterpolationCurve.Evaluate(Mathf.Clamp01(Mathf.InverseLerp(min, max, x))));
        player.position = position;
    }
    
    void OnTriggerEnter2D(Collider2D collision)
    {
        if (!collision.CompareTag("Player")) return;
        playerIsInBounds = true;
    }
    void OnTriggerExit2D(Collider2D collision)
    {
        if (!collision.CompareTag("Player")) return;
        UpdatePlayerPosition();
        playerIsInBounds = false;
    }
}
