using System;
using System.Runtime.ConstrainedExecution;

using System.Linq;



namespace Common.Mathematics.LinearAlgebra {
	/// <summary>
	/// A quaternion-based rotation
	/// </summary>
	public struct DoubleQuaternion
	{
		/// <summary>X component</summary>
		public double X;
		/// <summary>Y component</summary>
		public double Y;
		/// <summary>Z component</summary>
		public double Z;
		/// <summary>W component</summary>
		public double W;

		/// <summary>Quaternion identity </summary>
		public static readonly DoubleQuaternion Identity = new DoubleQuaternion(0.0, 0.0, 0.0, 1.0);

		/// <summary>Quaternion zero</summary>
		public static readonly DoubleQuaternion Zero = new DoubleQuaternion(0.0, 0.0, 0.0, 0.0);
		

		/// <summary>
		/// Construct a new Quaternion from double components
		/// </summary>
		public DoubleQuaternion(double x, double y, double z, double w) {
			this.X = x;
			this.Y = y;
			this.Z = z;
			this.W = w;
		}


		/// <summary>
		/// Construct new Quaternion from array.
		/// </summary>
		/// <param name="values">a 4-array </param>
		public DoubleQuaternion(double[] values)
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
		public DoubleQuaternion(DoubleQuaternion q)
		{
			X = q.X; Y = q.Y; Z = q.Z; W = q.W;
		}

		/// <summary>
		/// Accessor to conjugate Quaternion</summary>
		public DoubleQuaternion Conjugate {
			get { return new DoubleQuaternion(-X, -Y, -Z, W); }
		}

		/// <summary>
		/// Length of this Quaternion
		/// </summary>
		private double Length {
			get {
				return Math.Sqrt(X*X + Y*Y + Z*Z + W*W);
			}
		}

		/// <summary>
		/// Accesses the normalized version of this Quaternion
		/// </summary>
		public DoubleQuaternion Normalized {
			get {
				// A zero quaternion gives 1/0 = infinity and 0 * infinity = NaN, so every
				// component of the result is NaN.
				double invLength = 1.0/Length;
				return new DoubleQuaternion(X*invLength, Y*invLength, Z*invLength, W*invLength);
			}
		}
			


		// field operators


		/// <summary>
		/// Equality operator
		/// </summary>
		public static bool operator ==(DoubleQuaternion a, DoubleQuaternion b)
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
		public static bool operator !=(DoubleQuaternion a, DoubleQuaternion b)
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
			if ( ! (obj is DoubleQuaternion) )
				return false;
			DoubleQuaternion other = (DoubleQuaternion)obj;
			return this == other;
		}


		/// <summary>
		/// Compute hash code
		/// </summary>
		public override int GetHashCode()
		{
			// The int cast drops fractions, so quaternions that differ only slightly can share a
			// hash, while equal values always hash alike. For Identity this is 23*37^4 + 1 =
			// 43105704.
			return (int)((((23.0*37.0 + X) * 37.0 + Y) * 37.0 + Z) * 37.0 + W);
		}


		/// <summary>
		/// Make Quaterniond printable
		/// </summary>
		public override string ToString()
		{
			return "(" + X + "," + Y + "," + Z + "," + W + ")";
		}


		/// <summary>
		/// Construct a Quaternion from an axis + angle (angle in radians)
		/// </summary>
		public DoubleQuaternion(Vector3d axis, double angleRad)
		{
			Vector3d vn = axis.Normalized;
			// The quaternion holds half the angle. Example: pi/2 about (0,0,1) gives (0, 0,
			// 0.7071, 0.7071). The axis is normalized first, so its length does not matter.
			double halfAngleRad = angleRad * 0.5;
			double sin = Math.Sin(halfAngleRad);
			double cos = Math.Cos(halfAngleRad);
			X = vn.x * sin;
			Y = vn.y * sin;
			Z = vn.z * sin;
			W = cos;
		}


