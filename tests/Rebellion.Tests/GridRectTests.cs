using Xunit;

namespace Rebellion.Tests
{
    /// <summary>
    /// Cell rects of the map grid: bounds are inclusive, and rooms overlap only when they share
    /// cells on both axes.
    /// </summary>
    public class GridRectTests
    {
        [Fact]
        public void CellRectsAreInclusiveAndOverlapOnlyWhenSharingCells()
        {
            var room = new GridRect(0, 3, 0, 3);
            Assert.Equal(4, room.Width);
            Assert.True(room.Contains(3, 3));
            Assert.False(room.Contains(4, 0));
            Assert.True(room.Contains(new GridRect(1, 3, 0, 2)));
            Assert.False(room.Contains(new GridRect(1, 4, 0, 2)));

            Assert.True(room.Overlaps(new GridRect(2, 5, 0, 3)));
            Assert.False(room.Overlaps(new GridRect(4, 7, 0, 3)));
            Assert.False(room.Overlaps(new GridRect(2, 5, 4, 7)));
        }
    }
}
