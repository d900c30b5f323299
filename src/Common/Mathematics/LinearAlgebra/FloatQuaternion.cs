using System;
using System.Runtime.ConstrainedExecution;

using System.Linq;



namespace Common.Mathematics.LinearAlgebra {
	/// <summary>
	/// A quaternion-based rotation
	/// </summary>
	public struct FloatQuaternion
	{
		/// <summary>X component</summary>
		public float X;
		/// <summary>Y component</summary>
		public float Y;
		/// <summary>Z component</summary>
		public float Z;
		/// <summary>W component</summary>
		public float W;

		/// <summary>Quaternion identity </summary>
		public static readonly FloatQuaternion Identity = new FloatQuaternion(0f, 0f, 0f, 1f);

		/// <summary>Quaternion zero</summary>
		public static readonly FloatQuaternion Zero = new FloatQuaternion(0f, 0f, 0f, 0f);
		

		/// <summary>
		/// Construct a new Quaternion from float components
		/// </summary>
		public FloatQuaternion(float x, float y, float z, float w) {
			this.X = x;
			this.Y = y;
			this.Z = z;
			this.W = w;
		}


		/// <summary>
		/// Construct new Quaternion from array.
		/// </summary>
		/// <param name="values">a 4-array </param>
		public FloatQuaternion(float[] values)
		{
			// values needs at least four elements; extra ones are ignored, fewer throw
			// IndexOutOfRangeException and null throws NullReferenceException.
			X = values[0];
			Y = values[1];
			Z =values[2];
			W = values[3];
		}

		/// <summary>
		/// Construct a copy of another Quaternion
		/// </summary>
		/// <param name="q">the Quaternion to copy</param>
		public FloatQuaternion(FloatQuaternion q)
		{
			X = q.X; Y = q.Y; Z = q.Z; W = q.W;
		}

		/// <summary>
		/// Accessor to conjugate Quaternion</summary>
		public FloatQuaternion Conjugate {
			get { return new FloatQuaternion(-X, -Y, -Z, W); }
		}

		/// <summary>
		/// Length of this Quaternion
		/// </summary>
		private float Length {
			get {
				return (float)Math.Sqrt(X*X + Y*Y + Z*Z + W*W);
			}
		}

		/// <summary>
		/// Accesses the normalized version of this Quaternion
		/// </summary>
		public FloatQuaternion Normalized {
			get {
				// A zero quaternion gives 1/0 = infinity and 0 * infinity = NaN, so every
				// component of the result is NaN.
				float invLength = 1.0f/Length;
				return new FloatQuaternion(X*invLength, Y*invLength, Z*invLength, W*invLength);
			}
		}
			


		// field operators


		/// <summary>
		/// Equality operator
		/// </summary>
		public static bool operator ==(FloatQuaternion a, FloatQuaternion b)
		{
			// Components are compared exactly. q and -q give the same rotation but compare
			// unequal, and a NaN component makes == false and != true.
			return a.X == b.X
				&& a.Y == b.Y
				&& a.Z == b.Z
				&& a.W == b.W;
		}

		/// <summary>
		/// Inequality operator
		/// </summary>
		public static bool operator !=(FloatQuaternion a, FloatQuaternion b)
		{
			return a.X != b.X 
				|| a.Y != b.Y 
				|| a.Z != b.Z
				|| a.W != b.W;
		}

		/// <summary>
		/// Comparison operator, for Dictionaries/etc
		/// </summary>
		public override bool Equals(object obj) {
			if ( ! (obj is FloatQuaternion) )
				return false;
			FloatQuaternion other = (FloatQuaternion)obj;
			return this == other;
		}


		/// <summary>
		/// Compute hash code
		/// </summary>
		public override int GetHashCode()
		{
			// Intermediate values pass 2^24, where floats are at least 4 apart, so small
			// components, W especially, may leave the hash unchanged. Equal values still hash
			// alike.
			return (int)((((23f*37f + X) * 37f + Y) * 37f + Z) * 37f + W);
		}


		/// <summary>
		/// Make Quaternionf printable
		/// </summary>
		public override string ToString()
		{
			return "(" + X + "," + Y + "," + Z + "," + W + ")";
		}


		/// <summary>
		/// Construct a Quaternion from an axis + angle (angle in radians)
		/// </summary>
		public FloatQuaternion(Vector32 axis, float angleRad)
		{
			Vector32 vn = axis.Normalized;
			// The quaternion holds half the angle. Example: pi/2 about (0,0,1) gives (0, 0,
			// 0.7071, 0.7071).
			float halfAngleRad = angleRad * 0.5f;
			float sin = (float)Math.Sin(halfAngleRad);
			float cos = (float)Math.Cos(halfAngleRad);
			X = vn.X * sin;
			Y = vn.Y * sin;
			Z = vn.Z * sin;
			W = cos;
		}