		/// <summary>
		/// Construct a Quaternion that rotates one normalized vector onto another
		/// </summary>
		public DoubleQuaternion(Vector3d to, Vector3d from)
		{
			// to comes first in the parameter list and from second. Both are normalized, so only
			// their directions count.
			Vector3d v1 = from.Normalized;
			Vector3d v2 = to.Normalized;
			double d = 1.0 + Vector3d.DotProduct(v1,v2);

			double s;
			// Below this threshold 2 * s would be near zero and the division below would blow up,
			// so a half turn is built instead.
			if(d < 1e-7) {
				// vectors are opposite
				W = 0.0;
				// Any axis perpendicular to v1 serves for a half turn (W = 0). Zeroing a component
				// under 0.6 in magnitude keeps norm at least sqrt(1 - 0.36) = 0.8. If x and y both
				// reach 0.6, z squared is at most 0.28, so the last branch's norm is at least
				// 0.85.
				if (Math.Abs(v1.x) < 0.6) {
					// The axis (0, z, -y) / norm has zero dot product with v1 and unit length,
					// because y^2 + z^2 = 1 - x^2.
					double norm = Math.Sqrt(1 - v1.x * v1.x);
					X =  0;
					Y =  v1.z / norm;
					Z = -v1.y / norm;
				} else if (Math.Abs(v1.y) < 0.6) {
					double norm = Math.Sqrt(1 - v1.y * v1.y);
					X =  -v1.z / norm;
					Y =  0;
					Z =  v1.x / norm;
				} else {
					double norm = Math.Sqrt(1 - v1.z * v1.z);
					X =  v1.y / norm;
					Y = -v1.x / norm;
					Z =  0;
				}
			} else {
				// W = sqrt(d / 2). For example, d = 1 gives W = 0.7071.
				s = Math.Sqrt(0.5 * d);

			    Vector3d c = Vector3d.Quotient(v1.CrossProduct(v2), 2 * s);
				X = c.x;
				Y = c.y;
				Z = c.z;
				W = s;
		    }
		}



		/// <summary>
		/// Multiply Quaternions, this produces the composition of the rotations encoded in the operands. 
		/// Note that quaternion multiplication order is opposite to matrix-multiplication order. 
		/// The following two constructions should result equivalent rotations, barring floating-point error:
		///      1) Quaternion rotation = Quaternion.Multiply(quatA, quatB);
		///      2) Matrix3d rotation = Matrix3.Multiply(matrixA, matrixB);
		/// </summary>
		public static DoubleQuaternion operator *(DoubleQuaternion a, DoubleQuaternion b)
		{
			// This is the Hamilton product b·a, so rotating by a * b applies a first, then b. The
			// product does not commute, and Identity on either side returns the other operand.
			return new DoubleQuaternion(
				b.W * a.X + b.X * a.W + b.Y * a.Z - b.Z * a.Y,
				b.W * a.Y - b.X * a.Z + b.Y * a.W + b.Z * a.X,
				b.W * a.Z + b.X * a.Y - b.Y * a.X + b.Z * a.W,
				b.W * a.W - b.X * a.X - b.Y * a.Y - b.Z * a.Z);
		}

		// Quaternion * Vector multiplication

		// We want to return the vector V2 such that it is the "composition" of the 
		// rotation encoded in the Quaternion and the rotation encoded in V1
		// if we want to apply Multiply(Quaternion,Matrix3.Rotation) we have to transpose
		// the matrix construction 
		// C Q = Cq Cq^T V1 Cq = C(q^T V q) = (C q^T)V(q C)
		// to get the correct rotation
		// 
		// Multiplying with the V on the left like a row vector gives the wrong (inverse) rotation
		// this basically the same as using the transpose in the above construction		

		/// <summary>
		/// Rotate a vector by a quaternion (ie q * v * q^T)
		/// </summary>
		public static Vector3d operator *(DoubleQuaternion q, Vector3d v)
		{
			// The matrix is rebuilt on every call, so to rotate many vectors by one quaternion,
			// convert it once. It is a rotation only when q has unit length.
			return Matrix3x32.Multiply(q.ToRotationMatrix(), v);
		}


		/// <summary>
		/// Convert a quaternion into a 3x3 rotation matrix
		/// </summary>
		public Matrix3x32 ToRotationMatrix()
		{
			double qXX = X * X;
			double qXY = X * Y;
			double qXZ = X * Z;
			double qXW = X * W;
			double qYY = Y * Y;
			double qYZ = Y * Z;
			double qYW = Y * W;
			double qZZ = Z * Z;
			double qZW = Z * W;

			 // This assumes unit length. Example: (0, 0, 0.7071, 0.7071) passes 0,-1,0 / 1,0,0 /
			 // 0,0,1 in argument order.
			 return new Matrix3x32( 1 - 2 * (qYY+qZZ),     2 * (qXY-qZW),     2 * (qXZ+qYW),
								     2 * (qXY+qZW), 1 - 2 * (qXX+qZZ),     2 * (qYZ-qXW),
								     2 * (qXZ-qYW),     2 * (qYZ+qXW), 1 - 2 * (qXX+qYY));
		}

