/*
 * Road brush that picks one of 16 tile ids from which of four neighbouring cells on the same layer
 * are set. Each set neighbour adds one bit to an index, and GetTile merges the chosen id with
 * flags and layer bits. GetTileAnimation repeats the same neighbour check only to register the
 * chosen tile's brush if it is animated.
 */
using System.Linq;
using UnityEngine;

namespace CreativeSpore.SuperTilemapEditor
{
    public class RoadBrush : TilesetBrush
    {
        /// <summary>
        /// One entry for each 4-bit neighbour combination, indexed by that combination; every slot
        /// starts as 0xFFFFFFFF.
        /// </summary>
        public uint[] TileIds = Enumerable.Repeat(0xFFFFFFFFu, 16).ToArray();

        public override uint GetDefaultTileId()
        {
            return TileIds[0];
        }

        public override uint GetTile(Tilemap tilemap, int row, int col, uint bplType)
        {
            // The layer is held in bits 16 to 27 of bplType.
            int layer = (((int)bplType & 0x0FFF0000) >> 16);
            bool topTileSet = IsTileSet(tilemap, layer, row, col + 1);
            bool rightTileSet = IsTileSet(tilemap, layer, row + 1, col);
            bool botTileSet = IsTileSet(tilemap, layer, row, col - 1);
            bool leftTileSet = IsTileSet(tilemap, layer, row - 1, col);

            // Bits 1, 2, 4 and 8 stand for the four neighbours; for example, top and left set
            // gives 1 + 8 = 9.
            int tileIdsindex = 0;
            if (topTileSet)
                tileIdsindex = 1;

            if (rightTileSet)
                tileIdsindex += 2;

            if (botTileSet)
                tileIdsindex += 4;

            if (leftTileSet)
                tileIdsindex += 8;

            uint curTileId = ApplyTileFlags(tilemap, row, col, TileIds[tileIdsindex]);
            // Keeps the low 28 bits from ApplyTileFlags and takes the top four bits from the
            // stored id, then replaces bits 16 to 27 with the layer from bplType.
            curTileId = (curTileId & 0x0FFFFFFFu) | (TileIds[tileIdsindex] & 0xF0000000u);
            curTileId = (curTileId & 0xF000FFFFu) | (bplType & 0x0FFF0000u);
            return curTileId;
        }

        public override uint[] GetTileAnimation(Tilemap tilemap, int row, int col, uint bplType)
        {
            int layer = (((int)bplType & 0x0FFF0000) >> 16);
            bool topTileSet = IsTileSet(tilemap, layer, row, col + 1);
            bool rightTileSet = IsTileSet(tilemap, layer, row + 1, col);
            bool botTileSet = IsTileSet(tilemap, layer, row, col - 1);
            bool leftTileSet = IsTileSet(tilemap, layer, row - 1, col);

            int tileIdsindex = 0;
            if (topTileSet)
                tileIdsindex = 1;

            if (rightTileSet)
                tileIdsindex += 2;

            if (botTileSet)
                tileIdsindex += 4;

            if (leftTileSet)
                tileIdsindex += 8;

            // Looks up the brush behind the chosen tile id and registers it if it is animated; the
            // method returns null in every case.
            TilesetBrush brush = Tileset.GetTilesetBrush(CreativeSpore.SuperTilemapEditor.Tileset.GetTileIndex(TileIds[tileIdsindex]));
            if (brush && brush.IsAnimated())
            {
                TilemapChunk.RegisterAnimatedBrush(brush, -1);
            }

            return null;
        }
    }
}