		/// <summary>
		/// Construct a Quaternion that rotates one normalized vector onto another
		/// </summary>
		public FloatQuaternion(Vector32 to, Vector32 from)
		{
			// to comes first in the parameter list and from second. Both are normalized, so only
			// their directions count.
			Vector32 v1 = from.Normalized;
			Vector32 v2 = to.Normalized;
			float d = 1f + Vector32.Dot(v1,v2);

			float s;
			// Below this threshold 2 * s would be near zero and the Divide below would blow up, so
			// a half turn is built instead.
			if(d < 1e-7f) {
				// vectors are opposite
				W = 0.0f;
				// Any axis perpendicular to v1 serves for a half turn (W = 0). Zeroing a component
				// under 0.6 in magnitude keeps norm at least 0.8. If x and y both reach 0.6, z
				// squared is at most 0.28.
				if (Math.Abs(v1.X) < 0.6f) {
					float norm = (float)Math.Sqrt(1 - v1.X * v1.X);
					X =  0;
					Y =  v1.Z / norm;
					Z = -v1.Y / norm;
				} else if (Math.Abs(v1.Y) < 0.6f) {
					float norm = (float)Math.Sqrt(1 - v1.Y * v1.Y);
					X =  -v1.Z / norm;
					Y =  0;
					Z =  v1.X / norm;
				} else {
					float norm = (float)Math.Sqrt(1 - v1.Z * v1.Z);
					X =  v1.Y / norm;
					Y = -v1.X / norm;
					Z =  0;
				}
			} else {
				// With d = 1 + cos(theta), s = cos(theta/2), and |v1 x v2| / (2s) = sin(theta) /
				// (2 cos(theta/2)) = sin(theta/2), so the result has unit length. Perpendicular
				// vectors give W = 0.7071.
				s = (float)Math.Sqrt(0.5f * d);

			    Vector32 c = Vector32.Divide(v1.Cross(v2), 2 * s);
				X = c.X;
				Y = c.Y;
				Z = c.Z;
				W = s;
		    }
		}



		/// <summary>
		/// Multiply Quaternions, this produces the composition of the rotations encoded in the operands. 
		/// Note that quaternion multiplication order is opposite to matrix-multiplication order. 
		/// The following two constructions should result equivalent rotations, barring floating-point error:
		///      1) Quaternion rotation = Quaternion.Multiply(quatA, quatB);
		///      2) Matrix4f rotation = Matrix4f.Multiply(matrixA, matrixB);
		/// </summary>
		public static FloatQuaternion operator *(FloatQuaternion a, FloatQuaternion b)
		{
			// This is the Hamilton product b·a, so rotating by a * b applies a first, then b. The
			// product does not commute.
			return new FloatQuaternion(
				b.W * a.X + b.X * a.W + b.Y * a.Z - b.Z * a.Y,
				b.W * a.Y - b.X * a.Z + b.Y * a.W + b.Z * a.X,
				b.W * a.Z + b.X * a.Y - b.Y * a.X + b.Z * a.W,
				b.W * a.W - b.X * a.X - b.Y * a.Y - b.Z * a.Z);
		}

		// Quaternion * Vector multiplication

		// We want to return the vector V2 such that it is the "composition" of the 
		// rotation encoded in the Quaternion and the rotation encoded in V1
		// if we want to apply Multiply(Quaternion,Matrix4f.Rotation) we have to transpose
		// the matrix construction 
		// C Q = Cq Cq^T V1 Cq = C(q^T V q) = (C q^T)V(q C)
		// to get the correct rotation
		// 
		// Multiplying with the V on the left like a row vector gives the wrong (inverse) rotation
		// this basically the same as using the transpose in the above construction		

		/// <summary>
		/// Rotate a vector by a quaternion (ie q * v * q^T)
		/// </summary>
		public static Vector32 operator *(FloatQuaternion q, Vector32 v)
		{
			// The matrix is rebuilt on every call, so to rotate many vectors by one quaternion,
			// convert it once. It is a rotation only for unit-length q.
			return Matrix3x3.Multiply(q.ToRotationMatrix(), v);
		}


		/// <summary>
		/// Convert a quaternion into a 3x3 rotation matrix
		/// </summary>
		public Matrix3x3 ToRotationMatrix()
		{
			float qXX = X * X;
			float qXY = X * Y;
			float qXZ = X * Z;
			float qXW = X * W;
			float qYY = Y * Y;
			float qYZ = Y * Z;
			float qYW = Y * W;
			float qZZ = Z * Z;
			float qZW = Z * W;

			 // This assumes unit length. Example: (0, 0, 0.7071, 0.7071) passes 0,-1,0 / 1,0,0 /
			 // 0,0,1 in argument order.
			 return new Matrix3x3( 1 - 2 * (qYY+qZZ),     2 * (qXY-qZW),     2 * (qXZ+qYW),
								     2 * (qXY+qZW), 1 - 2 * (qXX+qZZ),     2 * (qYZ-qXW),
								     2 * (qXZ-qYW),     2 * (qYZ+qXW), 1 - 2 * (qXX+qYY));
		}

