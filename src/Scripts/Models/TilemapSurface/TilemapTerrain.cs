/*
 * Asset pairing a named terrain type with its flat tile, an editor preview sprite and the wall
 * tile set used with it.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

[CreateAssetMenu(menuName = "Scriptable Objects/TilemapTerrain")]
public class TilemapTerrain : ScriptableObject
{
    public string Name;
    public TileTerrainType Type;
    [Space]
    public TileBase FlatTerrain;
    public Sprite EditorPreview;
    [Space]
    public TilemapWall Wall;
}
