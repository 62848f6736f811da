/*
 * Builds a horizontal row from monster history events given in order. A Rebirth event adds a named
 * entry to the right of the others. Any other event type greys out the newest still-active entry
 * with the event's monster ID. SelectNextEntry and SelectPreviousEntry step the selected index
 * through Utils.Modulo over the entry count and move Highlight onto that entry. The Selected
 * properties read the entry, and Clear destroys all entries and resets the selection to index 0.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Row of the monsters the player had during the run (end of run screen), filled event by event while the biome history animates:
/// a rebirth adds a monster, a loss or replacement marks it as gone. One entry can be selected to show its worthiness.
/// </summary>
public class MonsterHistoryDisplay : MonoBehaviour
{
    [Header("Settings")]
    public float DistanceBetweenEntries = 40f;
    public Color ActiveColor = Color.white;
    public Color GoneColor = new Color(0.4f, 0.4f, 0.4f);

    [Header("References - Self")]
    public Transform EntryContainer;
    public GameObject Highlight;

    [Header("References - Assets")]
    public TextMeshPro EntryPrefab;

    /// <summary>
    /// The range check keeps both properties usable on an empty row, where selectedIndex 0 has no
    /// entry; they then give -1 and EMonsterShift.Normal.
    /// </summary>
    public int SelectedMonsterId => selectedIndex >= 0 && selectedIndex < entries.Count ? entries[selectedIndex].MonsterId : -1;
    public EMonsterShift SelectedMonsterShift => selectedIndex >= 0 && selectedIndex < entries.Count ? entries[selectedIndex].Shift : EMonsterShift.Normal;

    private readonly List<Entry> entries = new List<Entry>();
    /// <summary>
    /// Entries only grow until Clear, which sets this back to 0.
    /// </summary>
    private int selectedIndex;

    private class Entry
    {
        public int MonsterId;
        public EMonsterShift Shift;
        public bool IsGone;
        public TextMeshPro Display;
    }

    public void AddMonsterEvent(MonsterHistoryEvent monsterEvent)
    {
        if (monsterEvent.Type == MonsterHistoryEventType.Rebirth)
        {
            TextMeshPro display = Instantiate(EntryPrefab, EntryContainer);
            // Placed before the entry is added, so x = old count * DistanceBetweenEntries; with
            // the default 40, the third entry sits at x = 80.
            display.transform.localPosition = Vector3.right * (entries.Count * DistanceBetweenEntries);
            display.gameObject.SetActive(true);

            GameObject monsterPrefab = GameController.Instance.GetMonsterPrefab(monsterEvent.MonsterID);
            // Without a prefab for the ID, the entry shows the number.
            display.text = monsterPrefab != null ? monsterPrefab.GetComponent<Monster>().GetName() : monsterEvent.MonsterID.ToString();
            display.color = ActiveColor;

            // The shift is stored per entry so SelectedMonsterShift can report it for the selected
            // monster.
            entries.Add(new Entry { MonsterId = monsterEvent.MonsterID, Shift = monsterEvent.Shift, Display = display });
            return;
        }

        // Loss or replacement: the latest entry of that monster that is still in the team is gone
        for (int i = entries.Count - 1; i >= 0; i--)
        {
            // Searching from the end marks the newer of two active entries with the same ID first.
            // Entries already gone are skipped, and an event with no active match changes nothing.
            if (entries[i].MonsterId == monsterEvent.MonsterID && !entries[i].IsGone)
            {
                entries[i].IsGone = true;
                entries[i].Display.color = GoneColor;
                break;
            }
        }
    }

    public void SelectNextEntry()
    {
        // The early return avoids a modulo by a count of zero on an empty row.
        if (entries.Count == 0)
        {
            return;
        }

        selectedIndex = Utils.Modulo(selectedIndex + 1, entries.Count);
        UpdateHighlightPosition();
    }

    public void SelectPreviousEntry()
    {
        if (entries.Count == 0)
        {
            return;
        }

        selectedIndex = Utils.Modulo(selectedIndex - 1, entries.Count);
        UpdateHighlightPosition();
    }

    public void ShowHighlight(bool show)
    {
        // The highlight stays hidden on an empty row, even when show is true.
        Highlight.SetActive(show && entries.Count > 0);
        UpdateHighlightPosition();
    }

    public void Clear()
    {
        foreach (Entry entry in entries)
        {
            if (entry.Display != null)
            {
                Destroy(entry.Display.gameObject);
            }
        }

        entries.Clear();
        selectedIndex = 0;
        Highlight.SetActive(false);
    }

    private void UpdateHighlightPosition()
    {
        // With no valid selection the highlight keeps its place.
        if (selectedIndex < 0 || selectedIndex >= entries.Count)
        {
            return;
        }

        Vector3 position = entries[selectedIndex].Display.transform.position;
        // Only x and y follow the entry; keeping the highlight's own z keeps its depth against the
        // entries.
        position.z = Highlight.transform.position.z;
        Highlight.transform.position = position;
    }
}
