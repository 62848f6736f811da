/*
 * Holds all saved values as public serialized fields in three groups; the ISaveFile load methods
 * read them and their SaveData methods write into them. Every list and nested object is created
 * along with the record, so a new GameData has empty collections rather than nulls. Most
 * references to game content are stored as plain ints. CurrentArea, CurrentBubbleID, MapBubbleTier
 * and UnansweredLurkerQuestionID start at -1 instead of 0.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The save record. Core data (meta progression) survives runs; run data is reset when a run ends or a new one starts;
/// bubble data describes the map bubble the player is currently in.
/// </summary>
[Serializable]
public class GameData
{
	#region Core

	[SerializeField] public List<int> DialogueProgression = new List<int>();
	[SerializeField] public List<int> RepeatedDialoguesPlayed = new List<int>();

	[SerializeField] public int PrimaryMetaResource;
	[SerializeField] public int PrimaryMetaResourceGainedInRun;
	[SerializeField] public int SecondaryMetaResource;
	[SerializeField] public int SecondaryMetaResourceGainedInRun;

	[SerializeField] public int UnlockedDifficulty;
	[SerializeField] public int RunCount;

	[SerializeField] public List<SerializableMetaUpgrade> MetaUpgrades = new List<SerializableMetaUpgrade>();
	[SerializeField] public List<int> UnlockedNPCs = new List<int>();
	[SerializeField] public List<int> NPCsUnlockedInRun = new List<int>();
	[SerializeField] public List<SerializableMemento> Mementos = new List<SerializableMemento>();
	[SerializeField] public List<SerializableTutorialInfo> TutorialInfos = new List<SerializableTutorialInfo>();
	[SerializeField] public List<SerializableMonster> AllMonsters = new List<SerializableMonster>();
	[SerializeField] public List<SerializableStatistic> Statistics = new List<SerializableStatistic>();

	#endregion

	#region Run

	[SerializeField] public List<SerializableMemento> MementosUnlockedInRun = new List<SerializableMemento>();
	[SerializeField] public int Gold;
	[SerializeField] public int GoldSpent;
	[SerializeField] public int SkillRerolls;
	[SerializeField] public int ShrineRerolls;
	[SerializeField] public int BlankMemento;
	[SerializeField] public int MonsterSouls;
	[SerializeField] public List<int> GuaranteedMonstersForNextShrine = new List<int>();
	[SerializeField] public List<SerializableConsumable> PlayerConsumables = new List<SerializableConsumable>();

	[SerializeField] public List<int> ActiveMonsters = new List<int>();
	[SerializeField] public WorthinessRunData WorthinessRunData = new WorthinessRunData();
	/// <summary>
	/// Filled through AddBiome, AddZone and AddMonsterEvent; each event goes to the last zone of
	/// the last biome, and a zone is created if the biome has none yet.
	/// </summary>
	[SerializeField] public BiomeHistoryData BiomeHistory = new BiomeHistoryData();

	[SerializeField] public List<SerializableBoon> Boons = new List<SerializableBoon>();
	[SerializeField] public int TotalCombatsFoughtThisRun;
	[SerializeField] public int LootCounter;
	[SerializeField] public List<int> FullfilledPityCounter = new List<int>();
	[SerializeField] public int Difficulty;
	[SerializeField] public bool PassedLurkerQuestion;
	/// <summary>
	/// Defaults to -1 rather than 0, so a fresh save doesn't refer to ID 0.
	/// </summary>
	[SerializeField] public int UnansweredLurkerQuestionID = -1;
	[SerializeField] public List<SerializableCombatVariable> CombatVariables = new List<SerializableCombatVariable>();
	[SerializeField] public bool DidWin;

	#endregion

	#region Bubble

	/// <summary>
	/// The area (EArea) of the run in progress, -1 if no run is saved.
	/// </summary>
	[SerializeField] public int CurrentArea = -1;
	[SerializeField] public int Seed;
	/// <summary>
	/// Like CurrentArea, these start at -1 until a bubble has been saved.
	/// </summary>
	[SerializeField] public int CurrentBubbleID = -1;
	[SerializeField] public int MapBubbleTier = -1;
	[SerializeField] public List<SerializableMapBubbleOrderStage> MapBubbleOrderStages = new List<SerializableMapBubbleOrderStage>();
	/// <summary>
	/// Stored by SerializableDictionary as parallel key and value lists so Unity can write it; the
	/// dictionary is rebuilt from those lists after loading.
	/// </summary>
	[SerializeField] public SerializableDictionary<int, int> SmallEventCounter = new SerializableDictionary<int, int>();
	[SerializeField] public SerializableInteractablesList Interactables = new SerializableInteractablesList();
	[SerializeField] public bool IsInRestSite;
	[SerializeField] public List<Vector3Int> MiniMap = new List<Vector3Int>();
	[SerializeField] public Vector3 PlayerPosition;

	#endregion
}