		public Matrix4d ToHomogeneousMatrix()
		{
			double qXX = X * X;
			double qXY = X * Y;
			double qXZ = X * Z;
			double qXW = X * W;
			double qYY = Y * Y;
			double qYZ = Y * Z;
			double qYW = Y * W;
			double qZZ = Z * Z;
			double qZW = Z * W;

			// This is the same 3x3 block as ToRotationMatrix, with zero translation and 1 in the
			// corner.
			return new Matrix4d( 1 - 2 * (qYY+qZZ),     2 * (qXY-qZW),     2 * (qXZ+qYW), 0,
								 2 * (qXY+qZW), 1 - 2 * (qXX+qZZ),     2 * (qYZ-qXW), 0,
								 2 * (qXZ-qYW),     2 * (qYZ+qXW), 1 - 2 * (qXX+qYY), 0,
								 0, 0, 0, 1);
		}


		/// <summary>
		/// Normalize a Quaternion in-place
		/// </summary>
		public void Normalize() 
		{
			double invLength = 1.0 / Length;
			X *= invLength;
			Y *= invLength;
			Z *= invLength;
			W *= invLength;
		}


		private double SafeAcos(double value)
		{
			// Rounding can push the dot product of unit quaternions slightly past 1, where
			// Math.Acos returns NaN.
			return Math.Acos(Math.Min(1.0, Math.Max(-1.0, value)));
		}


		/// <summary>
		/// Spherically interpolate from Quaternion from to Quaternion to. t == 0 returns from, and t == 1 returns to
		/// </summary>
		public DoubleQuaternion Slerp(DoubleQuaternion from, DoubleQuaternion to, double t)
		{
			// t outside [0, 1] returns a copy of an endpoint; nothing is extrapolated.
			if (t <= 0.0) return new DoubleQuaternion(from);
			if (t >= 1.0) return new DoubleQuaternion(to);

			var d = from.X*to.X + from.Y*to.Y + from.Z*to.Z + from.W*to.W;
			if (d < 0) {
				d = -d;
				to = new DoubleQuaternion(-to.X, -to.Y, -to.Z, -to.W);
			}
			double factorA, factorB;
			// Near d = 1 the angle is near zero and 1/sin(angle) would blow up, so linear weights
			// are used and the final normalize restores unit length.
			if (1 - d > 0.000001) { // SLERP!
				double angle = SafeAcos(d);
				double invSinAngle = 1.0 / Math.Sin(angle);
				// Example: angle = pi/2 and t = 0.5 give both factors sin(pi/4) = 0.7071.
				factorA = Math.Sin((1.0-t) * angle) * invSinAngle;
				factorB = Math.Sin((t) * angle) * invSinAngle;
			} else { // lerp is good enough
				factorA = 1.0-t;
				factorB = t;
			}
			var result = new DoubleQuaternion (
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
		public static DoubleQuaternion FromEulerDegrees(Vector3d eulerDegrees)
		{
			double deg2rad = Math.PI / 180;

			double f_roll = eulerDegrees.x * deg2rad;
			double f_pitch = eulerDegrees.y * deg2rad;
			double f_yaw = eulerDegrees.z * deg2rad * 0.5;

			// Whatever the names say, fSinPitch and fCosPitch use half of the z angle, fSinYaw and
			// fCosYaw half of y, and fSinRoll and fCosRoll half of x.
			double fSinPitch = Math.Sin(f_yaw);
			double fCosPitch = Math.Cos(f_yaw);

			double fSinYaw = f_pitch * 0.5;
			// fSinYaw holds the half angle until its cosine has been taken, so these two lines
			// must stay in this order.
			double fCosYaw = Math.Cos(fSinYaw);
			fSinYaw = Math.Sin(fSinYaw);

			double fSinRoll = f_roll * 0.5;
			double fCosRoll = Math.Cos(fSinRoll);
			fSinRoll = Math.Sin(fSinRoll);

			DoubleQuaternion result;

			result.W = fCosRoll * fCosYaw * fCosPitch + fSinRoll * fSinYaw * fSinPitch;
			result.Z = fCosRoll * fCosYaw * fSinPitch - fSinRoll * fSinYaw * fCosPitch;
			result.Y = fCosRoll * fSinYaw * fCosPitch + fSinRoll * fCosYaw * fSinPitch;
			result.X = fSinRoll * fCosYaw * fCosPitch - fCosRoll * fSinYaw * fSinPitch;

			return result;
		}

	}
}
