using UnityEngine;

/// <summary>
/// Item menu of the combat HUD. It is part of the combat UI prefab; the combat UI only activates it.
/// </summary>
public class CombatItemMenu : MonoBehaviour
{
}
