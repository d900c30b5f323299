/*
 * Builds 2D collider outlines for a rectangular block of tilemap cells, using only tiles whose
 * collision data can collide with bullets. SetDimensions sizes a row-major cell buffer and
 * SetTileData fills it one cell at a time. UpdateColliders then removes or disables existing
 * collider components and calls UpdateCollisionDataFromTileData. That method checks each cell's
 * four neighbours to drop hidden edges, chains the remaining segments into point lists, strips
 * collinear points and writes the lists into EdgeCollider2D or PolygonCollider2D components. The
 * work buffers are static and shared by every instance, so one update must finish before the next
 * starts.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CreativeSpore.SuperTilemapEditor {
    /// <summary>
    /// TilemapBulletCollider builds the 2D colliders of a tilemap area using only the tiles that can collide with bullets
    /// </summary>
    public class TilemapBulletCollider : MonoBehaviour {
        /// <summary>
        /// When left null, UpdateColliders takes the Tilemap component from this transform's
        /// parent.
        /// </summary>
        public Tilemap ParentTilemap;
        /// <summary>
        /// GridPosX and GridPosY are the map coordinates of this block's lower-left cell.
        /// SetTileData subtracts them to get a local index, and neighbour lookups add them back to
        /// query ParentTilemap.
        /// </summary>
        public int GridPosX;
        public int GridPosY;
        public Tileset ActiveTileset { get { return ParentTilemap.ActiveTileset; } }
        public Vector2 CellSize { get { return ParentTilemap.CellSize; } }

        [SerializeField, HideInInspector]
        int m_width  = -1;
        [SerializeField, HideInInspector]
        int m_height = -1;
        /// <summary>
        /// Row-major cell data with index = y * m_width + x; uint.MaxValue marks an empty cell. The
        /// low 16 bits hold the tile id, and bits 0x80000000, 0x40000000 and 0x20000000 are the
        /// vertical, horizontal and diagonal flip flags.
        /// </summary>
        List<uint> m_tileData = new List<uint>();

        /// <summary>
        /// When true, surplus collider components are only disabled instead of destroyed with
        /// DestroyImmediate.
        /// </summary>
        static bool s_disableCollidersOnly = false;
        /// <summary>
        /// Unit-square corners in clockwise order, so edge i runs from vertex i to i+1: edge 0 is
        /// the left side, 1 the top, 2 the right and 3 the bottom. The edge culling tests rely on
        /// this winding.
        /// </summary>
        static Vector2[] m_vFullVertices = new Vector2[] { new Vector2(0f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(1f, 0f) };
        /// <summary>
        /// Per neighbour direction (0 above, 1 right, 2 below, 3 left), the span along the shared
        /// side covered by that neighbour's shape, stored as (min, max). An inverted span
        /// (float.MaxValue, float.MinValue) covers nothing, because every test first requires x
        /// &lt; y.
        /// </summary>
        static Vector2[] m_adjacentCullEdges = new Vector2[4];
        /// <summary>
        /// Output chains of outline points, one per future collider, rebuilt on each update.
        /// </summary>
        static List<LinkedList<Vector2>> m_newColPoints = new List<LinkedList<Vector2>>(50);
        /// <summary>
        /// Collision data of the four neighbours, indexed with the same directions as
        /// m_adjacentCullEdges.
        /// </summary>
        static TileColliderData[] m_adjacentTileColliderData = new TileColliderData[4];

        /// <summary>
        /// UpdateColliders updates the tilemap colliders from tile data
        /// </summary>
        public bool UpdateColliders() {
            // Lets the component work without ParentTilemap assigned, as long as the parent object
            // has a Tilemap.
            if (ParentTilemap == null) {
                ParentTilemap = transform.parent.GetComponent<Tilemap>();
            }
            System.Type polyType = ParentTilemap.Collider2DType != ColliderType.EdgeCollider2D ? typeof(EdgeCollider2D) : typeof(PolygonCollider2D);
            System.Type colType = ParentTilemap.ColliderType == TilemapDimension._2D ? polyType : typeof(Collider2D);
            Component[] cols = GetComponents(colType);
            // Every component found is destroyed, or only disabled when s_disableCollidersOnly is
            // set. Disabled ones are fetched again by GetComponents and reused by index in the
            // rebuild.
            for (int i = 0; i < cols.Length; ++i) {
                if (!s_disableCollidersOnly) {
                    DestroyImmediate(cols[i]);
                } else {
                    ((Collider2D)cols[i]).enabled = false;
                }
            }
            // Returns true only when at least one cell holds a bullet-colliding shape.
            return UpdateCollisionDataFromTileData();
        }

        public void SetTileData(int tilePosX, int tilePosY, uint tileData) {
            // Converts map coordinates to a local index. Example: GridPos (16,32) and width 8,
            // tile (18,35) gives (35-32)*8 + (18-16) = 26. An index outside the list makes the
            // List indexer throw, so SetDimensions must be called first.
            m_tileData[(tilePosY - GridPosY) * m_width + (tilePosX - GridPosX)] = tileData;
        }

        bool UpdateCollisionDataFromTileData() {
            // Returns false without touching any collider when no tileset is active or collisions
            // are turned off.
            if (ActiveTileset == null || ParentTilemap.ColliderType == TilemapDimension.None)
                return false;

            // Here the component type follows the Collider2DType setting directly. The components
            // found are reused in index order when the colliders are written.
            System.Type polyType = ParentTilemap.Collider2DType == ColliderType.EdgeCollider2D ? typeof(EdgeCollider2D) : typeof(PolygonCollider2D);
            Component[] cols = null;
            // The buffer is static, so chains left over from an earlier update or from another
            // instance must be cleared first.
            m_newColPoints.Clear();
            cols = GetComponents(polyType);
            
            bool bIsEmpty = true;
            // iDataPos is advanced in the inner loop header, so it stays equal to tileY * m_width
            // + tileX even when a cell is skipped with continue.
            int iDataPos = 0;
            for (int tileY = 0; tileY < m_height; ++tileY) {
                for (int tileX = 0; tileX < m_width; ++tileX, ++iDataPos) {
                    uint data = m_tileData[iDataPos];
                    if (data == uint.MaxValue)
                        continue;
                    // Masks off the flip flags to leave the tile id.
                    int tileIndex = (int)(data & 0xFFFF);
                    Tile tile = ActiveTileset.GetTileById(tileIndex);
                    if (tile != null) {
                        TileColliderData tileColData = tile.collData;
                        // Tiles that cannot stop bullets, or that have no shape, add no edges and
                        // do not clear bIsEmpty.
                        if (tileColData.CanCollideBullet == false || tileColData.type == CollisionShapeMode.None)
                            continue;

                        // update collider data if flip flags are enabled
                        if ((data & 0xE0000000) != 0) {
                            // The shape is rotated or mirrored only when a flip bit is set. The
                            // HalfClone result is what gets modified, so the flags act on it
                            // rather than on tile.collData.
                            tileColData = tileColData.HalfClone();
                            tileColData.ApplyFlipFlags(data);
                        }
                        // Set before culling, so a tile whose edges are all hidden by its
                        // neighbours still counts as non-empty.
                        bIsEmpty = false;

                        // fix adjacent for full tile collider type
                        bool bIsAdjacentFilled = true;
                        // Bit i is set when neighbour i can collide with bullets and has a Full or
                        // polygon shape. The edge culling below reads only these bits.
                        int iExposedCollEdges = 0;
                        // Reset for every tile because the static arrays still hold the previous
                        // tile's neighbours.
                        System.Array.Clear(m_adjacentCullEdges, 0, m_adjacentCullEdges.Length);
                        System.Array.Clear(m_adjacentTileColliderData, 0, m_adjacentTileColliderData.Length);
                        for (int iAdjIdx = 0; iAdjIdx < 4; ++iAdjIdx) {
                            uint adjtiledata;
                            // When true, neighbours outside this block count as empty
                            // (uint.MaxValue). Otherwise they are read from ParentTilemap, so
                            // edges on the block border can be culled against the next block. The
                            // && binds tighter than ||.
                            bool bExpandTillMap = ParentTilemap.IsTrigger || ParentTilemap.ColliderType == TilemapDimension._2D && ParentTilemap.Collider2DType == ColliderType.PolygonCollider2D;
                            switch (iAdjIdx) {
                                case 0:
                                    // The neighbour above is one row later in the buffer. An index
                                    // past the end means the cell is in the top row.
                                    adjtiledata = (iDataPos + m_width < m_tileData.Count) ? m_tileData[iDataPos + m_width] : (bExpandTillMap ? uint.MaxValue : ParentTilemap.GetTileData(GridPosX + tileX, GridPosY + tileY + 1));
                                    break;
                                case 1:
                                    // A remainder of zero means the cell is in the last column.
                                    // Example: width 8, iDataPos 7 gives 8 % 8 = 0, so the right
                                    // neighbour is outside the block.
                                    adjtiledata = ((iDataPos + 1) % m_width != 0) ? m_tileData[iDataPos + 1] : (bExpandTillMap ? uint.MaxValue : ParentTilemap.GetTileData(GridPosX + tileX + 1, GridPosY + tileY));
                                    break;
                                case 2:
                                    // Indices below m_width are in the bottom row, which has no
                                    // neighbour below inside the block.
                                    adjtiledata = (iDataPos >= m_width) ? m_tileData[iDataPos - m_width] : (bExpandTillMap ? uint.MaxValue : ParentTilemap.GetTileData(GridPosX + tileX, GridPosY + tileY - 1));
                                    break;
                                case 3:
                                    // A remainder of zero marks the first column, which has no
                                    // left neighbour inside the block.
                                    adjtiledata = (iDataPos % m_width != 0) ? m_tileData[iDataPos - 1] : (bExpandTillMap ? uint.MaxValue : ParentTilemap.GetTileData(GridPosX + tileX - 1, GridPosY + tileY));
                                    break;
                                default:
                                    adjtiledata = uint.MaxValue;
                                    break;
                            }
                            // uint.MaxValue masks to 0xFFFF, so an empty neighbour is detected by
                            // its tile id.
                            int adjtileIndex = (int)(adjtiledata & 0xFFFF);
                            if (adjtileIndex != 0xFFFF) {
                                TileColliderData adjTileCollData = ActiveTileset.Tiles[adjtileIndex].collData;
                                // The neighbour's own flip flags are applied one by one so that
                                // its shape is compared in its placed orientation.
                                if ((adjtiledata & 0xE0000000) != 0) {
                                    adjTileCollData = adjTileCollData.HalfClone();
                                    if ((adjtiledata & 0x40000000) != 0) adjTileCollData.HorizontalFlip();
                                    if ((adjtiledata & 0x80000000) != 0) adjTileCollData.VerticalFlip();
                                    if ((adjtiledata & 0x20000000) != 0) adjTileCollData.DiagonalFlip();
                                }
                                m_adjacentTileColliderData[iAdjIdx] = adjTileCollData;
                                // A single neighbour that is not Full, or that cannot collide with
                                // bullets, makes the tile count as an outline tile.
                                bIsAdjacentFilled &= adjTileCollData.type == CollisionShapeMode.Full && adjTileCollData.CanCollideBullet;
                                if (adjTileCollData.CanCollideBullet) {
                                    Vector2 exposedEdges;
                                    if (adjTileCollData.type == CollisionShapeMode.None) {
                                        // A None shape gets an empty span, and its bit stays clear
                                        // in iExposedCollEdges.
                                        exposedEdges = new Vector2(float.MaxValue, float.MinValue);
                                    } else if (adjTileCollData.type == CollisionShapeMode.Full) {
                                        // A Full neighbour covers the whole shared side, from 0 to
                                        // 1.
                                        exposedEdges = new Vector2(0, 1);
                                        iExposedCollEdges |= 1 << iAdjIdx;
                                    } else {
                                        // The span starts inverted so the first vertex on the
                                        // shared side sets both ends. The loop takes the min and
                                        // max of the neighbour's vertices on that side: y == 0 for
                                        // the tile above, x == 0 for the right one, y == 1 for the
                                        // one below, x == 1 for the left one. Example: a neighbour
                                        // above with vertices (0,0),(0.5,0),(0.5,1),(0,1) gives
                                        // span (0, 0.5). If no vertex lies on the side, the span
                                        // stays empty even though the bit is set.
                                        exposedEdges = new Vector2(float.MaxValue, float.MinValue);
                                        iExposedCollEdges |= 1 << iAdjIdx;
                                        for (int iEdge = 0; iEdge < adjTileCollData.vertices.Length; ++iEdge) {
                                            Vector2 vpos = adjTileCollData.vertices[iEdge];
                                            // NOTE: Extreme positions are inverted in this loop
                                            if (iAdjIdx == 0 && vpos.y == 0 ||
                                                iAdjIdx == 2 && vpos.y == 1) {
                                                if (vpos.x < exposedEdges.x)
                                                    exposedEdges.x = vpos.x;
                                                if (vpos.x > exposedEdges.y)
                                                    exposedEdges.y = vpos.x;
                                            } else if (iAdjIdx == 1 && vpos.x == 0 ||
                                                       iAdjIdx == 3 && vpos.x == 1) {
                                                if (vpos.y < exposedEdges.x)
                                                    exposedEdges.x = vpos.y;
                                                if (vpos.y > exposedEdges.y)
                                                    exposedEdges.y = vpos.y;
                                            }
                                        }
                                    }
                                    m_adjacentCullEdges[iAdjIdx] = exposedEdges;
                                } else {
                                    // A neighbour that cannot collide with bullets hides nothing,
                                    // so its span is empty and its bit stays clear.
                                    Vector2 exposedEdges = new Vector2(float.MaxValue, float.MinValue);
                                    m_adjacentCullEdges[iAdjIdx] = exposedEdges;
                                }
                            } else {
                                // An empty neighbour keeps the cleared span and data entries and
                                // never hides an edge.
                                bIsAdjacentFilled = false;
                             }
                        }

                        if (!bIsAdjacentFilled) {
                            // Offsets are in the block's local space, one cell per tile step.
                            float fOffsetX = tileX * CellSize.x;
                            float fOffsetY = tileY * CellSize.y;
                            var vertices = tileColData.type == CollisionShapeMode.Full ? m_vFullVertices : tileColData.vertices;
                            for (int iVertexIdx = 0; iVertexIdx < vertices.Length; ++iVertexIdx) {
                                Vector2 p0 = vertices[iVertexIdx];
                                // The last vertex wraps to the first to close the shape.
                                Vector2 p1 = vertices[iVertexIdx == (vertices.Length - 1) ? 0 : iVertexIdx + 1];
                                // For a Full tile, each unit-square edge is dropped when the
                                // neighbour on that side is also Full and bullet-colliding. Edge 0
                                // (left) checks neighbour 3, edge 1 (top) checks 0, edge 2 (right)
                                // checks 1 and edge 3 (bottom) checks 2.
                                if (tileColData.type == CollisionShapeMode.Full &&
                                    ((iVertexIdx == 0 && m_adjacentTileColliderData[3].type == CollisionShapeMode.Full && m_adjacentTileColliderData[3].CanCollideBullet) ||
                                     (iVertexIdx == 1 && m_adjacentTileColliderData[0].type == CollisionShapeMode.Full && m_adjacentTileColliderData[0].CanCollideBullet) ||
                                     (iVertexIdx == 2 && m_adjacentTileColliderData[1].type == CollisionShapeMode.Full && m_adjacentTileColliderData[1].CanCollideBullet) ||
                                     (iVertexIdx == 3 && m_adjacentTileColliderData[2].type == CollisionShapeMode.Full && m_adjacentTileColliderData[2].CanCollideBullet))) {
                                    continue;
                                }

                                // If segment is covered by the exposed edge of the adjacent tile, then cull edge
                                Vector2 exposedAdjEdge;
                                // A segment lying on one side of the cell is culled when the
                                // neighbour's span covers it end to end. The comparisons assume
                                // clockwise winding, so a top edge runs left to right and a right
                                // edge runs top to bottom. Example: top edge (0,1)->(1,1) against
                                // span (0, 0.5) is kept, because 0.5 >= 1 fails; against span (0,
                                // 1) it is culled.
                                bool bIsCulled = false;
                                if (p0.y == 1 && p1.y == 1) {
                                    if ((iExposedCollEdges & 1) != 0) {
                                        exposedAdjEdge = m_adjacentCullEdges[0];
                                        bIsCulled = exposedAdjEdge.x < exposedAdjEdge.y &&
                                            exposedAdjEdge.x <= p0.x &&
                                            exposedAdjEdge.y >= p1.x;
                                    }
                                } else if (p0.x == 1 && p1.x == 1) {
                                    if ((iExposedCollEdges & 2) != 0) {
                                        exposedAdjEdge = m_adjacentCullEdges[1];
                                        bIsCulled = exposedAdjEdge.x < exposedAdjEdge.y &&
                                            exposedAdjEdge.x <= p1.y &&
                                            exposedAdjEdge.y >= p0.y;
                                    }
                                } else if (p0.y == 0 && p1.y == 0) {
                                    if ((iExposedCollEdges & 4) != 0) {
                                        exposedAdjEdge = m_adjacentCullEdges[2];
                                        bIsCulled = exposedAdjEdge.x < exposedAdjEdge.y &&
                                            exposedAdjEdge.x <= p1.x &&
                                            exposedAdjEdge.y >= p0.x;
                                    }
                                } else if (p0.x == 0 && p1.x == 0) {
                                    if ((iExposedCollEdges & 8) != 0) {
                                        exposedAdjEdge = m_adjacentCullEdges[3];
                                        bIsCulled = exposedAdjEdge.x < exposedAdjEdge.y &&
                                            exposedAdjEdge.x <= p0.y &&
                                            exposedAdjEdge.y >= p1.y;
                                    }
                                } else if (p0.y == 1 && p1.x == 1) {
                                    // check if the complete segment is covered by the adjacent exposed edge, but the points are in the corners
                                    if ((iExposedCollEdges & 1) != 0 &&
                                        (iExposedCollEdges & 2) != 0) {
                                        exposedAdjEdge = m_adjacentCullEdges[0];
                                        Vector2 exposedAdjEdgeRight = m_adjacentCullEdges[1];
                                        // A segment cutting the top-right corner is culled only
                                        // when the top span starts at or before p0.x and reaches
                                        // 1, and the right span starts at or before p1.y and
                                        // reaches 1.
                                        bIsCulled = exposedAdjEdge.x < exposedAdjEdge.y &&
                                            exposedAdjEdge.x <= p0.x &&
                                            exposedAdjEdge.y == 1 &&
                                            exposedAdjEdgeRight.x < exposedAdjEdgeRight.y &&
                                            exposedAdjEdgeRight.x <= p1.y &&
                                            exposedAdjEdgeRight.y == 1;
                                    }
                                } else if (p0.x == 1 && p1.y == 0) {
                                    if ((iExposedCollEdges & 2) != 0 &&
                                        (iExposedCollEdges & 4) != 0) {
                                        exposedAdjEdge = m_adjacentCullEdges[1];
                                        Vector2 exposedAdjEdgeRight = m_adjacentCullEdges[2];
                                        // A right-to-bottom segment needs a right span from 0 up
                                        // to at least p0.y and a bottom span from at most p1.x up
                                        // to 1.
                                        bIsCulled = exposedAdjEdge.x < exposedAdjEdge.y &&
                                            exposedAdjEdge.x == 0 &&
                                            exposedAdjEdge.y >= p0.y &&
                                            exposedAdjEdgeRight.x < exposedAdjEdgeRight.y &&
                                            exposedAdjEdgeRight.x <= p1.x &&
                                            exposedAdjEdgeRight.y == 1;
                                    }
                                } else if (p0.y == 0 && p1.x == 0) {
                                    if ((iExposedCollEdges & 4) != 0 &&
                                        (iExposedCollEdges & 8) != 0) {
                                        exposedAdjEdge = m_adjacentCullEdges[2];
                                        Vector2 exposedAdjEdgeLeft = m_adjacentCullEdges[3];
                                        // A bottom-to-left segment needs a bottom span from 0
                                        // reaching p0.x and a left span from 0 reaching p1.y.
                                        bIsCulled = exposedAdjEdge.x < exposedAdjEdge.y &&
                                            exposedAdjEdge.x == 0 &&
                                            exposedAdjEdge.y >= p0.x &&
                                            exposedAdjEdgeLeft.x < exposedAdjEdgeLeft.y &&
                                            exposedAdjEdgeLeft.x == 0 &&
                                            exposedAdjEdgeLeft.y >= p1.y;
                                    }
                                } else if (p0.x == 0 && p1.y == 1) {
                                    if ((iExposedCollEdges & 8) != 0 &&
                                        (iExposedCollEdges & 1) != 0) {
                                        exposedAdjEdge = m_adjacentCullEdges[3];
                                        Vector2 exposedAdjEdgeRight = m_adjacentCullEdges[0];
                                        // A left-to-top segment needs a left span from at most
                                        // p0.y up to 1 and a top span from 0 reaching p1.x.
                                        bIsCulled = exposedAdjEdge.x < exposedAdjEdge.y &&
                                            exposedAdjEdge.x <= p0.y &&
                                            exposedAdjEdge.y == 1 &&
                                            exposedAdjEdgeRight.x < exposedAdjEdgeRight.y &&
                                            exposedAdjEdgeRight.x == 0 &&
                                            exposedAdjEdgeRight.y >= p1.x;
                                    }
                                }

                                if (bIsCulled)
                                    continue;

                                // Scales unit coordinates to local space. Example: CellSize (1,1),
                                // tile (3,2), vertex (1,1) becomes (4,3).
                                p0.x = fOffsetX + CellSize.x * p0.x;
                                p0.y = fOffsetY + CellSize.y * p0.y;
                                p1.x = fOffsetX + CellSize.x * p1.x;
                                p1.y = fOffsetY + CellSize.y * p1.y;
                                int matchCount = 0;
                                int firstMatchIdx = -1;
                                // Joins this segment to existing outlines. Lists are scanned
                                // newest first and the scan stops after two endpoint matches. The
                                // first match extends that list with the segment's other point and
                                // records it in firstMatchIdx. A second match means the segment bridges two
                                // outlines, so they are merged into one.
                                for (int i = m_newColPoints.Count - 1; i >= 0 && matchCount < 2; --i) {
                                    var pointList = m_newColPoints[i];
                                    // A list whose first and last points are equal is a closed
                                    // loop and takes no more segments.
                                    if(pointList.First.Value == pointList.Last.Value) {
                                        continue;
                                    }
                                    // Worked example: lists A = [a,b] and B = [c,d] with B newer,
                                    // and segment b->c. B.First == p1 comes first, so B becomes
                                    // [b,c,d]. Then A.Last == p0 appends B from its second node,
                                    // giving [a,b,c,d], and B is removed.
                                    if (pointList.Last.Value == p0) {
                                        if (firstMatchIdx >= 0) {
                                            var firstMatchList = m_newColPoints[firstMatchIdx];
                                            if (p0 == firstMatchList.First.Value) {
                                                for (var node = firstMatchList.First.Next; node != null; node = node.Next) {
                                                    pointList.AddLast(node.Value);
                                                }
                                            } else {
                                                // If the segment met the first match at its last
                                                // point, that list is appended backwards, skipping
                                                // the shared point, so the points continue in path
                                                // order.
                                                for (var node = firstMatchList.Last.Previous; node != null; node = node.Previous) {
                                                    pointList.AddLast(node.Value);
                                                }
                                            }
                                            // firstMatchIdx was found earlier in this backward scan, so it
                                            // is above i. Removing it leaves index i and the
                                            // lower, unvisited entries where they are.
                                            m_newColPoints.RemoveAt(firstMatchIdx);
                                        } else {
                                            firstMatchIdx = i;
                                            // If one segment closes a single chain, this append
                                            // makes first equal last. The chain then counts as
                                            // closed and is skipped from then on.
                                            pointList.AddLast(p1);
                                        }
                                        matchCount++;
                                        continue;
                                    }

                                    if (pointList.Last.Value == p1) {
                                        if (firstMatchIdx >= 0) {
                                            var firstMatchList = m_newColPoints[firstMatchIdx];
                                            if (p1 == firstMatchList.First.Value) {
                                                for (var node = firstMatchList.First.Next; node != null; node = node.Next) {
                                                    pointList.AddLast(node.Value);
                                                }
                                            } else {
                                                for (var node = firstMatchList.Last.Previous; node != null; node = node.Previous) {
                                                    pointList.AddLast(node.Value);
                                                }
                                            }
                                            m_newColPoints.RemoveAt(firstMatchIdx);
                                        } else {
                                            firstMatchIdx = i;
                                            pointList.AddLast(p0);
                                        }
                                        matchCount++;
                                        continue;
                                    }

                                    // The segment continues from the list's head, so the other
                                    // endpoint is put in front.
                                    if (pointList.First.Value == p0) {
                                        if (firstMatchIdx >= 0) {
                                            var firstMatchList = m_newColPoints[firstMatchIdx];
                                            if (p0 == firstMatchList.Last.Value) {
                                                for(var node = pointList.First.Next; node != null; node = node.Next) {
                                                    firstMatchList.AddLast(node.Value);
                                                }
                                            } else {
                                                for(var node = pointList.First.Next; node != null; node = node.Next) {
                                                    // AddFirst in forward order reverses the current
                                                    // list's points as they go in, which keeps the
                                                    // merged chain in path order when both lists meet at
                                                    // their first points.
                                                    firstMatchList.AddFirst(node.Value);
                                                }
                                            }
                                            // Here the current list is folded into the one at firstMatchIdx
                                            // instead, so index i is removed. firstMatchIdx is above i and
                                            // keeps its position.
                                            m_newColPoints.RemoveAt(i);
                                        } else {
                                            firstMatchIdx = i;
                                            pointList.AddFirst(p1);
                                        }
                                        matchCount++;
                                        continue;
                                    }

                                    if (pointList.First.Value == p1) {
                                        if (firstMatchIdx >= 0) {
                                            var firstMatchList = m_newColPoints[firstMatchIdx];
                                            if (p1 == firstMatchList.Last.Value) {
                                                for (var node = pointList.First.Next; node != null; node = node.Next) {
                                                    firstMatchList.AddLast(node.Value);
                                                }
                                            } else {
                                                for (var node = pointList.First.Next; node != null; node = node.Next) {
                                                    firstMatchList.AddFirst(node.Value);
                                                }
                                            }
                                            m_newColPoints.RemoveAt(i);
                                        } else {
                                            firstMatchIdx = i;
                                            pointList.AddFirst(p0);
                                        }
                                        matchCount++;
                                        continue;
                                    }

                                }
                                // A segment that touches no open chain starts a new two-point
                                // chain.
                                if (matchCount == 0) {
                                    var newList = new LinkedList<Vector2>();
                                    newList.AddFirst(p0);
                                    newList.AddLast(p1);
                                    m_newColPoints.Add(newList);
                                }

                            }
                        }

                    }
                }
            }

            // Collider components are only written for 2D tilemaps. For other settings the chains
            // are built but the return value is the only result.
            if (ParentTilemap.ColliderType == TilemapDimension._2D) {
                // Drops collinear middle points so each collider holds one point per corner.
                EdgeCollider2DDuplicatedNodesClean(m_newColPoints);
                for (int iCol = 0; iCol < m_newColPoints.Count; ++iCol) {
                    var colPoints = m_newColPoints[iCol];
                    // reuse cols already created in order to avoid creating empty gameobjects on runtime
                    var newCol = iCol < cols.Length ? (Collider2D)cols[iCol] : (Collider2D)gameObject.AddComponent(polyType);
                    // Reused components may have been disabled, so each one is re-enabled and all
                    // its settings are written again.
                    newCol.enabled = true;
                    newCol.isTrigger = ParentTilemap.IsTrigger;
                    newCol.sharedMaterial = ParentTilemap.ColliderMaterial;
                    if (ParentTilemap.Collider2DType == ColliderType.EdgeCollider2D) {
                        ((EdgeCollider2D)newCol).points = colPoints.ToArray();
                    } else {
                        ((PolygonCollider2D)newCol).points = colPoints.ToArray();
                    }
                }
                // Components beyond the number of chains are destroyed, or only disabled when
                // s_disableCollidersOnly is set.
                for (int i = m_newColPoints.Count; i < cols.Length; ++i) {
                    if (!s_disableCollidersOnly) {
                        DestroyImmediate(cols[i]);
                    } else {
                        ((Collider2D)cols[i]).enabled = false;
                    }
                }
            }

            // True when any cell held a bullet-colliding shape, even if every edge was culled.
            return !bIsEmpty;
        }

        /// <summary>
        /// Runs the collinear-point cleanup on each chain in turn.
        /// </summary>
        void EdgeCollider2DDuplicatedNodesClean(List<LinkedList<Vector2>> listOfPoints) {
            for(int i = 0; i < listOfPoints.Count; ++i) {
                EdgeCollider2DDuplicatedNodesClean(listOfPoints[i]);
            }
        }

        /// <summary>
        /// Walks from the first node to the one before the last and removes each middle point whose
        /// neighbours make a cross product of at most 1e-5 in magnitude. Example: (0,0),(1,0),(2,0)
        /// loses (1,0). For a closed chain the first point is tested against the last-but-one and
        /// second points; if it is collinear it is removed and the last point is reset to the new
        /// first point so the loop stays closed. The first point of an open chain is never removed.
        /// </summary>
        void EdgeCollider2DDuplicatedNodesClean(LinkedList<Vector2> points) {
            var node = points.First;
            while(node != points.Last) {
                if (node == points.First) {
                    if (node.Value == points.Last.Value) {
                        float area = TriangleArea(node.Value, points.Last.Previous.Value, node.Next.Value);
                        if (Mathf.Abs(area) <= 0.00001f) {
                            points.RemoveFirst();
                            points.Last.Value = points.First.Value;
                            node = points.First;
                        } else {
                            node = node.Next;
                        }
                    } else {
                        node = node.Next;
                    }
                    continue;
                }

                float area2 = TriangleArea(node.Value, node.Previous.Value, node.Next.Value);
                // The node is advanced before its predecessor is removed, so the loop keeps a
                // valid node.
                node = node.Next;
                if (Mathf.Abs(area2) <= 0.00001f) {
                    points.Remove(node.Previous);
                }
            }
        }

        public void SetDimensions(int width, int height) {
            int size = width * height;
            // Example: 64x64 = 4096 cells gives 16384 < 65000 and is accepted. 128x128 gives
            // 65536, so the warning is logged and the previous size and data are kept.
            if (size > 0 && size * 4 < 65000) { // max vertex attribute = 65000 | unity seems use int 16 for indexing vertices
                m_width = width;
                m_height = height;
                // Any new size resets every cell to empty (uint.MaxValue).
                m_tileData = Enumerable.Repeat(uint.MaxValue, size).ToList();
            } else {
                Debug.LogWarning("Invalid parameters!");
            }
        }

        /// <summary>
        /// Splits each chain into two-point lists, one per pair of consecutive points. Example:
        /// [a,b,c] gives [a,b] and [b,c].
        /// </summary>
        List<LinkedList<Vector2>> ConvertDoubleNodesToSingle(List<LinkedList<Vector2>> doubleNodesList) {
            var singleNodesList = new List<LinkedList<Vector2>>();
            for (int i = 0; i < doubleNodesList.Count; ++i) {
                for (var node = doubleNodesList[i].First; node.Next != null; node = node.Next) {
                    var newNode = new LinkedList<Vector2>();
                    newNode.AddFirst(node.Value);
                    newNode.AddLast(node.Next.Value);
                    singleNodesList.Add(newNode);
                }
            }
            return singleNodesList;
        }

        /// <summary>
        /// Returns the 2D cross product of AB and AC, which is twice the signed area of triangle
        /// ABC. It is positive when the points turn counterclockwise and zero when they are
        /// collinear, and the cleanup only compares its absolute value.
        /// </summary>
        float TriangleArea(Vector2 A, Vector2 B, Vector2 C) {
            Vector2 ab = B - A;
            Vector2 ac = C - A;
            return TriangleArea(ab, ac);
        }

        float TriangleArea(Vector2 a, Vector2 b) {
            // Z component of the cross product of a and b.
            return a.x * b.y - a.y * b.x;
        }
    }
}
