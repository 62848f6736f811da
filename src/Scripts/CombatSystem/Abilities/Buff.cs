/*
 * Component that defines one buff or debuff: its localised name and description, icons, stack
 * limit, behaviour flags and apply effects. InitializeReferenceable collects the PassiveEffect
 * components and the optional RandomBuff on the same GameObject. GetDescription later reads that
 * list. ApplyBuff plays the apply VFX and sound on a target unless combat is only being previewed.
 */
using System;
using System.Collections.Generic;
using AK.Wwise;
using UnityEngine;

public class Buff : Referenceable , IMenuListDisplayable
{
    public List<PassiveEffect> PassiveEffectList { get; set; }

    public RandomBuff RandomBuff { get; private set; }

    [Localisation] public string Name;

    public EBuffType BuffType;

    public int MaxStacks = -1;
    
    public Sprite Icon;
    public Sprite MonsterHUDIcon;
    public Sprite MonsterHUDIconSmall;

    public bool IsCrowdControl;
    public bool RemovedAfterMonsterAction;

    public bool RemoveAtRoundStart;
    public bool IsDamagingBuff;
    public bool IsAfflictionDebuff;

    public GameObject VFXApply;
    public AK.Wwise.Event SfxApply;

    [TextArea(2,5)]
    [Localisation]
    public string Description;
    
    /// <summary>
    /// PassiveEffectList is filled only here, so it stays null until this has run.
    /// </summary>
    public override void InitializeReferenceable()
    {
        base.InitializeReferenceable();
        PassiveEffectList = new List<PassiveEffect>();
        PassiveEffectList.AddRange(GetComponents<PassiveEffect>());
        RandomBuff = GetComponent<RandomBuff>();
    }

    public int GetMaxStackCount()
    {
        return MaxStacks;
    }
    
    public string GetName()
    {
        return GetName(false);
    }

    public string GetName(bool includeBraces)
    {
        if (includeBraces)
        {
            return "{" + Loca.Localize(Name) + "}";

        }

        return Loca.Localize(Name);
    }

    public string GetTemporaryName(bool includeBraces = false)
    {
        if (includeBraces)
        {
            // The braced variant wraps the whole formatted text, giving "{" + text + "}".
            return "{" + Loca.TEXT_FORMAT("Temporary {0}" , GetName()) + "}";

        }

        return Loca.TEXT_FORMAT("Temporary {0}" , GetName());
    }

    public virtual void Display(MenuListItem menuItem){}

    
    public virtual string GetInfoText()
    {
        return string.Empty;
    }

    public virtual Sprite GetIcon()
    {
        return Icon;
    }

    /// <summary>
    /// When any PassiveRetaliateAttack is found, its element string replaces "{0}" in the localised
    /// description and is returned at once. Otherwise the generic parameter replacement is used.
    /// </summary>
    public string GetDescription(SkillInstance instance)
    {
        foreach (var effect in PassiveEffectList)
        {
            if (effect is PassiveRetaliateAttack passiveRetaliateAttack)
            {
                return Loca.Localize(Description).Replace("{0}", passiveRetaliateAttack.GetElementString(instance.IsBreachTheVoid));
            }
        }
        return Utils.ReplaceDescriptionParameters(Description, this, instance);
        
    }

    public void ApplyBuff(Monster target)
    {
        // Previews skip the effects, so simulated outcomes produce no visuals or sound.
        if (CombatStateManager.Instance.IsPreview)
            return;
        
        VFX.Play(VFXApply, target);
        SfxApply.Post(target.gameObject);
    }
}
