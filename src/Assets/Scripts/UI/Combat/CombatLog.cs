using UnityEngine;

/// <summary>
/// Log panel of the combat HUD. It is part of the combat UI prefab; the combat UI only activates it.
/// </summary>
public class CombatLog : MonoBehaviour
{
}
