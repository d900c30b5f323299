/*
 * Builds the chapter route tree that tracks where the player stands, and lays out the map's rooms
 * and the corridor pieces (EdgeAnchor objects) that join them. The route half turns a flat record
 * array into a TreeNode<MapDefinition> tree by recursing through each record's Ids. The record
 * marked IsLocked becomes CurrentRouteNode, and the Goto methods then step forward level by level.
 * The layout half runs as ordered stages driven by ArrangeMaps: size the column and row tables,
 * measure vertical and horizontal room chains, turn the sizes into start positions, pack each
 * chain into place, stretch each corridor to fit its gap, then shorten corridors longer than 16
 * cells. These stages walk rooms through door TargetMapId links, which LinkAdjacentCells fills,
 * and share the chapterRouteIds/chapterRouteCounts and groupConnections/groupConnectionCounts
 * arrays as scratch buffers.
 */
using UnityEngine;
using System.Collections.Generic;
using Algorithms;
using CreativeSpore.SuperTilemapEditor;

namespace Rebellion
{
    public partial class MapSystem : MonoBehaviour
    {
        /// <summary>
        /// Rebuilds the tree only when the chapter changes, then advances CurrentRouteNode one
        /// level per step from the chapter's current lower bound up to beginIndex.
        /// </summary>
        public bool GotoRouteByChapter(int chapter, int beginIndex, int destinateIndex)
        {
            int beginInChapter = CurrentChapterLower;
            // On a new chapter the count starts from level 0 of the fresh tree; otherwise from
            // CurrentChapterLower, so an ongoing run advances only by the levels it has not yet
            // taken.
            if (chapter != chapterIndex)
            {
                // 不是连续战斗
                BuildRouteTree(chapter);
                RouteRoot.Traverse(MapEventHandlers.handlers.LogRouteSelected);
                beginInChapter = 0;
            }
            // 章节第几层开始
            int differenceStep = beginIndex - beginInChapter;
            // 连续战斗到达目的地
            for (int i = 0; i < differenceStep; i++)
            {
                // Each call moves one level toward destinateIndex. When differenceStep is zero or
                // negative the loop never runs and the route node stays put; for example
                // beginIndex 5 with a lower bound of 3 makes two calls.
                TryAdvanceRouteNode(destinateIndex);
            }
            // The result is always true, whatever the advances did.
            return true;
        }

        /// <summary>
        /// Same stepping as GotoRouteByChapter, but builds the tree with BuildDailyRouteTree and
        /// traverses it with the LogRouteRemoved handler instead of LogRouteSelected.
        /// </summary>
        public bool GotoDailyRouteByChapter(int chapter, int beginIndex, int destinateIndex)
        {
            int beginInChapter = CurrentChapterLower;
            if (chapter != chapterIndex)
            {
                // 不是连续战斗
                BuildDailyRouteTree(chapter);
                // Traverse runs the handler over the newly built tree before any stepping, so it
                // sees the tree in its starting state.
                RouteRoot.Traverse(MapEventHandlers.handlers.LogRouteRemoved);
                beginInChapter = 0;
            }

            // 章节第几层开始
            int differenceStep = beginIndex - beginInChapter;

            // 连续战斗到达目的地
            for (int i = 0; i < differenceStep; i++)
            {
                TryAdvanceRouteNode(destinateIndex);
            }
            return true;
        }

        /// <summary>
        /// Record 0 is always the root; each record's Ids are indexes into the same array, and
        /// BuildChildRoutes follows them recursively to add children under their parent.
        /// </summary>
        void BuildRouteTree(IntListRecord[] mapRoutes, int destination)
        {
            var basic = mapRoutes[0];
            // Every node's map comes from GetRoute with the same destination, so the record's
            // Index only picks the RouteType.
            MapDefinition graph = GetRoute(destination, (RouteType)basic.Index);

            RouteRoot = new TreeNode<MapDefinition>(graph);

            // Nodes are visited in pre-order. If several records are IsLocked, the last one
            // visited is the one left in CurrentRouteNode; if none is, CurrentRouteNode keeps
            // whatever value it had before.
            if (basic.IsLocked)
            {
                CurrentRouteNode = RouteRoot;
            }

            if (basic.Ids != null)
            {
                foreach (var c in basic.Ids)
                {
                    BuildChildRoutes(mapRoutes, c, RouteRoot, destination);
                }
            }
        }

        /// <summary>
        /// Overload with the same tree-building shape for RouteNodeDefinition arrays.
        /// </summary>
        void BuildRouteTree(RouteNodeDefinition[] manyRoutes, int destination)
        {
            var basic = manyRoutes[0];
            MapDefinition graph = GetRoute(destination, (RouteType)basic.Index);

            RouteRoot = new TreeNode<MapDefinition>(graph);

            if (basic.IsLocked)
            {
                CurrentRouteNode = RouteRoot;
            }

            if (basic.Ids != null)
            {
                foreach (var c in basic.Ids)
                {
                    BuildChildRoutes(manyRoutes, c, RouteRoot, destination);
                }
            }
        }

