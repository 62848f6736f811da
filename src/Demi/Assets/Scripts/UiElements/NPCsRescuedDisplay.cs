/*
 * Lists rescued NPCs one by one: Initialize clears old entries and stores the character IDs.
 * StartAnimation's coroutine then spawns one name entry per ID, each lower than the last, raises
 * the count text after each and waits EntryAnimationDelay between them.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// End of run screen: the NPCs rescued during the run, appearing one after the other.
/// </summary>
public class NPCsRescuedDisplay : MonoBehaviour
{
    [Header("Settings")]
    public float EntryAnimationDelay = 0.1f;
    public float DistanceBetweenEntries = 12f;

    [Header("References - Self")]
    public TextMeshPro CountText;
    public Transform EntryContainer;

    [Header("References - Assets")]
    public TextMeshPro EntryPrefab;

    private readonly List<int> characterIds = new List<int>();
    private readonly List<TextMeshPro> entries = new List<TextMeshPro>();

    public void Initialize(List<int> rescuedCharacterIds)
    {
        Clear();
        characterIds.AddRange(rescuedCharacterIds);
    }

    public Coroutine StartAnimation()
    {
        return StartCoroutine(AnimateDisplay());
    }

    public void Clear()
    {
        foreach (TextMeshPro entry in entries)
        {
            if (entry != null)
            {
                Destroy(entry.gameObject);
            }
        }

        entries.Clear();
        characterIds.Clear();
        CountText.text = "0";
    }

    private IEnumerator AnimateDisplay()
    {
        for (int i = 0; i < characterIds.Count; i++)
        {
            TextMeshPro entry = Instantiate(EntryPrefab, EntryContainer);
            // Entry i sits i * DistanceBetweenEntries below the container's origin, so with the
            // default 12 the third entry (i = 2) is 24 units down.
            entry.transform.localPosition = Vector3.down * (i * DistanceBetweenEntries);
            entry.gameObject.SetActive(true);

            DialogueCharacter character = Prefabs.Instance.GetDialogueCharacterByID(characterIds[i]);
            // Falls back to the raw ID as text when no dialogue character has that ID.
            entry.text = character != null ? character.CharacterName : characterIds[i].ToString();
            entries.Add(entry);

            // The count shows how many entries have appeared so far and ends at the number of IDs;
            // with no IDs it stays at the 0 set by Clear.
            CountText.text = (i + 1).ToString();
            yield return new WaitForSeconds(EntryAnimationDelay);
        }
    }
}
