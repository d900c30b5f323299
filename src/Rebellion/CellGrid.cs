/*
 * Maps world positions onto a uniform grid of square cells and runs nearest-match searches over
 * the per-cell states kept in the Cells byte array. Cell (i, j) is centred at Origin plus i and j
 * times CellSize, so ToCell, ToWorld, ToCellRegion and ToRect convert between world points or
 * rects and cell coordinates or GridRect regions. The searches walk square rings around a start
 * cell, either for one cell in a wanted state or for a width by height block whose cells all share
 * that state. Each search can be limited to a GridRect, and the world-space wrappers convert the
 * input first and convert the result back to world space.
 */
using UnityEngine;
using Algorithms;

namespace Rebellion
{
	public class CellGrid
    {
        /// <summary>
        /// Stored as raw bytes in Cells. Outside is produced by GetState for coordinates beyond the
        /// array, and Chaos by GetUniformState for a block with mixed states, so neither has to be
        /// stored.
        /// </summary>
        public enum CellState : byte { Fill = 0, Space = 1, Occupy = 2, Outside = 3, Chaos = 4 }

        public Vector2 Origin;
        public Vector2 Pivot;
        /// <summary>
        /// Indexed as [x, y]. GetState and the default search range call GetUpperBound on it, so it
        /// must be assigned before those run. Stored bytes are cast to CellState without a range
        /// check.
        /// </summary>
        public byte[,] Cells;

        /// <summary>
        /// Each cell is 0.68 world units on a side; every conversion here multiplies or divides by
        /// this.
        /// </summary>
        public readonly Vector2 CellSize = new Vector2(.68f, .68f);
        public CellGrid() { }

