/*
 * Describes a monster type: its enum value, localized description, flags, icon, and the traits and
 * actions it lists. OnValidate copies the icon from AssociatedBuff whenever one is set. HasAction
 * and HasTrait match by ID and Name together rather than by reference.
 */
using System.Collections.Generic;
using UnityEngine;

public class MonsterType : MonoBehaviour
{
    public EMonsterType Type;
    [TextArea(2, 5)] [Localisation]
    public string Description;

    public bool RequiredToLearnActions;
    public bool IsDisplayedInTooltip;
    public bool DontUseForLists;
    /// <summary>
    /// Read by BaseSkill.GetSkillWeight, which skips types without it when scoring allies' skills.
    /// </summary>
    public bool InfluencesAllyTraits;
    public Buff AssociatedBuff;
    public Sprite TypeIcon;
    
    [ReadOnlyList]
    public List<Trait> Traits;
    [ReadOnlyList]
    public List<BaseAction> Actions;

    public string GetName()
    {
        return Loca.GetTypeName(Type);
    }

    public string GetDescription()
    {
        return Loca.Localize(Description);
    }

    private void OnValidate()
    {
        if (AssociatedBuff == null)
        {
            return;
        }
        TypeIcon = AssociatedBuff.GetIcon();
    }

    public bool HasAction(BaseAction otherAction)
    {
        foreach (var typeAction in Actions)
        {
            // Both ID and Name must match, so separate copies of the same skill still count.
            if (typeAction.ID == otherAction.ID && typeAction.Name == otherAction.Name)
            {
                return true;
            }
        }
        return false;
    }
    
    public bool HasTrait(Trait otherTrait)
    {
        foreach (var typeTrait in Traits)
        {
            if (typeTrait.ID == otherTrait.ID && typeTrait.Name == otherTrait.Name)
            {
                return true;
            }
        }
        return false;
    }

}