        /// <summary>
        /// Adds one child node for mapRoutes[route] under lastRNode, then recurses into that
        /// record's Ids. The recursion has no visited check, so an index that points back up the
        /// tree would recurse without end.
        /// </summary>
        void BuildChildRoutes(IntListRecord[] mapRoutes, int route, TreeNode<MapDefinition> lastRNode, int destination)
        {
            var basic = mapRoutes[route];

            MapDefinition graph = GetRoute(destination, (RouteType)basic.Index);
            TreeNode<MapDefinition> rNode = lastRNode.AddChild(graph);

            if (basic.IsLocked)
            {
                // Overwrites any earlier locked node, which keeps the last locked record in
                // pre-order as the current one.
                CurrentRouteNode = rNode;
            }

            if (basic.Ids != null)
            {
                foreach (int childrenRoute in basic.Ids)
                {
                    BuildChildRoutes(mapRoutes, childrenRoute, rNode, destination);
                }
            }
        }

        /// <summary>
        /// Same recursion as the IntListRecord overload, reading RouteNodeDefinition records.
        /// </summary>
        void BuildChildRoutes(RouteNodeDefinition[] mapRoutes, int route, TreeNode<MapDefinition> lastRNode, int destination)
        {
            var basic = mapRoutes[route];

            MapDefinition graph = GetRoute(destination, (RouteType)basic.Index);
            TreeNode<MapDefinition> rNode = lastRNode.AddChild(graph);

            if (basic.IsLocked)
            {
                CurrentRouteNode = rNode;
            }

            if (basic.Ids != null)
            {
                foreach (int childrenRoute in basic.Ids)
                {
                    BuildChildRoutes(mapRoutes, childrenRoute, rNode, destination);
                }
            }
        }

        /// <summary>
        /// Copies each coordinate's X and Y into NextRouteMap as a pair, in array order.
        /// </summary>
        void LoadPairs(GridCoord[] mapRoutes)
        {
            foreach (GridCoord v in mapRoutes)
            {
                NextRouteMap.Add(v.X, v.Y);
            }
        }

        /// <summary>
        /// Same pair loading for MapEntryRecord entries.
        /// </summary>
        void LoadPairs(MapEntryRecord[] mapRoutes)
        {
            foreach (MapEntryRecord v in mapRoutes)
            {
                NextRouteMap.Add(v.X, v.Y);
            }
        }

        /// <summary>
        /// Reads CurrentRouteNode.Value, so this must run only after a tree build or a step has set
        /// CurrentRouteNode.
        /// </summary>
        void UpdateSoulPieceDisplay()
        {
            GameUI.Instance.ShowSoulPiece = CurrentRouteNode.Value.IsSafe;
        }

        public void ClearAppearRoutes()
        {
            appearRoutes.Clear();
        }

        public void ClearAppearTarots()
        {
        }

        /// <summary>
        /// Keeps the caller's array reference rather than a copy, so later changes the caller makes
        /// to that array are seen here.
        /// </summary>
        public void SetInsertTestMap(MapCellType[] arrInsertTestMapRoomIndex)
        {
            insertTestMaps = arrInsertTestMapRoomIndex;
        }

        #region MapSystem code

        /// <summary>
        /// Makes door links two-way. Every door whose SourceMapId names a neighbour gets that
        /// neighbour as its TargetMapId, and the neighbour's opposite door is pointed back at this
        /// room. The chain walks and group collection below rely on this.
        /// </summary>
        void LinkAdjacentCells()
        {
            for (int mapIndex = 0; mapIndex < Maps.RoomCount; mapIndex++)
            {
                var map = Maps.GetRoom(mapIndex);

                // The loop starts at Left and stops once the enum value reaches 4, covering the
                // four door directions.
                for (Direction2 dir = Direction2.Left; (int)dir < 4; dir++)
                {
                    var door = map.GetDoor(dir);
                    if (door.SourceMapId != -1)
                    {
                        door.TargetMapId = door.SourceMapId;
                        // For example, room 3's Left door with SourceMapId 7 sets room 7's Right
                        // door (the opposite side) to target 3.
                        Maps.GetRoom(door.SourceMapId).GetDoor(ExitPoint.Opposite(dir)).TargetMapId = mapIndex;
                    }
                }
            }
        }

        /// <summary>
        /// Linear search over only the first chapterRouteCounts[groupIndex] entries; slots past the
        /// count hold stale values from earlier use.
        /// </summary>
        bool ContainsGroupCell(int groupIndex, int roomIndex)
        {
            int pointer = chapterRouteCounts[groupIndex];
            for (int i = 0; i < pointer; i++)
            {
                if (chapterRouteIds[groupIndex][i] == roomIndex) return true;
            }
            return false;
        }

