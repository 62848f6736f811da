/*
 * Converts inspector tween settings into PositionTweenData and starts a PositionTween on the VFX's
 * caster, its single target, or every monster of a target list. Start and end points are the
 * mover's local position at that moment plus the offsets. Members of a list get a delay that grows
 * with their index. Start uses StartingTween only when Initialize has not already run, and the
 * static StartTween adds this component to an object on demand.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(VFX))]
public class VFXPositionTween : MonoBehaviour
{
    public enum TargetType { Caster, Target }

    [Serializable]
    public class VFXPositionTweenData
    {
        public Vector3 StartOffset;
        public Vector3 EndOffset;
        public float Duration;
        public PositionTweenType Type;
        [DrawIf(nameof(Type), PositionTweenType.Custom)]
        public AnimationCurve CustomTween;
        public float Delay;
        public float PerMonsterDelay;
        public float JumpOffset;
        [DrawIf(nameof(Type), PositionTweenType.Custom)]
        public AnimationCurve CustomJumpTween;
    }

    /// <summary>
    /// Chooses who moves: the caster, or the VFX target.
    /// </summary>
    public TargetType Type;

    public VFXPositionTweenData StartingTween;

    private VFX parentVFX;

    /// <summary>
    /// Set by Initialize so that Start does not start StartingTween over a tween already given.
    /// </summary>
    private bool initialized;

    private void Start() {
        if (!initialized) {
            Initialize(StartingTween);
        }
    }

    // Used to initialize a tween on the caster or target
    public void Initialize(VFXPositionTweenData tweenData)
    {
        initialized = true;
        // Looked up on each call because Initialize may run before Start.
        parentVFX = GetComponent<VFX>();

        if (Type == TargetType.Caster)
        {
            // Both points come from the caster's local position when this runs, so later movement
            // of the caster does not shift them.
            PositionTweenData data = new PositionTweenData
            {
                startPosition = parentVFX.Caster.transform.localPosition + tweenData.StartOffset,
                endPosition = parentVFX.Caster.transform.localPosition + tweenData.EndOffset,
                duration = tweenData.Duration,
                type = tweenData.Type,
                delay = tweenData.Delay,
                customTween = tweenData.CustomTween,
                customJumpTween = tweenData.CustomJumpTween,
                JumpHeight = tweenData.JumpOffset,
            };

            PositionTween.StartTween(parentVFX.Caster.gameObject, data);
        }
        else if (Type == TargetType.Target)
        {
            // A Target of any other type starts no tween.
            if (parentVFX.Target is Monster monster)
            {
                PositionTweenData data = new PositionTweenData
                {
                    startPosition = monster.transform.localPosition + tweenData.StartOffset,
                    endPosition = monster.transform.localPosition + tweenData.EndOffset,
                    duration = tweenData.Duration,
                    type = tweenData.Type,
                    delay = tweenData.Delay,
                    customTween = tweenData.CustomTween,
                    customJumpTween = tweenData.CustomJumpTween,
                    JumpHeight = tweenData.JumpOffset,
                };

                PositionTween.StartTween(monster.gameObject, data);
            }
            else if (parentVFX.Target is MonsterList monsterList)
            {
                // Index of the current monster, used to stagger delays: PerMonsterDelay 0.1 puts
                // the third monster's start at Delay + 0.2.
                var count = 0;
                foreach (var target in monsterList.Monsters)
                {
                    PositionTweenData data = new PositionTweenData
                    {
                        startPosition = target.transform.localPosition + tweenData.StartOffset,
                        endPosition = target.transform.localPosition + tweenData.EndOffset,
                        duration = tweenData.Duration,
                        type = tweenData.Type,
                        delay = tweenData.Delay + (count * tweenData.PerMonsterDelay),
                        customTween = tweenData.CustomTween,
                        customJumpTween = tweenData.CustomJumpTween,
                        JumpHeight = tweenData.JumpOffset,
                    };

                    PositionTween.StartTween(target.gameObject, data);
                    count++;
                }
            }
        }
    }

    // Starting the tweening on a gameObject
    public static void StartTween(GameObject gameObject, VFXPositionTweenData tweenData)
    {
        if (gameObject == null) {
            return;
        }

        // Reuses an existing component on the object, and each call runs Initialize again with the
        // new data.
        var vfxPositionTween = gameObject.GetComponent<VFXPositionTween>();
        if (vfxPositionTween == null) {
            vfxPositionTween = gameObject.AddComponent<VFXPositionTween>();
        }

        vfxPositionTween.Initialize(tweenData);
    }
}
