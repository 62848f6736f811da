using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A visual effect in combat. It knows its caster, target and action (read by the VFX* components on the same object),
/// spawns its child effects over time and destroys itself after its duration unless DontAutoDestroy is set.
/// </summary>
public class VFX : MonoBehaviour
{
    [Serializable]
    public class ChildVFX
    {
        public GameObject VFX;
        public float Delay;
        [Tooltip("Spawn at every targeted monster; otherwise at the caster.")]
        public bool SpawnAtTarget = true;
        public bool UseSpawnCount;
        [DrawIf("UseSpawnCount", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
        public ESpawnCountType SpawnCountType;
        [DrawIf("UseSpawnCount", true, DrawIfAttribute.DisablingType.DontDraw, DrawIfAttribute.ComparisonType.Equals)]
        public float DelayBetweenSpawns = 0.1f;
    }

    private class PendingSpawn
    {
        public ChildVFX Child;
        public Monster Monster;
        public float Time;
    }

    public float Duration = 1f;
    [Tooltip("Time after the start at which the effect visibly hits; triggers wait for it.")]
    public float ImpactTime;
    public List<ChildVFX> Children = new List<ChildVFX>();

    public bool DontAutoDestroy { get; set; }
    public Monster Caster { get; set; }
    public ITargetable BaseTarget { get; set; }
    public BaseAction Action { get; set; }
    public float Timer { get; set; }

    private ITargetable target;
    private List<PendingSpawn> pendingSpawns;

    /// <summary>
    /// The monster (or monsters) this effect is shown on; the base target unless set for a single monster.
    /// </summary>
    public ITargetable Target
    {
        get => target ?? BaseTarget;
        set => target = value;
    }

    private void Update()
    {
        // The VFX of an action prefab (on the same object as the BaseAction) waits until the action is started with it
        if (Action == null && GetComponent<BaseAction>() != null)
        {
            return;
        }

        if (pendingSpawns == null && (Caster != null || BaseTarget != null))
        {
            PrepareChildren();
        }

        Timer += Time.deltaTime;

        if (pendingSpawns != null)
        {
            for (int i = 0; i < pendingSpawns.Count; i++)
            {
                if (Timer >= pendingSpawns[i].Time)
                {
                    SpawnChild(pendingSpawns[i]);
                    pendingSpawns.RemoveAt(i);
                    i--;
                }
            }
        }

        if (Timer >= Duration && !DontAutoDestroy && (pendingSpawns == null || pendingSpawns.Count == 0))
        {
            Destroy(gameObject);
        }
    }

    private void PrepareChildren()
    {
        pendingSpawns = new List<PendingSpawn>();
        foreach (ChildVFX child in Children)
        {
            // pre-action effects are spawned by the action before it starts (PreActionVFX)
            if (child.VFX == null || child.VFX.GetComponent<PreActionVFX>() != null)
            {
                continue;
            }

            int spawnCount = child.UseSpawnCount && Action != null ? Action.GetVFXSpawnCount(child.SpawnCountType) : 1;
            List<Monster> monsters = child.SpawnAtTarget ? GetTargetMonsters() : new List<Monster> { Caster };
            foreach (Monster monster in monsters)
            {
                for (int i = 0; i < spawnCount; i++)
                {
                    pendingSpawns.Add(new PendingSpawn { Child = child, Monster = monster, Time = child.Delay + i * child.DelayBetweenSpawns });
                }
            }
        }
    }

    private List<Monster> GetTargetMonsters()
    {
        if (Target is Monster monster)
        {
            return new List<Monster> { monster };
        }

        if (Target is MonsterList monsterList)
        {
            return new List<Monster>(monsterList.Monsters);
        }

        return new List<Monster>();
    }

    private void SpawnChild(PendingSpawn spawn)
    {
        if (spawn.Monster == null)
        {
            return;
        }

        VFX child = Play(spawn.Child.VFX, spawn.Monster.GetCenterPosition(), Vector3.one, spawn.Monster.MonsterDirection == -1, false, Caster, spawn.Monster);
        child.BaseTarget = BaseTarget;
        child.Action = Action;
    }

    #region Static

    public static VFX Play(GameObject prefab, Monster monster)
    {
        if (monster == null)
        {
            return null;
        }

        return Play(prefab, monster.GetCenterPosition(), Vector3.one, monster.MonsterDirection == -1, false, monster, monster);
    }

    public static VFX Play(GameObject prefab, Vector3 position)
    {
        return Play(prefab, position, Vector3.one, false, false, null, null);
    }

    /// <summary>
    /// Spawns the effect prefab at the position. flipX mirrors it; attachToTarget makes it follow the target monster.
    /// </summary>
    public static VFX Play(GameObject prefab, Vector3 position, Vector3 scale, bool flipX, bool attachToTarget, Monster caster, Monster target)
    {
        if (prefab == null)
        {
            return null;
        }

        GameObject instance = Instantiate(prefab, position, Quaternion.identity);
        instance.transform.localScale = new Vector3(flipX ? -scale.x : scale.x, scale.y, scale.z);
        if (attachToTarget && target != null)
        {
            instance.transform.SetParent(target.transform, true);
        }

        VFX vfx = instance.GetComponent<VFX>();
        if (vfx == null)
        {
            vfx = instance.AddComponent<VFX>();
        }

        vfx.Caster = caster;
        vfx.Target = target;
        vfx.BaseTarget = target;
        return vfx;
    }

    #endregion
}
