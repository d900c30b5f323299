/*
 * Holds a cell's X and Y plus row, column, depth and group slots, with group starting at -1.
 */
namespace Rebellion
{
    public class GridPosition
    {
        public int X;
        public int Y;
        public int Row;
        public int Column;
        public int Depth;
        public int Group = -1;

        public GridPosition(int x, int y)
        {
            X = x;
            Y = y;
        }
    }
}
