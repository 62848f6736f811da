/*
 * While the player is in this trigger, each frame sets the player animator's local y from the
 * player's position across the collider's width. OffsetCurve shapes that value and MaxOffset
 * scales it.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class SuspensionBridgeSpriteOffset : MonoBehaviour
{
    [Header("Settings")]
    public float MaxOffset;
    public AnimationCurve OffsetCurve;

    bool playerIsInBounds;
    Collider2D bounds;

    void Awake()
    {
        bounds = GetComponent<Collider2D>();
    }

    void Update()
    {
        if (!playerIsInBounds) return;
        UpdateSpriteOffset();
    }

    void UpdateSpriteOffset()
    {
        Transform player = PlayerMovementController.Instance.PlayerAnimator.transform;

        float min = bounds.bounds.min.x;
        float max = bounds.bounds.max.x;
        float x = player.position.x;

        Vector3 position = player.localPosition;
        // Example: bounds x from 0 to 200, player x 100, curve value 1 at 0.5 and MaxOffset 8 give
        // local y 8; after exit the clamped edge value stays applied.
        position.y = Mathf.Lerp(0, MaxOffset, OffsetCurve.Evaluate(Mathf.Clamp01(Mathf.InverseLerp(min, max, x))));
        player.localPosition = position;
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (!collision.CompareTag("Player")) return;
        playerIsInBounds = true;
    }
    void OnTriggerExit2D(Collider2D collision)
    {
        if (!collision.CompareTag("Player")) return;
        UpdateSpriteOffset();
        playerIsInBounds = false;
    }
}