        /// <summary>
        /// Shifting by half a cell makes each cell span from its centre minus half a size to its
        /// centre plus half a size. Example with Origin 0: x = 0.33 gives floor(0.67 / 0.68) = 0,
        /// and x = 0.5 gives floor(0.84 / 0.68) = 1.
        /// </summary>
        public Point2D ToCell(float x, float y)
        {
            return new Point2D
            (
                Mathf.FloorToInt((x + CellSize.x / 2 - Origin.x) / CellSize.x),
                Mathf.FloorToInt((y + CellSize.y / 2 - Origin.y) / CellSize.y)
            );
        }
        public Point2D ToCell(Vector2 worldPos)
        {
            return ToCell(worldPos.x, worldPos.y);
        }
        /// <summary>
        /// Retrieves the 2D grid coordinate point in which the supplied world space position is situated.
        /// The relative position point inside that cell is stored in the offset argument (0,0 meaning the cell's lower-left corner).
        /// </summary>
        public Point2D ToCellWithOffset(Vector2 worldPos, ref Vector2 offset)
        {
            Point2D _cell = ToCell(worldPos);
            // The cell's lower-left corner is its centre minus half a cell, so each offset falls
            // in [0, 1). Example with Origin 0: world x 0.1 is in cell 0 with corner -0.34, so
            // offset.x = 0.44 / 0.68 ≈ 0.647.
            Vector2 _pos = ToWorld(_cell) - CellSize / 2;
            Vector2 _tmp = worldPos - _pos;
            offset.x = _tmp.x / CellSize.x;
            offset.y = _tmp.y / CellSize.y;
            return _cell;
        }
        /// <summary>
        /// Returns the cells whose centres lie inside rect. The cell holding each corner is kept
        /// only if the corner is on the inner side of that cell's centre. A rect that covers no
        /// centre yields MinX greater than MaxX, or MinY greater than MaxY.
        /// </summary>
        public GridRect ToCellRegion(Rect rect)
        {
            GridRect ret;
            Vector2 _tmp_cellMinRelPos = Vector2.zero;
            Vector2 _tmp_cellMaxRelPos = Vector2.zero;
            Point2D _cellMin = ToCellWithOffset(rect.min, ref _tmp_cellMinRelPos);
            Point2D _cellMax = ToCellWithOffset(rect.max, ref _tmp_cellMaxRelPos);
            // Example with Origin 0: rect.min.x = 0.1 falls in cell 0 at offset ≈ 0.647. Because
            // 0.647 is at least 0.5, the centre of cell 0 is left of the rect and MinX becomes 1.
            // A min edge exactly on a centre (offset 0.5) still excludes that cell here.
            ret.MinX = _tmp_cellMinRelPos.x < .5f ? _cellMin.X : _cellMin.X + 1;
            ret.MinY = _tmp_cellMinRelPos.y < .5f ? _cellMin.Y : _cellMin.Y + 1;
            // On the max side the cell is kept only when the edge lies strictly past its centre;
            // otherwise the previous cell becomes the bound.
            ret.MaxY = _tmp_cellMaxRelPos.y > .5f ? _cellMax.Y : _cellMax.Y - 1;
            ret.MaxX = _tmp_cellMaxRelPos.x > .5f ? _cellMax.X : _cellMax.X - 1;
            return ret;
        }
        /// <summary>
        /// Inverse of ToCellRegion: spans from the lower-left edge of the min cell to the
        /// upper-right edge of the max cell. Example: region X 0..2 with Origin 0 gives x = -0.34
        /// and width 2 * 0.68 + 0.68 = 2.04.
        /// </summary>
        public Rect ToRect(GridRect region)
        {
            Rect ret = new Rect();
            Vector2 _tmp_posMin = ToWorld(region.MinX, region.MinY);
            Vector2 _tmp_posMax = ToWorld(region.MaxX, region.MaxY);
            ret.Set
            (
                _tmp_posMin.x - CellSize.x / 2, _tmp_posMin.y - CellSize.y / 2,
                _tmp_posMax.x - _tmp_posMin.x + CellSize.x,
                _tmp_posMax.y - _tmp_posMin.y + CellSize.y
            );
            return ret;
        }
        public Vector2 ToWorld(Point2D cell)
        {
            return ToWorld(cell.X, cell.Y);
        }
        /// <summary>
        /// Returns the cell's centre, which is the point ToCell rounds around; it is not the
        /// corner.
        /// </summary>
        public Vector2 ToWorld(int x, int y)
        {
            return new Vector2
            (
                Origin.x + x * CellSize.x,
                Origin.y + y * CellSize.y
            );
        }
        /// <summary>
        /// relX and relY are fractions measured from the cell's lower-left corner, so (0.5, 0.5)
        /// gives the same point as ToWorld.
        /// </summary>
        public Vector2 ToWorldWithinCell(int x, int y, float relX, float relY)
        {
            Vector2 _tmp = ToWorld(x, y) - CellSize / 2;
            return new Vector2(_tmp.x + CellSize.x * relX, _tmp.y + CellSize.y * relY);
        }
        public CellState GetState(Point2D cell)
        {
            return GetState(cell.X, cell.Y);
        }
        public CellState GetState(int x, int y)
        {
            // Any index outside the array reads as Outside instead of throwing, which lets the
            // searches step past the grid edges freely.
            if (x < 0 || x > Cells.GetUpperBound(0) || y < 0 || y > Cells.GetUpperBound(1))
            {
                return CellState.Outside;
            }
            return (CellState)Cells[x, y];
        }
        /// <summary>
        /// Checks the width by height block centred on (x, y), using the same cells as MakeRegion.
        /// Example: width 3 covers x - 1 .. x + 1, and width 4 covers x - 2 .. x + 1 because of
        /// integer division. Width or height 0 runs no loop and returns the centre state.
        /// </summary>
        public CellState GetUniformState(int x, int y, int width, int height)
        {
            int _xMin = x - width / 2, _xMax = _xMin + width;
            int _yMin = y - height / 2, _yMax = _yMin + height;
            // Every cell is compared with the centre cell, so the result is either the one shared
            // state or Chaos. A block lying entirely off the grid reads as uniform Outside.
            CellState ret = GetState(x, y);
            for (int cx = _xMin; cx < _xMax; cx++)
            {
                for (int cy = _yMin; cy < _yMax; cy++)
                {
                    if (GetState(cx, cy) != ret)
                    {
                        return CellState.Chaos;
                    }
                }
            }
            return ret;
        }
        public CellState GetState(Vector2 worldPos)
        {
            return GetState(ToCell(worldPos));
        }
        public Point2D? FindNearestSpace(Point2D cell, int? maxLayer = null, int direction = 0)
        {
            return SearchNearest(cell, CellState.Space, maxLayer, direction);
        }
        public Point2D? SearchNearest(Point2D cell, CellState state, int? maxLayer = null, int direction = 0)
        {
            return SearchNearest(cell.X, cell.Y, state, maxLayer, direction);
        }
        /// <summary>
        /// Searches square rings of growing Chebyshev distance around (x, y) and returns the first
        /// cell in the wanted state, or null. "Nearest" therefore means the lowest ring, not the
        /// smallest Euclidean distance. Within a ring, the loop order decides which match wins.
        /// </summary>
        public Point2D? SearchNearest(int x, int y, CellState state, int? maxLayer = null, int direction = 0)
        {
            // The default range is the larger array upper bound, which reaches every grid cell
            // from any start inside the grid.
            int _maxLayer = maxLayer.HasValue ? maxLayer.Value : Mathf.Max(Cells.GetUpperBound(0), Cells.GetUpperBound(1));
            if (direction == 0)
            {
                // Only the forward mode (direction 0) tests the start cell itself.
                if (GetState(x, y) == state)
                {
                    return new Point2D(x, y);
                }
                for (int i = 1; i <= _maxLayer; i++)
                {
                    // Walks the bottom row (y - i) and top row (y + i) together. Example for (5,
                    // 5) and i = 1: (4,4), (4,6), (5,4), (5,6), (6,4), (6,6).
                    for (int j = -i; j <= i; j++)
                    {
                        Point2D _tmp_cell = new Point2D(x + j, y - i);
                        if (GetState(_tmp_cell) == state)
                        {
                            return _tmp_cell;
                        }
                        _tmp_cell = new Point2D(x + j, y + i);
                        if (GetState(_tmp_cell) == state)
                        {
                            return _tmp_cell;
                        }
                    }
                    // Walks the left and right columns. Starting at -i + 1 skips the bottom
                    // corners the row loop already visited.
                    for (int j = -i + 1; j <= i; j++)
                    {
                        Point2D _tmp_cell = new Point2D(x - i, y + j);
                        if (GetState(_tmp_cell) == state)
                        {
                            return _tmp_cell;
                        }
                        _tmp_cell = new Point2D(x + i, y + j);
                        if (GetState(_tmp_cell) == state)
                        {
                            return _tmp_cell;
                        }
                    }
                }
            }
            else
            {
                // Any non-zero direction scans from the outermost ring inward, so it returns a
                // match in the farthest ring. The start cell (ring 0) is never tested.
                for (int i = _maxLayer; i > 0; i--)
                {
                    for (int j = -i; j <= i; j++)
                    {
                        Point2D _tmp_cell = new Point2D(x + j, y - i);
                        if (GetState(_tmp_cell) == state)
                        {
                            return _tmp_cell;
                        }
                        _tmp_cell = new Point2D(x + j, y + i);
                        if (GetState(_tmp_cell) == state)
                        {
                            return _tmp_cell;
                        }
                    }
                    for (int j = -i + 1; j <= i; j++)
                    {
                        Point2D _tmp_cell = new Point2D(x - i, y + j);
                        if (GetState(_tmp_cell) == state)
                        {
                            return _tmp_cell;
                        }
                        _tmp_cell = new Point2D(x + i, y + j);
                        if (GetState(_tmp_cell) == state)
                        {
                            return _tmp_cell;
                        }
                    }
                }
            }
            return null;
        }
        public Point2D? FindNearestSpace(Point2D cell, GridRect region, int? maxLayer = null, int direction = 0)
        {
            return SearchNearest(cell, CellState.Space, region, maxLayer, direction);
        }
        public Point2D? SearchNearest(Point2D cell, CellState state, GridRect region, int? maxLayer = null, int direction = 0)
        {
            return SearchNearest(cell.X, cell.Y, state, region, maxLayer, direction);
        }
        /// <summary>
        /// Same ring walk as the unrestricted overload, but any candidate the region does not
        /// contain is skipped. A start outside the region returns null at once.
        /// </summary>
        public Point2D? SearchNearest(int x, int y, CellState state, GridRect region, int? maxLayer = null, int direction = 0)
        {
            if (!region.Contains(x, y)) { return null; }
            // The default range is the largest distance from the start to any region edge, which
            // is enough to reach every cell of the region. Example: region X 0..10, Y 2..6, start
            // (3, 4) gives max(3, 7, 2, 2) = 7.
            int _maxLayer = maxLayer.HasValue ? maxLayer.Value : Mathf.Max(new int[]
            {
                Mathf.Abs(region.MinX - x),
                Mathf.Abs(region.MaxX - x),
                Mathf.Abs(region.MaxY - y),
                Mathf.Abs(region.MinY - y)
            });
            if (direction == 0)
            {
                if (GetState(x, y) == state)
                {
                    return new Point2D(x, y);
                }
                for (int i = 1; i <= _maxLayer; i++)
                {
                    for (int j = -i; j <= i; j++)
                    {
                        Point2D _tmp_cell = new Point2D(x + j, y - i);
                        // The region test comes before GetState, so cells outside the region are
                        // never compared.
                        if (region.Contains(_tmp_cell) && GetState(_tmp_cell) == state)
                        {
                            return _tmp_cell;
                        }
                        _tmp_cell = new Point2D(x + j, y + i);
                        if (region.Contains(_tmp_cell) && GetState(_tmp_cell) == state)
                        {
                            return _tmp_cell;
                        }
                    }
                    for (int j = -i + 1; j <= i; j++)
                    {
                        Point2D _tmp_cell = new Point2D(x - i, y + j);
                        if (region.Contains(_tmp_cell) && GetState(_tmp_cell) == state)
                        {
                            return _tmp_cell;
                        }
                        _tmp_cell = new Point2D(x + i, y + j);
                        if (region.Contains(_tmp_cell) && GetState(_tmp_cell) == state)
                        {
                            return _tmp_cell;
                        }
                    }
                }
            }
            else
            {
                // Reverse mode again runs from the outermost ring inward and leaves out the start
                // cell.
                for (int i = _maxLayer; i > 0; i--)
                {
                    for (int j = -i; j <= i; j++)
                    {
                        Point2D _tmp_cell = new Point2D(x + j, y - i);
                        if (region.Contains(_tmp_cell) && GetState(_tmp_cell) == state)
                        {
                            return _tmp_cell;
                        }
                        _tmp_cell = new Point2D(x + j, y + i);
                        if (region.Contains(_tmp_cell) && GetState(_tmp_cell) == state)
                        {
                            return _tmp_cell;
                        }
                    }
                    for (int j = -i + 1; j <= i; j++)
                    {
                        Point2D _tmp_cell = new Point2D(x - i, y + j);
                        if (region.Contains(_tmp_cell) && GetState(_tmp_cell) == state)
                        {
                            return _tmp_cell;
                        }
                        _tmp_cell = new Point2D(x + i, y + j);
                        if (region.Contains(_tmp_cell) && GetState(_tmp_cell) == state)
                        {
                            return _tmp_cell;
                        }
                    }
                }
            }
            return null;
        }
        public Vector2? FindNearestSpaceFromWorld(Vector2 worldPos, int? maxLayer = null, int direction = 0)
        {
            return SearchNearestFromWorld(worldPos, CellState.Space, maxLayer, direction);
        }
        /// <summary>
        /// The world position is snapped to its cell, and a found cell is returned as its centre,
        /// not as the original offset within the cell.
        /// </summary>
        public Vector2? SearchNearestFromWorld(Vector2 worldPos, CellState state, int? maxLayer = null, int direction = 0)
        {
            Point2D? _tmp = SearchNearest(ToCell(worldPos), state, maxLayer, direction);
            if (!_tmp.HasValue) { return null; }
            return ToWorld(_tmp.Value);
        }
        public Vector2? FindNearestSpaceFromWorld(Vector2 worldPos, Rect rect, int? maxLayer = null, int direction = 0)
        {
            return SearchNearestFromWorld(worldPos, CellState.Space, rect, maxLayer, direction);
        }
        /// <summary>
        /// The rect becomes the region of cells whose centres it covers, so a small or misaligned
        /// rect can leave the start cell outside it, which gives null.
        /// </summary>
        public Vector2? SearchNearestFromWorld(Vector2 worldPos, CellState state, Rect rect, int? maxLayer = null, int direction = 0)
        {
            Point2D _point = ToCell(worldPos);
            GridRect _region = ToCellRegion(rect);
            Point2D? _tmp = SearchNearest(_point, state, _region, maxLayer, direction);
            if (!_tmp.HasValue) { return null; }
            return ToWorld(_tmp.Value);
        }

