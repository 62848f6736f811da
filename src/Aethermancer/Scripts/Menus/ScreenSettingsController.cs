/*
 * Keeps the windowed flag, the resolution and the screen-shake flag, saves each through
 * PlayerPrefsManager under fixed keys, and pushes resolution and mode to Unity's Screen.
 * Initialize must run first. It builds the list of resolutions that the system reports and
 * AllowedResolutions also contains, then loads the saved values (falling back to the defaults and
 * the monitor's current resolution) and applies them once. Each setter saves at once and reapplies
 * unless told not to. The index helpers let a menu map a list position to a resolution.
 */
using System.Linq;
using UnityEngine;

public class ScreenSettingsController : MonoBehaviour
{
    /// <summary>
    /// Has no static field of its own; it reads through GameController's reference.
    /// </summary>
    public static ScreenSettingsController Instance { get { return GameController.Instance.ScreenSettings; } }

    private const string SCREEN_WINDOWED = "Screen_IsWindowed";
    private const string SCREEN_WIDTH = "Screen_Width";
    private const string SCREEN_HEIGHT = "Screen_Height";
    private const string SCREEN_SHAKE_ENABLED = "Screen_Shake_Enabled";

    [Header("Default Screen Settings")]
    public bool DefaultIsWindowed = false;
    public bool DefaultIsScreenShakeEnabled = true;
    public System.Collections.Generic.List<Vector2Int> AllowedResolutions;

    public bool IsWindowed { get; private set; }
    public Vector2Int ScreenResolution { get; private set; }
    public bool IsScreenShakeEnabled { get; private set; }

    /// <summary>
    /// Stays null until Initialize runs, so the getters below would throw before that.
    /// </summary>
    private Vector2Int[] AvailableResolutions;

    public void Initialize()
    {
        LoadAvailableResolutions();
        LoadSettings();
    }

    private void LoadAvailableResolutions()
    {
        var resolutions = new System.Collections.Generic.List<Vector2Int>();
        Resolution[] systemResolutions = Screen.resolutions;

        foreach (Resolution resolution in systemResolutions)
        {
            Vector2Int resolutionVector = new Vector2Int(resolution.width, resolution.height);

            // Screen.resolutions can list one size several times at different refresh rates. The
            // Where check keeps one entry per width and height, so 1920x1080 at 60 Hz and at 144
            // Hz give a single entry.
            if (AllowedResolutions.Contains(resolutionVector) &&
                !resolutions.Where(res => res == resolutionVector).Any())
            {
                resolutions.Add(resolutionVector);
            }
        }
        AvailableResolutions = resolutions.ToArray();
    }

    private void LoadSettings()
    {
        // Stored as an int, and any value above 0 counts as windowed.
        SetWindowed(PlayerPrefsManager.GetInt(SCREEN_WINDOWED, DefaultIsWindowed ? 1 : 0) > 0, false);

        // Unsaved width and height default to the monitor's current resolution and are not checked
        // against AllowedResolutions.
        int width = PlayerPrefsManager.GetInt(SCREEN_WIDTH, Screen.currentResolution.width);
        int height = PlayerPrefsManager.GetInt(SCREEN_HEIGHT, Screen.currentResolution.height);
        // Passing false defers applying so that all three loads share the single
        // ApplyScreenSettings call below.
        SetResolution(width, height, false);

        SetScreenShakeEnabled(PlayerPrefsManager.GetInt(SCREEN_SHAKE_ENABLED, DefaultIsScreenShakeEnabled ? 1 : 0) > 0, false);

        ApplyScreenSettings();
    }

    public void SetWindowed(bool isWindowed, bool applyChanges = true)
    {
        IsWindowed = isWindowed;
        PlayerPrefsManager.SetInt(SCREEN_WINDOWED, isWindowed ? 1 : 0);

        if (applyChanges)
        {
            ApplyScreenSettings();
        }
    }

    public void SetResolution(int width, int height, bool applyChanges = true)
    {
        ScreenResolution = new Vector2Int(width, height);
        PlayerPrefsManager.SetInt(SCREEN_WIDTH, width);
        PlayerPrefsManager.SetInt(SCREEN_HEIGHT, height);

        if (applyChanges)
        {
            ApplyScreenSettings();
        }
    }

    private void ApplyScreenSettings()
    {
        // Windowed mode maps to Windowed and everything else to FullScreenWindow, so exclusive
        // fullscreen is never requested.
        Screen.SetResolution(
            ScreenResolution.x,
            ScreenResolution.y,
            IsWindowed ? FullScreenMode.Windowed : FullScreenMode.FullScreenWindow
        );
    }

    public void SetScreenShakeEnabled(bool enabled, bool applyChanges = true)
    {
        IsScreenShakeEnabled = enabled;
        PlayerPrefsManager.SetInt(SCREEN_SHAKE_ENABLED, enabled ? 1 : 0);

        // Shake takes effect on the camera immediately when one exists. applyChanges only
        // reapplies the resolution and mode.
        if (CameraController.Instance != null)
        {
            CameraController.Instance.SetScreenShakeEnabled(enabled);
        }

        if (applyChanges)
        {
            ApplyScreenSettings();
        }
    }

    public Vector2Int GetResolution(int index)
    {
        // Any out-of-range index, including the -1 from GetCurrentResolutionIndex, returns the
        // current resolution.
        if (index < 0 || index >= AvailableResolutions.Length)
            return new Vector2Int(ScreenResolution.x, ScreenResolution.y);

        return AvailableResolutions[index];
    }

    public Vector2Int[] GetAvailableResolutions()
    {
        return AvailableResolutions;
    }

    public string GetResolutionString(Vector2Int resolution)
    {
        return $"{resolution.x}x{resolution.y}";
    }

    public int GetCurrentResolutionIndex()
    {
        // Returns -1 when the saved resolution is not among the available ones, for example a size
        // missing from AllowedResolutions.
        if (AvailableResolutions.Contains(ScreenResolution))
        {
            return System.Array.IndexOf(AvailableResolutions, ScreenResolution);
        }

        return -1;
    }
}
