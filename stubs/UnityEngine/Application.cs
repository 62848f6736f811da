// Stand-in for UnityEngine.Application (Unity engine): player facts (paths from EngineHost, version, platform, language) and Quit as a flag the host reads.
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17,
        PS4 = 25,
        XboxOne = 27,
        tvOS = 31,
        Switch = 32,
        Stadia = 34,
        GameCoreXboxSeries = 36,
        GameCoreXboxOne = 37,
        PS5 = 38
    }

    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7, Danish = 8, Dutch = 9,
        English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15, Greek = 16, Hebrew = 17, Hugarian = 18, Hungarian = 18,
        Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22, Korean = 23, Latvian = 24, Lithuanian = 25, Norwegian = 26, Polish = 27,
        Portuguese = 28, Romanian = 29, Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34, Swedish = 35, Thai = 36,
        Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41, Hindi = 42, Unknown = 43
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }

    public enum ThreadPriority
    {
        Low = 0,
        BelowNormal = 1,
        Normal = 2,
        High = 4
    }

    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                string p = EngineHost.PersistentDataPath;
                Directory.CreateDirectory(p);
                return p;
            }
        }
        /// <summary>
        /// Built from the working directory, whereas Unity's Linux player uses the data folder
        /// beside its executable.
        /// </summary>
        public static string dataPath { get { return Path.Combine(Directory.GetCurrentDirectory(), "Data"); } }

        public static string version { get { return EngineHost.ApplicationVersion; } }
        /// <summary>
        /// Always composed from the company and product names; Unity returns the identifier set in
        /// the player settings.
        /// </summary>
        public static string identifier { get { return "com." + EngineHost.CompanyName + "." + EngineHost.ProductName; } }
        public static bool isPlaying { get { return true; } }
        public static bool isFocused { get; internal set; } = true;
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static SystemLanguage systemLanguage { get { return EngineHost.SystemLanguage; } }

        public static void Quit() { Quit(0); }
        public static void Quit(int exitCode)
        {
            if (EngineHost.QuitRequested) return;
            EngineHost.QuitRequested = true;
            EngineHost.ExitCode = exitCode;
        }

        /// <summary>
        /// Treated as Quit with exit code 0; Unity's Unload stops the engine but leaves the host
        /// process running.
        /// </summary>
        public static void Unload() { Quit(); }
    }
}
