using UnityEngine;

/// <summary>
/// Base of every prefab that can be referenced by a unique ID (monsters, skills, buffs, items, meta upgrades...).
/// Save files store these IDs and resolve them again through the WorldData.
/// </summary>
public class Referenceable : MonoBehaviour
{
    public int ID;

    /// <summary>
    /// Called once for every referenceable prefab when the WorldData builds its cache (prefabs get no Awake).
    /// Subclasses set up the data they gather from their components here.
    /// </summary>
    public virtual void InitializeReferenceable()
    {
    }
}
