/*
 * In Awake, bakes ColorMap into a texture targetTextureWidth pixels wide and 1 pixel high, and
 * assigns it to the _ColorMap property of this sprite's material instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class RemapColorShaderInput : MonoBehaviour
{
    public Gradient ColorMap;
    public int targetTextureWidth = 256;

    void Awake()
    {
        Material editMaterialOriginal = GetComponent<SpriteRenderer>().material;
        Texture2D _gradTex = ConvertGradient(ColorMap);
        editMaterialOriginal.SetTexture("_ColorMap", _gradTex);
    }

    private Texture2D ConvertGradient(Gradient gradient)
    {
        Texture2D tex = new Texture2D(targetTextureWidth, 1, TextureFormat.RGBA32, false);

        // Sample the color ramp at regular intervals and put into a Texture2D.
        for (int i = 0; i < targetTextureWidth; i++)
        {
            // One sample per pixel: with width 256, t runs from 0 to 255/256.
            tex.SetPixel(i, 0, ColorMap.Evaluate((float)i / (float)targetTextureWidth));
        }

        tex.Apply();

        return tex;
    }
}
