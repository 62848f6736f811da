/*
 * Tracks the player's tilemap area in static fields shared by every trigger. When the player
 * leaves a trigger collider, the area is recalculated from the player's position. The old subbiome
 * gets its exit call and the new one its enter call. Only the current area and its neighbours keep
 * their particle objects active.
 */
using UnityEngine;

public class AreaEffectTrigger : MonoBehaviour
{
    static TilemapArea currentArea, previousArea;

    public TilemapArea CurrentArea => currentArea;
    public TilemapArea PreviousArea => previousArea;

    public void Start()
    {
        // Only the first trigger to start computes the area, because later triggers find the
        // static field already set.
        if (currentArea == null)
        {
            CalculateArea();
        }
    }

    public static void CalculateArea()
    {
        Vector3 newPos = PlayerMovementController.Instance.transform.position;
        if (PlayerMovementController.Instance.IsOnHeight)
        {
            // Adjust position to be on map
            newPos += 64f * Vector3.down;
        }
        TilemapArea area = LevelGenerator.Instance.Map.GetArea(LevelGenerator.Instance.Map.WorldPositionToDataPosition(newPos));
        previousArea = currentArea;
        currentArea = area;


        // Exit and enter both run even when the area has not changed. Only the particle update
        // skips that case.
        if (previousArea != null)
        {
            previousArea.Subbiome.OnExitSubbiome();
        }

        area.Subbiome.OnEnterSubbiome();

        UpdateAreaParticles();
    }

    public static void ActivateAllAreaParticles()
    {
        for (int i = 0; i < LevelGenerator.Instance.Map.AllAreas.Count; ++i)
        {
            TilemapArea area = LevelGenerator.Instance.Map.AllAreas[i];
            if (area.AreaParticle != null)
            {
                area.AreaParticle.SetActive(true);
            }
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            CalculateArea();
        }
    }

    static void UpdateAreaParticles()
    {
        // Skips the update when the area is unchanged. On the first call previousArea is null, so
        // the particles are always set.
        if (previousArea != null && currentArea == previousArea)
            return;

        // Enable current and neighbors, disable others
        for (int i = 0; i < LevelGenerator.Instance.Map.AllAreas.Count; ++i)
        {
            TilemapArea area = LevelGenerator.Instance.Map.AllAreas[i];
            if (area == currentArea || (currentArea.neighbors.Contains(area)))
            {
                if (area.AreaParticle != null)
                {
                    area.AreaParticle.SetActive(true);
                    // The continue stops the disable step below from turning off an area that was
                    // just enabled.
                    continue;
                }
            }

            if (area.AreaParticle != null)
            {
                area.AreaParticle.SetActive(false);
            }
        }
    }
}