        /// <summary>
        /// Gives the inclusive cell bounds of the block centred on (x, y) that GetUniformState
        /// checks. Example: (5, 5) with width 4 and height 3 gives X 3..6 and Y 4..6.
        /// </summary>
        public GridRect MakeRegion(int x, int y, int width, int height)
        {
            int _xMin = x - width / 2;
            int _xMax = _xMin + width - 1;
            int _yMin = y - height / 2;
            int _yMax = _yMin + height - 1;
            return new GridRect(_xMin, _xMax, _yMin, _yMax);
        }
        /// <summary>
        /// The world point is converted to the cell that serves as the block's centre, not its
        /// corner, because MakeRegion and GetUniformState centre the block on it. The found region
        /// is returned as a world rect through ToRect.
        /// </summary>
        public Rect? FindNearestBlock(float x, float y, int width, int height, CellState state, int? maxLayer = null, int direction = 0)
        {
            Point2D _pointMin = ToCell(x, y);
            GridRect? _tmp = SearchNearestBlock(_pointMin.X, _pointMin.Y, width, height, state, maxLayer, direction);
            if (!_tmp.HasValue) { return null; }
            return ToRect(_tmp.Value);
        }
        public Rect? FindNearestSpaceBlock(float x, float y, int width, int height, int? maxLayer = null, int direction = 0)
        {
            return FindNearestBlock(x, y, width, height, CellState.Space, maxLayer, direction);
        }
        public Rect? FindNearestBlock(Vector2 worldPos, Point2D size, CellState state, int? maxLayer = null, int direction = 0)
        {
            return FindNearestBlock(worldPos.x, worldPos.y, size.X, size.Y, state, maxLayer, direction);
        }
        public Rect? FindNearestSpaceBlock(Vector2 worldPos, Point2D size, int? maxLayer = null, int direction = 0)
        {
            return FindNearestBlock(worldPos, size, CellState.Space, maxLayer, direction);
        }

