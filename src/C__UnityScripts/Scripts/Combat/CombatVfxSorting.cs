/*
 * Keeps a sprite or particle renderer's sorting order tied to its world height every frame, so
 * objects lower on screen draw in front of higher ones. Awake records the authored order, and
 * Update adds a height offset to it.
 */
using UnityEngine;

public class CombatVfxSorting : MonoBehaviour
{
    private SpriteRenderer sprite;
    private ParticleSystemRenderer particles;

    private int maxLayersPerPixel = 10;

    private int initialOrderInLayer;
    private int currentOrderInLayer;

    private void Awake()
    {
        sprite = GetComponent<SpriteRenderer>();
        if (sprite == null)
        {
            particles = GetComponent<ParticleSystemRenderer>();
        }

        initialOrderInLayer = sprite != null ? sprite.sortingOrder : particles.sortingOrder;
    }

    private void Update()
    {
        // Truncated height is subtracted from 180 and scaled by 10 per unit. With an initial order
        // of 5, y = 100 gives 5 + 80 * 10 = 805, and y = 170 gives 105, so the lower object wins.
        currentOrderInLayer = initialOrderInLayer + (180 - (int)transform.position.y) * maxLayersPerPixel;
        if (sprite != null)
        {
            sprite.sortingOrder = currentOrderInLayer;
        }
        else if (particles != null)
        {
            particles.sortingOrder = currentOrderInLayer;
        }
    }
}
