/*
 * Lays out a whole run's worthiness results as a set of category columns and drives one shared
 * selection across them. SetData sorts the categories and hands one to each column. Initialize
 * then hides everything so StartAnimation can reveal the columns in a staggered sequence. Row
 * navigation and monster selection are stored here and forwarded to every column, while a row
 * indicator shows only while no monster is selected.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WorthinessRunDataDisplay : MonoBehaviour
{
    [Header("References")]
    public WorthinessRunCategoryDisplay[] CategoryDisplays;
    public GameObject[] RowSelectionIndicators;

    [Header("Animation Settings")]
    public float AnimationDelay = 0.25f;

    private WorthinessRunData currentRunData;

    private int selectedMonsterId = -1;
    private int selectedRow = 0;
    private EMonsterShift selectedMonsterShift;

    public int SelectedRow { get { return selectedRow; } }
    public bool IsMonsterSelected { get { return selectedMonsterId != -1; } }

    /// <summary>
    /// Order matters here. SetData fills the columns, which switches their slots on, and the column
    /// Initialize calls that follow hide them again for the reveal animation.
    /// </summary>
    public void Initialize(WorthinessRunData runData)
    {
        SetData(runData);

        foreach (WorthinessRunCategoryDisplay display in CategoryDisplays) { display.Initialize(); }

        foreach (GameObject selectionIndicator in RowSelectionIndicators)
        {
            selectionIndicator.SetActive(false);
        }
    }

    public void Clear()
    {
        currentRunData = null;
        selectedMonsterId = -1;
        selectedMonsterShift = EMonsterShift.Normal;

        foreach (WorthinessRunCategoryDisplay display in CategoryDisplays) { display.Clear(); }
    }

    private void SetData(WorthinessRunData runData)
    {
        currentRunData = runData;
        
        List<WorthinessCategoryData> categories = runData.Categories;
        // Sorted in place by the category enum's order, so the columns come out in the same order
        // however the run data lists them.
        categories.Sort((a, b) => a.Category.CompareTo(b.Category));

        for (int i = 0; i < CategoryDisplays.Length; i++)
        {
            if (i < categories.Count) { CategoryDisplays[i].SetData(categories[i]); }
            else { CategoryDisplays[i].SetData(null); }
        }
    }

    public void SetSelectedMonster(int monsterId, EMonsterShift shift)
    {
        selectedMonsterId = monsterId;
        selectedMonsterShift = shift;

        foreach (WorthinessRunCategoryDisplay display in CategoryDisplays)
        {
            display.SetSelectedMonster(monsterId, shift);
        }

        // The current row's indicator shows only when monsterId is -1, because a selected monster
        // replaces row-based highlighting.
        RowSelectionIndicators[selectedRow].SetActive(!IsMonsterSelected);
    }

    public void GoUp()
    {
        int newRow = selectedRow - 1;
        if (newRow < 0) { newRow = 0; }

        SetSelectedRow(newRow);
    }

    public void GoDown()
    {
        int newRow = selectedRow + 1;
        // The limit is the smaller of the last monster index and 2. Five monsters cap the row at
        // 2; two monsters cap it at 1.
        int maxRow = Mathf.Min(currentRunData.MonsterCount - 1, 2);
        if (newRow > maxRow) { newRow = maxRow; }

        SetSelectedRow(newRow);
    }

    public void SetSelectedRow(int rowIndex)
    {
        // The old row's indicator is turned off before selectedRow changes; otherwise it would
        // stay lit.
        RowSelectionIndicators[selectedRow].SetActive(false);

        selectedRow = rowIndex;

        foreach (WorthinessRunCategoryDisplay display in CategoryDisplays)
        {
            display.SetSelectedRow(rowIndex);
        }

        RowSelectionIndicators[selectedRow].SetActive(!IsMonsterSelected);
    }

    public Coroutine StartAnimation()
    {
        return StartCoroutine(AnimateDisplay());
    }

    /// <summary>
    /// Starts each column's animation AnimationDelay apart, then waits on every started coroutine,
    /// so this one finishes only after the slowest column is done.
    /// </summary>
    IEnumerator AnimateDisplay()
    {
        List<Coroutine> animations = new List<Coroutine>();

        foreach (WorthinessRunCategoryDisplay display in CategoryDisplays)
        {
            animations.Add(display.StartAnimation());

            yield return new WaitForSeconds(AnimationDelay);
        }

        foreach (Coroutine animation in animations)
        {
            yield return animation;
        }
    }
}