        /// <summary>
        /// Linear search over the filled part of a group's corridor list, the same way
        /// ContainsGroupCell searches its room list.
        /// </summary>
        bool ContainsGroupConnection(int groupIndex, int connectionIndex)
        {
            int pointer = groupConnectionCounts[groupIndex];
            for (int i = 0; i < pointer; i++)
            {
                if (groupConnections[groupIndex][i] == connectionIndex) return true;
            }
            return false;
        }

        /// <summary>
        /// The stages must run in this order: sizes are allocated, measured, turned into positions,
        /// then rooms are packed, corridors are stretched, and long corridors are shortened.
        /// </summary>
        void ArrangeMaps()
        {
            AllocateGridSizes();

            for (int roomIndex = 0; roomIndex < Maps.RoomCount; roomIndex++)
            {
                Room room = Maps.GetRoom(roomIndex);
                // IsRevealed marks a room whose vertical chain (Top/Bottom doors) has been
                // handled, and IsHidden marks one whose horizontal chain (Left/Right doors) has
                // been handled. A room is visited while either chain is still pending.
                if (!room.IsRevealed || !room.IsHidden) MeasureGroupExtent(roomIndex);
            }

            LayoutRowsAndColumns();

            // Both visited flags are cleared because PackCellRow reuses them for its own pass over
            // the same chains.
            for (int roomIndex = 0; roomIndex < Maps.RoomCount; roomIndex++)
            {
                Room room = Maps.GetRoom(roomIndex);
                room.IsRevealed = false;
                room.IsHidden = false;
            }

            // Scratch list sized to the room count, since one chain can hold at most every room.
            chapterRouteIds[0] = new int[Maps.RoomCount];
            for (int roomIndex = 0; roomIndex < Maps.RoomCount; roomIndex++)
            {
                Room room = Maps.GetRoom(roomIndex);
                if (!room.IsRevealed || !room.IsHidden) PackCellRow(roomIndex);
            }

            // Corridors are stretched only after every room has its final packed position, because
            // their lengths come from door positions.
            SpaceConnections();
            InitGroupsAndSplitLong();
        }

        /// <summary>
        /// Allocates the two room groups and two corridor groups that SplitLongConnection fills,
        /// then tries to shorten every corridor longer than 16 cells, trying up to ten evenly
        /// spaced lengths for each.
        /// </summary>
        void InitGroupsAndSplitLong()
        {
            chapterRouteIds[0] = new int[Maps.RoomCount];
            chapterRouteIds[1] = new int[Maps.RoomCount];
            groupConnections[0] = new int[Maps.RoomObjectCount];
            groupConnections[1] = new int[Maps.RoomObjectCount];

            for (int layoutIndex = 0; layoutIndex < Maps.RoomObjectCount; layoutIndex++)
            {
                // 16 cells is also the shortest length SplitLongConnection will try, so corridors
                // at or under it are never changed.
                if (Maps.GetRoomObject(layoutIndex).SideGridSize > 16) SplitLongConnection(layoutIndex, 10);
            }
        }

