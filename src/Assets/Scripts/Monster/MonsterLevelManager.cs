/*
 * Tracks a monster's level and its experience within that level, where level L needs L+1 points to
 * advance. AddExp fills the current threshold, levels up, and recurses with any excess. For
 * example, at level 1 with 1 of 2 points, adding 5 gives a carry of 4; the monster reaches level
 * 2, the carry of 4 fills that level's 3 points and leaves 1, and the monster ends at level 3 with
 * 1 point. Every path returns true.
 */
using UnityEngine;


public class MonsterLevelManager : MonoBehaviour
{

	public int Level { get; private set; }
	public int CurrentExp { get; set; }

	public int ExpTotal
	{
		get
		{
			// GetXpTotalTillLevel sums the needs of all earlier levels. For level 3 that is 2+3=5,
			// plus CurrentExp.
			return GetXpTotalTillLevel(Level) + CurrentExp;
		}
	}

	public int ExpNeededTotal { get; set; }
	public int ExpNeededLeft
	{
		get
		{
			return ExpNeededTotal - CurrentExp;
		}
	}
	public bool AddExp(int expAmount)
	{
		int carryOverExp = 0;
		if(CurrentExp + expAmount > ExpNeededTotal)
		{
			carryOverExp = expAmount - (ExpNeededTotal - CurrentExp);
			expAmount = ExpNeededLeft;
		}
		CurrentExp += expAmount;

		if(CurrentExp == ExpNeededTotal)
		{
			//Level up.
			LevelUp();
		}

		if (carryOverExp > 0)
		{
			AddExp(carryOverExp);
			return true;
		}

		return true;
	}

	/// <summary>
	/// Only the level and its threshold change here; CurrentExp is kept as it is.
	/// </summary>
	public void SetLevel(int level)
	{
		Level = level;
		ExpNeededTotal = CalculateNeededExperience(Level);
	}

	public void Cleanup()
	{
		Level = 1;
		CurrentExp = 0;
		ExpNeededTotal = CalculateNeededExperience(Level);
	}

	private void LevelUp()
	{
		Level++;
		CurrentExp = 0;
		ExpNeededTotal = CalculateNeededExperience(Level);
	}

	public static int CalculateNeededExperience(int level)
	{
		return level + 1;
	}

	public static int GetXpTotalTillLevel(int level)
	{
		int totalExp = 0;
		for(int i = 2; i <= level;i++)
		{
			totalExp += CalculateNeededExperience(i-1);
		}
		return totalExp;
	}
	
	public static int GetLevelFromXp(int xpGained, int startingXP = 0)
	{
		// We dont account for startingXP for now.
		int level = 1;
		while(xpGained >= CalculateNeededExperience(level))
		{
			xpGained -= CalculateNeededExperience(level);
			++level;
		}
		return level;
	}
}
