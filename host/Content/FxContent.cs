using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The game's visual effect prefabs in their plainest form: an action's hit effect (target outline and a screen shake), with a
    /// blank sprite and placeholder clips. Built like the prefabs hold them; the game's own components do the rest.
    /// </summary>
    public static class FxContent
    {
        private static Sprite blankSprite;

        public static Sprite BlankSprite
        {
            get
            {
                if (blankSprite == null)
                    blankSprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 1f);
                return blankSprite;
            }
        }

        /// <summary>A placeholder animation clip of the given length (no sprites).</summary>
        public static AnimationClip Clip(string name, float length, bool loop = false)
        {
            return new AnimationClip { name = name, length = length, isLooping = loop };
        }

        /// <summary>
        /// A hit effect prefab (a VFX): the targeted monster's outline flashes white for a quarter second and the screen shakes once.
        /// </summary>
        public static GameObject HitVfx(string name = "HitVFX", float duration = 0.5f)
        {
            GameObject prefab = EngineHost.CreatePrefab(name);
            GameScenes.Add<SpriteRenderer>(prefab).sprite = BlankSprite;
            VFX vfx = GameScenes.Add<VFX>(prefab);
            vfx.Duration = duration;
            VFXOutline outline = GameScenes.Add<VFXOutline>(prefab);
            outline.ParentVFX = vfx;
            outline.Type = VFXOutline.TargetType.Target;
            outline.Duration = 0.25f;
            outline.OutlineColor = Color.white;
            ScreenShakeTrigger shake = GameScenes.Add<ScreenShakeTrigger>(prefab);
            shake.Source = EVFXScreenShakeSource.Custom;
            shake.Type = EVFXScreenShakeType.PlayOnce;
            shake.Amplitude = 2f;
            shake.Frequency = 1f;
            shake.Duration = 0.2f;
            shake.BlendOverLifetime = AnimationCurve.Linear(0f, 1f, 1f, 0f);
            return prefab;
        }

        /// <summary>
        /// Gives an action prefab its VFX: when the action starts (BaseAction sets caster, target and action on it) the hit effect
        /// is spawned on each targeted monster after the delay.
        /// </summary>
        public static VFX AddActionVfx(GameObject actionPrefab, GameObject hitVfx = null, float delay = 0.1f)
        {
            VFX vfx = GameScenes.Add<VFX>(actionPrefab);
            vfx.Duration = 1f;
            vfx.Children = new List<VFX.ChildVFX>
            {
                new VFX.ChildVFX { VFX = hitVfx ?? HitVfx(actionPrefab.name + "_Hit"), Delay = delay, SpawnAtTarget = true },
            };
            return vfx;
        }
    }
}