        /// <summary>
        /// Splits the rooms into the two sides a corridor joins and keeps the larger side fixed. It
        /// then tries shorter corridor lengths from 16 cells up, pulling the smaller side along by
        /// the cells saved, and applies the first length whose moved side passes every rect check.
        /// If no length passes, the corridor is put back at full length.
        /// </summary>
        void SplitLongConnection(int layoutIndex, int divisions)
        {
            EdgeAnchor layout = Maps.GetRoomObject(layoutIndex);
            int layoutLength = layout.SideGridSize;
            // Step between tried lengths. For example, 40 cells with 10 divisions gives steps of 4
            // (trying 16, 20, …, 36); 17 cells gives 17/10 = 1, which is also the floor set by
            // Max.
            int ceilingStepSize = Mathf.Max(layoutLength / divisions, 1);

            // All four counters are reset because the group buffers are reused for every corridor
            // split.
            chapterRouteCounts[0] = chapterRouteCounts[1] = groupConnectionCounts[0] = groupConnectionCounts[1] = 0;

            // Each side collects rooms and corridors reachable from its end while refusing to step
            // into the other end's room. This keeps the corridor being split out of both groups.
            CollectGroup(layout.PrimaryIndex, 0, layout.OppositeIndex);
            CollectGroup(layout.OppositeIndex, 1, layout.PrimaryIndex);

            // World size of one cell along the corridor's axis, used to turn saved cells into a
            // distance.
            float precision = layout.Orientation == Orientation.horizontal ? Layout.CellSize.x : Layout.CellSize.y;

            int offsetDir, consensusDir, consensusRoomIndex;
            Direction2 addDir;
            // The group with more rooms stays put (consensus) and the other is moved; on a tie the
            // primary-side group stays and the opposite side moves.
            if (chapterRouteCounts[1] > chapterRouteCounts[0])
            {
                offsetDir = 0;
                consensusDir = 1;
                consensusRoomIndex = layout.OppositeIndex;
                addDir = ExitPoint.Opposite((Direction2)layout.Orientation);
            }
            else
            {
                offsetDir = 1;
                consensusDir = 0;
                consensusRoomIndex = layout.PrimaryIndex;
                addDir = (Direction2)layout.Orientation;
            }

            float offsetPos = 0;
            // Lengths are tried shortest first, so the first accepted one gives the largest
            // saving.
            for (int ceilingStep = 16; ceilingStep < layoutLength; ceilingStep += ceilingStepSize)
            {
                // Resizes the corridor to the candidate length and re-anchors it on the fixed
                // group's room, on the side opposite to addDir.
                ExtendEdge(layoutIndex, ceilingStep);
                layout.PlaceBeside(Maps.GetRoom(consensusRoomIndex), ExitPoint.Opposite(addDir));

                // Cells saved times cell size. For example, a 40-cell corridor tried at 16 with a
                // cell size of 1 gives an offset of 24.
                float offset = (layoutLength - ceilingStep) * precision;

                bool meetCondition = false;

                for (int roomOffsetIndex = 0; roomOffsetIndex < chapterRouteCounts[offsetDir]; roomOffsetIndex++)
                {
                    Rect offsetRect = Maps.GetRoom(chapterRouteIds[offsetDir][roomOffsetIndex]).WorldBounds;
                    switch (addDir)
                    {
                        case Direction2.Top:
                            offsetRect.y += offset;
                            break;
                        case Direction2.Bottom:
                            offsetRect.y -= offset;
                            break;
                        case Direction2.Left:
                            offsetRect.x -= offset;
                            break;
                        case Direction2.Right:
                            offsetRect.x += offset;
                            break;
                    }

                    for (int roomConsensusIndex = 0; roomConsensusIndex < chapterRouteCounts[consensusDir]; roomConsensusIndex++)
                    {
                        Rect consensusRect = Maps.GetRoom(chapterRouteIds[consensusDir][roomConsensusIndex]).WorldBounds;
                        // A true result for any moved room against any fixed room or fixed
                        // corridor rejects this candidate length.
                        if (Maps.AreRoomsSeparated(offsetRect, consensusRect))
                        {
                            meetCondition = true;
                            break;
                        }
                    }
                    if (meetCondition)
                    {
                        break;
                    }

                    for (int tileLayoutConsensusIndex = 0; tileLayoutConsensusIndex < groupConnectionCounts[consensusDir]; tileLayoutConsensusIndex++)
                    {
                        Rect tilelayoutRect = Maps.GetRoomObject(groupConnections[consensusDir][tileLayoutConsensusIndex]).AreaRect;
                        if (Maps.AreRoomsSeparated(offsetRect, tilelayoutRect))
                        {
                            meetCondition = true;
                            break;
                        }
                    }
                    if (meetCondition)
                    {
                        break;
                    }
                }

                // The moved side's corridors get the same two checks only when all of its rooms
                // passed.
                if (!meetCondition)
                {
                    for (int layoutOffsetIndex = 0; layoutOffsetIndex < groupConnectionCounts[offsetDir]; layoutOffsetIndex++)
                    {
                        Rect offsetLayoutRect = Maps.GetRoomObject(groupConnections[offsetDir][layoutOffsetIndex]).AreaRect;
                        switch (addDir)
                        {
                            case Direction2.Top:
                                offsetLayoutRect.y += offset;
                                break;
                            case Direction2.Bottom:
                                offsetLayoutRect.y -= offset;
                                break;
                            case Direction2.Left:
                                offsetLayoutRect.x -= offset;
                                break;
                            case Direction2.Right:
                                offsetLayoutRect.x += offset;
                                break;
                        }

                        for (int roomConsensusIndex = 0; roomConsensusIndex < chapterRouteCounts[consensusDir]; roomConsensusIndex++)
                        {
                            Rect consensusRect = Maps.GetRoom(chapterRouteIds[consensusDir][roomConsensusIndex]).WorldBounds;
                            if (Maps.AreRoomsSeparated(offsetLayoutRect, consensusRect))
                            {
                                meetCondition = true;
                                break;
                            }
                        }
                        if (meetCondition)
                        {
                            break;
                        }

                        for (int tileLayoutConsensusIndex = 0; tileLayoutConsensusIndex < groupConnectionCounts[consensusDir]; tileLayoutConsensusIndex++)
                        {
                            Rect layoutConsensusRect = Maps.GetRoomObject(groupConnections[consensusDir][tileLayoutConsensusIndex]).AreaRect;
                            if (Maps.AreRoomsSeparated(offsetLayoutRect, layoutConsensusRect))
                            {
                                meetCondition = true;
                                break;
                            }
                        }
                        if (meetCondition)
                        {
                            break;
                        }
                    }

                    if (!meetCondition)
                    {
                        // The candidate passed every check; its offset is kept and the search
                        // stops with the corridor already at this length.
                        offsetPos = offset;
                        break;
                    }
                }
            }
            // offsetPos stays 0 when no candidate passed, because an accepted length below the
            // full length always gives a positive offset.
            if (offsetPos != 0)
            {
                for (int tileRoomIndex = 0; tileRoomIndex < chapterRouteCounts[offsetDir]; tileRoomIndex++)
                    Maps.GetRoom(chapterRouteIds[offsetDir][tileRoomIndex]).ShiftBy(addDir, offsetPos);
                for (int tileLayoutIndex = 0; tileLayoutIndex < groupConnectionCounts[offsetDir]; tileLayoutIndex++)
                    Maps.GetRoomObject(groupConnections[offsetDir][tileLayoutIndex]).Nudge(addDir, offsetPos);
                return;
            }

            // No candidate fit, so the last tried length is undone and the corridor is restored
            // and re-anchored at its full length.
            ExtendEdge(layoutIndex, layoutLength);
            layout.PlaceBeside(Maps.GetRoom(consensusRoomIndex), ExitPoint.Opposite(addDir));
        }

