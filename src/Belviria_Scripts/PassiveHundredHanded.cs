/*
 * PassiveGrantAction subtype that only adds a HitPerAgeStacks setting, default 3.
 */
using UnityEngine;

public class PassiveHundredHanded : PassiveGrantAction
{
	public int HitPerAgeStacks = 3;
}
