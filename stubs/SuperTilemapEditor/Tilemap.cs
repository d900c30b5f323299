// Stand-in for SuperTilemapEditor (CreativeSpore.SuperTilemapEditor): tilemaps that hold tile data on a grid; no mesh is built or drawn.
using System.Collections.Generic;
using UnityEngine;

namespace CreativeSpore.SuperTilemapEditor
{
    /// <summary>How a tilemap makes colliders: none, 2D or 3D.</summary>
    public enum TilemapDimension
    {
        None,
        _2D,
        _3D
    }

    /// <summary>The kind of 2D collider a tilemap makes.</summary>
    public enum ColliderType
    {
        EdgeCollider2D,
        PolygonCollider2D
    }

    /// <summary>The collision shape of a tile.</summary>
    public enum TileColliderType
    {
        None,
        Full,
        Polygon
    }

    /// <summary>TileColliderType under the name some callers use.</summary>
    public static class CollisionShapeMode
    {
        public const TileColliderType None = TileColliderType.None;
        public const TileColliderType Full = TileColliderType.Full;
        public const TileColliderType Polygon = TileColliderType.Polygon;
    }

    /// <summary>
    /// A grid of tile data. A cell's data is a uint: the low 16 bits are the tile id in the tileset,
    /// the top three bits flip flags; uint.MaxValue is an empty cell.
    /// </summary>
    public class Tilemap : MonoBehaviour, ISerializationCallbackReceiver
    {
        /// <summary>A block of cells that a prefab file fills with one tile data value.</summary>
        [System.Serializable]
        public struct TileBlock
        {
            public int MinX, MinY, MaxX, MaxY;
            public uint Data;
        }

        /// <summary>The tiles as a prefab file holds them; set into the grid once the file is loaded.</summary>
        [SerializeField] private TileBlock[] m_tileBlocks;

        public Tileset Tileset;
        public Vector2 CellSize = Vector2.one;
        public TilemapDimension ColliderType = TilemapDimension.None;
        public ColliderType Collider2DType = CreativeSpore.SuperTilemapEditor.ColliderType.EdgeCollider2D;
        public bool IsTrigger;
        public PhysicsMaterial2D ColliderMaterial;

        private readonly Dictionary<long, uint> tiles = new Dictionary<long, uint>();
        private bool hasTiles;

        public int MinGridX { get; private set; }
        public int MinGridY { get; private set; }
        public int MaxGridX { get; private set; }
        public int MaxGridY { get; private set; }

        public int GridWidth
        {
            get { return hasTiles ? MaxGridX - MinGridX + 1 : 0; }
        }

        public int GridHeight
        {
            get { return hasTiles ? MaxGridY - MinGridY + 1 : 0; }
        }

        public int MinColumn
        {
            get { return MinGridX; }
        }

        public int MaxColumn
        {
            get { return MaxGridX; }
        }

        public int MinRow
        {
            get { return MinGridY; }
        }

        public int MaxRow
        {
            get { return MaxGridY; }
        }

        public Tileset ActiveTileset
        {
            get { return Tileset; }
        }

        private static long Key(int gridX, int gridY)
        {
            return ((long)gridX << 32) | (uint)gridY;
        }

        public uint GetTileData(int gridX, int gridY)
        {
            uint data;
            return tiles.TryGetValue(Key(gridX, gridY), out data) ? data : uint.MaxValue;
        }

        /// <summary>Stores a cell's data (uint.MaxValue empties it); the grid grows to hold it.</summary>
        public void SetTileData(int gridX, int gridY, uint tileData)
        {
            if (tileData == uint.MaxValue)
            {
                tiles.Remove(Key(gridX, gridY));
                return;
            }
            tiles[Key(gridX, gridY)] = tileData;
            if (!hasTiles)
            {
                hasTiles = true;
                MinGridX = MaxGridX = gridX;
                MinGridY = MaxGridY = gridY;
                return;
            }
            if (gridX < MinGridX) MinGridX = gridX;
            if (gridX > MaxGridX) MaxGridX = gridX;
            if (gridY < MinGridY) MinGridY = gridY;
            if (gridY > MaxGridY) MaxGridY = gridY;
        }

        /// <summary>The tileset's tile in the cell, or null for an empty cell or an unknown id.</summary>
        public Tile GetTile(int gridX, int gridY)
        {
            uint data = GetTileData(gridX, gridY);
            if (data == uint.MaxValue || Tileset == null)
                return null;
            return Tileset.GetTileById(Tileset.GetTileIndex(data));
        }

        public void OnBeforeSerialize()
        {
        }

        public void OnAfterDeserialize()
        {
            if (m_tileBlocks == null) return;
            foreach (TileBlock block in m_tileBlocks)
                for (int x = block.MinX; x <= block.MaxX; x++)
                    for (int y = block.MinY; y <= block.MaxY; y++)
                        SetTileData(x, y, block.Data);
        }

        /// <summary>Rebuilds the mesh and colliders; the stand-in draws nothing, so there is nothing to rebuild.</summary>
        public void UpdateMeshImmediate()
        {
        }
    }

    /// <summary>The tilemaps of one map, found among its children.</summary>
    public class TilemapGroup : MonoBehaviour
    {
        private readonly List<Tilemap> tilemaps = new List<Tilemap>();

        public List<Tilemap> Tilemaps
        {
            get
            {
                tilemaps.Clear();
                tilemaps.AddRange(GetComponentsInChildren<Tilemap>(true));
                return tilemaps;
            }
        }

        public Tilemap FindTilemapByName(string name)
        {
            foreach (Tilemap tilemap in Tilemaps)
                if (tilemap.name == name)
                    return tilemap;
            return null;
        }
    }

    /// <summary>Grid and world positions of a tilemap's cells (cell (0,0) starts at the tilemap's origin).</summary>
    public static class TilemapPositionUtil
    {
        /// <summary>World position of the lower-left corner of a cell.</summary>
        public static Vector3 GetGridWorldPos(Tilemap tilemap, int gridX, int gridY)
        {
            return tilemap.transform.TransformPoint(new Vector3(gridX * tilemap.CellSize.x, gridY * tilemap.CellSize.y, 0f));
        }

        /// <summary>World position of the centre of a cell.</summary>
        public static Vector3 GridToWorldPosition(Tilemap tilemap, int gridX, int gridY)
        {
            return tilemap.transform.TransformPoint(new Vector3((gridX + 0.5f) * tilemap.CellSize.x, (gridY + 0.5f) * tilemap.CellSize.y, 0f));
        }

        /// <summary>The grid column of a position local to the tilemap.</summary>
        public static int GetGridX(Tilemap tilemap, Vector3 localPosition)
        {
            return Mathf.FloorToInt(localPosition.x / tilemap.CellSize.x);
        }

        /// <summary>The grid row of a position local to the tilemap.</summary>
        public static int GetGridY(Tilemap tilemap, Vector3 localPosition)
        {
            return Mathf.FloorToInt(localPosition.y / tilemap.CellSize.y);
        }
    }
}
