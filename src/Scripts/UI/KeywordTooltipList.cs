/*
 * Stacks keyword tooltips vertically from a start offset and reuses a pool of instantiated
 * tooltips. Open lays them out through DisplayKeywords. While the stack is taller than
 * MaxDisplaySpace, it lays them out again with smaller fonts. Pooled tooltips that aren't needed
 * are hidden, and the shown ones animate in through a UIOpeningAnim that is added in Awake.
 */
using System.Collections.Generic;
using UnityEngine;

public class KeywordTooltipList : MonoBehaviour
{
    public GameObject KeywordTooltipPrefab;
    public int DistanceBetweenTooltips = 4;
    public int DistanceBetweenTooltipsShrinked = 2;
    
    public int MaxDisplaySpace = 300;

    public int SizeReductionSteps = 5;
    
    public bool IsOpen { get; set; }

    private List<KeywordTooltip> tooltips = new List<KeywordTooltip>();
    public EPositioning Positioning;

    private UIOpeningAnim OpeningAnim;
    
    private void Awake()
    {
        OpeningAnim = gameObject.AddComponent<UIOpeningAnim>();
    }

    public void Open(List<Keyword> keywords, float startOffset = 0f)
    {
        IsOpen = true;
        
        float maxHeight = DisplayKeywords(keywords, startOffset, 0);

        int currentSizeReduction = 0;
        
        // Each pass shrinks the fonts by another SizeReductionSteps; the limit is measured from
        // startOffset.
        while (maxHeight - startOffset > MaxDisplaySpace)
        {
            currentSizeReduction += SizeReductionSteps;
            maxHeight = DisplayKeywords(keywords, startOffset, currentSizeReduction);
        }

        // The total including startOffset can still pass the limit. For example, with startOffset
        // 50 and a stack ending at 320, the stack itself fits (270) but the total overflows by 20,
        // so top-down tooltips are moved up by 20.
        if (maxHeight > MaxDisplaySpace)
        {
            if (Positioning == EPositioning.TopToBottom)
            {
                for (int i = 0; i < keywords.Count; i++)
                {
                    tooltips[i].transform.localPosition = tooltips[i].transform.localPosition + new Vector3(0, maxHeight - MaxDisplaySpace);
                }
            }
        }

        // Pooled tooltips beyond the current keyword count are hidden and removed from the
        // animation.
        for (var i = keywords.Count; i < tooltips.Count; i++)
        {
            tooltips[i].gameObject.SetActive(false);
            OpeningAnim?.Remove(tooltips[i].gameObject);
        }
        
        OpeningAnim?.Open();
    }

    private float DisplayKeywords(List<Keyword> keywords, float startOffset, int sizeReduction)
    {
        float yPosition = startOffset;
        for (int i = 0; i < keywords.Count; i++)
        {
            // Tooltips are created only when needed and are kept, so later calls reuse them.
            if (tooltips.Count <= i)
            {
                tooltips.Add(Instantiate(KeywordTooltipPrefab).GetComponent<KeywordTooltip>());
                tooltips[i].transform.SetParent(transform);
            }

            tooltips[i].Open(keywords[i], keywords, sizeReduction);
            OpeningAnim?.Add(tooltips[i].gameObject);

            if (Positioning == EPositioning.TopToBottom)
            {
                // Each tooltip is centred half its height below the running offset (above it for
                // BottomToTop), truncated to whole units.
                tooltips[i].transform.localPosition = new Vector3(0, -(int)(yPosition + tooltips[i].Height / 2f));
            }
            else if (Positioning == EPositioning.BottomToTop)
            {
                tooltips[i].transform.localPosition = new Vector3(0, (int)(yPosition + tooltips[i].Height / 2f));
            }

            yPosition += tooltips[i].Height + (sizeReduction > 0 ? DistanceBetweenTooltipsShrinked : DistanceBetweenTooltips);
        }

        // The returned value includes the gap after the last tooltip.
        return yPosition;
    }

    public void Close()
    {
        if (IsOpen)
        {
            IsOpen = false;
            OpeningAnim?.Close();
        }
    }

    public enum EPositioning
    {
        TopToBottom,
        BottomToTop,
    }
}
