/*
 * Reports actions of ActionType as blocked and shows a visual while the source buff lasts. On
 * gaining that buff it spawns VisualPrefab under the target, mirrored to its direction, and
 * registers it in SkillManager.References under the buff's name so only one exists. After a
 * matching enemy action, one stack is removed and the visual is destroyed once the buff is gone;
 * combat end destroys it too.
 */
using UnityEngine;

public class PassiveBlockAttack : PassiveEffect
{
    public EActionType ActionType;
    public GameObject VisualPrefab;
    public Vector3 VisualOffset;

    public override void OnGainBuff(PassiveInstance instance, Buff buff, int stacks, Monster source)
    {
        if (buff == instance.Source && instance.Target.SkillManager.References.ContainsKey(instance.Buff.Name.ToString()) == false)
        {
            var visual = Instantiate(VisualPrefab);
            visual.transform.SetParent(instance.Target.transform);
            visual.GetComponent<SpriteRenderer>().flipX = instance.Target.MonsterDirection == -1;
            // Offset is mirrored by the monster's direction, then moved by -0.5 on z.
            visual.transform.localPosition = Utils.VectorDirection(VisualOffset, instance.Target.MonsterDirection) + new Vector3(0, 0, -0.5f);
            instance.Target.SkillManager.References.Add(instance.Buff.Name.ToString(), visual);
        }
    }

    public override bool BlocksActionEffect(PassiveInstance instance, BaseAction action) {
        return action.IsActionType(ActionType);
    }

    public override void OnEnemyActionFinished(PassiveInstance instance, BaseAction action)
    {
        if (action.IsActionType(ActionType))
        {
            var attackAdditionalDamage = action.GetComponent<ActionAdditionalDamage>();
            // && binds tighter than ||, so any AllEnemies action, or an AllOtherEnemies damage
            // override, counts even without targeting this monster.
            if ((action.Target as Monster) == instance.Target &&  action.TargetType == ETargetType.SingleEnemy || 
                action.TargetType == ETargetType.AllEnemies ||
                attackAdditionalDamage != null && attackAdditionalDamage.OverrideTarget && attackAdditionalDamage.Target == ETargetType.AllOtherEnemies )
            {
                instance.Target.BuffManager.RemoveBuff(instance.Source as Buff, 1);
                if (instance.Target.BuffManager.GetBuff(instance.Source as Buff) == null)
                {
                    Destroy(instance.Target.SkillManager.References[instance.Buff.Name.ToString()]);
                    instance.Target.SkillManager.References.Remove(instance.Buff.Name.ToString());
                }
            }
        }
    }

    public override void OnCombatEnd(PassiveInstance instance)
    {
        Destroy(instance.Target.SkillManager.References[instance.Buff.Name.ToString()]);
        instance.Target.SkillManager.References.Remove(instance.Buff.Name.ToString());
    }
}
