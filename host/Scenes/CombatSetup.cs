using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace Host
{
    /// <summary>The objects of the ControllerScene and the scenes for combat (monsters, skills, buffs, the combat scene).</summary>
    public static class CombatSetup
    {
        /// <summary>Registers the scenes of this part.</summary>
        public static void RegisterScenes()
        {
            EngineHost.RegisterScene(GameScenes.CombatScene, CreateCombatScene);
        }

        /// <summary>Creates this part's objects of the ControllerScene.</summary>
        public static void CreateControllers(GameController gameController)
        {
            CombatContent.Content.Configure(gameController);

            // The combat controller (DontDestroyOnLoad): turn order, combat states, placements and the backgrounds per area
            GameObject combat = new GameObject("CombatController");
            GameScenes.Add<CombatTimeline>(combat);
            GameScenes.Add<CombatStateManager>(combat);
            GameScenes.Add<CombatPlacements>(combat).EnemyTopPosition = new Vector3(184f, 24f, 2f); // the scene's top enemy slot, mirroring the player's
            CombatBackground backgrounds = GameScenes.Add<CombatBackground>(combat);
            Serialized.Set(backgrounds, "backgrounds", new[]
            {
                Background(combat, "Background Pilgrim's Rest", EArea.PilgrimsRest, EArea.Tutorial, EArea.None),
                Background(combat, "Background Pilgrimage Path", EArea.PilgrimagePath, EArea.PilgrimagePathTier2),
            });
            GameScenes.Add<CombatController>(combat);
        }

        private static CombatBackground.CombatBackgroundInstance Background(GameObject parent, string name, params EArea[] areas)
        {
            GameObject background = GameScenes.Child(parent, name);
            CombatContent.Content.AddSpriteRenderer(background);
            background.SetActive(false);
            CombatBackground.CombatBackgroundInstance instance = new CombatBackground.CombatBackgroundInstance();
            Serialized.Set(instance, "<Areas>k__BackingField", areas);
            Serialized.Set(instance, "<BackgroundObject>k__BackingField", background);
            return instance;
        }

        /// <summary>A sprite effect that plays its clip once and goes.</summary>
        private static CosmeticVfxAnimator CosmeticEffect(string name)
        {
            GameObject go = EngineHost.CreatePrefab(name);
            CombatContent.Content.AddSpriteRenderer(go);
            CosmeticVfxAnimator animator = GameScenes.Add<CosmeticVfxAnimator>(go);
            animator.ColorOverLifetime = new Gradient();
            animator.Animation = new AnimationClip { name = name, length = 0.4f };
            return animator;
        }

        /// <summary>The combat scene, loaded on top of the exploration scene: its lighting and the death effects.</summary>
        public static void CreateCombatScene()
        {
            GameObject lighting = new GameObject("CombatLighting");
            Light2D light = GameScenes.Add<Light2D>(lighting);
            LightingController lightingController = GameScenes.Add<LightingController>(lighting);
            Serialized.Set(lightingController, "globalLight", light);
            Serialized.Set(lightingController, "isExplorationLighting", false);
            Serialized.Set(lightingController, "fallbackSettings", new SunLightSettings(Color.white, 1f));

            // The combat camera framing the fight around the origin (live over the exploration camera while the scene is loaded)
            GameObject combatCamera = new GameObject("CombatVirtualCamera");
            combatCamera.transform.position = new Vector3(0f, 0f, -100f);
            Cinemachine.CinemachineVirtualCamera vcam = GameScenes.Add<Cinemachine.CinemachineVirtualCamera>(combatCamera);
            vcam.m_Priority = 20;
            vcam.m_Lens.OrthographicSize = 180f;
            GameScenes.Add<Cinemachine.CinemachineImpulseListener>(combatCamera);

            // Hit, turn-start, landing and poise-break effects
            GameObject effects = new GameObject("CosmeticVfxController");
            CosmeticVfxController vfx = GameScenes.Add<CosmeticVfxController>(effects);
            vfx.JumpFx = CosmeticEffect("JumpFx");
            vfx.HitFx = CosmeticEffect("HitFx");
            vfx.ShieldHitFx = CosmeticEffect("ShieldHitFx");
            vfx.EnemyTurnStartFx = CosmeticEffect("EnemyTurnStartFx");
            vfx.PlayerTurnStartFx = CosmeticEffect("PlayerTurnStartFx");
            vfx.LandingFx = CosmeticEffect("LandingFx");
            vfx.ScreenDamageFx = CosmeticEffect("ScreenDamageFx");
            vfx.ShieldScreenDamageFx = CosmeticEffect("ShieldScreenDamageFx");
            vfx.ScreenFlashFx = CosmeticEffect("ScreenFlashFx");
            vfx.DummyStrawFx = CosmeticEffect("DummyStrawFx");
            vfx.PoiseBreakFx = CosmeticEffect("PoiseBreakFx");
            vfx.AetherPurgeFx = CosmeticEffect("AetherPurgeFx");
            vfx.CriticalHitFx = CosmeticEffect("CriticalHitFx");
            vfx.ActionInterruptedFx = CosmeticEffect("ActionInterruptedFx");

            // The full-screen colour flash of deaths and big hits
            GameObject overlay = new GameObject("ColorOverlay");
            GameScenes.Add<ColorOverlayController>(overlay).sprite = CombatContent.Content.AddSpriteRenderer(GameScenes.Child(overlay, "Overlay"));

            GameObject death = new GameObject("DeathAnimator");
            DeathAnimator deathAnimator = GameScenes.Add<DeathAnimator>(death);
            deathAnimator.lightingGradient = new Gradient();
            deathAnimator.lightingIntensity = AnimationCurve.Linear(0f, 1f, 1f, 1f);
            deathAnimator.overlayGradient = new Gradient();
            deathAnimator.playerDeathTimeScale = AnimationCurve.Linear(0f, 1f, 1f, 1f);
            deathAnimator.deathMaterial = new Material((Shader)null);
        }
    }
}
