using System;
using UnityEngine;

/// <summary>
/// A monster of a combat recording setup: the saved monster plus the combat state it starts the recorded combat with
/// (position, health, poise and its place in the turn order).
/// </summary>
[Serializable]
public class CombatRecordingMonsterData : SerializableMonster
{
	[SerializeField] public int CombatPositionIndex = -1;
	[SerializeField] public int MaxHealth;
	[SerializeField] public int CurrentHealth;
	[SerializeField] public int MaxPoise;
	[SerializeField] public int CurrentPoise;
	[SerializeField] public int TurnOrderIndex = -1;
	[SerializeField] public bool CanStillAct = true;

	public CombatRecordingMonsterData(Monster monster) : base(monster)
	{
		if (monster == null)
		{
			return;
		}

		MaxHealth = monster.Stats.GetBaseMaxHealth();
		CurrentHealth = MaxHealth;

		if (monster.SkillManager.StaggerDefines != null && monster.SkillManager.StaggerDefines.Count > 0)
		{
			MaxPoise = (int)monster.SkillManager.StaggerDefines[0].Hits;
		}
		CurrentPoise = MaxPoise;
	}
}
