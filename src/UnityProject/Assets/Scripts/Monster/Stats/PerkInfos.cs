using System;
using UnityEngine;

/// <summary>
/// A perk as listed in the inspector (monster perks, affix pools, event rewards): the perk prefab and its strength.
/// </summary>
[Serializable]
public class PerkInfos
{
    public GameObject Perk;
    public float Multiplier = 1f;

    /// <summary>
    /// Set when the player removed this default perk; it is then not added again.
    /// </summary>
    [HideInInspector]
    public bool IsDisabled;

    /// <summary>
    /// The instance created from this entry on the monster, while it has it.
    /// </summary>
    [NonSerialized]
    public PerkInstance LinkedPerkInstance;
}
