/*
 * Builds the trait box for a monster. It creates one row per trait not marked HideInInspector, or
 * a single placeholder row from EmptyTraitPrefab when none remain. The rows are stacked downward
 * and the background is resized to fit. Init must run before GetItems, which the info menu uses to
 * make the rows selectable.
 */
using System.Collections.Generic;
using UnityEngine;

public class ExplorationMonsterInfoTraitList : MonoBehaviour
{
    #region Inspector
    [Header("References - Self")]
    public Transform TraitsContainer;
    public SpriteRenderer BackgroundBox;
    public SpriteRenderer BackgroundBorder;

    [Header("References - Assets")]
    public ExplorationMonsterInfoTraitDescription TraitPrefab;

    [Header("Settings")]
    public float EntryBuffer = 8;
    public float Margins = 6;
    public float DividerHeight = 3;
    public float MinEntryHeight = 16;
    #endregion


    #region Fields
    float totalHeight;
    #endregion


    #region Properties
    public Monster Monster { get; private set; }
    List<ExplorationMonsterInfoTraitDescription> traitItems;
    #endregion


    #region Runtime
    public void Init(Monster monster)
    {
        Monster = monster;

        traitItems = new List<ExplorationMonsterInfoTraitDescription>();

        ClearTraits();
        PopulateTraits();
        AdjustBoxSize();
    }

    void ClearTraits()
    {
        // Clear Container
        foreach (Transform child in TraitsContainer)
            Destroy(child.gameObject);
        // DetachChildren empties the container at once, because Destroy waits until the end of the
        // frame.
        TraitsContainer.DetachChildren();

        traitItems.Clear();
    }

    void PopulateTraits()
    {
        List<SkillInstance> traits = new List<SkillInstance>();
        foreach(PassiveInstance trait in Monster.SkillManager.Traits)
        {
            if(!trait.HideInInspector)
                traits.Add(trait);
        }

        // The placeholder keeps the list from ever being empty, so the box always has at least one
        // row.
        if(traits.Count == 0)
            traits.Add(new PassiveInstance(WorldData.Instance.GetReferenceable(TraitPrefab.EmptyTraitPrefab.GetComponent<Trait>().ID, false), Monster));

        totalHeight = 0f;
        for (int i = 0; i < traits.Count; i++)
        {
            ExplorationMonsterInfoTraitDescription createdTrait = Instantiate(TraitPrefab, TraitsContainer);
            // A trait counts as the signature trait when its ID matches the signature trait's ID;
            // with no signature trait, ?. yields null and the match fails. Every row except the
            // last shows its divider.
            createdTrait.SetTrait(traits[i],
                Monster.SkillManager.SignatureTraitInstance?.Trait.ID == traits[i].Trait.ID, i < traits.Count - 1);
            // Forces TextMeshPro to lay out the text now, so textBounds below holds the real
            // height.
            createdTrait.TraitName.ForceMeshUpdate();
            createdTrait.transform.localPosition = new Vector3(0f, -totalHeight, 0f);
            // Example with the default settings: text 12 high gives an entry height of 16, the
            // divider sits at -24, and the next row starts 27 lower.
            float singleEntryHeight = Mathf.Max(MinEntryHeight, createdTrait.TraitName.textBounds.size.y);
            createdTrait.Divider.transform.localPosition = new Vector3(0, - (singleEntryHeight + EntryBuffer), createdTrait.Divider.transform.localPosition.z);
            totalHeight += singleEntryHeight + DividerHeight + EntryBuffer;

            traitItems.Add(createdTrait);
        }
    }

    void AdjustBoxSize()
    {
        // The last row's divider is hidden, so its height is taken off. One row of 16 gives 6 * 2
        // + 27 - 3 = 36.
        float newHeight = Margins * 2 + totalHeight - DividerHeight;
        float oldWidth = BackgroundBox.size.x;
        BackgroundBox.size = new Vector2(oldWidth, newHeight);
        BackgroundBorder.size = new Vector2(oldWidth, newHeight);
    }
    #endregion


    #region Getter
    public List<ExplorationMonsterInfoTraitDescription> GetItems() { return traitItems; }
    #endregion
}
