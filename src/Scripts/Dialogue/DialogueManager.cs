/*
 * Keeps the player's dialogue history as two lists of dialogue ids and persists them through the
 * save system. Start subscribes to SaveFileManager, which is expected to call LoadDataCore and
 * SaveData, and OnDestroy unsubscribes. MarkDialoguePlayed appends ids, the HasDialogueBeenPlayed
 * queries read them, and the reset methods remove the ids of one character's pool or of the Lurker
 * character. When SaveFileManager reports no game data, the queries answer false and marking does
 * nothing.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DialogueManager : MonoBehaviour, ISaveFile
{
	public static DialogueManager Instance { get; private set; }
	private bool wasSetup = false;
	/// <summary>
	/// Holds the id of each dialogue marked played, one entry per call, so an id can appear more
	/// than once. The list below holds only repeatable ids and is cleared per character by
	/// ResetRepeatableDialoguePoolFor.
	/// </summary>
	List<int> DialogueProgress = new List<int>();
	List<int> DialogueRepeatedDialoguesPlayed = new List<int>();

	private void Awake()
	{
		Instance = this;
	}

	private void Start()
	{
		SubscribeToSaveFileManager();
	}

	private void OnDestroy()
	{
		UnSubscribeFromSaveFileManager();	
	}

	/// <summary>
	/// Copies the saved lists so later changes here don't alter gameData's lists. Any exception is
	/// logged and reported as false.
	/// </summary>
	public bool LoadDataCore(GameData gameData)
	{
		try
		{
			if(gameData.DialogueProgression == null)
			{
				DialogueProgress = new List<int>();
			} else
			{
				DialogueProgress = new List<int>(gameData.DialogueProgression);
			}

			// A null saved repeat list leaves the current list in place rather than clearing it.
			if(gameData.RepeatedDialoguesPlayed != null)
			{
				DialogueRepeatedDialoguesPlayed = new List<int>(gameData.RepeatedDialoguesPlayed); 
			}
		} catch (System.Exception e)
		{
			Debug.LogError(e);
			Debug.LogError("There was a problem loading Core Data in the Dialogue Manager!");
			return false;
		}

		return true;
	}

	public bool LoadDataRun(GameData gameData)
	{
		return true;
	}

	public bool LoadDataBubble(GameData gameData)
	{
		return true;
	}

	public void SaveData(GameData gameData)
	{
		// Writes fresh copies, so later MarkDialoguePlayed or reset calls don't change the saved
		// data.
		gameData.DialogueProgression = new List<int>(DialogueProgress);
		gameData.RepeatedDialoguesPlayed = new List<int>(DialogueRepeatedDialoguesPlayed);
	}

	public void SubscribeToSaveFileManager()
	{
		SaveFileManager.instance.SubscribeToSaveFileObjects(this);
	}

	public void UnSubscribeFromSaveFileManager()
	{
		SaveFileManager.instance.UnSubscribeFromSaveFileObjects(this);
	}

	public void MarkDialoguePlayed(DialogueContainer dialogue)
	{
		// Returns early only when there is no game data; IsDialogueManagerSetup is evaluated only
		// in that case and yields true.
		if(!SaveFileManager.instance.HasGameData() && IsDialogueManagerSetup())
		{
			return;
		}

		DialogueProgress.Add(dialogue.Id);
		if(dialogue.CanBeRepeated)
		{
			DialogueRepeatedDialoguesPlayed.Add(dialogue.Id);
		}
	}

	public bool HasDialogueBeenPlayed(DialogueContainer dialogue)
	{
		// With game data present, IsDialogueManagerSetup runs and creates any null list before
		// Contains is used.
		if(!SaveFileManager.instance.HasGameData() || !IsDialogueManagerSetup())
		{
			return false;
		}

		return DialogueProgress.Contains(dialogue.Id);
	}

	public bool HasDialogueBeenPlayedThisRound(DialogueContainer dialogue)
	{
		if (!SaveFileManager.instance.HasGameData() && IsDialogueManagerSetup())
		{
			return false;
		}

		// Only repeatable dialogues are tracked per round; asking about any other dialogue logs an
		// error and answers false.
		if (dialogue.CanBeRepeated)
		{
			return DialogueRepeatedDialoguesPlayed.Contains(dialogue.Id);
		} else
		{
			Debug.LogError("Dialogue Issue: Checking non-repeatable dialogue for played this round");
			return false;
		}
	}

	public void ResetRepeatableDialoguePoolFor(DialogueCharacter character)
	{
		if (!SaveFileManager.instance.HasGameData() && IsDialogueManagerSetup() || DialogueRepeatedDialoguesPlayed == null)
		{
			return;
		}

		// Walks backwards so RemoveAt doesn't shift entries not yet visited: for [4, 9, 4] with 4
		// in the pool, index 2 and then index 0 are removed, leaving [9].
		for (int i = DialogueRepeatedDialoguesPlayed.Count - 1; i >= 0; i--)
		{
			int dialogueID = DialogueRepeatedDialoguesPlayed[i];
			if (character.DialoguePoolContains(dialogueID))
			{
				DialogueRepeatedDialoguesPlayed.RemoveAt(i);
			}
		}
	}

	public void ResetDialogueForLurker()
	{
		// First throws if no character has the Lurker type.
		var lurkerDialoguePoolIDs = Prefabs.Instance.DialogueCharacters.Where(x => x.CharacterType == EDialogueCharacterType.Lurker).First().GetAllDialoguePoolIDs();
		for (int i = 0; i < lurkerDialoguePoolIDs.Count; i++)
		{
			// RemoveAll drops every copy of the id, since the lists can hold duplicates.
			DialogueProgress.RemoveAll(x => x == lurkerDialoguePoolIDs[i]);
			DialogueRepeatedDialoguesPlayed.RemoveAll(x => x == lurkerDialoguePoolIDs[i]);
		}
		ExplorationController.Instance.SetPassedLurkerQuestion(true);
	}

	/// <summary>
	/// Creates any null list once and then short-circuits on wasSetup. It returns true on every
	/// path, so the callers' conditions depend only on the game-data check.
	/// </summary>
	private bool IsDialogueManagerSetup()
	{
		if(wasSetup)
		{
			return true;
		}
		if(DialogueProgress == null)
		{
			DialogueProgress = new List<int>();
		}

		if(DialogueRepeatedDialoguesPlayed == null)
		{
			DialogueRepeatedDialoguesPlayed = new List<int>();
		}
		wasSetup = true;
		return true;
	}
}
