// Stand-in for UnityEngine.ScreenCapture (Unity engine): nothing is drawn, so the screen's image is blank; a screenshot file is not written and the request is logged.
namespace UnityEngine
{
    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename, int superSize)
        {
            // Writes nothing and ignores superSize; Unity saves a PNG.
            Debug.Log("[screen] screenshot not written, nothing is drawn: " + filename);
        }

        public static void CaptureScreenshot(string filename)
        {
            CaptureScreenshot(filename, 1);
        }

        /// <summary>A blank (black) texture of the screen's size.</summary>
        public static Texture2D CaptureScreenshotAsTexture()
        {
            Texture2D texture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGBA32, false);
            Color[] black = new Color[Screen.width * Screen.height];
            for (int i = 0; i < black.Length; i++) black[i] = Color.black;
            texture.SetPixels(black);
            return texture;
        }
    }
}