        /// <summary>
        /// Depth-first walk through TargetMapId links. It adds the room first, so loops stop at
        /// rooms already in the group, and records each door's SlotId as a corridor of the group.
        /// The buffers were sized to the total room and corridor counts, which bounds how many
        /// entries one group can hold.
        /// </summary>
        void CollectGroup(int roomIndex, int groupIndex, int excludedRoomIndex)
        {
            chapterRouteIds[groupIndex][chapterRouteCounts[groupIndex]++] = roomIndex;
            Room room = Maps.GetRoom(roomIndex);
            for (Direction2 dir = Direction2.Left; (int)dir < 4; dir++)
            {
                ExitPoint door = room.GetDoor(dir);
                // The ContainsGroupCell check happens when each door is reached, so a room
                // reachable by two doors is entered only once and the second door's corridor is
                // not added.
                if (door.TargetMapId != -1 && door.TargetMapId != excludedRoomIndex && !ContainsGroupCell(groupIndex, door.TargetMapId))
                {
                    groupConnections[groupIndex][groupConnectionCounts[groupIndex]++] = door.SlotId;
                    CollectGroup(door.TargetMapId, groupIndex, excludedRoomIndex);
                }
            }
        }

        /// <summary>
        /// Puts each corridor on the primary room's exit side (right for horizontal, top for
        /// vertical) and stretches it to the gap, in cells, between that exit and the opposite
        /// room's facing door.
        /// </summary>
        void SpaceConnections()
        {
            for (int layoutIndex = 0; layoutIndex < Maps.RoomObjectCount; layoutIndex++)
            {
                EdgeAnchor layoutInfo = Maps.GetRoomObject(layoutIndex);
                Room layoutConnected2RoomInfo = Maps.GetRoom(layoutInfo.PrimaryIndex);
                Room targetRoomInfo = Maps.GetRoom(layoutInfo.OppositeIndex);
                int offsetLevel;
                if (layoutInfo.Orientation == Orientation.horizontal)
                {
                    layoutInfo.PlaceBeside(layoutConnected2RoomInfo, Direction2.Right);
                    // For example, a primary right door at x 10 and a target left door at x 26
                    // with a cell width of 1 give a length of 16 cells.
                    offsetLevel = Mathf.RoundToInt((targetRoomInfo.GetDoorPosition(Direction2.Left).x - layoutConnected2RoomInfo.GetDoorPosition(Direction2.Right).x) / Maps.Grid.CellSize.x);
                }
                else
                {
                    layoutInfo.PlaceBeside(layoutConnected2RoomInfo, Direction2.Top);
                    offsetLevel = Mathf.RoundToInt((targetRoomInfo.GetDoorPosition(Direction2.Bottom).y - layoutConnected2RoomInfo.GetDoorPosition(Direction2.Top).y) / Maps.Grid.CellSize.y);
                }
                ExtendEdge(layoutIndex, offsetLevel);
            }
        }

