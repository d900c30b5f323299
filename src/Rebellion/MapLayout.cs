/*
 * Holds the state of one generated map: the Room records, the matching EdgeAnchor scene objects,
 * the cell grid, tile indices and offsets, and the room the player is in. Lookups index into
 * RoomConfigs or Rooms, with -1 (NoIndex) meaning no room. The IsValid methods check an index
 * before GetRoom, GetRoomObject or CurrentRoom, which do no checking of their own. Static helpers
 * convert between door directions, link offsets and orientations, and ClearAll resets the layout
 * so it can be refilled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Algorithms;
using CreativeSpore.SuperTilemapEditor;
using UnityEngine;

namespace Rebellion
{
    public class MapLayout
    {
        public MapLayout()
        {
            CurrentRoomIndex = -1;
        }
        
        public List<Room> RoomConfigs;
        public EdgeAnchor[] Rooms;

        /// <summary>
        /// Needs CurrentRoomIndex to be valid; at the initial -1 the list indexer throws.
        /// </summary>
        public Room CurrentRoom => RoomConfigs[CurrentRoomIndex];

        /// <summary>
        /// The level as MessageController's debug info counts it: 1 is the base (chapter 0), and
        /// chapter n is level n + 1.
        /// </summary>
        public int currentLevel => MapSystem.Instance2.ChapterIndex + 1;

        public int CurrentRoomIndex = -1;
        public const int NoIndex = -1;
        
        /// <summary>
        /// The reference is readonly, so ClearAll nulls its Cells rather than replacing the grid.
        /// </summary>
        public readonly CellGrid Grid = new CellGrid();

        public int[][] TileIndices;
        public Vector2[] PrimaryOffsets;
        public Vector2[] SecondaryOffsets;
        public Vector2 Origin;

        public int RoomCount => RoomConfigs.Count;

        /// <summary>
        /// Returns 0 when Rooms has not been assigned, whereas RoomCount needs RoomConfigs to be
        /// set.
        /// </summary>
        public int RoomObjectCount
        {
            get
            {
                if (Rooms != null)
                    return Rooms.Length;
                return 0;
            }
        }

        public Room GetRoom(int roomIndex)
        {
            var index = roomIndex;
            return RoomConfigs[index];
        }

        /// <summary>
        /// Linear search comparing each room's Tilemap to the given group; returns null when none
        /// matches.
        /// </summary>
        public Room FindRoom(TilemapGroup tilemapGroup)
        {
            foreach (var r in RoomConfigs)
                if (tilemapGroup == r.Tilemap)
                    return r;
            return null;
        }

        public EdgeAnchor GetRoomObject(int objectIndex)
        {
            int index = objectIndex;
            return Rooms[index];
        }

        public bool IsValidRoomIndex(int roomIndex)
        {
            int index = roomIndex;

            return index > -1 && index < RoomConfigs.Count;
        }

        public bool IsValidObjectIndex(int objectIndex)
        {
            int index = objectIndex;
            // Rooms must be assigned here, since unlike RoomObjectCount this has no null check.
            return index > -1 && index < Rooms.Length;
        }

        /// <summary>
        /// Each value is the gap between the rects along one axis in cells: center distance minus
        /// half the summed sizes, over the cell size. Returns true only when neither gap rounds
        /// above zero, so touching or overlapping rects give true. Example: x centers 0 and 10,
        /// widths 4 and 4, cell width 1 give (20 - 8) / 1 / 2 = 6, so false.
        /// </summary>
        public bool AreRoomsSeparated(Rect rectA, Rect rectB)
        {
            int verticalDistance = Mathf.RoundToInt((2f * Mathf.Abs(rectB.center.x - rectA.center.x) - rectA.size.x -
                                                     rectB.size.x) / this.Grid.CellSize.x / 2f);

            int horizontalDistance =
                Mathf.RoundToInt((2f * Mathf.Abs(rectB.center.y - rectA.center.y) - rectA.size.y -
                                  rectB.size.y) / this.Grid.CellSize.y / 2f);

            if (verticalDistance > 0 || horizontalDistance > 0)
                return false;

            return true;
        }

        public static bool IsNoRoom(int roomIndex)
        {
            return roomIndex == NoIndex;
        }

        /// <summary>
        /// Returns the first room in list order whose WorldBounds contains the position, or NoIndex
        /// when none does or no rooms are loaded.
        /// </summary>
        public int FindRoomAt(Vector2 position)
        {
            if (RoomConfigs == null)
                return NoIndex;

            for (int i = 0; i < RoomConfigs.Count; ++i)
            {
                if (RoomConfigs[i].WorldBounds.Contains(position))
                    return i;
            }

            return NoIndex;
        }

        /// <summary>
        /// Returns the midpoint of the rect's edge on the given side, relative to origin; any other
        /// direction falls back to the top edge.
        /// </summary>
        public static Vector2 GetLinkOffset(Vector2 origin, Rect rect, Direction2 direction)
        {
            switch (direction)
            {
                case Direction2.Top:
                    return new Vector2(rect.center.x, rect.max.y) - origin;
                case Direction2.Bottom:
                    return new Vector2(rect.center.x, rect.min.y) - origin;
                case Direction2.Left:
                    return new Vector2(rect.min.x, rect.center.y) - origin;
                case Direction2.Right:
                    return new Vector2(rect.max.x, rect.center.y) - origin;
                default:
                    return new Vector2(rect.center.x, rect.max.y) - origin;
            }
        }

        public static Orientation GetOrientation(Direction2 direction)
        {
            switch (direction)
            {
                case Direction2.Left:
                    return Orientation.horizontal;
                case Direction2.Right:
                    return Orientation.horizontal;
                case Direction2.Bottom:
                    return Orientation.vertical;
                case Direction2.Top:
                    return Orientation.vertical;
                default:
                    return Orientation.horizontal;
            }
        }

        /// <summary>
        /// Anything other than the four sides maps to Direction2.End.
        /// </summary>
        public static Direction2 GetOpposite(Direction2 direction)
        {
            switch (direction)
            {
                case Direction2.Left:
                    return Direction2.Right;
                case Direction2.Right:
                    return Direction2.Left;
                case Direction2.Bottom:
                    return Direction2.Top;
                case Direction2.Top:
                    return Direction2.Bottom;
                default:
                    return Direction2.End;
            }
        }

        public static Orientation GetOpposite(Orientation orientation)
        {
            if (orientation == Orientation.horizontal)
                return Orientation.vertical;
            return Orientation.horizontal;
        }

        /// <summary>
        /// Offsets and Origin keep their values. CurrentRoomIndex returns to NoIndex, so
        /// CurrentRoom must not be read until it is set again.
        /// </summary>
        public void ClearAll()
        {
            RoomConfigs = null;
            Rooms = null;
            TileIndices = null;
            CurrentRoomIndex = NoIndex;
            Grid.Cells = null;
        }

        public List<int> GetRoomIndicesOfType(MapCellType type)
        {
            List<int> eOutIndex = new List<int>();
            for (int i = 0; i < RoomConfigs.Count; i++)
            {
                if (RoomConfigs[i].Kind == type)
                {
                    eOutIndex.Add(i);
                }
            }

            return eOutIndex;
        }

        /// <summary>
        /// Returns -1 when the room is not in the list, the same value as NoIndex.
        /// </summary>
        public int IndexOfRoom(Room room)
        {
            return RoomConfigs.IndexOf(room);
        }
    }
}
