/*
 * Arm monster that links back to its boss body and records its side.
 */
using UnityEngine;

public class ChernobogArm : Monster
{
    public Chernobog Chernobog { get; set; }
    public bool IsFrontArm { get; set; }
    public Monster ChosenCorruptedMonster { get; set; }
}
