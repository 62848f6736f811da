/*
 * Base data and virtual hooks for skills: name, types, icons and flags, with getters subclasses
 * override. CanMonsterLearnSkill requires every AcquisitionRequirement component to pass and, for
 * maverick skills, a monster of each listed type in MonsterManager. GetSkillWeight scores how well
 * the skill fits a monster from type overlap with its permanent skills, a quarter of each other
 * active monster's ally score, and a bonus for actions sharing several types with it.
 */
using System.Collections.Generic;
using UnityEngine;

public class BaseSkill : Referenceable, IMenuListDisplayable, IActionBarDisplayable
{
    public List<GameObject> AppliedBuffs { get; set; }

    [Localisation] 
    public string Name;
    public List<GameObject> Types;
    public bool MaverickSkill;

    public Sprite Icon;
    public Sprite ActionIconBig;
    public Sprite ActionIconSmall;
    public Sprite ActionIconCutSmall;

    public CheatSkillsMenu.ESkillType SkillType;
    public GameObject EnhancedVersion;
    public int IconTitleOffset;

    public override void InitializeReferenceable()
    {
        AppliedBuffs = new List<GameObject>();
    }

    public virtual string GetName()
    {
        return Loca.Localize(Name);
    }
    
    public virtual string GetDescription(SkillInstance instance)
    {
        return string.Empty;
    }

    public virtual string GetInfoText()
    {
        return string.Empty;
    }

    public virtual Sprite GetIcon()
    {
        return Icon;
    }
    
    public virtual Sprite GetBigIcon()
    {
        return ActionIconBig;
    }
    
    public virtual Sprite GetSmallIcon()
    {
        return ActionIconSmall;
    }
    
    public virtual Sprite GetCutSmallIcon()
    {
        return ActionIconCutSmall;
    }

    public virtual void Display(MenuListItem menuItem)
    {
    }

    public virtual bool CanMonsterLearnSkill(Monster monster)
    {
        // Any failing requirement rejects the monster before types are checked.
        foreach (var req in GetComponents<AcquisitionRequirement>())
        {
            if (!req.CanMonsterLearnThis(monster, false))
            {
                return false;
            }
        }

        // Maverick skills need every listed type present among MonsterManager's monsters.
        if (MaverickSkill)
        {
            foreach (var type in Types)
            {
                if (!MonsterManager.Instance.HasMonsterWithType(type))
                {
                    return false;
                }
            }
        }
        return true;
    }

    public virtual bool IsCritEnabler()
    {
        return false;
    }

    public virtual bool IsPurgeEnabler()
    {
        return false;
    }

    public virtual bool IsSummonEnabler(ESummonType summonType = ESummonType.Any)
    {
        return false;
    }

    public float GetSkillWeight(Monster monster, bool isAlly = false)
    {
        // The base of 1 applies only to the scored monster; ally scores start at 0 and grow only
        // from shared types.
        float weight = isAlly ? 0f : 1f;
        foreach (var skill in monster.SkillManager.Skills)
        {
            if (skill.IsTemporary)
            {
                continue;
            }

            foreach (var type in Types)
            {
                // Ally scoring skips types whose MonsterType lacks InfluencesAllyTraits.
                if (isAlly && !type.GetComponent<MonsterType>().InfluencesAllyTraits)
                {
                    continue;
                }
                
                // Each skill adds 0.3 at most, however many types it shares; three matching skills
                // give 1 + 0.9 = 1.9.
                if (skill.Skill.Types.Contains(type))
                {
                    weight += 0.3f;
                    break;
                }
            }
        }

        if (!isAlly)
        {
            foreach (var otherMonster in MonsterManager.Instance.Active)
            {
                if (otherMonster != monster)
                {
                    // Recursion goes one level deep because ally calls skip this block.
                    weight += GetSkillWeight(otherMonster, true) * 0.25f;
                }
            }

            if (this is BaseAction)
            {
                var count = 0;
                foreach (var type in Types)
                {
                    if (monster.SkillManager.HasType(type))
                    {
                        count++;
                    }
                }
                                    
                // Three or more shared types add 0.7, exactly two add 0.5, fewer add nothing.
                if (count > 2)
                {
                    weight += 0.7f;
                }
                else if (count > 1)
                {
                    weight += 0.5f;
                }
            }
        }
        
        return weight;
    }
}
