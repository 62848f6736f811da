/*
 * Saved combat variable; the three ID fields default to -1, so an unset link can be told apart
 * from an ID of 0.
 */
using System;
using UnityEngine;

[Serializable]
public class SerializableCombatVariable
{
	[SerializeField] public int SkillId = -1;
	[SerializeField] public int SkillMonsterId = -1;
	[SerializeField] public int TargetMonsterId = -1;
	[SerializeField] public bool IsDisplayed;
	[SerializeField] public int Value;
	[SerializeField] public EVariableResetType ResetType;
	[SerializeField] public string Identifier;
}
