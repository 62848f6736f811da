// Stand-in for SFB, the Unity Standalone File Browser package (native open/save file dialogs): there is no desktop dialog here;
// the file the user would pick is the setting GAME_FILE_DIALOG_PATH (an environment variable). A folder there gives
// <folder>/<default name>.<first extension> for saving and the newest matching file for opening. Unset: the dialog is cancelled.
using System;
using System.IO;
using System.Linq;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public static class StandaloneFileBrowser
    {
        /// <summary>Name of the setting (environment variable) that holds the picked file or folder.</summary>
        public const string PathSetting = "GAME_FILE_DIALOG_PATH";

        /// <summary>The file the user picks to save to, or empty (cancelled) when the setting is unset.</summary>
        public static string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions)
        {
            string setting = Environment.GetEnvironmentVariable(PathSetting);
            if (string.IsNullOrEmpty(setting))
            {
                UnityEngine.Debug.Log("[dialog] " + title + ": cancelled (" + PathSetting + " not set)");
                return string.Empty;
            }

            string path = setting;
            if (Directory.Exists(setting))
            {
                string extension = extensions != null && extensions.Length > 0 && extensions[0].Extensions.Length > 0 ? extensions[0].Extensions[0] : string.Empty;
                path = Path.Combine(setting, string.IsNullOrEmpty(extension) ? defaultName : defaultName + "." + extension);
            }
            UnityEngine.Debug.Log("[dialog] " + title + ": " + path);
            return path;
        }

        /// <summary>The file(s) the user picks to open, or none (cancelled) when the setting is unset or names no file.</summary>
        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            string setting = Environment.GetEnvironmentVariable(PathSetting);
            string path = null;
            if (!string.IsNullOrEmpty(setting) && File.Exists(setting))
            {
                path = setting;
            }
            else if (!string.IsNullOrEmpty(setting) && Directory.Exists(setting))
            {
                string[] allowed = (extensions ?? new ExtensionFilter[0]).SelectMany(x => x.Extensions).Select(x => "." + x).ToArray();
                path = new DirectoryInfo(setting).GetFiles()
                    .Where(x => allowed.Length == 0 || allowed.Contains(x.Extension, StringComparer.OrdinalIgnoreCase))
                    .OrderByDescending(x => x.LastWriteTimeUtc).Select(x => x.FullName).FirstOrDefault();
            }

            if (path == null)
            {
                UnityEngine.Debug.Log("[dialog] " + title + ": cancelled (" + PathSetting + " names no file)");
                return new string[0];
            }
            UnityEngine.Debug.Log("[dialog] " + title + ": " + path);
            return new[] { path };
        }
    }
}
