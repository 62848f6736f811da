/*
 * Shows one worthiness category as a header (name, badge icon, border) above a fixed row of
 * monster slots, filled with the category's entries ranked from highest to lowest value. SetData
 * ranks the entries and assigns them to slots, then UpdateDisplays decides for each slot whether
 * it is hidden, plain, highlighted or the trailing dots slot. SetSelectedMonster and
 * SetSelectedRow store the selection and rerun that pass. Initialize and Clear hide every element,
 * and AnimateDisplay later reveals the header and then each filled slot one at a time.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static Prefabs;
using TMPro;
using UnityEngine;

public class WorthinessRunCategoryDisplay : MonoBehaviour
{
    [Header("References")]
    public TextMeshPro CategoryName;

    public SpriteRenderer CategoryIcon;
    public SpriteRenderer CategoryBorder;
    public WorthinessRunMonsterDisplay[] MonsterDisplays;

    [Header("Animation Settings")]
    public float AnimationDelay = 0.25f;

    private WorthinessCategoryData currentCategoryData;
    /// <summary>
    /// This is the category's own entry list, sorted in place. Null means there is no data, which
    /// makes both UpdateDisplays and the animation return without doing anything.
    /// </summary>
    private List<WorthinessCategoryEntryData> currentEntries;

    /// <summary>
    /// A value of -1 means no monster is selected, and the highlight then follows selectedRow
    /// instead. Monster id and shift together identify an entry.
    /// </summary>
    private int selectedMonsterId = -1;
    private int selectedRow = 0;
    private EMonsterShift selectedMonsterShift;

    /// <summary>
    /// Hides everything but keeps the current data and the selected row, so a later StartAnimation
    /// can reveal what SetData already filled in.
    /// </summary>
    public void Initialize()
    {
        selectedMonsterId = -1;
        selectedMonsterShift = EMonsterShift.Normal;

        CategoryName.gameObject.SetActive(false);
        CategoryIcon.gameObject.SetActive(false);
        CategoryBorder.gameObject.SetActive(false);

        for (int i = 0; i < MonsterDisplays.Length; i++)
        {
            MonsterDisplays[i].gameObject.SetActive(false);
        }
    }

    public void Clear()
    {
        currentCategoryData = null;
        currentEntries = null;
        selectedMonsterId = -1;
        selectedMonsterShift = EMonsterShift.Normal;

        CategoryName.gameObject.SetActive(false);
        CategoryIcon.gameObject.SetActive(false);
        CategoryBorder.gameObject.SetActive(false);

        for (int i = 0; i < MonsterDisplays.Length; i++)
        {
            MonsterDisplays[i].gameObject.SetActive(false);
            MonsterDisplays[i].SetData(null);
        }
    }

    public void SetData(WorthinessCategoryData categoryData)
    {
        // A null category goes through Clear, so columns beyond the run's category count end up
        // empty and hidden.
        if (categoryData == null)
        {
            Clear();
            return;
        }

        currentCategoryData = categoryData;

        CategoryName.text = MonsterWorthinessManager.GetWorthinessTypeString(categoryData.Category);

        // First throws when no badge matches, so every category shown needs an entry in
        // WorthinessBadges.
        CategoryIcon.sprite = GameController.Instance.Prefabs.WorthinessBadges.First(badgeInfo => badgeInfo.WorthinessType == categoryData.Category).WorthinessSprite;

        CategoryBorder.sprite = GameController.Instance.Prefabs.WorthinessBorders[2];

        currentEntries = categoryData.Entries;
        // Sorts descending by value, in place on the category data's own list. Values 7, 12, 3
        // become 12, 7, 3, so slot 0 holds the top entry.
        currentEntries.Sort((a, b) => b.CategoryValue.CompareTo(a.CategoryValue));

        for (int i = 0; i < MonsterDisplays.Length; i++)
        {
            if (i < currentEntries.Count) { MonsterDisplays[i].SetData(currentEntries[i]); }
            else { MonsterDisplays[i].SetData(null); }
        }

        UpdateDisplays();
    }

    public void SetSelectedMonster(int monsterId, EMonsterShift shift)
    {
        selectedMonsterId = monsterId;
        selectedMonsterShift = shift;

        UpdateDisplays();
    }

    public void SetSelectedRow(int row)
    {
        selectedRow = row;
        UpdateDisplays();
    }

    public Coroutine StartAnimation()
    {
        return StartCoroutine(AnimateDisplay());
    }

    /// <summary>
    /// Waits AnimationDelay before the first slot and after every slot, hidden ones included. With
    /// four slots and 0.25, the whole reveal takes 1.25 seconds.
    /// </summary>
    IEnumerator AnimateDisplay()
    {
        if (currentEntries == null) yield break;

        CategoryName.gameObject.SetActive(true);
        CategoryIcon.gameObject.SetActive(true);
        CategoryBorder.gameObject.SetActive(true);

        yield return new WaitForSeconds(AnimationDelay);

        for (int i = 0; i < MonsterDisplays.Length; i++)
        {
            // Only slots backed by an entry turn on; the rest stay hidden.
            MonsterDisplays[i].gameObject.SetActive(i < currentEntries.Count);

            yield return new WaitForSeconds(AnimationDelay);
        }
    }

    private void UpdateDisplays()
    {
        if (currentEntries == null) return;

        // Set when any slot ends up highlighted, not only the last one. The fallback below runs
        // only when no slot was highlighted.
        bool truncatedIsSelected = false;

        // Show or hide the monsterdisplays and highlight them if they are selected
        for (int i = 0; i < MonsterDisplays.Length; i++)
        {
            WorthinessRunMonsterDisplay display = MonsterDisplays[i];
            if (i >= currentEntries.Count)
            {
                display.gameObject.SetActive(false);
                continue;
            }

            display.gameObject.SetActive(true);

            // Show truncated display on the last visible entry
            if (i == MonsterDisplays.Length - 1 && currentEntries.Count > i)
            {
                // Reached only when the entries fill every slot. With four slots and six entries,
                // slots 0 to 2 show the top three and slot 3 shows dots instead of the fourth.
                display.SetDisplayType(WorthinessRunMonsterDisplay.DisplayType.Truncated);
            }
            // Make only the monster that is selected for the summary display selected
            else if ((currentEntries[i].MonsterId == selectedMonsterId && currentEntries[i].Shift == selectedMonsterShift)
                // Select the monster on the row that is selected for summary selection
                || (selectedMonsterId == -1 && i == selectedRow))
            {
                display.SetDisplayType(WorthinessRunMonsterDisplay.DisplayType.Selected);
                truncatedIsSelected = true;
            }
            else
            {
                display.SetDisplayType(WorthinessRunMonsterDisplay.DisplayType.Default);
            }
        }

        // Handle the truncated monster not being the selected monster!
        if (!truncatedIsSelected
            && selectedMonsterId != -1)
        {
            // A selected monster ranked below the visible rows takes over the last slot. With four
            // slots, selecting the entry ranked sixth puts it into slot 3 as Selected, in place of
            // the dots. If no entry matches, the dots stay.
            WorthinessCategoryEntryData targetEntry = currentEntries.Find(entry => entry.MonsterId == selectedMonsterId && entry.Shift == selectedMonsterShift);
            if (targetEntry != null)
            {
                WorthinessRunMonsterDisplay display = MonsterDisplays[MonsterDisplays.Length - 1];
                display.SetData(targetEntry);
                display.SetDisplayType(WorthinessRunMonsterDisplay.DisplayType.Selected);
            }
        }
    }

    /// <summary>
    /// Serializable so the category, its name and its icon can be edited together in the Unity
    /// inspector.
    /// </summary>
    [System.Serializable]
    public class WorthinessCategoryHeader
    {
        public WorthinessType Category;
        public string CategoryName;
        public Sprite CategoryIcon;
    }
}