        /// <summary>
        /// Places the room's vertical chain in its column and its horizontal chain in its row. Each
        /// chain is aligned room by room from this one, and the whole chain is then pushed right or
        /// up just far enough that no room starts before the column's or row's start position.
        /// </summary>
        void PackCellRow(int roomIndex)
        {
            Room currRoom = Maps.GetRoom(roomIndex);
            Point2D point = currRoom.GridPosition;

            // The .y parts hold the start positions that LayoutRowsAndColumns wrote for this
            // room's column and row.
            Vector2 mainRowCompatibleXArray = Maps.PrimaryOffsets[point.X];
            Vector2 diverseRowCompatibleYArray = Maps.SecondaryOffsets[point.Y];

            int otherRoomIndex;
            Room tempRoomInfo;
            Room otherRoomInfo;

            if (!currRoom.IsRevealed)
            {
                chapterRouteCounts[0] = 0;
                chapterRouteIds[0][chapterRouteCounts[0]++] = roomIndex;

                // The starting room's left edge goes on the column start; the chained rooms are
                // lined up against it one after another.
                currRoom.SetLeftEdge(mainRowCompatibleXArray.y);

                float widthOffset = 0;
                tempRoomInfo = currRoom;
                while ((otherRoomIndex = tempRoomInfo.BottomDoor.TargetMapId) != -1)
                {
                    otherRoomInfo = Maps.GetRoom(otherRoomIndex);
                    otherRoomInfo.AlignHorizontally(tempRoomInfo, Direction2.Bottom);
                    // Keeps the largest overshoot to the left of the column start as a value of
                    // zero or below. For example, a room ending 3 units left of the start makes
                    // widthOffset -3, and every chain room is then shifted right by 3.
                    widthOffset = Mathf.Min(widthOffset, otherRoomInfo.WorldBounds.min.x - mainRowCompatibleXArray.y, 0f);
                    otherRoomInfo.IsRevealed = true;

                    chapterRouteIds[0][chapterRouteCounts[0]++] = otherRoomIndex;

                    tempRoomInfo = otherRoomInfo;
                }

                tempRoomInfo = currRoom;
                while ((otherRoomIndex = tempRoomInfo.TopDoor.TargetMapId) != -1)
                {
                    otherRoomInfo = Maps.GetRoom(otherRoomIndex);
                    otherRoomInfo.AlignHorizontally(tempRoomInfo, Direction2.Top);
                    widthOffset = Mathf.Min(widthOffset, otherRoomInfo.WorldBounds.min.x - mainRowCompatibleXArray.y, 0f);
                    otherRoomInfo.IsRevealed = true;

                    chapterRouteIds[0][chapterRouteCounts[0]++] = otherRoomIndex;

                    tempRoomInfo = otherRoomInfo;
                }

                widthOffset = Mathf.Abs(widthOffset);

                for (int i = 0; i < chapterRouteCounts[0]; i++)
                {
                    // Moves every room gathered in the scratch list, the starting room included,
                    // so the chain keeps its shape.
                    Maps.GetRoom(chapterRouteIds[0][i]).ShiftBy(Direction2.Right, widthOffset);
                }
            }

            if (!currRoom.IsHidden)
            {
                chapterRouteCounts[0] = 0;
                chapterRouteIds[0][chapterRouteCounts[0]++] = roomIndex;

                // Same packing along the row: the bottom edge goes on the row start, and chain
                // rooms that dip below it lift the whole chain up.
                currRoom.SetBottomEdge(diverseRowCompatibleYArray.y);

                float heightOffset = 0;
                tempRoomInfo = currRoom;
                while ((otherRoomIndex = tempRoomInfo.LeftDoor.TargetMapId) != -1)
                {
                    otherRoomInfo = Maps.GetRoom(otherRoomIndex);
                    otherRoomInfo.AlignVertically(tempRoomInfo, Direction2.Left);
                    heightOffset = Mathf.Min(heightOffset, otherRoomInfo.WorldBounds.min.y - diverseRowCompatibleYArray.y, 0f);
                    otherRoomInfo.IsHidden = true;

                    chapterRouteIds[0][chapterRouteCounts[0]++] = otherRoomIndex;

                    tempRoomInfo = otherRoomInfo;
                }

                tempRoomInfo = currRoom;
                while ((otherRoomIndex = tempRoomInfo.RightDoor.TargetMapId) != -1)
                {
                    otherRoomInfo = Maps.GetRoom(otherRoomIndex);
                    otherRoomInfo.AlignVertically(tempRoomInfo, Direction2.Right);
                    heightOffset = Mathf.Min(heightOffset, otherRoomInfo.WorldBounds.min.y - diverseRowCompatibleYArray.y, 0f);
                    otherRoomInfo.IsHidden = true;

                    chapterRouteIds[0][chapterRouteCounts[0]++] = otherRoomIndex;

                    tempRoomInfo = otherRoomInfo;
                }

                heightOffset = Mathf.Abs(heightOffset);

                for (int i = 0; i < chapterRouteCounts[0]; i++)
                {
                    Maps.GetRoom(chapterRouteIds[0][i]).ShiftBy(Direction2.Top, heightOffset);
                }
            }
        }

