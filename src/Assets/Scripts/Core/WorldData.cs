/*
 * A ScriptableObject listing referenceable prefabs. BuildReferenceablesCache walks that list once,
 * calls InitializeReferenceable on each component and maps ID to component, and GetReferenceable
 * builds the cache itself on the first lookup. Null entries and prefabs without a Referenceable
 * are skipped. When two prefabs share an ID, the earlier one is kept. Instance goes through
 * GameController, so that controller must exist before Instance is read.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds every referenceable prefab of the game and finds them by their ID.
/// </summary>
[CreateAssetMenu(fileName = "WorldData", menuName = "Aethermancer/World Data")]
public class WorldData : ScriptableObject
{
    public static WorldData Instance => GameController.Instance.WorldData;

    [Tooltip("Prefabs with a Referenceable component: monsters, actions, traits, perks, buffs, items, meta upgrades, boons.")]
    public List<GameObject> Referenceables = new List<GameObject>();

    private Dictionary<int, Referenceable> referenceablesCache;

    public void BuildReferenceablesCache()
    {
        referenceablesCache = new Dictionary<int, Referenceable>();

        foreach (GameObject prefab in Referenceables)
        {
            if (prefab == null)
                continue;

            Referenceable referenceable = prefab.GetComponent<Referenceable>();
            if (referenceable == null)
            {
                Debug.LogWarning($"World Data: {prefab.name} has no Referenceable component.");
                continue;
            }

            // If the same prefab is listed twice, the second entry is skipped silently; two
            // different prefabs with one ID log an error, and the earlier one stays.
            if (referenceablesCache.TryGetValue(referenceable.ID, out Referenceable other))
            {
                if (other != referenceable)
                    Debug.LogError($"World Data: {prefab.name} and {other.name} share the ID {referenceable.ID}.");
                continue;
            }

            // Only the entry that enters the cache is initialized, so a prefab listed twice is
            // initialized once.
            referenceable.InitializeReferenceable();
            referenceablesCache.Add(referenceable.ID, referenceable);
        }
    }

    /// <summary>
    /// Returns the referenceable prefab with this ID, null if the build doesn't contain it.
    /// </summary>
    public Referenceable GetReferenceable(int id, bool logErrorIfMissing = false)
    {
        // Lookups work before any explicit build; once built, the cache is not rebuilt if
        // Referenceables changes later.
        if (referenceablesCache == null)
        {
            BuildReferenceablesCache();
        }

        if (referenceablesCache.TryGetValue(id, out Referenceable referenceable))
            return referenceable;

        if (logErrorIfMissing)
        {
            Debug.LogError($"World Data: there is no referenceable with the ID {id}.");
        }
        return null;
    }
}
