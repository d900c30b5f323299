/*
 * Fixed-point geometry helpers for overlap tests between circles and rectangles, using squared
 * distances so no square root is needed. A circle–rectangle test first rejects by a cheap distance
 * bound. For a rotated rectangle it then rotates the circle's center about the rectangle's center
 * by the opposite angle, so the test becomes axis-aligned. Finally it clamps the center onto the
 * rectangle and checks whether that point lies in the circle.
 */
using System;

namespace Rebellion.Battle
{
	//유클리드 기하학 사용
	public class FixedMath
	{
		public static Fixed Clamp(Fixed value, Fixed min, Fixed max)
		{
			if (Fixed.IsLess(value, min))
			{
				value = min;
			}

			if (Fixed.GreaterThan(value, max))
			{
				value = max;
			}

			return value;
		}

		public static bool IsWithinDistance(Vector22 first, Vector22 second, Fixed distance)
		{
			Fixed sqrDistance = Vector22.LengthSquared(Vector22.Subtract(first, second));
			Fixed sqrLimit = Fixed.Product(distance, distance);
			// Comparing squares keeps the math in fixed point: centers 3 and 4 apart are 5 away,
			// and 25 ≤ 25 for a limit of 5, so touching counts as within.
			return Fixed.NotGreater(sqrDistance, sqrLimit);
		}

		public static bool Collides(CircleRange first, CircleRange second)
		{
			return IsWithinDistance(first.Center, second.Center, Fixed.Sum(first.Radius, second.Radius));
		}

		public static bool Collides(AreaBounds area, CircleRange circle)
		{
			return Collides(circle, area);
		}

		public static bool Collides(CircleRange circle, AreaBounds area)
		{
			// HalfWidth plus HalfHeight is at least the half-diagonal, so a circle that fails this
			// bound cannot touch the rectangle at any rotation.
			if (!IsWithinDistance(circle.Center, area.Center, Fixed.Sum(circle.Radius, Fixed.Sum(area.HalfWidth, area.HalfHeight))))
			{
				return false;
			}

			if (!area.IsRotated())
			{
				return CollidesAxisAligned((circle), area);
			}

			Fixed rotation = area.Angle;
			rotation = Fixed.Opposite(rotation);
			var obAABB = circle;
			var plrOBB = area;
			obAABB.Center = Interpolate(circle.Center, area.Center, rotation);
			plrOBB.Angle = Fixed.ZeroValue;
			return CollidesAxisAligned(obAABB, plrOBB);
		}

		private static bool CollidesAxisAligned(CircleRange circle, AreaBounds area)
		{
			if (area.Contains(circle.Center))
			{
				return true;
			}

			Vector22 center = circle.Center;
			// Clamping gives the rectangle point nearest the circle center; e.g. center (5,1)
			// against X 0..2 and Y 0..2 clamps to (2,1), which is 3 away.
			center.X = Clamp(center.X, area.MinX, area.MaxX);
			center.Y = Clamp(center.Y, area.MinY, area.MaxY);
			return circle.Contains(center);
		}

		public static Vector22 Interpolate(Vector22 point, Vector22 pivot, Fixed angle)
		{
			// Rotation about the pivot: x' = cos·dx − sin·dy + px and y' = sin·dx + cos·dy + py,
			// where dx and dy are offsets from the pivot.
			Fixed xDir1 = Fixed.Sin(angle);
			Fixed yDir1 = Fixed.Cos(angle);
			// x coordinate of rotated Center
			Fixed x1 = Fixed.Sum(Fixed.Difference(Fixed.Product(yDir1, Fixed.Difference(point.X, pivot.X)), Fixed.Product(xDir1, Fixed.Difference(point.Y, pivot.Y))), pivot.X);
			// y coordinate of rotated Center
			Fixed y1 = Fixed.Sum(Fixed.Sum(Fixed.Product(xDir1, Fixed.Difference(point.X, pivot.X)), Fixed.Product(yDir1, Fixed.Difference(point.Y, pivot.Y))), pivot.Y);
			return new Vector22(x1, y1);
		}

		public static bool Collides(AreaBounds first, AreaBounds second)
		{
			IsWithinDistance(first.Center, second.Center, Fixed.Sum(first.MinHalfExtent(), second.MinHalfExtent()));
			return false;
		}
	}
}
