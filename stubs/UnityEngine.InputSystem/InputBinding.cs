// Stand-in for UnityEngine.InputSystem.InputBinding (Unity Input System package): a binding's data (path, groups, composite flags) and its display string.
using System;
using System.Text;

namespace UnityEngine.InputSystem
{
    public struct InputBinding : IEquatable<InputBinding>
    {
        [Flags]
        public enum DisplayStringOptions
        {
            DontUseShortDisplayNames = 1 << 0,
            DontOmitDevice = 1 << 1,
            DontIncludeInteractions = 1 << 2,
            IgnoreBindingOverrides = 1 << 3
        }

        public string name { get; set; }
        public Guid id { get; set; }
        public string path { get; set; }
        public string overridePath { get; set; }
        public string interactions { get; set; }
        public string processors { get; set; }
        public string groups { get; set; }
        public string action { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }

        public string effectivePath => !string.IsNullOrEmpty(overridePath) ? overridePath : path;

        public InputBinding(string path, string action = null, string groups = null, string processors = null, string interactions = null, string name = null)
        {
            this.path = path;
            this.action = action;
            this.groups = groups;
            this.processors = processors;
            this.interactions = interactions;
            this.name = name;
            id = Guid.Empty;
            overridePath = null;
            isComposite = false;
            isPartOfComposite = false;
        }

        /// <summary>
        /// In this stub both overloads ignore options and control, so DontOmitDevice never adds the
        /// device name, unlike the Input System, where these options change the text.
        /// </summary>
        public string ToDisplayString(DisplayStringOptions options = default, InputControl control = null)
        {
            return ToDisplayString(out _, out _, options, control);
        }

        /// <summary>
        /// "&lt;Keyboard&gt;/leftArrow" gives "Left Arrow" with device layout "Keyboard" and control path "leftArrow".
        /// A composite (e.g. "2DVector") has no device and shows its name.
        /// </summary>
        public string ToDisplayString(out string deviceLayoutName, out string controlPath, DisplayStringOptions options = default, InputControl control = null)
        {
            deviceLayoutName = null;
            controlPath = null;
            string bindingPath = effectivePath;
            if (string.IsNullOrEmpty(bindingPath))
            {
                return string.Empty;
            }
            if (isComposite)
            {
                return name ?? bindingPath;
            }
            if (bindingPath.StartsWith("<"))
            {
                int close = bindingPath.IndexOf('>');
                if (close > 0)
                {
                    deviceLayoutName = bindingPath.Substring(1, close - 1);
                    controlPath = bindingPath.Substring(close + 1).TrimStart('/');
                }
            }
            else
            {
                int slash = bindingPath.IndexOf('/');
                controlPath = slash >= 0 ? bindingPath.Substring(slash + 1) : bindingPath;
            }
            // The text comes only from the control path split at case changes, e.g.
            // "<Mouse>/leftButton" gives "Left Button". The Input System takes it from the
            // control's layout display name instead.
            return InputControl.MakeDisplayName(controlPath);
        }

        public bool Equals(InputBinding other)
        {
            return string.Equals(effectivePath, other.effectivePath, StringComparison.OrdinalIgnoreCase)
                && string.Equals(interactions, other.interactions)
                && string.Equals(processors, other.processors)
                && string.Equals(groups, other.groups)
                && string.Equals(action, other.action)
                && id == other.id;
        }

        public override bool Equals(object obj)
        {
            return obj is InputBinding other && Equals(other);
        }

        public override int GetHashCode()
        {
            return (effectivePath ?? string.Empty).ToLowerInvariant().GetHashCode() ^ (action ?? string.Empty).GetHashCode();
        }

        public static bool operator ==(InputBinding left, InputBinding right) { return left.Equals(right); }
        public static bool operator !=(InputBinding left, InputBinding right) { return !left.Equals(right); }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            if (!string.IsNullOrEmpty(action)) builder.Append(action).Append(':');
            builder.Append(effectivePath);
            if (!string.IsNullOrEmpty(groups)) builder.Append(" [").Append(groups).Append(']');
            return builder.ToString();
        }
    }
}