		public Matrix4x42 ToHomogeneousMatrix()
		{
			float qXX = X * X;
			float qXY = X * Y;
			float qXZ = X * Z;
			float qXW = X * W;
			float qYY = Y * Y;
			float qYZ = Y * Z;
			float qYW = Y * W;
			float qZZ = Z * Z;
			float qZW = Z * W;

			return new Matrix4x42( 1 - 2 * (qYY+qZZ),     2 * (qXY-qZW),     2 * (qXZ+qYW), 0,
								 2 * (qXY+qZW), 1 - 2 * (qXX+qZZ),     2 * (qYZ-qXW), 0,
								 2 * (qXZ-qYW),     2 * (qYZ+qXW), 1 - 2 * (qXX+qYY), 0,
								 0, 0, 0, 1);
		}


		/// <summary>
		/// Normalize a Quaternion in-place
		/// </summary>
		public void Normalize() 
		{
			float invLength = 1.0f / Length;
			X *= invLength;
			Y *= invLength;
			Z *= invLength;
			W *= invLength;
		}


		private float SafeAcos(float value)
		{
			// Rounding can push the dot product slightly past 1, where Math.Acos returns NaN.
			return (float)Math.Acos(Math.Min(1.0f, Math.Max(-1.0f, value)));
		}


		/// <summary>
		/// Spherically interpolate from Quaternion from to Quaternion to. t == 0 returns from, and t == 1 returns to
		/// </summary>
		public FloatQuaternion Slerp(FloatQuaternion from, FloatQuaternion to, float t)
		{
			// t outside [0, 1] returns a copy of an endpoint; nothing is extrapolated.
			if (t <= 0.0f) return new FloatQuaternion(from);
			if (t >= 1.0f) return new FloatQuaternion(to);

			var d = from.X*to.X + from.Y*to.Y + from.Z*to.Z + from.W*to.W;
			if (d < 0) { d = -d; to = new FloatQuaternion(-to.X, -to.Y, -to.Z, -to.W); }
			float factorA, factorB;
			// Near d = 1 the value 1/sin(angle) would blow up, so linear weights are used and the
			// final normalize restores unit length.
			if (1 - d > 0.000001f) { // SLERP!
				float angle = SafeAcos(d);
				float invSinAngle = 1.0f / (float)Math.Sin(angle);
				factorA = (float)Math.Sin((1.0f-t) * angle) * invSinAngle;
				factorB = (float)Math.Sin((t) * angle) * invSinAngle;
			} else { // lerp is good enough
				factorA = 1.0f-t;
				factorB = t;
			}
			var result = new FloatQuaternion (
				factorA * from.X + factorB * to.X,
				factorA * from.Y + factorB * to.Y,
				factorA * from.Z + factorB * to.Z,
				factorA * from.W + factorB * to.W
			);
			return result.Normalized;
		}


		/// <summary>
		/// Conversion from degree space Euler angles to a Quaternion
		/// </summary>
		public static FloatQuaternion FromEulerDegrees(Vector32 eulerDegrees)
		{
			// This is pi/180 rounded to float.
			float deg2rad = 0.017453292f;

			float f_roll = eulerDegrees.X * deg2rad;
			float f_pitch = eulerDegrees.Y * deg2rad;
			float f_yaw = eulerDegrees.Z * deg2rad * 0.5f;

			// Whatever the names say, fSinPitch and fCosPitch use half of the z angle, fSinYaw and
			// fCosYaw half of y, and fSinRoll and fCosRoll half of x.
			float fSinPitch = (float)Math.Sin(f_yaw);
			float fCosPitch = (float)Math.Cos(f_yaw);

			float fSinYaw = f_pitch * 0.5f;
			// fSinYaw holds the half angle until its cosine has been taken, so these two lines
			// must stay in this order.
			float fCosYaw = (float)Math.Cos(fSinYaw);
			fSinYaw = (float)Math.Sin(fSinYaw);

			float fSinRoll = f_roll * 0.5f;
			float fCosRoll = (float)Math.Cos(fSinRoll);
			fSinRoll = (float)Math.Sin(fSinRoll);

			FloatQuaternion result;

			result.W = fCosRoll * fCosYaw * fCosPitch + fSinRoll * fSinYaw * fSinPitch;
			result.Z = fCosRoll * fCosYaw * fSinPitch - fSinRoll * fSinYaw * fCosPitch;
			result.Y = fCosRoll * fSinYaw * fCosPitch + fSinRoll * fCosYaw * fSinPitch;
			result.X = fSinRoll * fCosYaw * fCosPitch - fCosRoll * fSinYaw * fSinPitch;

			return result;
		}

	}
}