        /// <summary>
        /// Same ring walk as SearchNearest, but each candidate cell is tested as the centre of a
        /// width by height block. A block is accepted when all of its cells equal the wanted state.
        /// Asking for Outside accepts blocks lying wholly off the grid, and asking for Chaos
        /// accepts any mixed block.
        /// </summary>
        public GridRect? SearchNearestBlock(int x, int y, int width, int height, CellState state, int? maxLayer = null, int direction = 0)
        {
            int _maxLayer = maxLayer.HasValue ? maxLayer.Value : Mathf.Max(Cells.GetUpperBound(0), Cells.GetUpperBound(1));
            if (direction == 0)
            {
                // The block centred on the start cell is tried first, in forward mode only.
                if (GetUniformState(x, y, width, height) == state)
                {
                    return MakeRegion(x, y, width, height);
                }
                for (int i = 1; i <= _maxLayer; i++)
                {
                    for (int j = -i; j <= i; j++)
                    {
                        Point2D _tmp_cell = new Point2D(x + j, y - i);
                        if (GetUniformState(_tmp_cell.X, _tmp_cell.Y, width, height) == state)
                        {
                            return MakeRegion(_tmp_cell.X, _tmp_cell.Y, width, height);
                        }
                        _tmp_cell = new Point2D(x + j, y + i);
                        if (GetUniformState(_tmp_cell.X, _tmp_cell.Y, width, height) == state)
                        {
                            return MakeRegion(_tmp_cell.X, _tmp_cell.Y, width, height);
                        }
                    }
                    for (int j = -i + 1; j <= i; j++)
                    {
                        Point2D _tmp_cell = new Point2D(x - i, y + j);
                        if (GetUniformState(_tmp_cell.X, _tmp_cell.Y, width, height) == state)
                        {
                            return MakeRegion(_tmp_cell.X, _tmp_cell.Y, width, height);
                        }
                        _tmp_cell = new Point2D(x + i, y + j);
                        if (GetUniformState(_tmp_cell.X, _tmp_cell.Y, width, height) == state)
                        {
                            return MakeRegion(_tmp_cell.X, _tmp_cell.Y, width, height);
                        }
                    }
                }
            }
            else
            {
                // Reverse mode tests block centres from the outermost ring inward and never tests
                // the start block.
                for (int i = _maxLayer; i > 0; i--)
                {
                    for (int j = -i; j <= i; j++)
                    {
                        Point2D _tmp_cell = new Point2D(x + j, y - i);
                        if (GetUniformState(_tmp_cell.X, _tmp_cell.Y, width, height) == state)
                        {
                            return MakeRegion(_tmp_cell.X, _tmp_cell.Y, width, height);
                        }
                        _tmp_cell = new Point2D(x + j, y + i);
                        if (GetUniformState(_tmp_cell.X, _tmp_cell.Y, width, height) == state)
                        {
                            return MakeRegion(_tmp_cell.X, _tmp_cell.Y, width, height);
                        }
                    }
                    for (int j = -i + 1; j <= i; j++)
                    {
                        Point2D _tmp_cell = new Point2D(x - i, y + j);
                        if (GetUniformState(_tmp_cell.X, _tmp_cell.Y, width, height) == state)
                        {
                            return MakeRegion(_tmp_cell.X, _tmp_cell.Y, width, height);
                        }
                        _tmp_cell = new Point2D(x + i, y + j);
                        if (GetUniformState(_tmp_cell.X, _tmp_cell.Y, width, height) == state)
                        {
                            return MakeRegion(_tmp_cell.X, _tmp_cell.Y, width, height);
                        }
                    }
                }
            }
            return null;
        }
        public Rect? FindNearestBlockInRect(float x, float y, int width, int height, CellState state, Rect rect, int? maxLayer = null, int direction = 0)
        {
            Point2D _pointMin = ToCell(x, y);
            GridRect _region = ToCellRegion(rect);
            GridRect? _tmp = SearchNearestBlockInRegion(_pointMin.X, _pointMin.Y, width, height, state, _region, maxLayer, direction);
            if (!_tmp.HasValue) { return null; }
            return ToRect(_tmp.Value);
        }
        public Rect? FindNearestSpaceBlockInRect(float x, float y, int width, int height, Rect rect, int? maxLayer = null, int direction = 0)
        {
            return FindNearestBlockInRect(x, y, width, height, CellState.Space, rect, maxLayer, direction);
        }
        public Rect? FindNearestBlockInRect(Vector2 worldPos, Point2D size, CellState state, Rect rect, int? maxLayer = null, int direction = 0)
        {
            return FindNearestBlockInRect(worldPos.x, worldPos.y, size.X, size.Y, state, rect, maxLayer, direction);
        }
        public Rect? FindNearestSpaceBlockInRect(Vector2 worldPos, Point2D size, Rect rect, int? maxLayer = null, int direction = 0)
        {
            return FindNearestBlockInRect(worldPos, size, CellState.Space, rect, maxLayer, direction);
        }
        /// <summary>
        /// Like SearchNearestBlock, but the start cell must lie in the region, and each candidate
        /// block's GridRect must pass region.Contains as a whole. The default range comes from the
        /// distances from the start to the region edges.
        /// </summary>
        public GridRect? SearchNearestBlockInRegion(int x, int y, int width, int height, CellState state, GridRect region, int? maxLayer = null, int direction = 0)
        {
            if(!region.Contains(x, y)) { return null; }
            int _maxLayer = maxLayer.HasValue ? maxLayer.Value : Mathf.Max(new int[]
            {
                Mathf.Abs(region.MinX - x),
                Mathf.Abs(region.MaxX - x),
                Mathf.Abs(region.MaxY - y),
                Mathf.Abs(region.MinY - y)
            });
            if (direction == 0)
            {
                GridRect _tmp = MakeRegion(x, y, width, height);
                // The block rect is built before the state check, so the cheaper containment test
                // can reject it without scanning the block's cells.
                if (region.Contains(_tmp) && GetUniformState(x, y, width, height) == state)
                {
                    return _tmp;
                }
                for (int i = 1; i <= _maxLayer; i++)
                {
                    for (int j = -i; j <= i; j++)
                    {
                        Point2D _tmp_cell = new Point2D(x + j, y - i);
                        _tmp = MakeRegion(_tmp_cell.X, _tmp_cell.Y, width, height);

                        if (region.Contains(_tmp) && GetUniformState(_tmp_cell.X, _tmp_cell.Y, width, height) == state)
                        {
                            return _tmp;
                        }
                        _tmp_cell = new Point2D(x + j, y + i);
                        _tmp = MakeRegion(_tmp_cell.X, _tmp_cell.Y, width, height);

                        if (region.Contains(_tmp) && GetUniformState(_tmp_cell.X, _tmp_cell.Y, width, height) == state)
                        {
                            return _tmp;
                        }
                    }
                    for (int j = -i + 1; j <= i; j++)
                    {
                        Point2D _tmp_cell = new Point2D(x - i, y + j);
                        _tmp = MakeRegion(_tmp_cell.X, _tmp_cell.Y, width, height);

                        if (region.Contains(_tmp) && GetUniformState(_tmp_cell.X, _tmp_cell.Y, width, height) == state)
                        {
                            return _tmp;
                        }
                        _tmp_cell = new Point2D(x + i, y + j);
                        _tmp = MakeRegion(_tmp_cell.X, _tmp_cell.Y, width, height);

                        if (region.Contains(_tmp) && GetUniformState(_tmp_cell.X, _tmp_cell.Y, width, height) == state)
                        {
                            return _tmp;
                        }
                    }
                }
            }
            else
            {
                // Reverse mode works as in the other searches: outer rings first, and the start
                // block is never tested.
                for (int i = _maxLayer; i > 0; i--)
                {
                    for (int j = -i; j <= i; j++)
                    {
                        Point2D _tmp_cell = new Point2D(x + j, y - i);
                        GridRect _tmp = MakeRegion(_tmp_cell.X, _tmp_cell.Y, width, height);

                        if (region.Contains(_tmp) && GetUniformState(_tmp_cell.X, _tmp_cell.Y, width, height) == state)
                        {
                            return _tmp;
                        }
                        _tmp_cell = new Point2D(x + j, y + i);
                        _tmp = MakeRegion(_tmp_cell.X, _tmp_cell.Y, width, height);

                        if (region.Contains(_tmp) && GetUniformState(_tmp_cell.X, _tmp_cell.Y, width, height) == state)
                        {
                            return _tmp;
                        }
                    }
                    for (int j = -i + 1; j <= i; j++)
                    {
                        Point2D _tmp_cell = new Point2D(x - i, y + j);
                        GridRect _tmp = MakeRegion(_tmp_cell.X, _tmp_cell.Y, width, height);

                        if (region.Contains(_tmp) && GetUniformState(_tmp_cell.X, _tmp_cell.Y, width, height) == state)
                        {
                            return _tmp;
                        }
                        _tmp_cell = new Point2D(x + i, y + j);
                        _tmp = MakeRegion(_tmp_cell.X, _tmp_cell.Y, width, height);

                        if (region.Contains(_tmp) && GetUniformState(_tmp_cell.X, _tmp_cell.Y, width, height) == state)
                        {
                            return _tmp;
                        }
                    }
                }
            }
            // Reached when no ring within the range held a matching block inside the region.
            return null;
        }
    }
}
