using System;
using UnityEngine;

/// <summary>
/// Options chosen by the player: language (ELanguage) and combat speed (0 = normal ... 4 = double speed).
/// </summary>
[Serializable]
public class OptionsSaveGameData
{
    [SerializeField] public int Language;
    [SerializeField] public int CombatSpeed;
}
