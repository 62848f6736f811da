// Stand-in for the Input System's device input (Unity Input System package): the host presses actions by name; each frame start delivers them to the enabled actions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Host-facing input. <see cref="Press"/> queues a press: at the start of the next frame every enabled
    /// <see cref="InputAction"/> with that name (of every map and asset alive) is started and performed with the value,
    /// and on the frame after it is canceled with the value back to default. <see cref="Hold"/> keeps it pressed until
    /// <see cref="Release"/>. A name may be "Action" or "Map/Action"; case does not matter.
    /// Values: null → 1f (a button); a Vector2/float/bool as given; a string "0 -1" → Vector2, "1" → 1f.
    /// </summary>
    public static class InputHost
    {
        private struct PendingPress
        {
            public string Name;
            public object Value;
            public bool Hold;
        }

        private static readonly List<InputAction> enabledActions = new List<InputAction>();
        private static readonly List<PendingPress> pendingPresses = new List<PendingPress>();
        private static readonly List<string> pendingReleases = new List<string>();
        private static readonly List<KeyValuePair<string, bool>> pendingTyping = new List<KeyValuePair<string, bool>>();
        private static readonly List<InputAction> releaseNextFrame = new List<InputAction>();
        private static readonly Dictionary<string, List<InputAction>> heldActions = new Dictionary<string, List<InputAction>>(StringComparer.OrdinalIgnoreCase);

        static InputHost()
        {
            CreateDevices();
            EngineHost.RegisterFrameStartHook(OnFrameStart);
            EngineHost.RegisterResetHook(Reset);
        }

        /// <summary>Counts the input updates (one per frame); "this frame" checks compare with it.</summary>
        public static int CurrentFrame { get; private set; }

        /// <summary>Presses every enabled action with that name on the next frame; canceled the frame after.</summary>
        public static void Press(string actionName, object value = null)
        {
            pendingPresses.Add(new PendingPress { Name = actionName, Value = value, Hold = false });
        }

        /// <summary>Presses the actions on the next frame and keeps them pressed until <see cref="Release"/>.</summary>
        public static void Hold(string actionName, object value = null)
        {
            pendingPresses.Add(new PendingPress { Name = actionName, Value = value, Hold = true });
        }

        /// <summary>Cancels held actions of that name on the next frame.</summary>
        public static void Release(string actionName)
        {
            pendingReleases.Add(actionName);
        }

        /// <summary>
        /// Types the characters into the text field that has the focus (TMP_InputField.ActivateInputField) on the next
        /// frame; with submit, the field then raises onSubmit and ends editing (onEndEdit), as pressing Enter does.
        /// </summary>
        public static void Type(string characters, bool submit = true)
        {
            pendingTyping.Add(new KeyValuePair<string, bool>(characters ?? string.Empty, submit));
        }

        /// <summary>Forgets all actions, pending presses and device state (between test runs).</summary>
        public static void Reset()
        {
            enabledActions.Clear();
            pendingPresses.Clear();
            pendingReleases.Clear();
            pendingTyping.Clear();
            releaseNextFrame.Clear();
            heldActions.Clear();
            CreateDevices();
        }

        internal static void Register(InputAction action)
        {
            if (!enabledActions.Contains(action))
            {
                enabledActions.Add(action);
            }
        }

        internal static void Unregister(InputAction action)
        {
            enabledActions.Remove(action);
            releaseNextFrame.Remove(action);
            foreach (List<InputAction> held in heldActions.Values)
            {
                held.Remove(action);
            }
        }

        /// <summary>Runs the static constructor, which makes the keyboard and mouse, before a device is first read.</summary>
        internal static void EnsureDevices()
        {
            RuntimeHelpers.RunClassConstructor(typeof(InputHost).TypeHandle);
        }

        private static void CreateDevices()
        {
            Keyboard.current = new Keyboard();
            Mouse.current = new Mouse();
            Gamepad.current = null;
        }

        /// <summary>Runs at the start of each frame, before the behaviours' Update, as Unity's input update does.</summary>
        private static void OnFrameStart()
        {
            CurrentFrame++;
            Keyboard keyboard = Keyboard.current;

            // Presses of the previous frame end now.
            InputAction[] ending = releaseNextFrame.ToArray();
            releaseNextFrame.Clear();
            foreach (InputAction action in ending)
            {
                action.Cancel();
            }

            string[] releases = pendingReleases.ToArray();
            pendingReleases.Clear();
            foreach (string name in releases)
            {
                List<InputAction> held;
                if (heldActions.TryGetValue(name, out held))
                {
                    heldActions.Remove(name);
                    foreach (InputAction action in held.ToArray())
                    {
                        action.Cancel();
                    }
                }
            }

            KeyValuePair<string, bool>[] typing = pendingTyping.ToArray();
            pendingTyping.Clear();
            foreach (KeyValuePair<string, bool> entry in typing)
            {
                TMPro.TMP_InputField field = TMPro.TMP_InputField.Focused;
                if (field == null)
                {
                    Debug.Log($"[input] type \"{entry.Key}\": no text field has the focus");
                    continue;
                }
                field.TypeText(entry.Key, entry.Value);
            }

            PendingPress[] presses = pendingPresses.ToArray();
            pendingPresses.Clear();
            keyboard.anyKey.SetPressed(presses.Length > 0 || heldActions.Count > 0);

            foreach (PendingPress press in presses)
            {
                object value = ParseValue(press.Value);
                InputAction[] targets = FindEnabled(press.Name);
                if (targets.Length == 0)
                {
                    Debug.Log($"[input] {press.Name}: no enabled action with that name");
                }
                int[] enableCounts = new int[targets.Length];
                for (int n = 0; n < targets.Length; n++)
                {
                    enableCounts[n] = targets[n].m_EnableCount;
                }
                for (int n = 0; n < targets.Length; n++)
                {
                    InputAction action = targets[n];
                    // As in Unity, an action enabled, or disabled (and maybe enabled again), by a callback of this
                    // press does not receive the press.
                    if (!action.enabled || action.m_EnableCount != enableCounts[n])
                    {
                        continue;
                    }
                    action.Actuate(value, keyboard.anyKey);
                    if (press.Hold)
                    {
                        List<InputAction> held;
                        if (!heldActions.TryGetValue(press.Name, out held))
                        {
                            held = new List<InputAction>();
                            heldActions[press.Name] = held;
                        }
                        if (!held.Contains(action))
                        {
                            held.Add(action);
                        }
                    }
                    else if (!releaseNextFrame.Contains(action))
                    {
                        releaseNextFrame.Add(action);
                    }
                }
            }
        }

        private static InputAction[] FindEnabled(string name)
        {
            string mapName = null;
            string actionName = name;
            int slash = name.IndexOf('/');
            if (slash >= 0)
            {
                mapName = name.Substring(0, slash);
                actionName = name.Substring(slash + 1);
            }
            List<InputAction> found = new List<InputAction>();
            foreach (InputAction action in enabledActions)
            {
                if (!string.Equals(action.name, actionName, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                if (mapName != null && (action.actionMap == null || !string.Equals(action.actionMap.name, mapName, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }
                found.Add(action);
            }
            return found.ToArray();
        }

        private static object ParseValue(object value)
        {
            if (value == null)
            {
                return 1f;
            }
            if (value is bool b)
            {
                return b ? 1f : 0f;
            }
            if (value is int i)
            {
                return (float)i;
            }
            if (value is double d)
            {
                return (float)d;
            }
            if (value is string text)
            {
                string[] parts = text.Split(new[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                float[] numbers = new float[parts.Length];
                for (int n = 0; n < parts.Length; n++)
                {
                    if (!float.TryParse(parts[n], NumberStyles.Float, CultureInfo.InvariantCulture, out numbers[n]))
                    {
                        throw new ArgumentException($"Input value '{text}' is not a number list");
                    }
                }
                switch (numbers.Length)
                {
                    case 0: return 1f;
                    case 1: return numbers[0];
                    case 2: return new Vector2(numbers[0], numbers[1]);
                    default: return new Vector3(numbers[0], numbers[1], numbers[2]);
                }
            }
            return value;
        }
    }
}
