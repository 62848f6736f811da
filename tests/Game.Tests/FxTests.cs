/*
 * Checks audio, tween and combat or exploration feedback by driving the game with GameHost
 * commands and EngineHost frame steps, then asserting on the log lines and object state that
 * result. AudioLog wraps EngineHost.LogSink for the length of one action, so a test can compare
 * exact strings such as "state stg_musicState = st_combat". SpriteObject gives the tween tests a
 * bare target with a SpriteRenderer. The other tests boot the game first, through TestGame.Boot or
 * the CombatTests helpers, and only then read singletons such as WwiseAudioController.Instance or
 * CombatController.Instance.
 */
using System;
using System.Collections.Generic;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Audio by game state, tweens and combat/exploration feedback.</summary>
    public class FxTests
    {
        /// <summary>Runs the action and returns the [audio] (without the prefix) and [camera] lines logged meanwhile (the log still goes to standard output).</summary>
        private static List<string> AudioLog(Action action)
        {
            List<string> lines = new List<string>();
            // The current sink is kept so the wrapper can still forward to it and so it can be put
            // back afterwards.
            Action<LogType, string> previous = EngineHost.LogSink;
            EngineHost.LogSink = (type, text) =>
            {
                // Substring(8) drops the eight characters of "[audio] ", so "[audio] load bank
                // SBCombat" is stored as "load bank SBCombat"; camera lines keep their prefix,
                // which the tests match with StartsWith.
                if (text.StartsWith("[audio] ")) lines.Add(text.Substring(8));
                else if (text.StartsWith("[camera] ")) lines.Add(text);
                previous(type, text);
            };
            // The finally puts the old sink back even when the action throws an assertion failure;
            // without it, later tests would keep adding to this list.
            try { action(); }
            finally { EngineHost.LogSink = previous; }
            return lines;
        }

        private static GameObject SpriteObject()
        {
            // The host is reset before the target is made, so each tween test starts from a reset
            // host instead of an earlier test's objects.
            EngineHost.Reset();
            GameObject go = new GameObject("Target");
            // The renderer gets its own material with a null shader; the tween tests then read the
            // renderer's color, and the combat test reads material properties.
            go.AddComponent<SpriteRenderer>().sharedMaterial = new Material((Shader)null);
            return go;
        }

        [Fact]
        public void MainMenuThenPilgrimsRestSwitchMusicBanksAndAmbience()
        {
            // Boot runs inside AudioLog so the main menu's music state and the first music event
            // are captured.
            List<string> menu = AudioLog(TestGame.Boot);
            Assert.Contains("state stg_musicState = st_mainMenu", menu);
            Assert.Contains("event Play_Music_AllInOne on GameController", menu);

            // Confirm leaves the main menu, and 200 frames give the move to Pilgrim's Rest time to
            // log its states, bank and ambience.
            List<string> rest = AudioLog(() => { GameHost.Execute("Confirm"); EngineHost.Step(200); });

            Assert.Contains("state stg_musicState = st_pilgrimsRest", rest);
            Assert.Contains("state stg_gameState = st_pilgrimsRest", rest);
            Assert.Contains("load bank SBPilgrimsRest", rest);
            Assert.Contains("state stg_reverbPerArea = st_rev_pilgrimsRest", rest);
            Assert.Contains("event Play_amb_pilgrimsRest on WwiseAmbiencePlayer", rest);
            // The all-in-one music bank must stay loaded across this scene change.
            Assert.DoesNotContain("unload bank SBMusicAllInOne", rest);
        }

        [Fact]
        public void AreaChangeSetsTheAreaStateAndUnloadsThePreviousAreaBank()
        {
            TestGame.Boot();
            WwiseAudioController audio = WwiseAudioController.Instance;

            List<string> fortress = AudioLog(() => { audio.StartExploration(EArea.ForbiddenFortress); EngineHost.Step(30); });
            Assert.Contains("load bank SBForbiddenFortress", fortress);
            Assert.Contains("state stg_areaState = st_forbiddenFortress", fortress);
            Assert.Contains("state stg_musicState = st_exploration", fortress);

            List<string> garden = AudioLog(() => { audio.StartExploration(EArea.GardenDistrict); EngineHost.Step(30); });
            Assert.Contains("state stg_areaState = st_gardenDistrict", garden);
            // Only the second StartExploration unloads the fortress bank; the IsSoundBankLoaded
            // checks confirm that the controller's own bookkeeping agrees with the log.
            Assert.Contains("unload bank SBForbiddenFortress", garden);
            Assert.True(audio.IsSoundBankLoaded(WwiseAudioController.ESoundbank.SBGardenDistrict));
            Assert.False(audio.IsSoundBankLoaded(WwiseAudioController.ESoundbank.SBForbiddenFortress));
        }

        [Fact]
        public void PlayTweenRunsItsSequencesToTheirEndValuesThenDestroysTheTarget()
        {
            GameObject target = SpriteObject();
            PlayTween play = new GameObject("Trigger").AddComponent<PlayTween>();
            play.targetObject = target;
            play.DestroyTargetAfterTweens = true;
            play.usePosition = true;
            play.positionTweens = new[]
            {
                new PositionTweenData { endPosition = new Vector3(10, 0, 0), duration = 0.5f },
                new PositionTweenData { startAtCurrentPosition = true, endRelativeToStart = true, endPosition = new Vector3(0, 5, 0), duration = 0.5f },
            };
            play.useScale = true;
            play.scaleTweens = new[] { new ScaleTweenData { startScale = Vector3.one, endScale = new Vector3(2, 2, 1), duration = 0.5f, type = ScaleTweenType.Decelerated } };
            play.useColor = true;
            play.colorTweens = new[] { new ColorTweenData { startColor = Color.white, endColor = Color.red, duration = 0.5f } };

            play.HandleMyTrigger();
            // The assertions rely on a step of 1/60 s: 30 frames cover exactly the 0.5 s of the
            // first position tween and of the scale and color tweens.
            EngineHost.Step(30);
            Assert.Equal(new Vector3(10, 0, 0), target.transform.localPosition);
            Assert.Equal(Color.red, target.GetComponent<SpriteRenderer>().color);
            Assert.Equal(new Vector3(2, 2, 1), target.transform.localScale);

            // The second position tween starts at the current (10, 0, 0) and ends relative to it,
            // at (10, 5, 0). Fifteen frames are half of its 0.5 s, so y is expected between 2 and
            // 3 and x stays 10.
            EngineHost.Step(15);
            Assert.Equal(10f, target.transform.localPosition.x, 3);
            Assert.InRange(target.transform.localPosition.y, 2f, 3f);

            // Twenty more frames pass the sequence's end, and DestroyTargetAfterTweens removes the
            // target. Unity's overloaded == reports a destroyed object as null, which Assert.Null
            // would not see.
            EngineHost.Step(20);
            Assert.True(target == null);
        }

        [Fact]
        public void TweenEasingPulseAndLoopCount()
        {
            GameObject go = SpriteObject();
            // Accelerated easing: after half of the 1 s, x is expected at 2 of 8, which matches 8
            // × 0.5².
            PositionTween.StartTween(go, new PositionTweenData { endPosition = new Vector3(8, 0, 0), duration = 1f, type = PositionTweenType.Accelerated });
            // PulseOnce reaches black halfway (red 0 at 0.5 s) and is back to white at the end.
            ColorTween.StartTween(go, new ColorTweenData { startColor = Color.white, endColor = Color.black, duration = 1f, type = ColorTweenType.PulseOnce });
            // With passes of 0.5 s, the assertions expect the rotation still enabled at 1.25 s and
            // at 45°, halfway through a pass. By about 1.58 s it should have stopped at 90°.
            RotationTween.StartTween(go, new RotationTweenData { startRotation = 0f, endRotation = 90f, duration = 0.5f, shouldLoop = true, loopCount = 2, rotationAxis = Vector3.forward });

            EngineHost.Step(30);
            Assert.Equal(2f, go.transform.localPosition.x, 1);
            Assert.Equal(0f, go.GetComponent<SpriteRenderer>().color.r, 1);

            EngineHost.Step(45);
            Assert.Equal(8f, go.transform.localPosition.x, 3);
            Assert.Equal(Color.white, go.GetComponent<SpriteRenderer>().color);
            Assert.True(go.GetComponent<RotationTween>().enabled);
            Assert.Equal(45f, go.transform.localEulerAngles.z, 0);

            EngineHost.Step(20);
            Assert.False(go.GetComponent<RotationTween>().enabled);
            Assert.Equal(90f, go.transform.localEulerAngles.z, 2);
        }
    
        [Fact]
        public void AFightShowsHitOutlineShakeTurnAndJumpEffectsFadingNumbersUnderCombatThenVictoryMusic()
        {
            // Effects are collected by name, and damage numbers by reference, on every frame,
            // because these objects live only a short time.
            HashSet<string> effects = new HashSet<string>();
            List<DamageNumber> numbers = new List<DamageNumber>();
            List<string> start = AudioLog(() => CombatTests.StartFight());
            Assert.Contains("state stg_areaState = st_pilgrimagePath", start);
            Assert.Contains("event Play_amb_pilgrimagePath on WwiseAmbiencePlayer", start);
            Assert.Contains("state stg_musicState = st_combat", start);
            // Starting the fight unloads the pilgrimage path's area bank.
            Assert.Contains("unload bank SBPilgrimagePath", start);

            Monster target = CombatController.Instance.Enemies[0];
            VFX hit = null;
            // Five frames after the hit VFX plays, a camera impulse must have been logged. The
            // outline flag is read from the renderer's material and must be 1 during the hit and 0
            // after 40 more frames, when the VFX object itself is destroyed.
            List<string> shake = AudioLog(() => { hit = VFX.Play(FxContent.HitVfx(), target); EngineHost.Step(5); });
            Assert.Contains(shake, line => line.StartsWith("[camera] impulse at"));
            Assert.Equal(1, target.GetComponent<SpriteRenderer>().material.GetInt("_ShowOutline"));
            EngineHost.Step(40);
            Assert.Equal(0, target.GetComponent<SpriteRenderer>().material.GetInt("_ShowOutline"));
            Assert.True(hit == null);

            List<string> log = AudioLog(() =>
            {
                GameHost.Execute("Confirm");
                GameHost.Execute("Confirm");
                // Stepping one frame at a time lets every short-lived effect and number be seen at
                // least once.
                for (int frame = 0; frame < 300; frame++)
                {
                    EngineHost.Step();
                    foreach (CosmeticVfxAnimator effect in UnityEngine.Object.FindObjectsOfType<CosmeticVfxAnimator>())
                        effects.Add(effect.name);
                    foreach (DamageNumber number in UnityEngine.Object.FindObjectsOfType<DamageNumber>())
                        if (!numbers.Contains(number)) numbers.Add(number);
                }
                CombatTests.PlayUntilTheEnd();
                // At most eight Confirms go through the post-combat menu, stopping as soon as it
                // closes, so a menu that never closes cannot hang the test.
                for (int i = 0; i < 8 && UIController.Instance.PostCombatMenu.IsOpen; i++)
                {
                    GameHost.Execute("Confirm");
                    EngineHost.Step(60);
                }
                EngineHost.Step(200);
            });

            Assert.Contains(log, line => line.StartsWith("event Play_sfx_cmbt_fb_"));
            Assert.Contains("EnemyTurnStartFx(Clone)", effects);
            Assert.Contains("JumpFx(Clone)", effects);
            Assert.Contains("LandingFx(Clone)", effects);
            Assert.True(effects.Contains("HitFx(Clone)") || effects.Contains("CriticalHitFx(Clone)"));
            Assert.NotEmpty(numbers);
            // Every damage number seen during the fight must have been destroyed by the end.
            Assert.All(numbers, number => Assert.True(number == null));
            // The last two assertions search only the lines from the victory state onward, so the
            // combat bank unload and the return to exploration music must come after victory.
            int victory = log.IndexOf("state stg_musicState = st_combat_victory");
            Assert.True(victory >= 0);
            Assert.Contains("unload bank SBCombat", log.GetRange(victory, log.Count - victory));
            Assert.Contains("state stg_musicState = st_exploration", log.GetRange(victory, log.Count - victory));
        }
    

        [Fact]
        public void TheCameraFogAndMinimapFollowTheWalkingPlayerAndTheCombatCameraFramesTheFight()
        {
            TestGame.Boot();
            GameSettingsController.Instance.SetDisableDynamicTutorials(true);
            // The scripted commands go from the main menu to Pilgrim's Rest, pick a starter, walk
            // to the portal, start a run and then step right.
            foreach (string command in new[] { "Confirm", "wait 200", "Confirm", "Confirm", "Confirm", "wait 60", "Navigate 0 -1", "Confirm", "wait 300",
                         "Move 0 1", "wait 50", "Interact", "Confirm", "Confirm", "wait 400", "Move 1 0", "wait 60" })
                GameHost.Execute(command);
            Transform player = PlayerMovementController.Instance.transform;
            Camera camera = CameraController.Instance.GameCamera;
            Material fog = FogController.Instance.PlayerFogRenderer.material;
            // The minimap count is taken before walking, so growth can be checked after the walk.
            int explored = MinimapExplored();
            Vector3 start = player.position;

            GameHost.Execute("Move 0 -1");
            GameHost.Execute("wait 60");
            Assert.True(start.y - player.position.y > 100f);
            Assert.Equal(player.position.x, camera.transform.position.x, 1);
            // The camera must share the player's x to one decimal place and sit 0 to 5 units above
            // the player.
            Assert.InRange(camera.transform.position.y - player.position.y, 0f, 5f);
            // The fog shader's player-position vector must equal the player position cast to a
            // Vector4, with w = 0.
            Assert.Equal((Vector4)player.position, fog.GetVector(CustomShaderReferences.FogPlayerPosition));
            Assert.True(MinimapExplored() > explored);
            Assert.True(GameController.Instance.ExplorationLighting.IsExplorationLighting);
            Assert.Same(LevelGenerator.Instance.LevelBiome.PostProcessingProfile, PostProcessingController.Instance.BaseVolume.profile);

            CombatTests.Fight(CombatContent.Encounter(null));
            // The combat camera frames the fight at the origin.
            Assert.Equal(new Vector2(0f, 0f), (Vector2)camera.transform.position);
            Assert.False(GameController.Instance.CombatLighting.IsExplorationLighting);
        }

        /// <summary>
        /// The private visitedPositions set is read through reflection. If that field is renamed,
        /// GetField returns null and GetValue throws.
        /// </summary>
        private static int MinimapExplored() =>
            ((HashSet<Vector3Int>)typeof(Minimap).GetField("visitedPositions", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Minimap.Instance)).Count;
    }
}
