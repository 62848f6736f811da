/*
 * Converts a Monster to and from plain save data. The constructor copies level, worthiness, stats
 * and shift, then ID lists for skills, perks and buffs, the equipped item and the level-up
 * influences. Deserialize writes these back onto an existing Monster through
 * WorldData.Instance.GetReferenceable lookups, rebuilding skills and perks before levels, stats
 * and equipment. Both directions depend on PerkInfos keeping the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

[Serializable]
public class SerializableMonster
{
	[SerializeField] public string Nickname;
	[SerializeField] public bool HasNicknameSet;
	[SerializeField] public int ID;
	[SerializeField] public int Level;
	[SerializeField] public int XP;
	[SerializeField] public int WorthinessLevel;
	[SerializeField] public int CurrentWorthiness;
    [SerializeField] public SerializableEquipment Equipment;
	[SerializeField] public int Corruption;
    [SerializeField] public int MaxHealthIncrease;
	[SerializeField] public bool HadNicknameSet;
    [SerializeField] public int Shift;

	[SerializeField] public List<SerializableTrait> Traits = new List<SerializableTrait>();
	[SerializeField] public List<SerializableAction> Actions = new List<SerializableAction>();
	[SerializeField] public List<SerializablePerk> Perks = new List<SerializablePerk>();
	[SerializeField] public List<SerializablePerkInfos> PerkInfos = new List<SerializablePerkInfos>();
    [SerializeField] public List<int> PossibleAfflictionBuffs = new List<int>();
	[SerializeField] public List<SerializableLevelUpInfluence> LevelUpInfluence = new List<SerializableLevelUpInfluence>();

	public SerializableMonster(Monster monster)
	{
		// A null monster leaves every field at its default: empty lists, Level 0 and no Equipment.
		if (monster == null)
		{
			return;
		}

		Nickname = monster.Nickname;
		HasNicknameSet = monster.HasNicknameSet;
		ID = monster.ID;
		// Without a LevelManager, the monster is saved as level 1 with no experience.
		if (monster.LevelManager != null)
		{
			Level = monster.Level;
			XP = monster.LevelManager.CurrentExp;
		}
		else
		{
			Level = 1;
			XP = 0;
		}

		CurrentWorthiness = monster.Worthiness.CurrentWorthiness;
		WorthinessLevel = monster.Worthiness.WorthinessLevel;
		Corruption = monster.Stats.CurrentCorruption;

        MaxHealthIncrease = monster.Stats.MaxHealthIncrease;

        Perks = new List<SerializablePerk>();
        LevelUpInfluence = new List<SerializableLevelUpInfluence>();


        Shift = (int)monster.Shift;

		foreach (var t in monster.SkillManager.Traits)
		{
			var trait = new SerializableTrait() { ID = t.Trait.ID };
			this.Traits.Add(trait);
		}

		foreach (var a in monster.SkillManager.Actions)
		{
			var action = new SerializableAction() { ID = a.Action.ID, IsTemporary = a.IsTemporary, IsBreachTheVoid = a.IsBreachTheVoid };
			this.Actions.Add(action);
		}

		foreach (var p in monster.Stats.Perks)
		{
			// Default perks are left out; Deserialize adds back only the saved ones and then calls
			// UpdateDefaultPerks.
			if( !p.IsMonstersDefaultPerk )
			{
				this.Perks.Add(new SerializablePerk(p.Perk.ID, p.Multiplier));
			}
		}

		// Perk infos are stored by position with no ID, so Deserialize can only match them by
		// index.
		foreach (var i in monster.Stats.GetPerkInfos(EMonsterShift.Auto))
		{
			var perkInfos = new SerializablePerkInfos(i.IsDisabled, i.Multiplier);
			this.PerkInfos.Add(perkInfos);
		}

        foreach (var possibleAfflictionBuff in monster.BuffManager.PossibleAfflictionBuffs)
        {
            this.PossibleAfflictionBuffs.Add(possibleAfflictionBuff.ID);
        }

		// With nothing equipped, Equipment stays null, and Deserialize checks for that before
		// re-equipping.
		if (monster.Equipment.GetEquipment() != null)
		{
			var serializableEquippedEquipment = new SerializableEquipment()
			{
				ID = monster.Equipment.GetEquipment().Equipment.ID,
				Multiplier = monster.Equipment.GetEquipment().Multiplier
			};

			foreach (var perk in monster.Equipment.GetEquipment().Affixes)
			{
				serializableEquippedEquipment.Affixes.Add(new SerializablePerk(perk.Perk.ID, perk.Multiplier));
			}
			Equipment = serializableEquippedEquipment;
		}

		foreach (var influence in monster.SkillManager.SkillPicker.GetLevelUpInfluence())
		{
			var serializableInfluence = new SerializableLevelUpInfluence()
			{
				FavouredTypeID = (int)influence.FavouredType.GetComponent<MonsterType>().Type,
				FavouredTypeMultiplier = influence.FavouredTypeMultiplier,
				GuaranteedMaverickSkills = influence.GuaranteedMaverickSkillCount,
			};
			this.LevelUpInfluence.Add(serializableInfluence);
		}
	}

	public virtual Monster Deserialize(Monster monster)
	{
        // Shift is restored first because the level-up influence lookup at the end filters types
        // by monster.Shift.
        monster.Shift = (EMonsterShift)this.Shift;
        monster.Stats.MaxHealthIncrease = this.MaxHealthIncrease;
        
        monster.SkillManager.Traits.Clear();
        foreach (var serializableTrait in this.Traits)
		{
			// A trait ID that resolves to no trait is logged and skipped, so loading continues
			// with the rest.
			var trait = new PassiveInstance(WorldData.Instance.GetReferenceable(serializableTrait.ID), monster);
            if (trait.Trait != null)
            {
                monster.SkillManager.LearnSkill(trait);
            }
            else
            {
                Debug.LogWarning("Trying to load a trait, that is not part of this build: " + serializableTrait.ID);
            }
		}

        monster.SkillManager.Actions.Clear();
        foreach (var serializableAction in this.Actions)
		{
            var action = new SkillInstance(WorldData.Instance.GetReferenceable(serializableAction.ID), monster);
            // The flags are copied before LearnSkill, so the learned instance already carries
            // them.
            action.IsTemporary = serializableAction.IsTemporary;
            action.IsBreachTheVoid = serializableAction.IsBreachTheVoid;
            if (action.Action != null)
            {
                monster.SkillManager.LearnSkill(action);
            }
            else
            {
                Debug.LogWarning("Trying to load an action, that is not part of this build: " + serializableAction.ID);
            }
		}

		monster.Stats.Perks.Clear();
		foreach (var serializablePerk in Perks)
		{
			monster.Stats.AddPerk((Perk)WorldData.Instance.GetReferenceable(serializablePerk.ID, true), serializablePerk.Multiplier);
		}

		// Every perk info is unlinked from any perk instance before the saved values are written
		// back.
		foreach (var i in monster.Stats.GetPerkInfos(EMonsterShift.Auto))
		{
			i.LinkedPerkInstance = null;
		}

		// Index i of the saved list overwrites index i of the current infos. With 3 saved entries,
		// slots 0 to 2 get their Multiplier and IsDisabled, and any later slots keep their values.
		// The current list needs at least as many entries as were saved.
		for (var i = 0; i < this.PerkInfos.Count; i++)
		{
			var perkInfos = this.PerkInfos[i];
			monster.Stats.GetPerkInfos(EMonsterShift.Auto)[i].Multiplier = perkInfos.Multiplier;
			monster.Stats.GetPerkInfos(EMonsterShift.Auto)[i].IsDisabled = perkInfos.IsDisabled;
		}

        // Buffs are appended to the existing list, which is not cleared first.
        foreach (var possibleAfflictionBuff in PossibleAfflictionBuffs)
        {
            var buff = WorldData.Instance.GetReferenceable(possibleAfflictionBuff, true);
            
            monster.BuffManager.PossibleAfflictionBuffs.Add(buff.GetComponent<Buff>());
        }
        
        monster.Stats.UpdateDefaultPerks();

        // XP is assigned after SetLevel, so the saved experience is the final value.
        monster.LevelManager.SetLevel(this.Level);
        monster.LevelManager.CurrentExp = this.XP;

		// Corruption and MaxHealthIncrease are set before Calculate(true), so the recalculated
		// stats include them.
		monster.Stats.CurrentCorruption = this.Corruption;
		monster.Stats.Calculate(true);

		var serializableEquippedEquipment = this.Equipment;
		// A null record or a negative ID means no equipment. Otherwise the item is rebuilt with
		// its multiplier and each saved affix before Equip.
		if (serializableEquippedEquipment != null && serializableEquippedEquipment.ID >= 0)
		{
			var equippedEquipment = new EquipmentInstance((Equipment)WorldData.Instance.GetReferenceable(serializableEquippedEquipment.ID, true), monster, serializableEquippedEquipment.Multiplier);
			foreach (var perk in serializableEquippedEquipment.Affixes)
			{
				equippedEquipment.Affixes.Add(new PerkInstance((Perk)WorldData.Instance.GetReferenceable(perk.ID, true), monster, perk.Multiplier));
			}

			monster.Equipment.Equip(equippedEquipment, false);
		}

		foreach (var serializableInfluence in LevelUpInfluence)
		{
			// Finds the monster types for the current shift whose enum value matches the saved
			// int. With no match the influence is logged as an error and skipped; otherwise the
			// first match is used.
			var type = monster.SkillManager.GetMonsterTypes(monster.Shift).Where((GameObject x) => (int)x.GetComponent<MonsterType>().Type == serializableInfluence.FavouredTypeID).ToList();
			if (type.Count == 0)
			{
				Debug.LogError("Issue loading level up influence");
				continue;
			}

			monster.SkillManager.SkillPicker.AddLevelUpInfluence(type.First(), serializableInfluence.FavouredTypeMultiplier, serializableInfluence.GuaranteedMaverickSkills);
		}

		// Returns the same Monster instance it was given, now filled in.
		return monster;
	}
}
