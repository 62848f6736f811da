// Stand-in for RuleTile / RuleTile<T> (Unity 2D Tilemap Extras package): keeps the tiling rules and matches them against a cell's neighbours to pick the sprite; draws nothing.
using System;
using System.Collections.Generic;
using UnityEngine.Tilemaps;

namespace UnityEngine
{
    public class RuleTile<T> : RuleTile
    {
        public sealed override Type m_NeighborType => typeof(T);
    }

    /// <summary>
    /// Animation output gets no frames from this stub, because it has no GetTileAnimationData,
    /// which Unity's RuleTile overrides to play the rule's sprites.
    /// </summary>
    public class RuleTile : TileBase
    {
        public virtual Type m_NeighborType => typeof(TilingRuleOutput.Neighbor);
        public virtual int m_RotationAngle => 90;

        public Sprite m_DefaultSprite;
        public GameObject m_DefaultGameObject;
        public Tile.ColliderType m_DefaultColliderType = Tile.ColliderType.Sprite;
        public List<TilingRule> m_TilingRules = new List<TilingRule>();

        [Serializable]
        public class TilingRuleOutput
        {
            public class Neighbor
            {
                public const int This = 1;
                public const int NotThis = 2;
            }

            public enum Transform
            {
                Fixed,
                Rotated,
                MirrorX,
                MirrorY,
                MirrorXY,
                RotatedMirror
            }

            public enum OutputSprite
            {
                Single,
                Random,
                Animation
            }

            public int m_Id;
            public Sprite[] m_Sprites = new Sprite[1];
            public GameObject m_GameObject;
            public float m_PerlinScale = 0.5f;
            public OutputSprite m_Output = OutputSprite.Single;
            public Tile.ColliderType m_ColliderType = Tile.ColliderType.Sprite;
        }

        [Serializable]
        public class TilingRule : TilingRuleOutput
        {
            public List<int> m_Neighbors = new List<int>();
            public List<Vector3Int> m_NeighborPositions = new List<Vector3Int>
            {
                new Vector3Int(-1, 1, 0), new Vector3Int(0, 1, 0), new Vector3Int(1, 1, 0),
                new Vector3Int(-1, 0, 0), new Vector3Int(1, 0, 0),
                new Vector3Int(-1, -1, 0), new Vector3Int(0, -1, 0), new Vector3Int(1, -1, 0)
            };
            public Transform m_RuleTransform;
        }

        /// <summary>The sprite, object and collider of the first rule that matches the cell's neighbours; the defaults otherwise.</summary>
        public override void GetTileData(Vector3Int position, ITilemap tilemap, ref TileData tileData)
        {
            tileData.sprite = m_DefaultSprite;
            tileData.gameObject = m_DefaultGameObject;
            tileData.colliderType = m_DefaultColliderType;
            tileData.flags = TileFlags.LockTransform;
            tileData.transform = Matrix4x4.identity;

            foreach (TilingRule rule in m_TilingRules)
            {
                Matrix4x4 transform = Matrix4x4.identity;
                if (!RuleMatches(rule, position, tilemap, ref transform))
                {
                    continue;
                }
                switch (rule.m_Output)
                {
                    case TilingRuleOutput.OutputSprite.Random:
                        // Only a sprite is picked here; Unity's Random output also applies the
                        // rule's random transform, a setting this stub's rules do not have.
                        int index = Mathf.Clamp(Mathf.FloorToInt(GetPerlinValue(position, rule.m_PerlinScale, 100000f) * rule.m_Sprites.Length), 0, rule.m_Sprites.Length - 1);
                        tileData.sprite = rule.m_Sprites.Length > 0 ? rule.m_Sprites[index] : null;
                        break;
                    default:
                        tileData.sprite = rule.m_Sprites.Length > 0 ? rule.m_Sprites[0] : null;
                        break;
                }
                tileData.transform = transform;
                tileData.gameObject = rule.m_GameObject;
                tileData.colliderType = rule.m_ColliderType;
                break;
            }
        }

        public static float GetPerlinValue(Vector3Int position, float scale, float offset)
        {
            return Mathf.PerlinNoise((position.x + offset) * scale, (position.y + offset) * scale);
        }

