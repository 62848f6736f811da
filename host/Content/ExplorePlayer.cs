/*
 * Builds the exploration player, its follower, the camera rig and small effect prefabs in code,
 * with blank sprites and keyframe-less clips in place of art. CreatePlayer makes the
 * PlayerController root with its inventory and then calls CreateCharacter, which wires the
 * movement controller, animator, effects and interaction components to each other through direct
 * assignments and Serialized.Set calls that name fields as strings. CreateCamera takes the
 * player's transform as the first member of the camera's target group, so the player must exist
 * before the camera is built. Effect, ParticleEffect and Clip are the shared helpers that the
 * character, the follower and FillOverworldClips use for placeholders.
 */
using Cinemachine;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace Host
{
    /// <summary>
    /// The exploration player as its prefab holds it (the character that walks in Pilgrim's Rest, the exploration and tutorial
    /// scenes), the persistent PlayerController with the inventory, and the camera rig. Missing art: blank sprites and clips with a length.
    /// </summary>
    public static class ExplorePlayer
    {
        /// <summary>A placeholder animation clip of the given length.</summary>
        public static AnimationClip Clip(string name, float length, bool loop = false)
        {
            // The clip gets no curves or keyframes: only its name, length and loop flag are set,
            // so anything that reads it sees timing but no animated values.
            AnimationClip clip = new AnimationClip();
            clip.name = name;
            clip.length = length;
            clip.isLooping = loop;
            return clip;
        }

        /// <summary>Fills the clips of an overworld animation set (idle/run loop, transitions and falls play once).</summary>
        public static void FillOverworldClips(OverworldAnimator set, string prefix)
        {
            // GetFields with no flags returns the public fields of PlayerClassAnimator, including
            // inherited ones, and the type check below narrows them to AnimationClip fields.
            foreach (System.Reflection.FieldInfo field in typeof(PlayerClassAnimator).GetFields())
            {
                // A field is kept only when the class declaring it is the set's own type or a base
                // of it, so SetValue never targets a field the passed set does not have.
                if (field.FieldType != typeof(AnimationClip) || !field.DeclaringType.IsAssignableFrom(set.GetType()))
                    continue;
                // && binds tighter than ||, so this reads as three alternatives: IdleX loops; RunX
                // loops unless it starts with RunTransition; DashX loops unless it starts with
                // DashTransition or is exactly DashEndRight.
                bool loop = field.Name.StartsWith("Idle") || field.Name.StartsWith("Run") && !field.Name.StartsWith("RunTransition")
                    || field.Name.StartsWith("Dash") && !field.Name.StartsWith("DashTransition") && field.Name != "DashEndRight";
                // Spawn is tested first and gets 1 s even if it would loop; StartOfRun does not
                // start with Run, so it is a one-shot clip of 2 s; other looping clips get 0.8 s
                // and the rest 0.25 s.
                float length = field.Name == "Spawn" ? 1f : field.Name == "StartOfRun" ? 2f : loop ? 0.8f : 0.25f;
                // Each clip is named prefix plus field name, e.g. with the prefix used for the
                // character, the Spawn field gets a 1 s clip named Aethermancer_Spawn.
                field.SetValue(set, Clip(prefix + field.Name, length, loop));
            }
        }

        /// <summary>
        /// The persistent player: the PlayerController (input, inventory) and under it the character that walks in every
        /// exploration scene (Pilgrim's Rest, the generated levels, the tutorial). Both outlive scene loads like the camera that follows it.
        /// </summary>
        public static PlayerController CreatePlayer()
        {
            GameObject root = new GameObject("PlayerController");
            PlayerController controller = GameScenes.Add<PlayerController>(root);
            InventoryManager inventory = GameScenes.Add<InventoryManager>(root);
            // The inventory is written into the field behind the Inventory auto-property, using
            // the backing-field name C# gives such properties, so controller.Inventory returns
            // this component on the same object.
            Serialized.Set(controller, "<Inventory>k__BackingField", inventory);
            controller.StartingItems = ItemContent.StartingItems;
            controller.AetherBlitzOutline = Color.white;
            controller.AetherBlitzAppearOffset = new Vector3(0f, -8f, 0f);
            // a group can be aether blitzed from up to three tiles away (four from a height), farther than it engages the player
            controller.AetherBlitzRange = 96f;
            // Cancellation sits 8 units beyond the 96-unit start range.
            controller.AetherBlitzRangeCancel = 104f;
            controller.AetherBlitzRangeOnHeight = 128f;
            controller.AmbushVfxPrefab = Effect("AmbushVfx");
            controller.ParryVfxPrefab = Effect("ParryVfx");
            controller.SuccessfulParryVfxPrefab = Effect("SuccessfulParryVfx");
            controller.NoParryVfxPrefab = Effect("NoParryVfx");

            // The character is parented under this root, so it moves and persists together with
            // the controller.
            CreateCharacter(root.transform);
            return controller;
        }

        /// <summary>The follower monster of a level scene that walks after the player (it shows the first active monster; it gets the player as its target when the level activates it).</summary>
        public static void CreateFollower()
        {
            GameObject followerObject = new GameObject("PlayerFollower");
            followerObject.tag = "PlayerFollower";
            Rigidbody2D body = GameScenes.Add<Rigidbody2D>(followerObject);
            body.bodyType = RigidbodyType2D.Dynamic;
            CircleCollider2D collider = GameScenes.Add<CircleCollider2D>(followerObject);
            // Same radius as the player's collider; as a trigger it reports overlaps without
            // pushing or being pushed by other bodies.
            collider.radius = 6f;
            collider.isTrigger = true;
            WeightedNavigation navigation = GameScenes.Add<WeightedNavigation>(followerObject);
            GameObject sprite = GameScenes.Child(followerObject, "Sprite");
            GameScenes.Add<SpriteRenderer>(sprite).sprite = UiPrefabBuilder.BlankSprite;
            SpriteAnim anim = GameScenes.Add<SpriteAnim>(sprite);

            PlayerFollower follower = GameScenes.Add<PlayerFollower>(followerObject);
            Serialized.Set(follower, "WeightedNavigation", navigation);
            Serialized.Set(follower, "Animator", anim);
            Serialized.Set(follower, "Rigidbody", body);
            // Indexing element 0 requires CombatContent.PlayerMonsters to hold at least one
            // monster when this runs, otherwise the indexer throws.
            Serialized.Set(follower, "CurrentFollowerMonster", CombatContent.PlayerMonsters[0]);
            Serialized.Set(follower, "AlertIndicator", GameScenes.Child(followerObject, "AlertIndicator"));
            Serialized.Set(follower, "EmptyTarget", EngineHost.CreatePrefab("FollowerTarget"));
            // The follower's distances rise from 24 (deactivation) through 48 (activation) and 96
            // (hurry) to 320 (teleport); the first three are passed as ints and the teleport
            // distance as a float.
            Serialized.Set(follower, "ActivationDistance", 48);
            Serialized.Set(follower, "DeactivationDistance", 24);
            Serialized.Set(follower, "HurryDistance", 96);
            Serialized.Set(follower, "TeleportDistance", 320f);
            // The hurry speed of 180 is about 1.6 times the normal 110.
            follower.Speed = 110f;
            follower.HurrySpeed = 180f;
            Serialized.Set(follower, "TeleportOffsetFactor", 16f);
            Serialized.Set(follower, "MaxSearchDistance", 320f);
            Serialized.Set(follower, "FailedSearchDuration", 1f);
            Serialized.Set(follower, "ReturnToPlayerDelay", 1f);
        }

        /// <summary>A blank effect prefab (a sprite that the caller places and destroys).</summary>
        public static GameObject Effect(string name)
        {
            // The blank sprite gives the prefab a renderer with no art; each call creates a
            // separate prefab under the given name.
            GameObject effect = EngineHost.CreatePrefab(name);
            GameScenes.Add<SpriteRenderer>(effect).sprite = UiPrefabBuilder.BlankSprite;
            return effect;
        }

        /// <summary>A blank particle effect prefab.</summary>
        public static ParticleSystem ParticleEffect(string name)
        {
            GameObject effect = EngineHost.CreatePrefab(name);
            ParticleSystem particles = GameScenes.Add<ParticleSystem>(effect);
            GameScenes.Add<ParticleSystemRenderer>(effect);
            return particles;
        }

        private static PlayerMovementController CreateCharacter(Transform parent)
        {
            GameObject player = new GameObject("Player");
            // Passing false keeps the local transform, so the character starts at the controller
            // root's origin.
            player.transform.SetParent(parent, false);
            player.tag = "Player";

            Rigidbody2D body = GameScenes.Add<Rigidbody2D>(player);
            body.bodyType = RigidbodyType2D.Dynamic;
            CircleCollider2D collider = GameScenes.Add<CircleCollider2D>(player);
            collider.radius = 6f;

            PlayerMovementController movement = GameScenes.Add<PlayerMovementController>(player);
            Serialized.Set(movement, "Rigidbody", body);
            movement.Collider2D = collider;
            // A fresh terrain asset is created per character; both the Unity object name and the
            // Name field are set to Grass, and its type is Grass.
            movement.DefaultTerrain = ScriptableObject.CreateInstance<TilemapTerrain>();
            movement.DefaultTerrain.name = "Grass";
            movement.DefaultTerrain.Name = "Grass";
            movement.DefaultTerrain.Type = TileTerrainType.Grass;

            // Sprite with its animator
            GameObject sprite = GameScenes.Child(player, "Sprite");
            // The sprite is drawn 8 units above the body's origin, where the rigidbody and
            // collider are centered.
            sprite.transform.localPosition = new Vector3(0f, 8f, 0f);
            SpriteRenderer renderer = GameScenes.Add<SpriteRenderer>(sprite);
            renderer.sprite = UiPrefabBuilder.BlankSprite;
            SpriteAnim spriteAnim = GameScenes.Add<SpriteAnim>(sprite);
            PlayerClassAnimator classAnimator = GameScenes.Add<PlayerClassAnimator>(sprite);
            FillOverworldClips(classAnimator, "Aethermancer_");
            PlayerAnimator animator = GameScenes.Add<PlayerAnimator>(sprite);
            // Animator and movement controller reference each other (here and below), and the
            // animator reads the class clip set filled just above.
            animator.SpriteAnim = spriteAnim;
            animator.PlayerAnimationSet = classAnimator;
            animator.CurrentAnimator = classAnimator;
            // The spawn light rises linearly: the curve gives 0 at 0, 0.5 at 0.5 and 1 at 1, with
            // a duration of 1.
            animator.SpawnLightIntensity = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            animator.SpawnLightAnimationDuration = 1f;
            Serialized.Set(animator, "playerMovementController", movement);
            movement.PlayerAnimator = animator;
            movement.SpriteTransform = sprite.transform;

            // The player's wind source (it bends the grass) and fog clearing, which the free camera mode hides with the sprite and light
            GameObject wind = GameScenes.Child(player, "WindSource");
            GameScenes.Add<WindSource>(wind);
            FreeCameraMode freeCamera = GameScenes.Add<FreeCameraMode>(player);
            freeCamera.SpriteGO = sprite;
            freeCamera.WindSourceGO = wind;
            freeCamera.FogPlayerSource = GameScenes.Add<FogPlayerSource>(player);

            GameObject shadow = GameScenes.Child(player, "Shadow");
            GameScenes.Add<SpriteRenderer>(shadow).sprite = UiPrefabBuilder.BlankSprite;
            GameScenes.Add<PlayerShadow>(shadow);
            movement.Shadow = shadow;
            animator.Shadow = shadow;

            // Light, sounds and effects
            GameObject light = GameScenes.Child(player, "PlayerLight");
            PlayerLightController lightController = GameScenes.Add<PlayerLightController>(light);
            lightController.PlayerLight = GameScenes.Add<Light2D>(light);
            lightController.BaseIntensity = 1f;
            freeCamera.SpotlightGO = light;
            movement.WwisePlayerSounds = GameScenes.Add<WwisePlayerSounds>(player);
            AudioContent.ConfigurePlayerSounds(movement.WwisePlayerSounds);
            PlayerVfxController vfx = GameScenes.Add<PlayerVfxController>(player);
            Serialized.Set(vfx, "playerRenderer", renderer);
            // An empty array rather than null leaves no per-terrain walk effects; the fallback
            // walk particle system below is a child instance.
            Serialized.Set(vfx, "WalkVfx", new PlayerWalkVfxData[0]);
            // Each name serves both as the serialized field name and as the name of its blank
            // effect prefab.
            foreach (string field in new[] { "TeleportAnticipationPrefab", "TeleportVfxPrefab", "TeleportImpactPrefab", "TeleportExplosiveImpactPrefab", "DashEffectPrefab", "FallVfxPrefab" })
            {
                Serialized.Set(vfx, field, Effect(field));
            }
            Serialized.Set(vfx, "StartFastModeEffectPrefab", ParticleEffect("StartFastModeEffect"));
            Serialized.Set(vfx, "EndFastModeEffectPrefab", ParticleEffect("EndFastModeEffect"));
            // Unlike the prefabs above, these two particle systems are live children of the
            // player.
            Serialized.Set(vfx, "FallbackWalkVfx", GameScenes.Add<ParticleSystem>(GameScenes.Child(player, "WalkVfx")));
            Serialized.Set(vfx, "FastModeVfx", GameScenes.Add<ParticleSystem>(GameScenes.Child(player, "FastModeVfx")));
            movement.VfxController = vfx;

            // Interaction: the focused interactable's direction arrow and the auto dash target
            PlayerInteractionController interaction = GameScenes.Add<PlayerInteractionController>(player);
            interaction.TargetDirectionIndicator = GameScenes.Child(player, "TargetDirectionIndicator");
            GameScenes.Add<SpriteRenderer>(interaction.TargetDirectionIndicator).sprite = UiPrefabBuilder.BlankSprite;
            // The direction arrow starts hidden, as does the dash target indicator at the end.
            interaction.TargetDirectionIndicator.SetActive(false);
            GameObject dashTarget = GameScenes.Child(player, "AutoDashTargetIndicator");
            GameScenes.Add<SpriteRenderer>(dashTarget).sprite = UiPrefabBuilder.BlankSprite;
            AutoDashTargetIndicator dashIndicator = GameScenes.Add<AutoDashTargetIndicator>(dashTarget);
            dashIndicator.AfterImageParticles = GameScenes.Add<ParticleSystem>(GameScenes.Child(dashTarget, "AfterImages"));
            dashIndicator.CameraTarget = GameScenes.Add<CameraTarget>(GameScenes.Child(dashTarget, "CameraTarget"));
            // The camera target pulls with half weight, blending over 64 units along a linear
            // curve.
            dashIndicator.CameraTarget.Weight = 0.5f;
            dashIndicator.CameraTarget.BlendDistance = 64f;
            dashIndicator.CameraTarget.BlendCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            // All five direction sprites are assigned the same blank sprite through one chained
            // assignment.
            dashIndicator.SpriteUp = dashIndicator.SpriteUpDiagonal = dashIndicator.SpriteRight = dashIndicator.SpriteDownDiagonal = dashIndicator.SpriteDown = UiPrefabBuilder.BlankSprite;
            interaction.AutoDashTargetIndicator = dashIndicator;
            dashTarget.SetActive(false);

            // The movement controller is returned so the caller has the component the other parts
            // were wired to.
            return movement;
        }

        /// <summary>
        /// The camera rig (persistent): the game camera with the Cinemachine brain, the exploration virtual camera framing the
        /// target group in which the player is the main member, the UI camera and the display of the game camera's texture.
        /// </summary>
        public static CameraController CreateCamera(Transform player)
        {
            GameObject root = new GameObject("CameraController");
            CameraController camera = GameScenes.Add<CameraController>(root);
            // Both blend curves ease in and out between 0 and 1.
            camera.PositionBlendCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
            camera.ScaleBlendCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

            GameObject gameCamera = GameScenes.Child(root, "GameCamera");
            gameCamera.tag = "MainCamera";
            camera.GameCamera = GameScenes.Add<Camera>(gameCamera);
            camera.GameCamera.orthographic = true;
            // An orthographic size of 180 shows 360 units vertically; the virtual camera's lens
            // uses the same size, since the Cinemachine brain applies the live virtual camera's
            // lens to this camera.
            camera.GameCamera.orthographicSize = 180f;
            camera.CameraBrain = GameScenes.Add<CinemachineBrain>(gameCamera);

            GameObject virtualCamera = GameScenes.Child(root, "ExplorationVirtualCamera");
            // At z = -100 the virtual camera sits in front of 2D content at z = 0, looking along
            // +z.
            virtualCamera.transform.position = new Vector3(0f, 0f, -100f);
            CinemachineVirtualCamera vcam = GameScenes.Add<CinemachineVirtualCamera>(virtualCamera);
            vcam.m_Lens.OrthographicSize = 180f;
            CinemachineFramingTransposer transposer = GameScenes.Add<CinemachineFramingTransposer>(virtualCamera);
            // The framing transposer leads the followed target by where it will be 0.2 s ahead.
            transposer.m_LookaheadTime = 0.2f;
            GameScenes.Add<CinemachineImpulseListener>(virtualCamera);

            GameObject targetGroup = GameScenes.Child(root, "CameraTargetGroup");
            CinemachineTargetGroup group = GameScenes.Add<CinemachineTargetGroup>(targetGroup);
            // The group starts with the player alone at weight 1 and radius 0; the virtual camera
            // follows the group, not the player, so framing follows whatever members the group
            // holds.
            group.m_Targets = new[] { new CinemachineTargetGroup.Target { target = player, weight = 1f, radius = 0f } };
            camera.CameraTargetGroup = GameScenes.Add<CameraTargetGroupHandler>(targetGroup);
            camera.CameraTargetGroup.CameraTargetGroup = group;
            vcam.Follow = targetGroup.transform;

            GameObject uiCamera = GameScenes.Child(root, "UiCamera");
            camera.UiCamera = GameScenes.Add<Camera>(uiCamera);
            camera.UiParent = GameScenes.Child(root, "UiParent").transform;
            camera.GameCameraDisplay = GameScenes.Add<SpriteRenderer>(GameScenes.Child(root, "GameCameraDisplay"));
            camera.WwiseListener = GameScenes.Child(root, "WwiseListener");
            AudioContent.AddListener(camera.WwiseListener, gameCamera);

            // Post-processing of the game camera: the volume with its profile, the custom vignette and god ray materials
            GameObject postProcessing = GameScenes.Child(root, "PostProcessing");
            PostProcessingController postController = GameScenes.Add<PostProcessingController>(postProcessing);
            postController.BaseVolume = GameScenes.Add<UnityEngine.Rendering.Volume>(postProcessing);
            // The default profile starts empty, with no volume overrides.
            postController.DefaultProfile = ScriptableObject.CreateInstance<UnityEngine.Rendering.VolumeProfile>();
            postController.CustomVignetteMaterial = new Material(Shader.Find("Custom/Vignette"));
            postController.GodRayMaterial = new Material(Shader.Find("Custom/GodRays"));
            camera.WwiseAmbiencePlayer = GameScenes.Add<WwiseAmbiencePlayer>(GameScenes.Child(root, "WwiseAmbiencePlayer"));
            AudioContent.ConfigureAmbience(camera.WwiseAmbiencePlayer);
            return camera;
        }
    }
}