        /// <summary>
        /// Turns measured sizes into start positions. Each .y becomes the sum of all earlier sizes
        /// (.x) plus a 16-cell gap after each. For example, column widths 10 and 20 with a cell
        /// width of 1 start at 0 and 26, and a third column would start at 62.
        /// </summary>
        void LayoutRowsAndColumns()
        {
            float tempXXpos = 0;
            for (int i = 0; i < Maps.PrimaryOffsets.Length; i++)
            {
                Maps.PrimaryOffsets[i].y = tempXXpos;
                tempXXpos += Maps.PrimaryOffsets[i].x + 16f * Maps.Grid.CellSize.x;
            }
            tempXXpos = 0;
            for (int i = 0; i < Maps.SecondaryOffsets.Length; i++)
            {
                Maps.SecondaryOffsets[i].y = tempXXpos;
                tempXXpos += Maps.SecondaryOffsets[i].x + 16f * Maps.Grid.CellSize.y;
            }
        }

        /// <summary>
        /// Stacks the room's vertical chain on the origin to measure its combined width, and
        /// records the widest value for the room's column. It does the same with the horizontal
        /// chain for the row's height. These positions are temporary; PackCellRow places the rooms
        /// for real afterwards.
        /// </summary>
        void MeasureGroupExtent(int roomIndex)
        {
            Room currRoom = Maps.GetRoom(roomIndex);
            Point2D point = currRoom.GridPosition;
            // Starting at the origin lets min/max of the aligned chain give the spread directly.
            currRoom.MoveBottomLeftTo(Vector2.zero);
            Rect currRect = currRoom.WorldBounds;

            int otherRoomIndex;
            Room backInfo;

            if (!currRoom.IsRevealed)
            {
                float minX = currRect.min.x;
                float maxX = currRect.max.x;

                backInfo = currRoom;
                while ((otherRoomIndex = backInfo.BottomDoor.TargetMapId) != -1)
                {
                    var BDRoomInfo = Maps.GetRoom(otherRoomIndex);
                    BDRoomInfo.AlignToRoom(backInfo, Direction2.Bottom);
                    Rect rect = BDRoomInfo.WorldBounds;
                    minX = Mathf.Min(minX, rect.min.x);
                    maxX = Mathf.Max(maxX, rect.max.x);
                    BDRoomInfo.IsRevealed = true;

                    backInfo = BDRoomInfo;
                }

                backInfo = currRoom;
                while ((otherRoomIndex = backInfo.TopDoor.TargetMapId) != -1)
                {
                    var BDRoomInfo = Maps.GetRoom(otherRoomIndex);
                    BDRoomInfo.AlignToRoom(backInfo, Direction2.Top);
                    Rect rect = BDRoomInfo.WorldBounds;
                    minX = Mathf.Min(minX, rect.min.x);
                    maxX = Mathf.Max(maxX, rect.max.x);
                    BDRoomInfo.IsRevealed = true;

                    backInfo = BDRoomInfo;
                }

                float width = maxX - minX;
                // Keeps the widest chain seen for this column, so a column is as wide as its
                // widest chain.
                if (width > Maps.PrimaryOffsets[point.X].x)
                {
                    Maps.PrimaryOffsets[point.X].x = width;
                }
                // Marks the starting room too, so a later room in the loop does not measure this
                // chain again.
                currRoom.IsRevealed = true;
            }

            if (!currRoom.IsHidden)
            {
                float minY = currRect.min.y;
                float maxY = currRect.max.y;

                backInfo = currRoom;
                while ((otherRoomIndex = backInfo.LeftDoor.TargetMapId) != -1)
                {
                    var BDRoomInfo = Maps.GetRoom(otherRoomIndex);
                    BDRoomInfo.AlignToRoom(backInfo, Direction2.Left);
                    Rect rect = BDRoomInfo.WorldBounds;
                    minY = Mathf.Min(minY, rect.min.y);
                    maxY = Mathf.Max(maxY, rect.max.y);
                    BDRoomInfo.IsHidden = true;

                    backInfo = BDRoomInfo;
                }

                backInfo = currRoom;
                while ((otherRoomIndex = backInfo.RightDoor.TargetMapId) != -1)
                {
                    var BDRoomInfo = Maps.GetRoom(otherRoomIndex);
                    BDRoomInfo.AlignToRoom(backInfo, Direction2.Right);
                    Rect rect = BDRoomInfo.WorldBounds;
                    minY = Mathf.Min(minY, rect.min.y);
                    maxY = Mathf.Max(maxY, rect.max.y);
                    BDRoomInfo.IsHidden = true;

                    backInfo = BDRoomInfo;
                }

                float height = maxY - minY;
                if (height > Maps.SecondaryOffsets[point.Y].x)
                {
                    Maps.SecondaryOffsets[point.Y].x = height;
                }
                currRoom.IsHidden = true;
            }
        }