        /// <summary>Unity's base rule: This matches this tile, NotThis any other; other values match anything.</summary>
        public virtual bool RuleMatch(int neighbor, TileBase other)
        {
            switch (neighbor)
            {
                case TilingRuleOutput.Neighbor.This: return other == this;
                case TilingRuleOutput.Neighbor.NotThis: return other != this;
            }
            return true;
        }

        public virtual bool RuleMatches(TilingRule rule, Vector3Int position, ITilemap tilemap, ref Matrix4x4 transform)
        {
            if (RuleMatches(rule, position, tilemap, 0))
            {
                transform = Matrix4x4.identity;
                return true;
            }
            if (rule.m_RuleTransform == TilingRuleOutput.Transform.Rotated || rule.m_RuleTransform == TilingRuleOutput.Transform.RotatedMirror)
            {
                for (int angle = m_RotationAngle; angle < 360; angle += m_RotationAngle)
                {
                    if (RuleMatches(rule, position, tilemap, angle))
                    {
                        transform = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0f, 0f, -angle), Vector3.one);
                        return true;
                    }
                }
            }
            bool mirrorX = rule.m_RuleTransform == TilingRuleOutput.Transform.MirrorX || rule.m_RuleTransform == TilingRuleOutput.Transform.MirrorXY || rule.m_RuleTransform == TilingRuleOutput.Transform.RotatedMirror;
            bool mirrorY = rule.m_RuleTransform == TilingRuleOutput.Transform.MirrorY || rule.m_RuleTransform == TilingRuleOutput.Transform.MirrorXY;
            if (rule.m_RuleTransform == TilingRuleOutput.Transform.MirrorXY && RuleMatches(rule, position, tilemap, true, true))
            {
                transform = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(-1f, -1f, 1f));
                return true;
            }
            if (mirrorX && RuleMatches(rule, position, tilemap, true, false))
            {
                transform = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(-1f, 1f, 1f));
                return true;
            }
            if (mirrorY && RuleMatches(rule, position, tilemap, false, true))
            {
                transform = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1f, -1f, 1f));
                return true;
            }
            return false;
        }

        public bool RuleMatches(TilingRule rule, Vector3Int position, ITilemap tilemap, int angle)
        {
            int count = Math.Min(rule.m_Neighbors.Count, rule.m_NeighborPositions.Count);
            for (int i = 0; i < count; i++)
            {
                Vector3Int offset = GetRotatedPosition(rule.m_NeighborPositions[i], angle);
                TileBase other = tilemap.GetTile(GetOffsetPosition(position, offset));
                if (!RuleMatch(rule.m_Neighbors[i], other))
                {
                    return false;
                }
            }
            return true;
        }

        public bool RuleMatches(TilingRule rule, Vector3Int position, ITilemap tilemap, bool mirrorX, bool mirrorY)
        {
            int count = Math.Min(rule.m_Neighbors.Count, rule.m_NeighborPositions.Count);
            for (int i = 0; i < count; i++)
            {
                Vector3Int offset = GetMirroredPosition(rule.m_NeighborPositions[i], mirrorX, mirrorY);
                TileBase other = tilemap.GetTile(GetOffsetPosition(position, offset));
                if (!RuleMatch(rule.m_Neighbors[i], other))
                {
                    return false;
                }
            }
            return true;
        }

        public virtual Vector3Int GetRotatedPosition(Vector3Int position, int rotation)
        {
            switch (rotation)
            {
                case 90: return new Vector3Int(position.y, -position.x, 0);
                case 180: return new Vector3Int(-position.x, -position.y, 0);
                case 270: return new Vector3Int(-position.y, position.x, 0);
            }
            return position;
        }

        public virtual Vector3Int GetMirroredPosition(Vector3Int position, bool mirrorX, bool mirrorY)
        {
            if (mirrorX) position.x *= -1;
            if (mirrorY) position.y *= -1;
            return position;
        }

        public virtual Vector3Int GetOffsetPosition(Vector3Int position, Vector3Int offset)
        {
            return position + offset;
        }
    }
}
