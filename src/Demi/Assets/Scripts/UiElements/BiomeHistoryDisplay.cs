/*
 * Builds one entry display per biome history entry inside a horizontal layout group and animates
 * the entries one after another. Initialize fills the list that AnimateDisplay walks, so it must
 * run before StartAnimation. The monster history display is handed through to every entry, which
 * passes it on to its zone panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BiomeHistoryDisplay : MonoBehaviour
{
    [Header("Settings")]
    public float AnimationDelay = .25f;

    [Header("References")]
    public HorizontalUiLayoutGroup BiomeHistoryContainer;
    public BiomeHistoryEntryDisplay BiomeHistoryEntryPrefab;

    /// <summary>
    /// Holds the entries in creation order. Initialize appends to this list without emptying it, so
    /// Clear is what resets it between runs.
    /// </summary>
    private List<BiomeHistoryEntryDisplay> entryDisplays = new();

    public void Initialize(List<BiomeHistoryEntry> historyEntries, MonsterHistoryDisplay monsterDisplay)
    {
        BiomeHistoryContainer.Clear(true);

        foreach (var entry in historyEntries)
        {
            var entryDisplay = Instantiate(BiomeHistoryEntryPrefab, BiomeHistoryContainer.Root);
            entryDisplay.Initialize(entry, monsterDisplay);
            entryDisplays.Add(entryDisplay);
            BiomeHistoryContainer.AddItem(entryDisplay.transform);
        }

        BiomeHistoryContainer.UpdateLayout();
    }

    public void Clear()
    {
        BiomeHistoryContainer.Clear(true);
        entryDisplays.Clear();
    }

    public Coroutine StartAnimation(bool wasDefeated)
    {
        return StartCoroutine(AnimateDisplay(wasDefeated));
    }

    private IEnumerator AnimateDisplay(bool wasDefeated)
    {
        for (int i = 0; i < entryDisplays.Count; i++)
        {
            BiomeHistoryEntryDisplay entry = entryDisplays[i];
            // Only the last entry receives the defeat flag. For example, with three entries and
            // wasDefeated true, entries 0 and 1 get false and entry 2 gets true. Each entry's
            // animation completes before the delay and the next entry start.
            yield return entry.StartAnimation(wasDefeated && i == entryDisplays.Count - 1);
            yield return new WaitForSeconds(AnimationDelay);
        }
    }

    private void OnDrawGizmos()
    {
        if (BiomeHistoryContainer == null) return;
        Gizmos.color = Color.green;
        // Drawn as a 600 by 64 box centered at Root plus (300, 32), so its lower-left corner sits
        // on Root.
        Vector3 size = new Vector3(300, 32, 0);
        Gizmos.DrawWireCube(BiomeHistoryContainer.Root.position + size, size * 2);
    }
}
