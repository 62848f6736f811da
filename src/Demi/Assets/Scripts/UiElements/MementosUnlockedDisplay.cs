/*
 * Initialize clears earlier entries and copies the unlocked mementos. StartAnimation then runs a
 * coroutine that adds one name entry per memento below the previous one, updates the count and
 * waits EntryAnimationDelay before the next. The returned Coroutine lets a caller yield until
 * every entry has appeared. Clear destroys the spawned entries and resets the count to "0".
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// End of run screen: the mementos unlocked during the run, appearing one after the other.
/// </summary>
public class MementosUnlockedDisplay : MonoBehaviour
{
    [Header("Settings")]
    public float EntryAnimationDelay = 0.1f;
    public float DistanceBetweenEntries = 12f;

    [Header("References - Self")]
    public TextMeshPro CountText;
    public Transform EntryContainer;

    [Header("References - Assets")]
    public TextMeshPro EntryPrefab;

    /// <summary>
    /// Copied from the caller's list, so later changes to that list don't affect the display.
    /// </summary>
    private readonly List<SerializableMemento> mementos = new List<SerializableMemento>();
    private readonly List<TextMeshPro> entries = new List<TextMeshPro>();

    public void Initialize(List<SerializableMemento> unlockedMementos)
    {
        Clear();
        mementos.AddRange(unlockedMementos);
    }

    public Coroutine StartAnimation()
    {
        return StartCoroutine(AnimateDisplay());
    }

    public void Clear()
    {
        foreach (TextMeshPro entry in entries)
        {
            // A destroyed entry compares equal to null in Unity and is skipped.
            if (entry != null)
            {
                Destroy(entry.gameObject);
            }
        }

        entries.Clear();
        mementos.Clear();
        CountText.text = "0";
    }

    private IEnumerator AnimateDisplay()
    {
        for (int i = 0; i < mementos.Count; i++)
        {
            TextMeshPro entry = Instantiate(EntryPrefab, EntryContainer);
            // Entry i sits i * DistanceBetweenEntries below the container; with the default 12,
            // the third entry (i = 2) is at y = -24.
            entry.transform.localPosition = Vector3.down * (i * DistanceBetweenEntries);
            entry.gameObject.SetActive(true);

            // The saved ID is the memento's; its monster gives the name
            Referenceable referenceable = WorldData.Instance.GetReferenceable(mementos[i].ID, true);
            MonsterMemento memento = referenceable != null ? referenceable.GetComponent<MonsterMemento>() : null;
            // Falls back to the raw ID text when the referenceable, its MonsterMemento or the
            // memento's monster is missing.
            entry.text = memento != null && memento.Monster != null ? memento.Monster.GetName() : mementos[i].ID.ToString();
            entries.Add(entry);

            // Shows how many entries have appeared so far, ending at mementos.Count.
            CountText.text = (i + 1).ToString();
            yield return new WaitForSeconds(EntryAnimationDelay);
        }
    }
}
