/*
 * Fills a monster's stats panel with three stacked label columns, for elements, monster types and
 * perks, and sizes the panel's boxes according to who owns the monster. Init rebuilds each column
 * the same way: destroy the container's children, reset the label list, instantiate one label per
 * entry, then place the labels downward ItemHeight apart. Type and perk labels get hover triggers
 * gated by the monster info menu's CanProcessInput. A column whose container is unset is skipped.
 */
using System.Collections.Generic;
using UnityEngine;

public class ExplorationMonsterInfoStatsDisplay : MonoBehaviour
{
    #region Inspector
    [Header("References - Self")]
    public Transform ElementsContainer;
    public Transform TypesContainer;
    public Transform PerksContainer;
    public SpriteRenderer Background;
    public SpriteRenderer Border;
    public SpriteRenderer PerkBackground;
    public SpriteRenderer PerkGradient;
    public GameObject BackgroundRoot;

    [Header("References - Assets")]
    public LabelWithIcon LabelPrefab;

    [Header("Settings")]
    public float ItemHeight = 10f;
    /// <summary>
    /// Extra height given to the boxes for monsters that do not belong to the player.
    /// </summary>
    public float BoxSizeIncreaseForEnemies;
    Vector3 perkTextPosition;
    float perkTextOffset;
    #endregion


    #region Fields
    List<LabelWithIcon> elementLabels;
    List<LabelWithIcon> typeLabels;
    List<LabelWithIcon> perkLabels;

    /// <summary>
    /// Set once the original sizes below have been captured, so later calls measure from the prefab
    /// sizes instead of from a box that is already enlarged.
    /// </summary>
    bool initializedOriginalBackground;
    Vector2 originalBackgroundSize;
    Vector3 originalBackgroundOffset;
    Vector2 originalPerkBackgroundSize;
    Vector2 originalPerkGradientSize;
    #endregion


    #region Runtime
    public void Init(Monster monster)
    {
        UpdateElements(monster.SkillManager.GetElements());
        UpdateTypes(monster.SkillManager.GetMonsterTypes());
        UpdatePerks(monster);
        // The background goes last and depends only on the owner, not on the label counts.
        UpdateBackground(monster);
    }
    #endregion


