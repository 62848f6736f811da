/*
 * Helpers that turn input actions into what a button prompt shows. GetAction maps an EInputType to
 * an action on the GameController's input, and GetFirstBindingForType picks the bindings for the
 * current device class. The override methods then narrow or extend that set for each prompt type.
 * GetButtonType, GetBindingText and GetButtonSprites choose a sprite key, an optional key label
 * and the sprite set for the most recent device reported by InputTracker.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public static class InputUtils
{
    /// <summary>
    /// Every listed type returns a Main action except the two form-field types, which come from the
    /// BugReporting map.
    /// </summary>
    public static InputAction GetAction(EInputType type)
    {
        switch (type)
        {
            case EInputType.Confirm:
                return GameController.Instance.Input.Main.Confirm;
            case EInputType.ConfirmEnterOnly:
                return GameController.Instance.Input.Main.ConfirmEnterOnly;
            case EInputType.Cancel:
                return GameController.Instance.Input.Main.Cancel;
            case EInputType.Interact:
                return GameController.Instance.Input.Main.Interact;
            case EInputType.Menu:
                return GameController.Instance.Input.Main.OpenMenu;
            case EInputType.LeftMonster:
                return GameController.Instance.Input.Main.LeftMonster;
            case EInputType.RightMonster:
                return GameController.Instance.Input.Main.RightMonster;
            case EInputType.Navigate:
                return GameController.Instance.Input.Main.Navigate;
            case EInputType.ReportBug:
                return GameController.Instance.Input.Main.ReportBug;
            case EInputType.ToggleTooltips:
                return GameController.Instance.Input.Main.ShowTooltips;
            case EInputType.SwitchFormField:
                return GameController.Instance.Input.BugReporting.Next;
            case EInputType.SwitchFormFieldPrevious:
                return GameController.Instance.Input.BugReporting.Previous;
            case EInputType.Dash:
                return GameController.Instance.Input.Main.Dash;
            case EInputType.OpenMap:
                return GameController.Instance.Input.Main.OpenMap;

            // Any unlisted input type falls back to Confirm.
            default:
                return GameController.Instance.Input.Main.Confirm;
        }
    }

    /// <summary>
    /// Returns all InputBindings associated with the first group of InputBindings it finds corresponding to the given EInputDeviceType
    /// </summary>
    public static InputBinding[] GetFirstBindingForType(InputAction action, EInputDeviceType device)
    {
        // Bindings are walked in order; groupFound means a composite header was seen and its parts
        // are being collected. For example, with bindings [WASD composite, W, S, A, D keyboard
        // parts, gamepad stick] and Keyboard, W, S, A and D are collected and the walk stops at
        // the stick. With a gamepad device the first keyboard part clears the group, the remaining
        // keyboard parts match nothing, and the stick is returned alone. With no match the result
        // is an empty array.
        var bindingList = new List<InputBinding>();
        bool groupFound = false;

        foreach(var binding in action.bindings)
        {
            // Only the device layout out value is used, for example "Keyboard" or "Gamepad" taken
            // from the control path.
            binding.ToDisplayString(out string deviceLayoutName, out _);

            // A non-part binding after a collected group ends the walk, so only the first matching
            // group is returned.
            if (!binding.isPartOfComposite && groupFound)
            {
                break;
            }

            // A standalone binding for the device is returned by itself, but only while no group
            // is being collected.
            if (!binding.isComposite && !groupFound && IsMatchingDevice(device, deviceLayoutName))
            {
                bindingList.Add(binding);
                break;
            }

            // A composite header starts a candidate group; its own layout name is not checked.
            if (binding.isComposite && !groupFound)
            {
                groupFound = true;
                continue;
            }

            if (binding.isPartOfComposite && groupFound && IsMatchingDevice(device, deviceLayoutName))
            {
                bindingList.Add(binding);
            }
            else if (binding.isPartOfComposite && groupFound && !IsMatchingDevice(device, deviceLayoutName))
            {
                // One part for another device discards the whole candidate group; later parts are
                // then checked like standalone bindings until the next composite header.
                groupFound = false;
                bindingList.Clear();
            }
        }

        return bindingList.ToArray();
    }

    /// <summary>
    /// Compares exact layout names: Keyboard needs "Keyboard" and every controller kind needs
    /// "Gamepad", so bindings to more specific layouts or to the mouse never match.
    /// </summary>
    private static bool IsMatchingDevice(EInputDeviceType device, string deviceLayoutName)
    {
        if(device is EInputDeviceType.Keyboard && deviceLayoutName == "Keyboard")
        {
            return true;
        }
        if (device is not EInputDeviceType.Keyboard && deviceLayoutName == "Gamepad")
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns bindings that should be displayed to an Input Display, adjusted to the needs of the
    /// input prompt.
    /// </summary>
    public static InputBinding[] GetOverrideBindingsForKeyboard(InputBinding[] defaultBindings, EInputDisplayOverride displayOverride)
    {
        // The movement cases read defaultBindings as 0 up, 1 down, 2 left and 3 right, so the
        // array must hold at least four entries in that order, such as the four parts of a
        // movement composite; fewer entries throw IndexOutOfRangeException.
        switch (displayOverride)
        {
            case EInputDisplayOverride.BothTriggers:
                // BothTriggers ignores defaultBindings and shows the keyboard bindings of both
                // monster actions, left first.
                var leftMonsterBindings = GetFirstBindingForType(GameController.Instance.Input.FindAction("LeftMonster"), EInputDeviceType.Keyboard);
                var rightMonsterBindings = GetFirstBindingForType(GameController.Instance.Input.FindAction("RightMonster"), EInputDeviceType.Keyboard);
                var list = new List<InputBinding>();
                list.AddRange(leftMonsterBindings);
                list.AddRange(rightMonsterBindings);
                return list.ToArray();
            case EInputDisplayOverride.MoveLeft:
                return new InputBinding[]
                {
                    defaultBindings[2],
                };
            case EInputDisplayOverride.MoveRight:
                return new InputBinding[]
                {
                    defaultBindings[3],
                };
            case EInputDisplayOverride.MoveUp:
                return new InputBinding[]
                {
                    defaultBindings[0],
                };
            case EInputDisplayOverride.MoveDown:
                return new InputBinding[]
                {
                    defaultBindings[1],
                };
            case EInputDisplayOverride.MoveLeftRight:
                return new InputBinding[]
                {
                    defaultBindings[2],
                    defaultBindings[3],
                };
            case EInputDisplayOverride.MoveUpDown:
                return new InputBinding[]
                {
                    defaultBindings[0],
                    defaultBindings[1],
                };
            // All directions are listed up, left, down, right.
            case EInputDisplayOverride.MoveAllDirections:
                return new InputBinding[]
                {
                    defaultBindings[0],
                    defaultBindings[2],
                    defaultBindings[1],
                    defaultBindings[3],
                };
            default:
                // Any override without a case, including None, logs a warning and shows the
                // defaults.
                Debug.LogWarning($"WARNING - No suitable input binding override found for override \"{displayOverride}\" on keyboard");
                return defaultBindings;
        }
    }

    /// <summary>
    /// Returns bindings that should be displayed to an Input Display, adjusted to the needs of the
    /// input prompt.
    /// </summary>
    public static InputBinding[] GetOverrideBindingsForGamepad(InputBinding[] defaultBindings, EInputDisplayOverride displayOverride, EInputDeviceType device)
    {
        // On gamepad only BothTriggers changes the bindings. Every movement override returns them
        // unchanged, and the direction is shown instead through GetButtonType, which maps these
        // overrides to left-stick sprites.
        switch (displayOverride)
        {
            case EInputDisplayOverride.BothTriggers:
                var leftMonsterBindings = GetFirstBindingForType(GameController.Instance.Input.FindAction("LeftMonster"), device);
                var rightMonsterBindings = GetFirstBindingForType(GameController.Instance.Input.FindAction("RightMonster"), device);
                var list = new List<InputBinding>();
                // Right monster bindings come first here, the reverse of the keyboard order.
                list.AddRange(rightMonsterBindings);
                list.AddRange(leftMonsterBindings);
                return list.ToArray();
            case EInputDisplayOverride.MoveLeft:
                return defaultBindings;
            case EInputDisplayOverride.MoveRight:
                return defaultBindings;
            case EInputDisplayOverride.MoveUp:
                return defaultBindings;
            case EInputDisplayOverride.MoveDown:
                return defaultBindings;
            case EInputDisplayOverride.MoveLeftRight:
                return defaultBindings;
            case EInputDisplayOverride.MoveUpDown:
                return defaultBindings;
            case EInputDisplayOverride.MoveAllDirections:
                return defaultBindings;
            default:
                Debug.LogWarning($"WARNING - No suitable input binding override found for override \"{displayOverride}\" on gamepad");
                return defaultBindings;
        }
    }

    /// <summary>
    /// Movement overrides decide the sprite no matter what the binding is; otherwise the last path
    /// segment is matched against gamepad control names.
    /// </summary>
    public static EButtonType GetButtonType(InputBinding binding, EInputDisplayOverride displayOverride = EInputDisplayOverride.None)
    {
        string path = binding.path;
        // For example, "<Gamepad>/buttonSouth" gives "buttonSouth"; a path without a slash is used
        // whole, because LastIndexOf returns -1 and adding 1 gives 0.
        string button = path.Substring(path.LastIndexOf("/") + 1);

        switch (displayOverride)
        {
            case EInputDisplayOverride.MoveLeft:
                return EButtonType.LeftStickLeft;
            case EInputDisplayOverride.MoveRight:
                return EButtonType.LeftStickRight;
            case EInputDisplayOverride.MoveUp:
                return EButtonType.LeftStickUp;
            case EInputDisplayOverride.MoveDown:
                return EButtonType.LeftStickDown;
            case EInputDisplayOverride.MoveLeftRight:
                return EButtonType.LeftStickLeftRight;
            case EInputDisplayOverride.MoveUpDown:
                return EButtonType.LeftStickUpDown;
            case EInputDisplayOverride.MoveAllDirections:
                return EButtonType.LeftStickAll;
            default:
                switch (button)
                {
                    case "buttonSouth":
                        return EButtonType.South;
                    case "buttonWest":
                        return EButtonType.West;
                    case "buttonNorth":
                        return EButtonType.North;
                    case "buttonEast":
                        return EButtonType.East;
                    case "leftShoulder":
                        return EButtonType.ShoulderLeft;
                    case "rightShoulder":
                        return EButtonType.ShoulderRight;
                    case "leftTrigger":
                        return EButtonType.TriggerLeft;
                    case "rightTrigger":
                        return EButtonType.TriggerRight;
                    case "start":
                        return EButtonType.Start;
                    case "select":
                        return EButtonType.Select;
                    default:
                        // Unrecognised controls, such as stick directions, fall back to the South
                        // button sprite.
                        return EButtonType.South;
                }
        }
    }

    public static string GetBindingText(InputBinding binding)
    {
        // Gamepad prompts get null text, so a view such as SingleButtonView shows only the sprite;
        // keyboard prompts use the binding's display string.
        if (InputTracker.Instance.RecentDevice is not EInputDeviceType.Keyboard)
        {
            return null;
        }

        return binding.ToDisplayString();

    }

    public static Dictionary<EButtonType, Sprite> GetButtonSprites()
    {
        // Keyboard and any other device share the XBox sprite set.
        if (InputTracker.Instance.RecentDevice is EInputDeviceType.DualShockController)
        {
            return Prefabs.Instance.DualShockButtons;
        }
        else if (InputTracker.Instance.RecentDevice is EInputDeviceType.SwitchController)
        {
            return Prefabs.Instance.SwitchButtons;
        }

        return Prefabs.Instance.XBoxButtons;
    }
}
