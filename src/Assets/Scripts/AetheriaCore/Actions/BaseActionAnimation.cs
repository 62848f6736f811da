/*
 * Defines the queue item that deals damage: when BaseAction's queue reaches its scheduled time,
 * the source monster hits the target with the stored damage, elements and source.
 */
using System.Collections.Generic;
using UnityEngine;

public class DamageQueueItem : ActionQueueItem {
    public CombinedStat Damage { get; set; }
    public List<EElement> Elements { get; set; }
    public Referenceable Source { get; set; }
    public SkillInstance SourceSkillInstance { get; set; }
    public Monster SourceMonster { get; set; }
    public int AdditionalStagger { get; set; }

    public bool IsHybrid { get; set; }

    /// <summary>
    /// The base damage becomes an additive modifier that never resets.
    /// </summary>
    public DamageQueueItem(Monster sourceMonster, Monster target, int baseDamage, List<EElement> elements, Referenceable source, SkillInstance sourceSkillInstance = null) {
        Damage = new CombinedStat();
        SourceMonster = sourceMonster;
        SourceSkillInstance = sourceSkillInstance;
        Target = target;
        Damage.Add(SourceMonster, source, baseDamage, CombinedStat.EModifyType.Add, EVariableResetType.Never);
        Elements = elements;
        Source = source;
    }

    /// <summary>
    /// Copies an existing combined damage stat; SourceSkillInstance stays null with this
    /// constructor.
    /// </summary>
    public DamageQueueItem(Monster sourceMonster, Monster target, CombinedStat baseDamage, List<EElement> elements, Referenceable source) {
        Damage = new CombinedStat();
        SourceMonster = sourceMonster;
        Target = target;
        Damage.Add(baseDamage);
        Elements = elements;
        Source = source;
    }

    /// <summary>
    /// The float returned by the hit is discarded here.
    /// </summary>
    public override void Execute(BaseAction action) {
        HitTargetMonster(action);
    }

    public float HitTargetMonster(BaseAction action) {
        return SourceMonster.HitEnemy(Target, action, Damage, Elements, Source, SourceSkillInstance, AdditionalStagger, false);
    }
}
