/*
 * Wraps one combat side's monsters as an ITargetable. The side's owner is read from the first
 * monster, and its label comes from comparing this list with CombatController's TargetEnemies.
 */
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class MonsterList : ITargetable
{
	#region Properties
	public List<Monster> Monsters { get; set; }
	public List<Monster> PreviewMonsters { get; set; }
	/// <summary>
	/// Reading this on an empty Monsters list throws, because index 0 does not exist.
	/// </summary>
	public bool BelongsToPlayer { get => Monsters[0].BelongsToPlayer; }
	#endregion

	public override string ToString()
	{
		if (CombatController.Instance.TargetEnemies != this)
		{
			return "Allies";
		}
		else return "Enemies";
	}

	/// <summary>
	/// The copy shares the same Monster objects in a new list; its PreviewMonsters is left null.
	/// </summary>
	public MonsterList CreateCopy()
	{
		MonsterList copy = new MonsterList
		{
			Monsters = new List<Monster>()
		};
		copy.Monsters.AddRange(Monsters);
		return copy;
    }

	/// <summary>
	/// True when the monster does not occur before position index. An index past Count throws.
	/// </summary>
	public bool IsFirstAppearanceOfMonsterBeforeIndex(Monster monster, int index)
	{
		for(int i = 0; i < index;++i)
		{
            if (Monsters[i] == monster)
			{
                return false;
			}
		}
		return true;
	}
}
