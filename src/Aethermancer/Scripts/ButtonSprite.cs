using System;
using UnityEngine;

/// <summary>
/// One controller button and its icon, as listed in the Prefabs inspector.
/// </summary>
[Serializable]
public class ButtonSprite
{
    public EButtonType Type;
    public Sprite Icon;
}