    #region Elements
    void UpdateElements(List<EElement> elements)
    {
        if (ElementsContainer == null)
            return;

        ClearElements();
        PopulateElements(elements);
        UpdateElementPositions();
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, so old children can still sit in the
    /// container. Layout reads only elementLabels, so those old children do not move the new
    /// labels.
    /// </summary>
    void ClearElements()
    {
        // Clear Container
        foreach (Transform child in ElementsContainer)
            Destroy(child.gameObject);

        // Clear Saved Items
        if (elementLabels == null)
            elementLabels = new List<LabelWithIcon>();
        else
            elementLabels.Clear();
    }

    void PopulateElements(List<EElement> elements)
    {
        foreach (EElement element in elements)
        {
            LabelWithIcon item = Instantiate(LabelPrefab, ElementsContainer);

            // An element whose enum value has no icon at that index gets a placeholder label with
            // no icon instead of an out-of-range lookup.
            if ((int)element >= Prefabs.Instance.ElementIcons.Count)
                item.SetContent("?????", null);
            else
                item.SetContent(Loca.TEXT(element.ToString()), Prefabs.Instance.ElementIcons[(int)element]);
            elementLabels.Add(item);
        }
    }

    /// <summary>
    /// Stacks the labels downward from the container's origin, keeping each label's own z so the
    /// prefab's depth is kept.
    /// </summary>
    void UpdateElementPositions()
    {
        float height = 0f;
        foreach (LabelWithIcon element in elementLabels)
        {
            // Position
            Vector3 itemPosition = Vector3.down * height;
            itemPosition.z = element.transform.localPosition.z;
            element.transform.localPosition = itemPosition;

            height += ItemHeight;
        }
    }
    #endregion


    #region Monster Types
    void UpdateTypes(List<GameObject> monsterTypes)
    {
        if (TypesContainer == null)
            return;

        ClearTypes();
        PopulateTypes(monsterTypes);
        UpdateTypePositions();
    }

    void ClearTypes()
    {
        // Clear Container
        foreach (Transform child in TypesContainer)
            Destroy(child.gameObject);

        // Clear Saved Items
        if (typeLabels == null)
            typeLabels = new List<LabelWithIcon>();
        else
            typeLabels.Clear();
    }

    void PopulateTypes(List<GameObject> monsterTypes)
    {
        foreach (GameObject typeGO in monsterTypes)
        {
            // Entries without a MonsterType component get no label.
            MonsterType type = typeGO.GetComponent<MonsterType>();
            if (type == null)
                continue;

            LabelWithIcon item = Instantiate(LabelPrefab, TypesContainer);
            item.SetContent(Loca.TEXT(type.GetName()), type.TypeIcon);
            // Hovering the label shows the type's name, description and icon, but only while
            // MonsterInfo.CanProcessInput returns true.
            item.gameObject.AddComponent<MouseHoverTrigger>().Initialize(item.Label.renderer,
                                                                    type.GetName(),
                                                                    type.GetDescription(),
                                                                    type.TypeIcon,
                                                                    UIController.Instance.MonsterInfo.CanProcessInput);
            typeLabels.Add(item);
        }
    }

    void UpdateTypePositions()
    {
        float height = 0f;
        foreach (LabelWithIcon element in typeLabels)
        {
            // Position
            Vector3 itemPosition = Vector3.down * height;
            itemPosition.z = element.transform.localPosition.z;
            element.transform.localPosition = itemPosition;

            height += ItemHeight;
        }
    }
    #endregion


    #region Perks
    void UpdatePerks(Monster monster)
    {
        if (PerksContainer == null)
            return;

        ClearPerks();
        PopulatePerks(monster);
        UpdatePerkPositions();
    }

    /// <summary>
    /// Enemies get taller boxes than player monsters. For example, with an increase of 20, the
    /// background, border and perk boxes grow by 20 and the root moves down by 10, so a box centred
    /// on the root keeps its top edge.
    /// </summary>
    void UpdateBackground(Monster monster)
    {
        if (Background == null || BackgroundRoot == null)
            return;

        // Captured on the first call only; later calls add the increase to these values, so it
        // never builds up.
        if (!initializedOriginalBackground)
        {
            originalBackgroundSize = Background.size;
            originalBackgroundOffset = BackgroundRoot.transform.localPosition;
            originalPerkBackgroundSize = PerkBackground.size;
            originalPerkGradientSize = PerkGradient.size;
            initializedOriginalBackground = true;
        }

        // Player monsters get the captured sizes back, which undoes the enlargement after an enemy
        // was shown.
        if (monster.BelongsToPlayer)
        {
            Background.size = originalBackgroundSize;
            Border.size = originalBackgroundSize;
            BackgroundRoot.transform.localPosition = originalBackgroundOffset;
            PerkBackground.size = originalPerkBackgroundSize;
            PerkGradient.size = originalPerkGradientSize;
        }
        else
        {
            Background.size = (originalBackgroundSize + new Vector2(0, BoxSizeIncreaseForEnemies));
            Border.size = (originalBackgroundSize + new Vector2(0, BoxSizeIncreaseForEnemies));
            BackgroundRoot.transform.localPosition = originalBackgroundOffset + new Vector3(0, - BoxSizeIncreaseForEnemies / 2, 0);
            PerkBackground.size = originalPerkBackgroundSize + new Vector2(0, BoxSizeIncreaseForEnemies);
            PerkGradient.size = originalPerkGradientSize + new Vector2(0, BoxSizeIncreaseForEnemies);
        }
    }

    void ClearPerks()
    {
        // Clear Container
        foreach (Transform child in PerksContainer)
            Destroy(child.gameObject);

        // Clear Saved Items
        if (perkLabels == null)
            perkLabels = new List<LabelWithIcon>();
        else
            perkLabels.Clear();
    }

    /// <summary>
    /// One label per perk, showing its short description; the hover trigger receives the whole
    /// perk.
    /// </summary>
    void PopulatePerks(Monster monster)
    {
        for(int i = 0; i < monster.Stats.Perks.Count; i++)
        {
            LabelWithIcon item = Instantiate(LabelPrefab, PerksContainer);
            item.SetContent(Loca.TEXT(monster.Stats.Perks[i].GetShortDescription()), null);
            item.gameObject.AddComponent<MouseHoverTrigger>().Initialize(item.Label.renderer,
                                                                        monster.Stats.Perks[i],
                                                                        UIController.Instance.MonsterInfo.CanProcessInput);
            perkLabels.Add(item);
        }
    }

    /// <summary>
    /// Uses the same downward stacking as the element and type columns.
    /// </summary>
    void UpdatePerkPositions()
    {
        float height = 0f;
        foreach (LabelWithIcon element in perkLabels)
        {
            // Position
            Vector3 itemPosition = Vector3.down * height;
            itemPosition.z = element.transform.localPosition.z;
            element.transform.localPosition = itemPosition;

            height += ItemHeight;
        }
    }
    #endregion
}
