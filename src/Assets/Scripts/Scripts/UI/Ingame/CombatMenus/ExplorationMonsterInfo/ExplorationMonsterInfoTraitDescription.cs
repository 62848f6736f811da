/*
 * One selectable trait row that shows a trait's name and icon, an optional signature label, and a
 * divider below it.
 */
using TMPro;
using UnityEngine;

public class ExplorationMonsterInfoTraitDescription : MenuListItem
{
    #region Inspector
    [Header("References - Self")]
    public TextMeshPro TraitName;
    public TextMeshPro TraitType;
    public SpriteRenderer TraitIcon;
    public GameObject Divider;
    public bool AddMouseTrigger;

    [Header("References - Assets")]
    public GameObject EmptyTraitPrefab;
    #endregion


    #region Fields
    public SkillInstance DisplayedTrait;

    /// <summary>
    /// Name position taken from the prefab; SetTrait offsets from it on every call, so repeated
    /// calls do not drift.
    /// </summary>
    Vector3 originalNamePosition;
    #endregion


    #region Runtime
    protected override void Awake()
    {
        base.Awake();
        originalNamePosition = TraitName.transform.localPosition;
    }

    public void SetTrait(SkillInstance trait, bool isSignatureTrait, bool dividerVisible)
    {
        DisplayedTrait = trait;
        TraitName.text = trait.GetName();
        TraitType.text = isSignatureTrait ? Loca.TEXT("Signature Trait") : string.Empty;
        TraitIcon.sprite = trait.GetIcon();
        // IconTitleOffset moves the name sideways; for example, 4 places it 4 units to the right
        // of its prefab position.
        TraitName.transform.localPosition = originalNamePosition + new Vector3(trait.Skill.IconTitleOffset, 0, 0);

        // These hover triggers are gated by the shrine menu's CanProcessInput, not by the monster
        // info menu's.
        if (AddMouseTrigger)
        {
            TraitName.gameObject.AddComponent<MouseHoverTrigger>().Initialize(TraitName.renderer, trait,
                UIController.Instance.MonsterShrineMenu.CanProcessInput);
            TraitIcon.gameObject.AddComponent<MouseHoverTrigger>().Initialize(TraitIcon, trait,
                UIController.Instance.MonsterShrineMenu.CanProcessInput);
        }

        Divider.SetActive(dividerVisible);
    }
    #endregion
}
