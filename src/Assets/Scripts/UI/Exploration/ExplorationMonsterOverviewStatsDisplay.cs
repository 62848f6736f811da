/*
 * Lists a monster's elements and types for a given shift as two vertical columns of icon labels.
 * Init rebuilds both columns the same way: destroy the container's children, instantiate one label
 * per entry and record it in a list, then stack the listed labels downward by ItemHeight in list
 * order. The lists are created on first use and hold only the labels made by the latest call. Type
 * labels also get a hover trigger that carries the type's name, description and icon.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class ExplorationMonsterOverviewStatsDisplay : MonoBehaviour
{
    [Header("Settings")]
    public float ItemHeight = 10f;

    [Header("References - Self")]
    public TextMeshPro ElementsHeader;
    public TextMeshPro TypesHeader;
    public Transform ElementsContainer;
    public Transform TypesContainer;

    [Header("References - Assets")]
    public LabelWithIcon LabelPrefab;

    private List<LabelWithIcon> elementLabels;
    private List<LabelWithIcon> typeLabels;

    public void Init(Monster monster, EMonsterShift shift)
    {
        UpdateElements(monster.SkillManager.GetElements(shift));
        UpdateTypes(monster.SkillManager.GetMonsterTypes(shift));
    }

    private void UpdateElements(List<EElement> elements)
    {
        ClearElements();
        PopulateElements(elements);
        UpdateElementPositions();
    }

    private void ClearElements()
    {
        // Destroy takes effect at the end of the frame, so the old children still sit in the
        // container during this call. That is why the layout works from the label list rather than
        // from the container.
        foreach (Transform child in ElementsContainer)
            Destroy(child.gameObject);

        if (elementLabels == null)
            elementLabels = new List<LabelWithIcon>();
        else
            elementLabels.Clear();
    }

    private void PopulateElements(List<EElement> elements)
    {
        foreach (var e in elements)
        {
            LabelWithIcon label = Instantiate(LabelPrefab, ElementsContainer);
            // Elements map to icons by their integer value. An element beyond the icon list gets a
            // placeholder label with no icon, which keeps one row per element.
            if ((int)e < Prefabs.Instance.ElementIcons.Count)
            {
                label.SetContent(Loca.TEXT(e.ToString()), Prefabs.Instance.ElementIcons[(int)e]);
            }
            else
            {
                label.SetContent("?????", null);
            }
            elementLabels.Add(label);
        }
    }


    private void UpdateElementPositions()
    {
        Vector3 localPos;
        float height = 0;
        foreach (var e in elementLabels)
        {
            // Each label moves down by ItemHeight and keeps its own z; with an ItemHeight of 10,
            // three labels sit at y 0, -10 and -20.
            localPos = Vector3.down * height;
            localPos.z = e.transform.localPosition.z;
            e.transform.localPosition = localPos;
            height += ItemHeight;
        }
    }

    private void UpdateTypes(List<GameObject> monsterTypes)
    {
        ClearTypes();
        PopulateTypes(monsterTypes);
        UpdateTypePositions();
    }

    private void ClearTypes()
    {
        foreach (Transform child in TypesContainer)
            Destroy(child.gameObject);

        if (typeLabels == null)
            typeLabels = new List<LabelWithIcon>();
        else
            typeLabels.Clear();
    }

    private void PopulateTypes(List<GameObject> monsterTypes)
    {
        MonsterType monsterTypeObject;
        foreach (var e in monsterTypes)
        {
            monsterTypeObject = e.GetComponent<MonsterType>();

            // Type objects without a MonsterType component are skipped, so this column can hold
            // fewer labels than there are entries.
            if (monsterTypeObject == null)
            {
                continue;
            }

            LabelWithIcon label = Instantiate(LabelPrefab, TypesContainer);
            label.SetContent(Loca.TEXT(monsterTypeObject.GetName()), monsterTypeObject.TypeIcon);
            // The trigger is added at runtime to each new label and is hooked to the label text's
            // renderer. It receives the name exactly as GetName returns it, while the visible
            // label shows that name through Loca.TEXT.
            MouseHoverTrigger hoverTrigger = label.gameObject.AddComponent<MouseHoverTrigger>();
                hoverTrigger.Initialize(label.Label.renderer, monsterTypeObject.GetName(), monsterTypeObject.GetDescription(), monsterTypeObject.TypeIcon, UIController.Instance.MonsterShrineMenu.CanProcessInput);

            typeLabels.Add(label);
        }
    }

    private void UpdateTypePositions()
    {
        Vector3 localPos;
        float height = 0;
        foreach (var e in typeLabels)
        {
            // Uses the same stacking as the element column, applied to the type labels.
            localPos = Vector3.down * height;
            localPos.z = e.transform.localPosition.z;
            e.transform.localPosition = localPos;
            height += ItemHeight;
        }
    }
}
