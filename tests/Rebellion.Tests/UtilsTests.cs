/*
 * Unit tests for shared helpers: object and list pools that reset and hand back released items, a
 * grid path finder run on small byte grids built by Grid, fixed-point arithmetic on values exact
 * in binary, and ValueReader parsing of KeyValue children. The pool tests rely on the pools being
 * static, so what one call releases a later call gets back.
 */
using Algorithms;
using Rebellion.Abilities;
using Rebellion.Battle;
using Utils;
using Xunit;

namespace Rebellion.Tests
{
    public class UtilsTests
    {
        /// <summary>
        /// Reset clears Held, so the test can see that returning an item to the pool reset it.
        /// </summary>
        private sealed class PooledItem : IPoolable
        {
            public object Held = "x";
            public void Reset() => Held = null;
        }

        [Fact]
        public void PoolsResetAndReuseWhatIsReleased()
        {
            // Return calls Reset on the item, and the next Get hands back that same instance
            // rather than a new one.
            var item = ObjectPool<PooledItem>.Rent();
            ObjectPool<PooledItem>.Return(item);
            Assert.Null(item.Held);
            Assert.Same(item, ObjectPool<PooledItem>.Get());

            // ListPool works the same way: Set empties the list and the next Get returns it.
            var list = ListPool<string>.Get();
            list.Add("a");
            ListPool<string>.Set(list);
            Assert.Empty(list);
            Assert.Same(list, ListPool<string>.Get());
        }

        /// <summary>
        /// Builds a grid indexed [x, y], its width taken from the first row and its height from the
        /// row count. For example, Grid("...", "##.", "...") has cells[0,1] = 0 and cells[2,1] = 1.
        /// </summary>
        private static byte[,] Grid(params string[] rows)
        {
            // rows[y][x]: '.' is space (1), '#' is fill (0).
            var cells = new byte[rows[0].Length, rows.Length];
            for (int y = 0; y < rows.Length; y++)
                for (int x = 0; x < rows[y].Length; x++)
                    cells[x, y] = (byte)(rows[y][x] == '.' ? 1 : 0);
            return cells;
        }

        [Fact]
        public void PathFinderGoesAroundWallsAndReportsCellsAsGCostHCost()
        {
            // The wall leaves only the right column open in the middle row, so the path runs
            // (0,0), (1,0), (2,0), (2,1), (2,2), (1,2), (0,2): 7 entries counting both ends.
            var cells = Grid("...",
                             "##.",
                             "...");
            PathFinder finder = null;
            // finder starts null and is used after the call, so Setup fills it through the ref.
            PathFinder2.Setup(ref finder, cells, new Point2D(0, 0));
            var path = finder.FindPath(new Point2D(0, 0), new Point2D(0, 2), false);
            Assert.Equal(7, path.Length);
            Assert.Equal(new PathNodeData(0, 0), path[0]);
            Assert.Equal(new PathNodeData(2, 1), path[3]);
            Assert.Equal(new PathNodeData(0, 2), path[6]);
            // A diagonal step may not cut the wall's corner, so diagonals do not shorten this one.
            Assert.Equal(7, finder.FindPath(new Point2D(0, 0), new Point2D(0, 2), true).Length);
            // On an open 3 by 3 grid the diagonal path is (0,0), (1,1), (2,2), 3 entries, while
            // four straight moves give 5.
            var open = Grid("...", "...", "...");
            PathFinder2.Setup(ref finder, open, new Point2D(0, 0));
            Assert.Equal(3, finder.FindPath(new Point2D(0, 0), new Point2D(2, 2), true).Length);
            Assert.Equal(5, finder.FindPath(new Point2D(0, 0), new Point2D(2, 2), false).Length);
        }

        [Fact]
        public void PathFinderReturnsNullForABlockedOrWalledOffEnd()
        {
            // Column x = 1 is wall in both rows, so (2,1) cannot be reached from (0,0) and (1,0)
            // is itself a wall cell. Both searches return null.
            var cells = Grid(".#.",
                             ".#.");
            var finder = PathFinder2.NewAstar();
            PathFinder2.ResetAstar(ref finder, cells, new Point2D(0, 0));
            Assert.Null(finder.GetPath(new Point2D(0, 0), new Point2D(2, 1), true));
            Assert.Null(finder.FindPath(new Point2D(0, 0), new Point2D(1, 0), true));
        }

        [Fact]
        public void FixedArithmeticIsExactOnBinaryFractions()
        {
            // 2.5, 1.25 and 0.5 are binary fractions, so the product, quotient and difference
            // compare exactly. The square root of a negative number gives Fixed.Zero.
            var a = Fixed.Create(2.5f);
            Assert.Equal(Fixed.Create(5), Fixed.Product(a, 2));
            Assert.Equal(Fixed.FromNumber(1.25), Fixed.Quotient(a, 2));
            Assert.Equal(Fixed.FromNumber(0.5), Fixed.Difference(a, Fixed.FromInteger(2)));
            Assert.Equal(Fixed.Create(3), Fixed.Sqrt(Fixed.Create(9)));
            Assert.True(Fixed.GreaterThan(a, 2) && Fixed.NotGreater(a, a) && !Fixed.IsLess(a, 2));
            Assert.Equal(Fixed.Zero, Fixed.Sqrt(Fixed.Create(-4)));
        }

        [Fact]
        public void ValueReaderLeavesTheFieldWhenTheKeyIsMissingOrBad()
        {
            var data = new KVLib.KeyValue("Ability");
            var duration = new KVLib.KeyValue("Duration");
            duration.Set("1.5");
            var count = new KVLib.KeyValue("Count");
            count.Set("many");
            data.AddChild(duration);
            data.AddChild(count);
            float d = 0f;
            int c = 3;
            // ReadFloat parses "1.5" and returns true. ReadInt on "many" and TryGetInt on a
            // missing key both return false and leave c at 3.
            Assert.True(ValueReader.ReadFloat(data["Duration"], ref d));
            Assert.Equal(1.5f, d);
            Assert.False(ValueReader.ReadInt(data["Count"], ref c));
            Assert.False(ValueReader.TryGetInt(data["Missing"], ref c));
            Assert.Equal(3, c);
        }
    }
}
