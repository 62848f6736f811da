/*
 * Asset listing the tiles of one wall style: ground and edge tiles, left, straight and right wall
 * pieces split into ground, middle and top, top and side pieces, the four inner corners, and edge
 * walls with transparent top variants. It also holds masks for intersecting walls. It only holds
 * references, and TilemapTerrain points at one through its Wall field.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

[CreateAssetMenu(menuName = "Scriptable Objects/TilemapWall")]
public class TilemapWall : ScriptableObject
{
    public string Name;
    [Space]
    public TileBase WallGround;
    public TileBase InaccessibleEdgeTile;
    public TileBase AccessibleEdgeTile;
    [Space]
    public TileBase LeftWallGround;
    public TileBase LeftWallFullWall;
    public TileBase LeftWallMiddle;
    public TileBase LeftWallTop;
    [Space]
    public TileBase StraightWallGround;
    public TileBase StraightWallMiddle;
    public TileBase StraightWallTop;
    [Space]
    public TileBase RightWallGround;
    public TileBase RightWallFullWall;
    public TileBase RightWallMiddle;
    public TileBase RightWallTop;
    [Space]
    public TileBase LeftTop;
    public TileBase StraightTop;
    public TileBase RightTop;
    [Space]
    public TileBase LeftSide;
    public TileBase RightSide;
    [Space]
    public TileBase TopLeftInnerEdge;
    public TileBase TopRightInnerEdge;
    public TileBase BottomLeftInnerEdge;
    public TileBase BottomRightInnerEdge;
    [Space]
    public TileBase EdgeLeftWallGround;
    public TileBase EdgeLeftWallFullWall;
    public TileBase EdgeLeftWallMiddle;
    public TileBase EdgeLeftWallTop;
    /// <summary>
    /// Each edge side keeps a transparent top next to its regular top tile.
    /// </summary>
    public TileBase EdgeLeftWallTopTransparent;
    [Space]
    public TileBase EdgeRightWallGround;
    public TileBase EdgeRightWallFullWall;
    public TileBase EdgeRightWallMiddle;
    public TileBase EdgeRightWallTop;
    public TileBase EdgeRightWallTopTransparent;
    [Space]
    public TileBase MaskLeftIntersectingWall;
    public TileBase MaskRightIntersectingWall;
}
