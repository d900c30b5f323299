using Algorithms;
using System.Collections.Generic;
using UnityEngine;
namespace Utils
{
    /// <summary>
    /// A rectangle of cells. Start is the top-left cell and End the bottom-right, both inclusive,
    /// with X the column and Y the row. HorizontalRun counts cells gathered in the column right of
    /// End, VerticalRun those in the row below it. -1 closes that side for good.
    /// </summary>
    public class RunSegment
    {
        public Point2D Start;
        public Point2D End;


        public int HorizontalRun;
        public int VerticalRun;

        public RunSegment(Point2D vertexTopLeft, Point2D vertexBotRight)
        {
            Start = vertexTopLeft;
            End = vertexBotRight;

            VerticalRun = HorizontalRun = 0;
        }
    }
    public static class RegionSegmenter
        {
        /// <summary>
        /// This function takes a binary matrix and returns a list of rectangles which cover the true squares in the binary matrix
        /// 
        /// basically we go left to right , check if pos is true. if we found a true pos we make a rectangle and then we will of course try to fit the other squares in the same rectangle , if we can then extend and we will save the width and height of the rectangle in specific values ex: HorizontalRun+VerticalRun
        /// </summary>
        public static List<RunSegment> BuildRunSegments(int[,] grid)
        {
            List<RunSegment> segments = new List<RunSegment>();

            // Dimension 0 is rows (Y) and dimension 1 is columns (X).
            int rows = grid.GetUpperBound(0) + 1;
            int columns = grid.GetUpperBound(1) + 1;

            //add verticies and update the incremental
            for (int row = 0; row < rows; ++row)
            {
                for (int column = 0; column < columns; ++column)
                {
                    //if it's a square
                    if (grid[row, column] == 1)
                    {
                        // Only cells equal to 1 are covered. The first segment that accepts the
                        // cell takes it, and every later segment has its run closed at this cell.
                        bool isNew = true;
                        for (int i = 0; i < segments.Count; ++i)
                        {

                            RunSegment segment = segments[i];

                            if (isNew)
                            {
                                if (TryExtend(segment, column, row))
                                    isNew = false;
                            }
                            else
                            {
                                RunSegment closedRun = CloseRun(segment, column, row);
                                if (closedRun != null)
                                    segments.Add(closedRun);
                            }
                        }//for

                        // A cell that no segment could take starts a 1x1 segment.
                        if (isNew)
                        {
                            Point2D cell = new Point2D(column, row);
                            RunSegment newSegment = new RunSegment(cell, cell);
                            segments.Add(newSegment);
                        }
                    }
                    else
                    {
                        // An empty cell ends the first pending run that reaches it. That run
                        // becomes its own segment and the search stops.
                        RunSegment closedRun = null;
                        for (int i = 0; i < segments.Count; ++i)
                        {
                            RunSegment segment = segments[i];


                            //cutting from right so if there is a another square to the left it will not be contained by any min rectangels
                            closedRun = CloseRun(segment, column, row);
                            if (closedRun != null)
                            {
                                segments.Add(closedRun);
                                break;
                            }
                        }
                    }


                }
            }

            return segments;
        }


        private static bool TryExtend(RunSegment segment, int x, int y)
        {
            bool extended = false;

            // Growing right is tried before growing down. When the counter reaches the segment
            // height, the whole column is taken, End.X moves by one and the counter restarts.
            // Example: a segment over rows 2 to 4 needs three cells in column End.X + 1.
            if (segment.HorizontalRun != -1 && x == (segment.End.X + 1) && y >= segment.Start.Y && y <= segment.End.Y)
            {
                if ((++segment.HorizontalRun) == ((segment.End.Y - segment.Start.Y) + 1))
                {
                    segment.End.X++;
                    segment.HorizontalRun = 0;
                }

                extended = true;
            }
            else if (segment.VerticalRun != -1 && x >= segment.Start.X && x <= segment.End.X && y == (segment.End.Y + 1))
            {
                if ((++segment.VerticalRun) == ((segment.End.X - segment.Start.X) + 1))
                {
                    segment.End.Y++;
                    segment.VerticalRun = 0;
                }

                extended = true;
            }

            return extended;
        }

        //closes the pending run of a segment and returns it as a new segment
        private static RunSegment CloseRun(RunSegment segment, int x, int y)
        {
            RunSegment closedRun;

            //think of it as a envelope the diagonal of envelope is the rect      poses after rect is the x+1 and ypos fits into the rect                                                                   yPos after rect                              rect corner x and y are ok
            if (segment.VerticalRun != -1 && x >= segment.Start.X && x <= segment.End.X && y == (segment.End.Y + 1))
            {
                if (segment.VerticalRun > 0)
                {
                    Point2D runStart = new Point2D(segment.Start.X, segment.End.Y + 1);
                    Point2D runEnd = new Point2D(runStart.X + segment.VerticalRun - 1, runStart.Y);

                    closedRun = new RunSegment(runStart, runEnd);
                    closedRun.HorizontalRun = -1;
                }
                else
                {
                    closedRun = null;
                }

                segment.VerticalRun = -1;
            }
            else if (segment.HorizontalRun != -1 && x == (segment.End.X + 1) && y >= segment.Start.Y && y <= segment.End.Y)
            {
                // Same for the column to the right: the run becomes a one-column segment from
                // Start.Y that may not grow down.
                if (segment.HorizontalRun > 0)
                {
                    Point2D runStart = new Point2D(segment.End.X + 1, segment.Start.Y);
                    Point2D runEnd = new Point2D(runStart.X, segment.Start.Y + segment.HorizontalRun - 1);

                    closedRun = new RunSegment(runStart, runEnd);
                    closedRun.VerticalRun = -1;
                }
                else
                {
                    closedRun = null;
                }

                segment.HorizontalRun = -1;
            }
            else
            {
                closedRun = null;
            }

            return closedRun;
        }


        /// <summary>
        /// Joins two segments that share a whole edge, in either order, taking Start from the
        /// earlier one and End from the later. Segments that touch only partly, or not at all, give
        /// null.
        /// </summary>
        private static RunSegment UnionSegments(RunSegment first, RunSegment second)
        {
            RunSegment union;
            if (first.End.X + 1 == second.Start.X && first.Start.Y == second.Start.Y
                && first.End.Y == second.End.Y)
            {
                union = new RunSegment(first.Start, second.End);

                union.HorizontalRun = second.HorizontalRun;
                union.VerticalRun = first.VerticalRun + second.VerticalRun;
            }
            else if (first.End.Y + 1 == second.Start.Y && first.Start.X == second.Start.X
                && first.End.X == second.End.X)
            {
                union = new RunSegment(first.Start, second.End);

                union.HorizontalRun = first.HorizontalRun + second.HorizontalRun;
                union.VerticalRun = second.VerticalRun;
            }
            else if (second.End.X + 1 == first.Start.X && first.Start.Y == second.Start.Y
                && first.End.Y == second.End.Y)
            {
                union = new RunSegment(second.Start, first.End);

                union.HorizontalRun = first.HorizontalRun;
                union.VerticalRun = first.VerticalRun + second.VerticalRun;
            }
            else if (second.End.Y + 1 == first.Start.Y && first.Start.X == second.Start.X
                 && first.End.X == second.End.X)
            {
                union = new RunSegment(second.Start, first.End);

                union.HorizontalRun = first.HorizontalRun + second.HorizontalRun;
                union.VerticalRun = first.VerticalRun;
            }

            else union = null;
            return union;
        }
    }


  
}
