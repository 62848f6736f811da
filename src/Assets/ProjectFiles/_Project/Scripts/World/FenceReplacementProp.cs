/*
 * Registers itself with the level's prop generator on Awake and supplies an Inspector-set
 * replacement tile.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class FenceReplacementProp : MonoBehaviour
{
    [SerializeField] TileBase replacementTile;

    private void Awake()
    {
        // LevelGenerator.Instance must already be assigned when this Awake runs.
        LevelGenerator.Instance.PropGenerator.AddFenceReplacement(this);
    }

    public TileBase GetFenceReplacementTile()
    {
        return replacementTile;
    }

}