        /// <summary>
        /// Finds the largest grid column and row among all rooms and allocates one size/start slot
        /// for each index from 0 up. Room 0 is read without a check, so there must be at least one
        /// room.
        /// </summary>
        void AllocateGridSizes()
        {
            Point2D point = Maps.GetRoom(0).GridPosition;
            int maxColumn = point.X;
            int maxRow = point.Y;

            for (int roomIndex = 1; roomIndex < Maps.RoomCount; roomIndex++)
            {
                point = Maps.GetRoom(roomIndex).GridPosition;

                if (point.X > maxColumn)
                    maxColumn = point.X;
                if (point.Y > maxRow)
                    maxRow = point.Y;
            }

            // Initialize on a Vector2 array leaves every entry at zero, which is the starting size
            // that MeasureGroupExtent compares against.
            Maps.PrimaryOffsets = new Vector2[maxColumn + 1];
            Maps.PrimaryOffsets.Initialize();
            Maps.SecondaryOffsets = new Vector2[maxRow + 1];
            Maps.SecondaryOffsets.Initialize();
        }

        /// <summary>
        /// Forces every corridor tilemap to rebuild its mesh at once after corridors have been
        /// moved or resized.
        /// </summary>
        void RebuildTilemapMeshes()
        {
            for (int layoutIndex = 0; layoutIndex < Maps.RoomObjectCount; layoutIndex++)
            {
                foreach (CreativeSpore.SuperTilemapEditor.Tilemap tileMap in Maps.GetRoomObject(layoutIndex).TargetGroup.Tilemaps)
                {
                    tileMap.UpdateMeshImmediate();
                }
            }
        }

        /// <summary>
        /// Creates the corridor between a room and its neighbour in the toward direction. Both
        /// facing doors store the new corridor's list index as their SlotId, which CollectGroup
        /// later reads as a corridor id.
        /// </summary>
        void CreateConnection(int roomIndex, Direction2 toward, ref List<EdgeAnchor> layoutInfo)
        {
            ExitPoint layoutDoor = Maps.GetRoom(roomIndex).GetDoor(toward);
            ExitPoint target4LayoutDoor = Maps.GetRoom(layoutDoor.SourceMapId).GetDoor(ExitPoint.Opposite(toward));
            EdgeAnchor info = new EdgeAnchor();
            // The count before Add is the index the new anchor will have once it is added at the
            // end.
            layoutDoor.SlotId = layoutInfo.Count;
            target4LayoutDoor.SlotId = layoutInfo.Count;
            // The primary room is always the lower room of a vertical pair and the left room of a
            // horizontal pair, matching the Right/Top anchoring used in SpaceConnections.
            switch (toward)
            {
                case Direction2.Top:
                    info.Orientation = Orientation.vertical;
                    info.PrimaryIndex = roomIndex;
                    info.OppositeIndex = layoutDoor.SourceMapId;
                    info.TargetGroup = UnityEngine.Object.Instantiate(EdgeAnchor.SecondaryMarker).GetComponent<TilemapGroup>();
                    break;
                case Direction2.Bottom:
                    info.Orientation = Orientation.vertical;
                    info.PrimaryIndex = layoutDoor.SourceMapId;
                    info.OppositeIndex = roomIndex;
                    info.TargetGroup = UnityEngine.Object.Instantiate(EdgeAnchor.SecondaryMarker).GetComponent<TilemapGroup>();
                    break;
                case Direction2.Left:
                    info.Orientation = Orientation.horizontal;
                    info.PrimaryIndex = layoutDoor.SourceMapId;
                    info.OppositeIndex = roomIndex;
                    info.TargetGroup = UnityEngine.Object.Instantiate(EdgeAnchor.PrimaryMarker).GetComponent<TilemapGroup>();
                    break;
                case Direction2.Right:
                    info.Orientation = Orientation.horizontal;
                    info.PrimaryIndex = roomIndex;
                    info.OppositeIndex = layoutDoor.SourceMapId;
                    info.TargetGroup = UnityEngine.Object.Instantiate(EdgeAnchor.PrimaryMarker).GetComponent<TilemapGroup>();
                    break;
            }
            info.TargetGroup.transform.parent = MapParent.transform;

            // The corridor's area comes from the bounds of the instance's GROUND tilemap, and both
            // end offsets are measured from that area.
            info.AreaSource = CalcMapBounds(info.TargetGroup.FindTilemapByName(GROUND));
            info.TopOffset = MapLayout.GetLinkOffset(info.TargetGroup.transform.position, info.AreaRect, (Direction2)info.Orientation);
            info.BottomOffset = MapLayout.GetLinkOffset(info.TargetGroup.transform.position, info.AreaRect, ExitPoint.Opposite((Direction2)info.Orientation));
            layoutInfo.Add(info);

            // When lighting is off in GameSettings, lights on the new instance are disabled.
            if (!ModuleLocator.Get<GameSettings>().LightingEnabled)
            {
                GameSettings.DisableLights(info.TargetGroup.gameObject);
            }
        }

        #endregion
    }
}
