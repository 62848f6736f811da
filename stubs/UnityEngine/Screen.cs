// Stand-in for UnityEngine.Screen, Resolution and Cursor (Unity engine): value holders for a fixed 1920x1080 display.
using System;

namespace UnityEngine
{
    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        MaximizedWindow = 2,
        Windowed = 3
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5,
        Landscape = 3
    }

    public struct RefreshRate : IEquatable<RefreshRate>, IComparable<RefreshRate>
    {
        public uint numerator;
        public uint denominator;
        public double value { get { return denominator == 0 ? 0 : (double)numerator / denominator; } }
        public bool Equals(RefreshRate other) { return value == other.value; }
        public int CompareTo(RefreshRate other) { return value.CompareTo(other.value); }
        public override string ToString() { return value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture); }
    }

    public struct Resolution
    {
        int m_Width;
        int m_Height;
        RefreshRate m_RefreshRate;

        public int width { get { return m_Width; } set { m_Width = value; } }
        public int height { get { return m_Height; } set { m_Height = value; } }
        public RefreshRate refreshRateRatio { get { return m_RefreshRate; } set { m_RefreshRate = value; } }
        [Obsolete("Resolution.refreshRate is obsolete. Use refreshRateRatio instead.")]
        public int refreshRate
        {
            get { return (int)Math.Round(m_RefreshRate.value); }
            set { m_RefreshRate = new RefreshRate { numerator = (uint)value, denominator = 1 }; }
        }

        internal Resolution(int w, int h, int hz)
        {
            m_Width = w;
            m_Height = h;
            m_RefreshRate = new RefreshRate { numerator = (uint)hz, denominator = 1 };
        }

        public override string ToString() { return string.Format("{0} x {1} @ {2}Hz", m_Width, m_Height, m_RefreshRate); }
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed list of four 60 Hz modes, unlike Unity, which lists the modes the monitor
        /// actually supports.
        /// </summary>
        static readonly Resolution[] s_Resolutions =
        {
            new Resolution(1280, 720, 60), new Resolution(1600, 900, 60), new Resolution(1920, 1080, 60), new Resolution(2560, 1440, 60)
        };

        static int s_Width = 1920, s_Height = 1080;
        static FullScreenMode s_Mode = FullScreenMode.FullScreenWindow;

        internal static void Reset()
        {
            s_Width = 1920;
            s_Height = 1080;
            s_Mode = FullScreenMode.FullScreenWindow;
        }

        public static int width { get { return s_Width; } }
        public static int height { get { return s_Height; } }
        public static Resolution currentResolution { get { return new Resolution(1920, 1080, 60); } }
        public static Resolution[] resolutions { get { return (Resolution[])s_Resolutions.Clone(); } }
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
        }
        /// <summary>
        /// The preferred refresh rate is ignored here, unlike Unity, which asks the display for
        /// that rate.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) { SetResolution(width, height, fullscreen); }
        /// <summary>
        /// Screen.width and height change at once in this stub, whereas Unity applies a resolution
        /// switch only when the current frame has finished.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            s_Width = width;
            s_Height = height;
            s_Mode = fullscreenMode;
        }
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate) { SetResolution(width, height, fullscreenMode); }
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, RefreshRate preferredRefreshRate) { SetResolution(width, height, fullscreenMode); }
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }
}
