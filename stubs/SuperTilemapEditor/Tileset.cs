// Stand-in for SuperTilemapEditor (CreativeSpore.SuperTilemapEditor): tilesets, tiles with their collider shapes, and brushes.
using System.Collections.Generic;
using UnityEngine;

namespace CreativeSpore.SuperTilemapEditor
{
    /// <summary>A tile's collision shape: its outline in unit-cell coordinates (0..1).</summary>
    public struct TileColliderData
    {
        public Vector2[] vertices;
        public TileColliderType type;
        public bool CanCollideBullet;

        /// <summary>A copy with its own vertex array, so flips do not change the tileset's tile.</summary>
        public TileColliderData HalfClone()
        {
            TileColliderData copy = this;
            copy.vertices = vertices == null ? null : (Vector2[])vertices.Clone();
            return copy;
        }

        public void HorizontalFlip()
        {
            if (vertices == null) return;
            for (int i = 0; i < vertices.Length; i++)
                vertices[i].x = 1f - vertices[i].x;
        }

        public void VerticalFlip()
        {
            if (vertices == null) return;
            for (int i = 0; i < vertices.Length; i++)
                vertices[i].y = 1f - vertices[i].y;
        }

        public void DiagonalFlip()
        {
            if (vertices == null) return;
            for (int i = 0; i < vertices.Length; i++)
                vertices[i] = new Vector2(vertices[i].y, vertices[i].x);
        }

        /// <summary>Applies the flip flags of a cell's tile data (0x40000000 H, 0x80000000 V, 0x20000000 diagonal).</summary>
        public void ApplyFlipFlags(uint tileData)
        {
            if ((tileData & 0x40000000) != 0) HorizontalFlip();
            if ((tileData & 0x80000000) != 0) VerticalFlip();
            if ((tileData & 0x20000000) != 0) DiagonalFlip();
        }
    }

    public class Tile
    {
        public TileColliderData collData;
    }

    /// <summary>The tiles (and brushes) that tile data ids refer to.</summary>
    public class Tileset : ScriptableObject
    {
        public Texture2D AtlasTexture;
        public List<Tile> Tiles = new List<Tile>();
        public List<TilesetBrush> Brushes = new List<TilesetBrush>();

        /// <summary>The tile id held in a cell's tile data (its low 16 bits).</summary>
        public static int GetTileIndex(uint tileData)
        {
            return (int)(tileData & 0xFFFF);
        }

        public Tile GetTileById(int tileId)
        {
            return tileId >= 0 && tileId < Tiles.Count ? Tiles[tileId] : null;
        }

        public TilesetBrush GetTilesetBrush(int brushId)
        {
            return brushId >= 0 && brushId < Brushes.Count ? Brushes[brushId] : null;
        }
    }

    /// <summary>Chooses a cell's tile from its neighbours when painted.</summary>
    public abstract class TilesetBrush : ScriptableObject
    {
        public Tileset Tileset;

        public abstract uint GetDefaultTileId();

        public virtual uint GetTile(Tilemap tilemap, int row, int col, uint bplType)
        {
            return GetDefaultTileId();
        }

        public virtual uint[] GetTileAnimation(Tilemap tilemap, int row, int col, uint bplType)
        {
            return null;
        }

        public virtual bool IsAnimated()
        {
            return false;
        }

        /// <summary>True when the cell (gridX = row, gridY = col as the brushes pass them) holds a tile.</summary>
        protected bool IsTileSet(Tilemap tilemap, int layer, int row, int col)
        {
            return tilemap.GetTileData(row, col) != uint.MaxValue;
        }

        /// <summary>Keeps the flip flags that the cell already has on the new tile id.</summary>
        protected uint ApplyTileFlags(Tilemap tilemap, int row, int col, uint tileData)
        {
            uint current = tilemap.GetTileData(row, col);
            uint flags = current == uint.MaxValue ? 0u : current & 0xE0000000u;
            return (tileData & ~0xE0000000u) | flags;
        }
    }

    /// <summary>A piece of a tilemap's mesh.</summary>
    public static class TilemapChunk
    {
        /// <summary>Asks the chunk being built to animate the brush's tiles; nothing is drawn, so nothing animates.</summary>
        public static void RegisterAnimatedBrush(TilesetBrush brush, int subTileIdx)
        {
        }
    }
}
