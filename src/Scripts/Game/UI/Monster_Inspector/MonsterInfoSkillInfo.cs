/*
 * Renders one skill entry in the monster info view: its name shifted by the skill's icon offset,
 * its big icon with optional temporary icon and outline overlays, and a small grid of aether
 * symbols for its cost. SetAction is the entry point and runs the text, icon and cost steps in
 * order. Awake must run first, because the name offset is applied to the position it records. When
 * AddMouseTrigger is set, the name and the icon each get a hover trigger tied to the shrine menu's
 * input check.
 */
using System;
using UnityEngine;

public class ExplorationMonsterInfoActionDescription : MenuListItem
{
    [Header("References - Self")]
    public TMPro.TextMeshPro ActionName;
    public SpriteRenderer ActionIcon;
    public Transform AetherCostContainer; 
    public GameObject Divider;
    [Header("Settings")]
    public int AetherCostDistanceVertical = 9;
    public int AetherCostDistanceHorizontal = 12;

    [Header("References - Assets")]
    public SpriteRenderer AetherSymbolPrefab;
    public GameObject EmptyActionPrefab;

    [Space]
    public SpriteRenderer TemporaryIcon;
    public SpriteRenderer TemporaryOutline;

    public bool AddMouseTrigger;

    public SkillInstance DisplayedSkill;
    BaseAction displayedAction;
    Vector3 originalNamePosition;

    protected override void Awake()
    {
        base.Awake();
        // The starting name position is recorded once, so later SetAction calls place the name
        // from it and don't add offsets together.
        originalNamePosition = ActionName.transform.localPosition;
    }

    public void SetAction(SkillInstance skill, bool dividerVisible)
    {
        DisplayedSkill = skill;
        displayedAction = skill.Action;

        UpdateTexts();
        UpdateIcon();
        UpdateAetherCost();
        Divider.SetActive(dividerVisible);
    }

    void UpdateTexts()
    {
        ActionName.text = Loca.TEXT(displayedAction.GetName());

        string description = displayedAction.GetDescription(DisplayedSkill);
        KeywordManager.Instance.FindAndColorizeKeywords(ref description);

        // The offset is measured from the recorded position, so repeated calls land on the same
        // spot.
        ActionName.transform.localPosition = originalNamePosition + new Vector3(DisplayedSkill.Skill.IconTitleOffset, 0, 0);

        if (AddMouseTrigger)
        {
            MouseHoverTrigger hoverTrigger = ActionName.gameObject.AddComponent<MouseHoverTrigger>();
            hoverTrigger.Initialize(ActionName.renderer, DisplayedSkill, UIController.Instance.MonsterShrineMenu.CanProcessInput);
        }
    }

    void UpdateIcon()
    {
        ActionIcon.sprite = displayedAction.GetBigIcon();

        // Each overlay is shown only when the skill supplies a sprite for it.
        TemporaryIcon.gameObject.SetActive(DisplayedSkill.TemporaryIcon != null);
        if (DisplayedSkill.TemporaryIcon != null)
        {
            TemporaryIcon.sprite = DisplayedSkill.TemporaryIcon;
        }

        TemporaryOutline.gameObject.SetActive(DisplayedSkill.TemporaryOutline != null);
        if (DisplayedSkill.TemporaryOutline != null)
        {
            TemporaryOutline.sprite = DisplayedSkill.TemporaryOutline;
        }

        if (AddMouseTrigger)
        {
            MouseHoverTrigger hoverTrigger = ActionIcon.gameObject.AddComponent<MouseHoverTrigger>();
            hoverTrigger.Initialize(ActionIcon, DisplayedSkill, UIController.Instance.MonsterShrineMenu.CanProcessInput);
        }
    }

    void UpdateAetherCost()
    {
        ClearAetherCost();
        PopulateAetherCost(DisplayedSkill.GetActionCost());
    }

    void ClearAetherCost()
    {
        foreach (Transform child in AetherCostContainer)
        {
            Destroy(child.gameObject);
        }
        // Destroy only acts at the end of the frame. DetachChildren empties the container right
        // away, so the repopulate step and its shifting loop see only the new symbols.
        AetherCostContainer.DetachChildren();
    }

    void PopulateAetherCost(Aether cost)
    {
        Bounds aetherBounds = new Bounds(AetherCostContainer.position, Vector3.zero);

        int horizontalIndex = 0;
        int verticalIndex = 0;
        int aetherSymbolsAdded = 0;
        // Places one symbol per unit of each aether type in the cost, and takes the icon from
        // ElementIcons at that type's index.
        for (int typeIndex = 0; typeIndex < Aether.AetherMainTypesAndWild; typeIndex++)
        {
            for (int aetherIndex = 0; aetherIndex < cost.Get(typeIndex); aetherIndex++)
            {
                SpriteRenderer icon = Instantiate(AetherSymbolPrefab, AetherCostContainer, false);
                // The symbol's running count chooses the row: counts 2, 3, 5, 7 and so on go to
                // the lower row, and 0, 1, 4, 6 and so on to the upper row. With a horizontal
                // distance of 12, upper symbols sit at x 0, -6, -12, and lower ones at x -3, -9,
                // one vertical distance further down.
                if (aetherSymbolsAdded % 2 == 1 && aetherSymbolsAdded > 1 || aetherSymbolsAdded == 2)
                {
                    icon.transform.localPosition = (Vector3.left * AetherCostDistanceHorizontal * (verticalIndex + 0.5f) / 2) + (Vector3.down * AetherCostDistanceVertical);
                    verticalIndex++;
                }
                else
                {
                    icon.transform.localPosition = (Vector3.left * AetherCostDistanceHorizontal * horizontalIndex / 2);
                    horizontalIndex++;
                }
                icon.sprite = Prefabs.Instance.ElementIcons[typeIndex];
                aetherBounds.Encapsulate(icon.transform.position);
                aetherSymbolsAdded++;
            }
        }

        // With two or fewer symbols there is no lower row, so every symbol moves down by half the
        // vertical distance, rounded up. A distance of 9 gives 5.
        if (verticalIndex == 0)
        {
            foreach (Transform child in AetherCostContainer)
            {
                child.Translate(Vector3.down * Mathf.CeilToInt((float)AetherCostDistanceVertical / 2));
            }
        }
    }
}
