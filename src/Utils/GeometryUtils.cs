using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Utils
{
    public static class GeometryUtils
    {

        /// <summary>
        /// Degrees are converted to radians first, so 90 gives (0, 1) within float rounding.
        /// </summary>
        public static Vector2 DegreeToVector2(float degrees) => RadianToVector2(degrees * Mathf.Deg2Rad);

        /// <summary>
        /// used for rotating the character will find cos sin for angle given in radians
        /// </summary>
        //https://www.reddit.com/r/Unity3D/comments/coar0w/2d_character_rotation_with_mouse/
        public static Vector2 RadianToVector2(float radians) => new Vector2(Mathf.Cos(radians), Mathf.Sin(radians));

        /// <summary>
        /// returns a rotation around the 3 principal axes in degrees
        /// x = atan2(vz / vy)
        /// y = atan2(vz / vx)
        /// z = atan2(vy / vx)
        /// https://stackoverflow.com/questions/3526289/how-to-get-direction-roll-pitch-and-yaw-from-acceleration
        /// </summary>

        public static Vector3 VectorAnglesDegrees(Vector3 vector)
        {
            // Each component is the angle of the vector projected onto one plane, from -180 to
            // 180. A zero vector gives 0 for all three because Atan2(0, 0) is 0.
            float x = Mathf.Atan2(vector.z, vector.y) * Mathf.Rad2Deg;
            float y = Mathf.Atan2(vector.z, vector.x) * Mathf.Rad2Deg;
            float z = Mathf.Atan2(vector.y, vector.x) * Mathf.Rad2Deg;

            return new Vector3(x, y, z);
        }

        /// <summary>
        /// same as the last but in radians
        /// </summary>

        public static Vector3 VectorAnglesRadians(Vector3 vector)
        {
            float x = Mathf.Atan2(vector.z, vector.y);
            float y = Mathf.Atan2(vector.z, vector.x);
            float z = Mathf.Atan2(vector.y, vector.x);

            return new Vector3(x, y, z);
        }

        //crop the middle of a array
        //https://stackoverflow.com/questions/10871654/how-to-split-crop-a-2d-array-into-an-array-of-smaller-arrays
        /// <summary>
        /// Cuts a smaller 2d matrix from a bigger one (smaller one is the middle)
        /// </summary>
        /// <param name="source">the one that will be cut</param>
        /// <param name="firstRow"></param>
        /// <param name="firstColumn">where the cut starts</param>
        /// <param name="endRow"></param>
        /// <param name="endColumn">where the cut ends</param>
        /// <param name="result">the smaller 2d array</param>
        public static void CopyByteRows(byte[,] source, int firstRow, int firstColumn, int endRow, int endColumn, ref byte[,] result)
        {
            // Both end indices are inclusive, hence the +1. Example: firstColumn 2 and endColumn 5
            // copy 4 bytes per row. result needs at least endRow - firstRow + 1 rows and rowLength
            // columns.
            int rowEnd = endRow + 1;                                        // +if these were not +ed then when u create the by[][] the dimensions are 1 less then what they actually are
            int sourceColumns = source.GetUpperBound(1) + 1;
            int resultColumns = result.GetUpperBound(1) + 1;
            int rowLength = endColumn + 1 - firstColumn;

            // Buffer.BlockCopy offsets count bytes over the row-major layout, and for byte
            // elements that equals the flat index. Example: row 3 of a 10-column source with
            // firstColumn 2 starts at byte 32. Each row lands at column 0 of its result row.
            for (int row = firstRow; row < rowEnd; row++)
            {
                //copies all the elements that need to be taken
                Buffer.BlockCopy(source, (row * sourceColumns) + firstColumn, result, ((row - firstRow) * resultColumns), rowLength);
            }
        }

        #region minMax
        public static void MinMax(float a, float b, out float min, out float max)
        {
            if (a < b)
            {
                min = a;
                max = b;
            }
            else
            {
                min = b;
                max = a;
            }
        }

        //for more  numbers

        /// <summary>
        /// find minim and maxim  of many given float values
        /// </summary>
        /// <param name="min">minim value</param>
        /// <param name="max">maxim value</param>
        /// <param name="nums">the values to be inspectd</param>
        public static void MinMax(out float min, out float max, params float[] nums)
        {
            // Starting from the extremes lets the first value replace both. With no values, min
            // stays float.MaxValue and max stays float.MinValue, so min > max. NaN entries are
            // skipped because every comparison with NaN is false.
            min = float.MaxValue;
            max = float.MinValue;

            for (int i = 0; i < nums.Length; i++)
            {
                float value = nums[i];

                if (value < min)
                {
                    min = value;
                }

                if (value > max)
                {
                    max = value;
                }
            }
        }
        #endregion

        #region elips
        /// <summary>
        /// generates a list of points on a circle, spreading them alternately to both sides of the direction
        /// </summary>
        /// <param name="center">the center position of the circle</param>
        /// <param name="direction">the direction of the first point</param>
        /// <param name="radius">the radius of the circle</param>
        /// <param name="numPoints">the number of points that will be generated on the circle</param>
        /// <param name="points">this is were the points generated will be saved</param>
        /// <param name="angleBetween">the angle between points in degrees (if by default negative then the angle between will be determined by dividing the full circle to numPoints)</param>
        public static void SpreadPointsOnCircle(Vector2 center, Vector2 direction, float radius, int numPoints, List<Vector2> points, float angleBetween = -1f)
        {
            // A negative angleBetween spreads numPoints evenly over the full circle and is already
            // in radians; a given value is in degrees and is converted.
            points.Clear();                    //make sure the list to fill is clean
                                                 //converting the specified angle between to rad
            if (angleBetween < 0) angleBetween = (2f) * Mathf.PI / numPoints;
            else angleBetween = Mathf.Deg2Rad * angleBetween;

            float startAngle = Mathf.Atan2(direction.y, direction.x);          //initial angle andd this is the angle used to start the search
            int pointIndex = 0;            //index of the poligon
            int stepIndex = 0;            //index of the theta (for searching)            
            // Points come out in the order direction, +1 step, -1 step, +2 steps, -2 steps and so
            // on. Step 0 adds a single point because +0 and -0 coincide. Example: numPoints 4 with
            // default spacing gives 0, +90, -90 and +180 degrees from direction.
            while (pointIndex < numPoints)                  //see if all vertices were found
            {
                float angle = startAngle + stepIndex * angleBetween;


                Vector2 point = new Vector2(center.x + (radius * Mathf.Cos(angle)), center.y + (radius * Mathf.Sin(angle)));
                points.Add(point);
                pointIndex++;

                // Stopping after the + side keeps the count exact. With even counts and default
                // spacing, the last + point at 180 degrees would otherwise get a coinciding
                // mirror.
                if (pointIndex >= numPoints) break;          //this is required because if the poligon ended use the next two lines of code
                                             //it is required because if we dont make this additional check we will have verticies that repeat themselves
                if (stepIndex > 0)
                {
                    angle = startAngle - stepIndex * angleBetween;
                    point = new Vector2(center.x + (radius * Mathf.Cos(angle)), center.y + (radius * Mathf.Sin(angle)));
                    points.Add(point);
                    pointIndex++;
                }
                stepIndex++;
            }
        }

        /// <summary>
        /// generic method for getting the signed angle between two vectors
        /// </summary>
        public static float SignedAngleBetween(Vector2 vectFrom, Vector2 vectTo)
        {
            // The Vector2 values become Vector3 with z = 0, so the cross product lies on z: +1 for
            // counterclockwise, -1 for clockwise. Parallel or zero vectors give a zero cross
            // product, which normalizes to zero, so the result is 0 even for opposite directions.
            return Vector2.Angle(vectFrom, vectTo) * Vector3.Cross(vectFrom, vectTo).normalized.z;
        }

        /// <summary>
        /// returns the direction of a vector rotated by the given angle in degrees (normalized)
        /// </summary>
        /// <param name="vector"></param>
        /// <param name="adittionalAngle"></param>
        public static Vector2 RotateVector2(Vector2 vector, float adittionalAngle)
        {
            // Only the direction of vector is used, so the result has unit length whatever the
            // input magnitude. A zero vector counts as angle 0, which gives the direction of
            // adittionalAngle alone.
            float angle = (Mathf.Atan2(vector.y, vector.x) * Mathf.Rad2Deg + adittionalAngle) * Mathf.Deg2Rad;

            return new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
        }
        #endregion


        #region BoundsLineAndViewPort
        /// <summary>
        /// Given 2 bounds get a new bound encapsulating both.    
        /// </summary>
        /// <param name="boundsA"></param>
        /// <param name="boundsB"></param>
        public static Bounds UnionBounds(Bounds boundsA, Bounds boundsB)
        {
            // Bounds stores center and size, so the union is rebuilt per axis from the smaller min
            // and the larger max, including z.
            float minX = Mathf.Min(boundsA.min.x, boundsB.min.x);
            float minY = Mathf.Min(boundsA.min.y, boundsB.min.y);
            float minZ = Mathf.Min(boundsA.min.z, boundsB.min.z);

            float maxX = Mathf.Max(boundsA.max.x, boundsB.max.x);
            float maxY = Mathf.Max(boundsA.max.y, boundsB.max.y);
            float maxZ = Mathf.Max(boundsA.max.z, boundsB.max.z);

            Vector3 center = new Vector3((minX + maxX) / 2.0f, (minY + maxY) / 2.0f, (minZ + maxZ) / 2.0f);
            Vector3 size = new Vector3(maxX - minX, maxY - minY, maxZ - minZ);
            Bounds union = new Bounds(center, size);

            return union;
        }

        public static Rect UnionRect(Rect rectA, Rect rectB)
        {
            float minX = Mathf.Min(rectA.min.x, rectB.min.x);
            float minY = Mathf.Min(rectA.min.y, rectB.min.y);
            float maxX = Mathf.Max(rectA.max.x, rectB.max.x);
            float maxY = Mathf.Max(rectA.max.y, rectB.max.y);

            Vector2 position = new Vector2(minX, minY);
            Vector2 size = new Vector2(maxX - minX, maxY - minY);
            Rect union = new Rect(position, size);

            return union;
        }
        /// <summary>
        /// Given 2 bounds find there intercetion
        /// </summary>
        /// <param name="boundsA"></param>
        /// <param name="boundsB"></param>
        /// <param name="interBounds">the overlap; the method returns false if there is no intercetion</param>        
        public static bool IntersectBounds(Bounds boundsA, Bounds boundsB, out Bounds interBounds)
        {
            // The box is built even when nothing overlaps; it then has a negative size on a
            // separating axis. interBounds is meaningful only when true is returned. Faces that
            // only touch (min == max) count as an intersection of zero thickness.
            float minX = Mathf.Max(boundsA.min.x, boundsB.min.x);
            float maxX = Mathf.Min(boundsA.max.x, boundsB.max.x);

            float minY = Mathf.Max(boundsA.min.y, boundsB.min.y);
            float maxY = Mathf.Min(boundsA.max.y, boundsB.max.y);

            float minZ = Mathf.Max(boundsA.min.z, boundsB.min.z);
            float maxZ = Mathf.Min(boundsA.max.z, boundsB.max.z);

            interBounds = new Bounds(new Vector3((minX + maxX) / 2.0f, (minY + maxY) / 2.0f, (minZ + maxZ) / 2.0f), new Vector3(maxX - minX, maxY - minY, maxZ - minZ));

            if (minX > maxX || minY > maxY || minZ > maxZ)
            {
                return false;
            }

            return true;
        }
        public static bool IntersectRect(Rect rectA, Rect rectB, out Rect interRect)
        {
            float minX = Mathf.Max(rectA.xMin, rectB.xMin);
            float maxX = Mathf.Min(rectA.xMax, rectB.xMax);

            float minY = Mathf.Max(rectA.yMin, rectB.yMin);
            float maxY = Mathf.Min(rectA.yMax, rectB.yMax);

            // Same rule as IntersectBounds: a false result leaves a negative width or height, and
            // edges that only touch return true with zero size.
            interRect = new Rect(minX, minY, maxX - minX, maxY - minY);

            if (minX > maxX || minY > maxY)
            {
                return false;
            }
            return true;
        }


        //function to find projection of point c onto line ab     
        public static Vector2 ProjectPointOntoLine(Vector2 a, Vector2 b, Vector2 c)
        {
            Vector2 AB = b - a;
            Vector2 AC = c - a;
            float dot = (AB.x * AC.x + AB.y * AC.y);
            // Projects onto the infinite line through a and b, without clamping to the segment. a
            // and b must differ, since equal points divide 0 by 0 and give NaN.
            return a + dot * AB / AB.sqrMagnitude;
        }

        /// <summary>
        /// Converts a World Position to Canvas Position
        ///can be useful for fitting things onto image targets
        /// </summary>
        /// <param name="canvas"></param>
        /// <param name="cameraToUse"></param>
        /// <param name="worldPosition"></param>
        /// <param name="canvasPosition"></param>
        public static bool WorldToCanvasPosition(Canvas canvas, Camera cameraToUse, Vector3 worldPosition, out Vector3 canvasPosition)
        {
            // Viewport z is the distance in front of the camera. A negative value means the point
            // is behind it, which returns false with a zero position.
            Vector3 viewportPoint = cameraToUse.WorldToViewportPoint(worldPosition);
            //WorldToViewportPoint() computes and returns the normalized viewport coordinates of the point position using this Camera.
            if (viewportPoint.z < 0)
            {
                canvasPosition = Vector3.zero;
                return false;
            }
            // Viewport (0, 0) is the bottom-left corner, while the result is measured from the
            // canvas center, so the origin moves to the middle. Example: viewport x 0.75 on a
            // 1920-pixel-wide pixelRect gives 480 pixels.
            viewportPoint.x -= 0.5f;
            viewportPoint.y -= 0.5f;

            Rect rect = canvas.pixelRect;
            Vector3 canvasPoint = new Vector3(rect.width * viewportPoint.x, rect.height * viewportPoint.y);

            canvasPosition = canvasPoint;
            RectTransform canvasRect = (RectTransform)canvas.transform;

            // Pixels become canvas units through the screen-to-canvas size ratio. Example:
            // Screen.width 1920 and a 960-wide canvas rect divide 480 by 2, giving 240. The
            // returned z is 0.
            canvasPosition.x /= Screen.width / canvasRect.rect.size.x;
            canvasPosition.y /= Screen.height / canvasRect.rect.size.y;

            return true;
        }

        /// <summary>
        /// converts a canvas position to world
        /// </summary>
        /// <param name="canvas"></param>
        /// <param name="cameraToUse"></param>
        /// <param name="canvasPosition"></param>
        /// <param name="worldPosition"></param>
        public static bool CanvasToWorldPosition(Canvas canvas, Camera cameraToUse, Vector3 canvasPosition, out Vector3 worldPosition)
        {
            RectTransform canvasRect = (RectTransform)canvas.transform;
            // Undoes WorldToCanvasPosition in reverse order: canvas units to pixels, then to a
            // center-based viewport fraction, then back to the bottom-left origin.
            canvasPosition.x *= Screen.width / canvasRect.rect.size.x;
            canvasPosition.y *= Screen.height / canvasRect.rect.size.y;

            //https://answers.unity.com/questions/799616/unity-46-beta-19-how-to-convert-from-world-space-t.html
            Vector3 canvasPoint = canvasPosition;

            Rect rect = canvas.pixelRect;

            // canvasPosition.z passes through as viewport z, which ViewportToWorldPoint treats as
            // the distance in front of the camera.
            Vector3 viewportPoint = new Vector3(canvasPoint.x / rect.width, canvasPoint.y / rect.height, canvasPoint.z);
            viewportPoint.x += 0.5f;
            viewportPoint.y += 0.5f;


            worldPosition = cameraToUse.ViewportToWorldPoint(viewportPoint);
            // z is then replaced by the camera's own z, so only x and y carry the result. This
            // method always returns true.
            worldPosition.z = cameraToUse.transform.position.z;

            return true;
        }
        #endregion


        #region centeringSprites
        public static void AlignByPivot(SpriteRenderer spriteRenderer)
        {
            var sprite = spriteRenderer.sprite;

            // sprite.pivot is in pixels from the bottom-left, and dividing by pixelsPerUnit gives
            // units. Subtracting half the size gives the pivot's offset from the center. Used as
            // localPosition, it puts the sprite's center on the parent origin. Example: a 100x100
            // pixel sprite at 100 pixels per unit with a bottom-left pivot gives (-0.5, -0.5).
            // Local z becomes 0.
            var sizeFromCenter = sprite.bounds.size;
            //fromcenter
            var offset = (sprite.pivot / sprite.pixelsPerUnit) - new Vector2(0.5f * sizeFromCenter.x, 0.5f * sizeFromCenter.y);

            spriteRenderer.transform.localPosition = offset;
        }

        public static void AlignByPivot(Image image)
        {
            RectTransform imageRectTransform = image.rectTransform;
            Vector2 rectSizeDelta = imageRectTransform.sizeDelta;

            // Same centering for UI: (pivot - 0.5) * size, so pivot (1, 1) on 200x100 gives (100,
            // 50). sizeDelta equals the rect size only when the anchors coincide. Local z becomes
            // 0.
            Vector2 offset = new Vector2((imageRectTransform.pivot.x - 0.5f) * rectSizeDelta.x, (imageRectTransform.pivot.y - 0.5f) * rectSizeDelta.y);


            image.transform.localPosition = offset;

        }
        #endregion



        #region attachToPoint
        public static void ArrangeBehavioursInRow<T>(Vector2 anchorPosition, Vector2 itemSize, float spacing, Vector2 rowPivot, Vector2 itemPivot, params T[] items) where T : MonoBehaviour
        {
            // n items leave n - 1 gaps. Example: 3 items 2 wide with spacing 0.5 make a row 7
            // wide. With no items nothing moves.
            Vector2 rowSize = new Vector2((itemSize.x + spacing) * items.Length - spacing, itemSize.y);
            Vector2 start = anchorPosition - new Vector2(rowSize.x * rowPivot.x, rowSize.y * rowPivot.y);

            Vector2 pivotDelta = itemPivot;
            Vector2 pivotOffset = new Vector2(itemSize.x * pivotDelta.x, itemSize.y * pivotDelta.y);

            start += pivotOffset;

            for (int i = 0; i < items.Length; i++)
            {
                // Items are placed itemSize.x + spacing apart on x and share one y. World
                // positions are set, so z becomes 0. Example: with both pivots (0, 0), the items
                // above sit at anchor, anchor + (2.5, 0) and anchor + (5, 0).
                items[i].transform.position = start + new Vector2(i * (spacing + itemSize.x), 0);
            }
        }


        #endregion


        #region time
        // Converts the given time to seconds
        // 0 is equal to 1 January 1970, 00:00:00                     
        public static ulong UnixTimeFromParts(int year, int month, int day, int hour, int minute, int second)
        {
            ulong result = 0;

            // Out-of-range parts such as month 13 make the DateTime constructor throw, which is
            // caught, and 0 is returned. Parts are used as given, with no time zone conversion.
            // Example: one day and one hour after the epoch gives 90000.
            try
            {
                DateTime date = new DateTime(year, month, day, hour, minute, second);
                DateTime epoch = new DateTime(1970, 01, 01);

                TimeSpan span = new TimeSpan((date.Ticks - epoch.Ticks));

                // The cast drops fractional seconds.
                result = (ulong)span.TotalSeconds;
            }
            catch (Exception)
            {
            }

            return result;
        }
        public static ulong UnixTimeNow()
        {
            // Ticks ignore DateTimeKind, so the UTC clock value is compared directly with the
            // unspecified-kind epoch.
            DateTime date = DateTime.UtcNow;
            DateTime epoch = new DateTime(1970, 01, 01);
            TimeSpan span = new TimeSpan((date.Ticks - epoch.Ticks));

            ulong result = (ulong)span.TotalSeconds;

            return result;
        }
        public static ulong UnixTimeFromDateTime(DateTime date)
        {
            ulong result = 0;

            try
            {
                DateTime epoch = new DateTime(1970, 01, 01);
                // The ticks of date are read as they are, so a local-time value is not converted
                // to UTC first.
                TimeSpan span = new TimeSpan((date.Ticks - epoch.Ticks));

                result = (ulong)span.TotalSeconds;
            }
            catch (Exception)
            {
            }

            // A result of 0, including a date exactly at the epoch, is replaced by the current
            // time.
            return result == 0 ? UnixTimeNow() : result;
        }


        public static DateTime DateTimeFromUnix(ulong seconds)
        {
            // The result has DateTimeKind.Unspecified. AddSeconds throws
            // ArgumentOutOfRangeException when the sum passes DateTime.MaxValue.
            DateTime date = new DateTime(1970, 01, 01);
            date = date.AddSeconds(seconds);

            return date;
        }

        public static DateTime AddOneDayDateOnly(DateTime date)
        {
            // Adds a full day, then drops the time of day, so 23:30 gives midnight at the start of
            // the following day. The result has DateTimeKind.Unspecified.
            TimeSpan oneDay = new TimeSpan(1, 0, 0, 0);
            DateTime nextDay = date.Add(oneDay);

            return new DateTime(nextDay.Year, nextDay.Month, nextDay.Day);
        }
        #endregion



        //https://stackoverflow.com/questions/11454004/calculate-a-md5-hash-from-a-string
        public static string Md5Hex(string input)
        {
            // Hashes the UTF-8 bytes of input, and a null input makes GetBytes throw. MD5 yields
            // 16 bytes, so the string is 32 lowercase hex characters.
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] inputBytes = Encoding.UTF8.GetBytes(input);
            byte[] hashBytes = md5.ComputeHash(inputBytes, 0, inputBytes.Length);

            md5.Clear();

            string hex = "";

            for (int i = 0; i < hashBytes.Length; i++)
            {
                // Convert.ToString(b, 16) drops leading zeros (10 gives "a"), so each byte is
                // padded to two characters.
                hex += Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');//2 chars for each byte
            }

            hex = hex.PadLeft(32, '0');

            return hex;
        }

        /// <summary>
        /// Random.Range with int arguments excludes the upper bound, so results run from -1000 to
        /// 999.
        /// </summary>
        public static int RandomOffset() => UnityEngine.Random.Range(-1000, 1000);

    }
}
