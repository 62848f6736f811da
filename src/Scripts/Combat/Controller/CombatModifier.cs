/*
 * Base for combat modifiers: every hook is an empty virtual, so subclasses override only the
 * triggers they need.
 */
using System.Collections.Generic;
using UnityEngine;

public class CombatModifier : MonoBehaviour
{
    public virtual void StartCombatTrigger()
    {

    }

    public virtual void StartRoundTrigger()
    {

    }

    public virtual void EndOfCombatResetTrigger()
    {

    }

    public virtual void ModifyOverworldPoisePreview(Monster enemy, List<StaggerDefine> staggerDefines)
    {

    }
}
