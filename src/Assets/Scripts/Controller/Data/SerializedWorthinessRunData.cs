/*
 * Tracks the worthiness earned during a run as a grid of categories and monsters.
 * WorthinessRunData holds one WorthinessCategoryData per WorthinessType except BossBonus and
 * CombatDuration, and each category holds at most one entry per monster ID and shift pair.
 * AddMonster creates that entry in every category, AddWorthinessGained adds to one category's
 * entry, and Clone copies the whole grid entry by entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class WorthinessCategoryData
{
	public WorthinessType Category;

	public List<WorthinessCategoryEntryData> Entries = new List<WorthinessCategoryEntryData>();

	public WorthinessCategoryData Clone()
	{
		var clone = new WorthinessCategoryData()
		{
			Category = Category,
			Entries = new List<WorthinessCategoryEntryData>(),
		};
		foreach (var entry in Entries)
		{
			clone.Entries.Add(new WorthinessCategoryEntryData()
			{
				MonsterId = entry.MonsterId,
				Shift = entry.Shift,
				CategoryValue = entry.CategoryValue,
				WorthinessGained = entry.WorthinessGained,
			});
		}
		return clone;
	}

	public WorthinessCategoryEntryData CreateEntry(int monsterId, EMonsterShift shift)
	{
		// An existing entry for the same monster and shift is returned, so repeated calls never
		// add duplicates.
		var existingEntry = Entries.Find((entry) => entry.MonsterId == monsterId && entry.Shift == shift);
		if (existingEntry != null)
		{
			return existingEntry;
		}

		var entry = new WorthinessCategoryEntryData();
		entry.MonsterId = monsterId;
		entry.Shift = shift;
		entry.CategoryValue = 0;
		entry.WorthinessGained = 0;
		Entries.Add(entry);
        return entry;
	}

	public void AddWorthinessGained(int monsterId, EMonsterShift shift, int categoryValue, int worthinessGained)
	{
		var entry = Entries.Find((entry) => entry.MonsterId == monsterId && entry.Shift == shift);
		if (entry == null)
		{
			entry = CreateEntry(monsterId, shift);
		}

		// Values accumulate: calls adding 3 and then 5 leave CategoryValue at 8.
		entry.CategoryValue += categoryValue;
		entry.WorthinessGained += worthinessGained;
	}
}

[Serializable]
public class WorthinessCategoryEntryData
{
	public int MonsterId;
	public EMonsterShift Shift;
	public int CategoryValue;
	public int WorthinessGained;
}

[Serializable]
public class WorthinessRunData
{
	[SerializeField] public List<WorthinessCategoryData> Categories = new List<WorthinessCategoryData>();

	/// <summary>
	/// Reads the first category's entry count, which equals the number of monster and shift pairs
	/// when each was added through AddMonster.
	/// </summary>
	public int MonsterCount => Categories[0].Entries.Count;

	public WorthinessRunData()
	{
		foreach (WorthinessType type in Enum.GetValues(typeof(WorthinessType)))
		{
			if (type == WorthinessType.BossBonus || type == WorthinessType.CombatDuration)
			{
				continue;
			}

			Categories.Add(new WorthinessCategoryData()
			{
				Category = type,
				Entries = new List<WorthinessCategoryEntryData>()
			});
		}
	}

	public WorthinessRunData Clone()
	{
		var clone = new WorthinessRunData();
		// The constructor already filled the categories, so they are cleared before the copies are
		// added to avoid duplicates.
		clone.Categories.Clear();
		foreach (var category in Categories)
		{
			clone.Categories.Add(category.Clone());
		}
		return clone;
	}

	public void AddMonster(int monsterId, EMonsterShift shift)
	{
		foreach (var category in Categories)
		{
			category.CreateEntry(monsterId, shift);
		}
	}

	public void AddWorthinessGained(WorthinessType type, int monsterId, EMonsterShift shift, int categoryValue, int worthinessGained)
	{
		// Types with no category, such as BossBonus and CombatDuration, are ignored.
		var category = Categories.Find((cat) => cat.Category == type);
		if (category != null)
		{
			category.AddWorthinessGained(monsterId, shift, categoryValue, worthinessGained);
		}
	}
}
