// Stand-in for Steamworks.NET (Valve's Steam platform service): not rebuilt; Steam is not running here, so the user is never logged on, there is no cloud or overlay, and the game takes its offline path.
namespace Steamworks
{
    public static class SteamAPI
    {
        public static bool Init() => false;
    }

    public static class SteamUser
    {
        public static bool BLoggedOn() => false;
    }

    /// <summary>Steam Cloud: not available, so there are no cloud files and nothing can be written.</summary>
    public static class SteamRemoteStorage
    {
        public static bool IsCloudEnabledForAccount() => false;

        public static bool IsCloudEnabledForApp() => false;

        public static bool FileExists(string pchFile) => false;

        public static int GetFileSize(string pchFile) => 0;

        public static int FileRead(string pchFile, byte[] pvData, int cubDataToRead) => 0;

        public static bool FileWrite(string pchFile, byte[] pvData, int cubData) => false;
    }

    public enum EFloatingGamepadTextInputMode
    {
        k_EFloatingGamepadTextInputModeModeSingleLine = 0,
        k_EFloatingGamepadTextInputModeModeMultipleLines = 1,
        k_EFloatingGamepadTextInputModeModeEmail = 2,
        k_EFloatingGamepadTextInputModeModeNumeric = 3
    }

    /// <summary>The Steam overlay is not available: the on-screen keyboard cannot be shown.</summary>
    public static class SteamUtils
    {
        public static bool ShowFloatingGamepadTextInput(EFloatingGamepadTextInputMode eKeyboardMode, int nTextFieldXPosition, int nTextFieldYPosition, int nTextFieldWidth, int nTextFieldHeight) => false;
    }
}
