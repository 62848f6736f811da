using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The game's visual effect prefabs in their plainest form: sprite effects with a blank sprite and a clip of the effect's length,
    /// the combat feedback controller with its effect prefabs, an action's hit effect (target outline and a screen shake) and the
    /// champion auras. Built like the prefabs hold them; the game's own components do the rest.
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

        /// <summary>A gradient of one colour that fades out over the lifetime.</summary>
        public static Gradient FadeOut(Color color)
        {
            Gradient gradient = new Gradient();
            gradient.SetKeys(
                new[] { new GradientColorKey(color, 0f), new GradientColorKey(color, 1f) },
                new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) });
            return gradient;
        }

        /// <summary>A sprite effect prefab that CosmeticVfxController instantiates: it plays its clip and colour gradient, then destroys itself.</summary>
        public static CosmeticVfxAnimator CosmeticEffect(string name, float length, Color color)
        {
            GameObject prefab = EngineHost.CreatePrefab(name);
            SpriteRenderer renderer = GameScenes.Add<SpriteRenderer>(prefab);
            renderer.sprite = BlankSprite;
            renderer.sharedMaterial = new Material((Shader)null);
            GameScenes.Add<SpriteAnim>(prefab);
            CosmeticVfxAnimator animator = GameScenes.Add<CosmeticVfxAnimator>(prefab);
            animator.Animation = Clip(name, length);
            animator.ColorOverLifetime = FadeOut(color);
            return animator;
        }

        /// <summary>
        /// The combat feedback controller (CosmeticVfxController.Instance): jump, hit, critical hit, landing, turn start, shield,
        /// screen damage, poise break, aether purge and interruption effects.
        /// </summary>
        public static CosmeticVfxController CreateCosmeticVfxController(GameObject parent)
        {
            GameObject controllerObject = parent == null ? new GameObject("CosmeticVfxController") : GameScenes.Child(parent, "CosmeticVfxController");
            CosmeticVfxController controller = GameScenes.Add<CosmeticVfxController>(controllerObject);
            controller.JumpFx = CosmeticEffect("JumpFx", 0.4f, Color.white);
            controller.HitFx = CosmeticEffect("HitFx", 0.3f, Color.white);
            controller.CriticalHitFx = CosmeticEffect("CriticalHitFx", 0.4f, new Color(1f, 0.85f, 0.3f));
            controller.ShieldHitFx = CosmeticEffect("ShieldHitFx", 0.3f, Color.white);
            controller.EnemyTurnStartFx = CosmeticEffect("EnemyTurnStartFx", 0.5f, Color.white);
            controller.PlayerTurnStartFx = CosmeticEffect("PlayerTurnStartFx", 0.5f, Color.white);
            controller.LandingFx = CosmeticEffect("LandingFx", 0.3f, Color.white);
            controller.ScreenDamageFx = CosmeticEffect("ScreenDamageFx", 1.5f, new Color(0.8f, 0f, 0f));
            controller.ShieldScreenDamageFx = CosmeticEffect("ShieldScreenDamageFx", 1f, new Color(0.5f, 0.75f, 1f));
            controller.ScreenFlashFx = CosmeticEffect("ScreenFlashFx", 0.2f, Color.white);
            controller.DummyStrawFx = CosmeticEffect("DummyStrawFx", 0.5f, Color.white);
            controller.PoiseBreakFx = CosmeticEffect("PoiseBreakFx", 0.6f, Color.white);
            controller.AetherPurgeFx = CosmeticEffect("AetherPurgeFx", 0.5f, Color.white);
            controller.ActionInterruptedFx = CosmeticEffect("ActionInterruptedFx", 0.5f, Color.white);
            return controller;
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

        /// <summary>The champion aura that CombatController puts on a champion monster's sprite (outline on its material).</summary>
        public static CombatChampionVFX CombatChampionVfx()
        {
            GameObject prefab = EngineHost.CreatePrefab("CombatChampionVFX");
            CombatChampionVFX champion = GameScenes.Add<CombatChampionVFX>(prefab);
            champion.OutlineColor = new Color(1f, 0.8f, 0.2f);
            return champion;
        }

        /// <summary>The champion aura that MonsterGroup puts on a champion monster in the overworld.</summary>
        public static ExplorationChampionVFX ExplorationChampionVfx()
        {
            GameObject prefab = EngineHost.CreatePrefab("ExplorationChampionVFX");
            ExplorationChampionVFX champion = GameScenes.Add<ExplorationChampionVFX>(prefab);
            champion.OutlineColor = new Color(1f, 0.8f, 0.2f);
            return champion;
        }
    }
}
