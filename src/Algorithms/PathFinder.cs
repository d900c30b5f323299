using System;
using System.Collections.Generic;

namespace Algorithms
{
    /// <summary>
    /// A node of a found path. The path's nodes hold their cell as (GCost, HCost): column, row.
    /// </summary>
    public struct PathNodeData
    {
        public int GCost;
        public int HCost;

        public PathNodeData(int gCost, int hCost)
        {
            GCost = gCost;
            HCost = hCost;
        }
    }

    /// <summary>
    /// A* search over a grid of cell states indexed [x, y]. Only cells in state 1 (space) can be
    /// entered; the start cell always counts as free. A straight step costs 10 and a diagonal
    /// step 14, and a diagonal step needs both cells beside it free.
    /// </summary>
    public class PathFinder
    {
        public const byte SpaceState = 1;
        private const int StraightCost = 10;
        private const int DiagonalCost = 14;

        private byte[,] cells;
        private Point2D origin;

        private static readonly Point2D[] Straight = { new Point2D(1, 0), new Point2D(-1, 0), new Point2D(0, 1), new Point2D(0, -1) };
        private static readonly Point2D[] Diagonal = { new Point2D(1, 1), new Point2D(1, -1), new Point2D(-1, 1), new Point2D(-1, -1) };

        public void Setup(byte[,] grid, Point2D start)
        {
            cells = grid;
            origin = start;
        }

        private bool IsFree(int x, int y)
        {
            if (cells == null || x < 0 || y < 0 || x >= cells.GetLength(0) || y >= cells.GetLength(1))
            {
                return false;
            }
            return cells[x, y] == SpaceState || (x == origin.X && y == origin.Y);
        }

        private static int Heuristic(Point2D a, Point2D b)
        {
            int dx = Math.Abs(a.X - b.X);
            int dy = Math.Abs(a.Y - b.Y);
            return StraightCost * Math.Max(dx, dy) + (DiagonalCost - StraightCost) * Math.Min(dx, dy);
        }

        /// <summary>
        /// The cells from start to end, both included, or null when end cannot be reached.
        /// </summary>
        public PathNodeData[] FindPath(Point2D start, Point2D end, bool allowDiagonal)
        {
            if (!IsFree(start.X, start.Y) || !IsFree(end.X, end.Y))
            {
                return null;
            }
            var costs = new Dictionary<Point2D, int> { { start, 0 } };
            var parents = new Dictionary<Point2D, Point2D>();
            var closed = new HashSet<Point2D>();
            var open = new SortedSet<(int f, int h, int x, int y)> { (Heuristic(start, end), Heuristic(start, end), start.X, start.Y) };
            while (open.Count > 0)
            {
                var best = open.Min;
                open.Remove(best);
                var current = new Point2D(best.x, best.y);
                if (current == end)
                {
                    return BuildPath(parents, start, end);
                }
                if (!closed.Add(current))
                {
                    continue;
                }
                int currentCost = costs[current];
                for (int i = 0; i < (allowDiagonal ? 8 : 4); i++)
                {
                    var step = i < 4 ? Straight[i] : Diagonal[i - 4];
                    var next = new Point2D(current.X + step.X, current.Y + step.Y);
                    if (closed.Contains(next) || !IsFree(next.X, next.Y))
                    {
                        continue;
                    }
                    if (i >= 4 && (!IsFree(current.X + step.X, current.Y) || !IsFree(current.X, current.Y + step.Y)))
                    {
                        continue;
                    }
                    int cost = currentCost + (i < 4 ? StraightCost : DiagonalCost);
                    int known;
                    if (costs.TryGetValue(next, out known) && known <= cost)
                    {
                        continue;
                    }
                    costs[next] = cost;
                    parents[next] = current;
                    int h = Heuristic(next, end);
                    open.Add((cost + h, h, next.X, next.Y));
                }
            }
            return null;
        }

        public PathNodeData[] GetPath(Point2D start, Point2D end, bool allowDiagonal) => FindPath(start, end, allowDiagonal);

        private static PathNodeData[] BuildPath(Dictionary<Point2D, Point2D> parents, Point2D start, Point2D end)
        {
            var path = new List<PathNodeData>();
            var current = end;
            path.Add(new PathNodeData(current.X, current.Y));
            while (current != start)
            {
                current = parents[current];
                path.Add(new PathNodeData(current.X, current.Y));
            }
            path.Reverse();
            return path.ToArray();
        }
    }

    /// <summary>
    /// Makes and readies path finders.
    /// </summary>
    public static class PathFinder2
    {
        public static PathFinder Create() => new PathFinder();

        public static PathFinder NewAstar() => Create();

        /// <summary>Readies finder, made anew when null, for the grid and the start cell.</summary>
        public static void Setup(ref PathFinder finder, byte[,] cells, Point2D start)
        {
            if (finder == null)
            {
                finder = Create();
            }
            finder.Setup(cells, start);
        }

        public static void ResetAstar(ref PathFinder finder, byte[,] cells, Point2D start) => Setup(ref finder, cells, start);
    }
}
