/*
 * Runs the shrine's monster carousel, a row of MonsterShrineMenuEntry objects placed at
 * EntryPositions. The selected monster sits in the centre slot selectionIndex, and baseIndex
 * points to it in allMonsters. Populate must run first: it stores the list, rebuilds every entry
 * and refreshes the texts, arrows and shift. RotateRight and RotateLeft move baseIndex by one,
 * drop the entry that leaves the row, add the one that enters, and tween the rest into their new
 * slots. Moving past either end rebuilds the row from the other end, and the shift buttons change
 * the selected monster's shift in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public class MonsterShrineMenuMonsterSelection : MonoBehaviour
{
    [Header("Settings")]
    public float AnimationDuration = 0.33f;

    [Header("References - Self")]
    public Transform MonsterSelectionContainer;
    /// <summary>
    /// Slot transforms from left to right; the middle one, at selectionIndex, holds the selected
    /// monster.
    /// </summary>
    public Transform[] EntryPositions;
    public TextMeshPro RebirthText;
    public TextMeshPro MonsterNameText;
    public ButtonView ButtonPrompt;
    public GameObject ShiftUpArrow;
    public GameObject ShiftDownArrow;

    [Header("References - Assets")]
    public MonsterShrineMenuEntry EntryPrefab;

    [Header("References - Other")]
    public MonsterShrineMenu MonsterShrineMenu;

    public Color ActiveTextColor;
    public Color InactiveTextColor;

    private int monsterLevel;
    private int monsterExperience;

    private int entryAmount;
    /// <summary>
    /// Slot index of the selected monster, set by Populate from the number of slots.
    /// </summary>
    private int selectionIndex;

    // selected baseIndex
    private int baseIndex;

    /// <summary>
    /// Entries ordered from left to right; index 0 is the leftmost visible monster.
    /// </summary>
    private List<MonsterShrineMenuEntry> selectionEntries = new List<MonsterShrineMenuEntry>();

    private List<Monster> allMonsters;

    public List<MonsterShrineMenuEntry> Entries { get { return selectionEntries; } }
    public bool CheckRebirthMaterials { get; private set; }
    public int BaseIndex { get { return baseIndex; } }
    public bool CurrentMonsterHasShifts { get; set; }
    public EMonsterShift CurrentShift { get; set; }

    // Public Functions
    public void Populate(List<Monster> allMonsters, int index, bool checkMaterials)
    {
        // save/update the last initialised state
        this.allMonsters = allMonsters;
        this.CheckRebirthMaterials = checkMaterials;

        // data
        selectionIndex = EntryPositions.Length / 2 + (EntryPositions.Length % 2) - 1;
        baseIndex = index;
        // Starts from the shift that the selected monster already has.
        CurrentShift = GetSelectedMonster().Shift;

        // base lvl
        if (MonsterManager.Instance.Active.Count > 0)
        {
            Monster highestLevelMonster = MonsterManager.Instance.Active.First();

            foreach (var monster in MonsterManager.Instance.Active)
            {
                if (monster.Level > highestLevelMonster.Level)
                {
                    highestLevelMonster = monster;
                }
            }

            // One below the highest active level, never under 1; e.g. levels 3, 7 and 5 give 6,
            // and a lone level-1 monster gives 1.
            monsterLevel = Mathf.Max(highestLevelMonster.Level - 1, 1);
        }
        else
        {
            monsterLevel = 1;
        }

        // xp
        monsterExperience = 0;

        // visuals
        ClearMonsterSelection();
        // Entries must exist before the later updates, since those look entries up by list index
        // and by monster.
        PopulateMonsterSelection();
        UpdateEntryAnimations();
        UpdateRebirthText();
        UpdateShiftArrows();
        UpdateCurrentMonsterShift();
    }

    public void SetSelectedIndex(int index)
    {
        baseIndex = index;
    }

    public void RotateRight()
    {
        // sanity check that we can still rotate (if we don't return, we are stuck)
        if (!this.MonsterShrineMenu.Input.Main.enabled)
        {
            return;
        }

        // repopulate
        if (baseIndex >= allMonsters.Count - 1)
        {
            // At the last monster, the row is rebuilt from the first one instead of being
            // animated.
            Populate(allMonsters, 0, CheckRebirthMaterials);
            return;
        }

        // Resets the outgoing monster's shift to Normal before the index changes, since
        // UpdateCurrentMonsterShift acts on whichever monster is selected.
        CurrentShift = EMonsterShift.Normal;
        UpdateCurrentMonsterShift();

        // increment 
        baseIndex++;

        // Once baseIndex passes selectionIndex the left side is full, so the leftmost entry fades
        // out; e.g. with selectionIndex 2, moving from 2 to 3 drops it, while moving from 1 to 2
        // keeps it.
        if (selectionIndex < baseIndex)
        {
            selectionEntries[0].BlendOut(AnimationDuration);
            selectionEntries.RemoveAt(0);
        }

        // EntryPositions.Length - selectionIndex counts the centre and right slots. With 5 slots
        // and 10 monsters, a right entry is added at baseIndex 3 (3 <= 7) but not at baseIndex 8
        // (3 <= 2 fails).
        if (EntryPositions.Length - selectionIndex <= allMonsters.Count - baseIndex)
        {
            // Appended at the end; e.g. after the drop at baseIndex 3 there are 4 entries, giving
            // 4 + (3 - 2) = 5, which is baseIndex + 2.
            int inventoryIndex = GetMonsterInventoryIndex(selectionEntries.Count);

            Monster monster = allMonsters[inventoryIndex];

            AddEntry(monster, true, selectionEntries.Count);
        }

        UpdateEntryAnimations();
        // Flags are updated first, then every entry tweens to the slot given by its new list
        // index.
        UpdateEntryPositions();
        UpdateRebirthText();
        UpdateShiftArrows();
        
        this.MonsterShrineMenu.UpdateDisplays();

        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_navigate");

        MouseInputController.Instance.ClickInputConsumedThisFrame = true;
    }

    public void RotateLeft()
    {
        // sanity check that we can still rotate (if we don't return, we are stuck)
        if (!this.MonsterShrineMenu.Input.Main.enabled)
        {
            return;
        }

        // repopulate
        if (baseIndex <= 0)
        {
            // At the first monster, the row is rebuilt from the last one.
            Populate(allMonsters, allMonsters.Count - 1, CheckRebirthMaterials);
            return;
        }

        CurrentShift = EMonsterShift.Normal;
        UpdateCurrentMonsterShift();

        // decrement
        baseIndex--;

        // Drops the rightmost entry only while the right side was full; e.g. with 5 slots and 10
        // monsters, moving to baseIndex 4 (3 < 6) drops it, but moving to 7 (3 < 3 fails) keeps
        // it, since monster 9 now fills the rightmost slot.
        if (EntryPositions.Length - selectionIndex < allMonsters.Count - baseIndex)
        {
            selectionEntries.Last().BlendOut(AnimationDuration);
            selectionEntries.Remove(selectionEntries.Last());
        }

        // Adds a new leftmost entry while enough monsters lie to the left;
        // GetMonsterInventoryIndex(0) then gives baseIndex - selectionIndex, e.g. 2 for baseIndex
        // 4.
        if (selectionIndex <= baseIndex)
        {
            int inventoryIndex = GetMonsterInventoryIndex(0);

            Monster monster = allMonsters[inventoryIndex];

            AddEntry(monster, true);
        }

        UpdateEntryAnimations();
        UpdateEntryPositions();
        UpdateRebirthText();
        UpdateShiftArrows();

        this.MonsterShrineMenu.UpdateDisplays();
        
        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_navigate");

        MouseInputController.Instance.ClickInputConsumedThisFrame = true;
    }

    public void ChangeShiftUp()
    {
        if(CurrentMonsterHasShifts)
        {
            // Steps the shift value down by one and wraps it over two values with Utils.Modulo.
            CurrentShift = (EMonsterShift)Utils.Modulo((int)CurrentShift - 1, 2);
            UpdateCurrentMonsterShift();
            UpdateRebirthText();
        }
    }

    public void ChangeShiftDown()
    {
        if (CurrentMonsterHasShifts)
        {
            // Same as ChangeShiftUp but steps the value up by one.
            CurrentShift = (EMonsterShift)Utils.Modulo((int)CurrentShift + 1, 2);
            UpdateCurrentMonsterShift();
            UpdateRebirthText();
        }
    }

    private void UpdateCurrentMonsterShift()
    {
        // Writes the shift onto the Monster itself, then refreshes the shrine displays and the
        // matching entry; GetSelectedEntry must find an entry, so entries have to exist first.
        GetSelectedMonster().SetShift(CurrentShift);

        this.MonsterShrineMenu.UpdateDisplays();
        GetSelectedEntry().UpdateShift(CurrentShift);

        WwiseAudioController.Instance.PostWwiseEventGlobal("Play_SFX_menu_navigate");

        MouseInputController.Instance.ClickInputConsumedThisFrame = true;
    }

    public void OnConfirm()
    {
        // Ignored while the menu's main input is disabled.
        if (this.MonsterShrineMenu.Input.Main.enabled)
        {
            MouseInputController.Instance.ClickInputConsumedThisFrame = true;
            this.MonsterShrineMenu.OnConfirm();
        }
    }

    public Monster GetSelectedMonster()
    {
        Monster monster = allMonsters[baseIndex];

        return monster;
    }

    public int GetSelectedMonsterIndex()
    {
        return baseIndex;
    }

    public MonsterShrineMenuEntry GetSelectedEntry()
    {
        Monster monster = GetSelectedMonster();

        foreach (var entry in selectionEntries)
        {
            // Matches by Monster reference; returns null when no entry shows the selected monster.
            if (entry.Monster == monster)
            {
                return entry;
            }
        }

        return null;
    }

    public void ClearMonsterSelection()
    {
        // Destroy children gameObject
        foreach (Transform child in MonsterSelectionContainer)
        {
            // Destroy takes effect later in the frame, so the children are also detached below,
            // leaving the container empty for the entries created next.
            Destroy(child.gameObject);
        }

        // Remove children from container
        MonsterSelectionContainer.DetachChildren();

        // Clear entry list
        selectionEntries.Clear();
    }

    // Private Functions
    private void PopulateMonsterSelection()
    {
        // E.g. with 5 slots (selectionIndex 2) and 10 monsters, baseIndex 0 gives min(5, 3, 10,
        // 12) = 3 entries, baseIndex 5 gives 5, and baseIndex 9 gives min(5, 12, 10, 3) = 3.
        entryAmount = GetMaxEntryAmount();

        for (int i = 0; i < entryAmount; i++)
        {
            // Entry i shows monster baseIndex plus its delta; at baseIndex 9 the deltas run from
            // -2 to 0, showing monsters 7 to 9.
            int monsterIndex = baseIndex + GetSelectionDelta(i);

            AddEntry(allMonsters[monsterIndex], false, i);
        }
    }

    private void AddEntry(Monster monster, bool animate = true, int entryIndex = 0)
    {
        // The slot is selectionIndex plus the delta, so a delta of 0 always lands in the centre
        // slot.
        int monsterPositionIndex = GetMonsterPositionIndex(GetSelectionDelta(entryIndex));

        Vector3 position = EntryPositions[monsterPositionIndex].position;

        MonsterShrineMenuEntry monsterEntry = Instantiate(EntryPrefab, position, Quaternion.identity, MonsterSelectionContainer);

        // New entries start at the Normal shift; the delta passed here sets their flip, outline
        // and animation speed.
        monsterEntry.SetMonster(monster, EMonsterShift.Normal, monsterPositionIndex - selectionIndex);

        if (animate)
        {
            monsterEntry.BlendIn(AnimationDuration);
        }
        else
        {
            monsterEntry.StopBlending();
        }

        // Insert keeps the list in left-to-right order: index 0 for a new leftmost entry, Count
        // for a new rightmost one.
        selectionEntries.Insert(entryIndex, monsterEntry);
    }

    private void UpdateEntryPositions()
    {
        for (int i = 0; i < selectionEntries.Count; i++)
        {
            int monsterPositionIndex = GetMonsterPositionIndex(GetSelectionDelta(i));

            MonsterShrineMenuEntry entry = selectionEntries[i];

            entry.MoveToPosition(EntryPositions[monsterPositionIndex].position, AnimationDuration);
        }
    }

    private void UpdateEntryAnimations()
    {
        for (int i = 0; i < selectionEntries.Count; i++)
        {
            MonsterShrineMenuEntry entry = selectionEntries[i];

            entry.UpdateAnimation(GetSelectionDelta(i));
        }
    }

    private void UpdateRebirthText()
    {
        Monster selectedMonster = GetSelectedMonster();

        MonsterNameText.text = selectedMonster.GetName();
        MonsterShrineMenu.ShrineHasMonster(selectedMonster, false);

        // The checks run in order: a failed rebirth check wins. Without material checks, a MonID
        // of 4444 or above shows the demo notice. Otherwise the text offers Select or Rebirth and
        // the buttons are shown.
        if (CheckRebirthMaterials && !PlayerController.Instance.Inventory.CanRebirthMonster(selectedMonster.gameObject))
        {
            SpriteColor.SetColor(RebirthText.gameObject, InactiveTextColor, this);
            RebirthText.text = Loca.TEXT("Already has Monster");

            ButtonPrompt.HideButtons();
        }
        else if (!CheckRebirthMaterials && selectedMonster.MonID >= 4444)
        {
            SpriteColor.SetColor(RebirthText.gameObject, InactiveTextColor, this);
            RebirthText.text = Loca.TEXT("Not in Demo");

            ButtonPrompt.HideButtons();
        }
        else if (!CheckRebirthMaterials)
        {
            SpriteColor.SetColor(RebirthText.gameObject, ActiveTextColor, this);
            RebirthText.text = Loca.TEXT_FORMAT("Select {0}", selectedMonster.GetName());

            ButtonPrompt.ShowButtons();
        }
        else
        {
            SpriteColor.SetColor(RebirthText.gameObject, ActiveTextColor, this);
            RebirthText.text = Loca.TEXT_FORMAT("Rebirth {0}", selectedMonster.GetName());

            ButtonPrompt.ShowButtons();
        }
    }

    public void UpdateShiftArrows()
    {
        Monster monster = GetSelectedMonster();
        // The arrows, and the shift buttons through CurrentMonsterHasShifts, are enabled only when
        // the inventory holds shifted mementos of this monster.
        CurrentMonsterHasShifts = InventoryManager.Instance.HasShiftedMementosOfMonster(monster);

        ShiftDownArrow.SetActive(CurrentMonsterHasShifts);
        ShiftUpArrow.SetActive(CurrentMonsterHasShifts);
    }

    private int GetMonsterInventoryIndex(int entryIndex)
    {
        // Turns an entry index into a monster index by adding how far the row has scrolled past
        // the centre; the modulo and the negative check keep the result inside allMonsters.
        var index = (entryIndex + Mathf.Max(0, baseIndex - selectionIndex)) % allMonsters.Count;

        if (index < 0) index += allMonsters.Count;

        return index;
    }

    private int GetMaxEntryAmount()
    {
        return Mathf.Min(Mathf.Min(EntryPositions.Length, EntryPositions.Length - selectionIndex + baseIndex), Mathf.Min(allMonsters.Count, allMonsters.Count + selectionIndex - baseIndex));
    }

    private int GetSelectionDelta(int entryIndex)
    {
        // Entry 0's delta is minus the number of filled left slots; e.g. baseIndex 1 with
        // selectionIndex 2 puts entry 0 at delta -1.
        return entryIndex - Mathf.Min(baseIndex, selectionIndex);
    }

    private int GetMonsterPositionIndex(int selectionDelta)
    {
        return selectionDelta + selectionIndex;
    }
}
