// Stand-in for SFB, the Unity Standalone File Browser package (native open/save file dialogs): there is no desktop dialog here, so every dialog returns as if the user cancelled it.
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
        /// <summary>No dialog can be shown: no file is picked (empty path).</summary>
        public static string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions)
        {
            UnityEngine.Debug.Log("[dialog] save file dialog not available: " + title);
            return string.Empty;
        }

        /// <summary>No dialog can be shown: no file is picked (no paths).</summary>
        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            UnityEngine.Debug.Log("[dialog] open file dialog not available: " + title);
            return new string[0];
        }
    }
}
