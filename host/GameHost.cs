using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace Host
{
    /// <summary>
    /// What the Unity player does for this game: registers the scenes, loads the first one, calls the
    /// [RuntimeInitializeOnLoadMethod] methods and steps frames; presses input actions and reads the shown texts.
    /// </summary>
    public static class GameHost
    {
        /// <summary>Frames stepped after each command so that the game reacts.</summary>
        public const int FramesPerCommand = 10;

        /// <summary>Frames stepped after the boot, until the ControllerScene has started and the main menu has opened.</summary>
        public const int BootFrames = 180;

        public static void Boot()
        {
            EngineHost.Reset();
            heldAction = null;
            GameScenes.Register();

            System.Reflection.Assembly game = typeof(GameController).Assembly;
            EngineHost.RunRuntimeInitializeMethods(game, RuntimeInitializeLoadType.SubsystemRegistration);
            EngineHost.RunRuntimeInitializeMethods(game, RuntimeInitializeLoadType.BeforeSceneLoad);
            EngineHost.LoadSceneNow(GameScenes.FirstScene());
            EngineHost.RunRuntimeInitializeMethods(game, RuntimeInitializeLoadType.AfterSceneLoad);
            EngineHost.Step(BootFrames);
        }

        /// <summary>Runs one command line and returns what it prints.</summary>
        public static IEnumerable<string> Execute(string line)
        {
            string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
                return Array.Empty<string>();

            switch (parts[0])
            {
                case "wait":
                    EngineHost.Step(parts.Length > 1 ? int.Parse(parts[1], CultureInfo.InvariantCulture) : 1);
                    return Array.Empty<string>();
                case "screen":
                    return Screen();
                case "type":
                    ReleaseHeldAction();
                    InputHost.Type(line.Trim().Substring(parts[0].Length).Trim());
                    EngineHost.Step(FramesPerCommand);
                    return Array.Empty<string>();
                default:
                    ReleaseHeldAction();
                    object value = ParseValue(parts);
                    if (value == null)
                    {
                        InputHost.Press(parts[0]);
                    }
                    else
                    {
                        // A direction is held like a key until the next action command (`wait` keeps holding it).
                        InputHost.Hold(parts[0], value);
                        heldAction = parts[0];
                    }
                    EngineHost.Step(FramesPerCommand);
                    return Array.Empty<string>();
            }
        }

        /// <summary>The action pressed with a value, held until the next action command.</summary>
        private static string heldAction;

        private static void ReleaseHeldAction()
        {
            if (heldAction == null)
                return;

            InputHost.Release(heldAction);
            heldAction = null;
        }

        /// <summary>The value of a pressed action: none for a button, a float for one number, a Vector2 for two.</summary>
        private static object ParseValue(string[] parts)
        {
            float[] numbers = parts.Skip(1).Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
            switch (numbers.Length)
            {
                case 0: return null;
                case 1: return numbers[0];
                default: return new Vector2(numbers[0], numbers[1]);
            }
        }

        /// <summary>The texts of the active text components, one line each.</summary>
        public static List<string> Screen()
        {
            List<string> lines = new List<string>();
            foreach (TMP_Text text in UnityEngine.Object.FindObjectsOfType<TMP_Text>())
            {
                if (text.isActiveAndEnabled && !string.IsNullOrWhiteSpace(text.text))
                    lines.Add(text.text);
            }
            foreach (UnityEngine.UI.Text text in UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>())
            {
                if (text.isActiveAndEnabled && !string.IsNullOrWhiteSpace(text.text))
                    lines.Add(text.text);
            }
            lines.AddRange(Level());
            return lines;
        }

        /// <summary>
        /// What the renderer would show of a generated level: its size, and its interactables with their offset from the player
        /// in tiles, nearest first.
        /// </summary>
        private static IEnumerable<string> Level()
        {
            GeneratedMap map = LevelGenerator.Instance != null && LevelGenerator.Instance.isActiveAndEnabled ? LevelGenerator.Instance.Map : null;
            if (map == null || map.AllAreas.Count == 0 || PlayerMovementController.Instance == null)
                yield break;
            Vector3Int size = map.GetLargestDataPosition() - map.GetSmallestDataPosition() + Vector3Int.one;
            Vector3 player = PlayerMovementController.Instance.transform.position;
            yield return $"[level] {(map.MapBubble != null ? map.MapBubble.name : "premade map")} (seed {map.Seed}): {size.x}x{size.y} tiles, {map.AllAreas.Count} areas";
            // the level's props, also those hidden while out of view
            foreach (Interactable interactable in UnityEngine.Object.FindObjectsOfType<Interactable>(true)
                .Where(i => i.isActiveAndEnabled || map.PrefabParentGO != null && i.transform.IsChildOf(map.PrefabParentGO.transform))
                .OrderBy(i => Vector2.Distance(i.transform.position, player)))
            {
                Vector2 offset = (interactable.transform.position - player) / map.scale;
                yield return $"[level] {interactable.GetType().Name} {interactable.name.Replace("(Clone)", "")} at {offset.x:+0;-0;0},{offset.y:+0;-0;0} tiles{(interactable.WasUsedUp ? " (used)" : "")}";
            }
        }
    }
}
