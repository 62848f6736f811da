/*
 * CopyCustomData shrinks the source tilemap's bounds to its used cells. It then writes a
 * point-filtered texture with one pixel per cell and gives it, with the bounds origin and size, to
 * the target renderer's shared material. The texture is a snapshot, so each call builds a new one.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

// Copies which cells of a tilemap hold a tile into a data texture, so that a shader of another tilemap can read it
public class CustomTilemapDataSource : MonoBehaviour
{
    [Header("References")]
    public Tilemap SourceTilemap;
    public TilemapRenderer TargetRenderer;

    [Header("Settings")]
    public string TextureProperty = "_CustomDataTexture";
    public string BoundsProperty = "_CustomDataBounds";
    public Color FilledColor = Color.white;
    public Color EmptyColor = Color.clear;

    public Texture2D DataTexture { get; private set; }

    public void CopyCustomData()
    {
        SourceTilemap.CompressBounds();
        BoundsInt bounds = SourceTilemap.cellBounds;
        // Max(1, ...) gives an empty tilemap a one-pixel texture instead of a zero-sized one. For
        // example, cells x -3..4 give width 8, and pixel 0 maps to cell -3.
        int width = Mathf.Max(1, bounds.size.x);
        int height = Mathf.Max(1, bounds.size.y);

        DataTexture = new Texture2D(width, height);
        DataTexture.filterMode = FilterMode.Point;

        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                Vector3Int cell = new Vector3Int(bounds.xMin + x, bounds.yMin + y, 0);
                DataTexture.SetPixel(x, y, SourceTilemap.HasTile(cell) ? FilledColor : EmptyColor);
            }
        }
        DataTexture.Apply();

        // sharedMaterial means every renderer using this material gets the texture.
        Material material = TargetRenderer.sharedMaterial;
        material.SetTexture(TextureProperty, DataTexture);
        // Packed as (xMin, yMin, width, height), so a shader can turn a cell into a pixel by
        // subtracting the origin and dividing by the size.
        material.SetVector(BoundsProperty, new Vector4(bounds.xMin, bounds.yMin, width, height));
    }
}
