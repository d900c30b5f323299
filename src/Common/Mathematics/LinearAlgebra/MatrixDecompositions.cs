using System;
using Common.Mathematics;

namespace Common.Mathematics.LinearAlgebra
{
	public static class MatrixDecompositions
	{
		public static void ApplyJacobiRotation(ref Matrix3x32 a, ref Matrix3x32 v, int p, int q)
		{
			if (a[p,q]==0) return;

			double t, s, c, pp, pq;
			double phi = (a[p,p]-a[q,q])/(2*a[p,q]);
			// Smaller root of t^2 + 2*phi*t - 1 = 0, which keeps the rotation at 45 degrees or
			// less. With phi = 0 (a[p,p] = a[q,q] = 2, a[p,q] = 1), t = 1 and the diagonal becomes
			// 3 and 1.
			t = Math.Abs(phi) + Math.Sqrt(phi * phi + 1);
			t = 1 / t;
			if (phi<0)
			{
				t = -t;
			}

			c = 1 / Math.Sqrt(t * t + 1);
			s = t * c;
			
			// These updates assume a is symmetric and read a[p,q] before it is zeroed below.
			a[p,p] +=t*a[p,q];
			a[q,q] -=t*a[p,q];
			a[q,p] = a[p,q] = 0;
			for (int i = 0; i < 3; i++)
			{
				if(i!=p && i!= q)
				{
					pp = c * a[i,p] + s * a[i,q];
					pq = -s * a[i,p] + c * a[i,q];
					a[p,i] = a[i,p] = pp;
					a[q,i] = a[i,q] = pq;
				}
			}
			
			for(int i= 0; i<3; i++)
			{
				pp = c * v[i,p] + s * v[i,q];
				pq = -s * v[i,p] + c * v[i,q];
				v[i,p] = pp;
				v[i,q] = pq;
			}
		}

		// M = v * "Diagonal(Value)" * Tran(v)
		public static void JacobiEigen(Matrix3x32 a, out Matrix3x32 v, out Vector3d Value)
		{
			int i;
			Matrix3x32 temp = a;

			v = Matrix3x32.Identity;
			// At most ten rotations, each zeroing the largest off-diagonal entry. Eigenvalues come
			// back unsorted in diagonal order; columns of v are their eigenvectors.
			for (i = 0; i < 10; i++)
			{
				double maxv = Math.Abs(temp.M01);
				int p = 0, q = 1;
				double tt = Math.Abs(temp.M02);
				if (tt > maxv)
				{
					p = 0; q = 2; maxv = tt;
				}
				tt = Math.Abs(temp.M12);
				if (tt > maxv)
				{
					p = 1; q = 2; maxv = tt;
				}

				if (maxv < 1e-15)
				{
					break;
				}

				ApplyJacobiRotation(ref temp, ref v, p, q);
			}

			Value = new Vector3d(temp.M00, temp.M11, temp.M22);
		}

		public static void ComputeSvd(Matrix3x32 a, out Matrix3x32 i, out Matrix3x32 e, out Matrix3x32 s)
		{
			Matrix3x32 ASTASSTAT = default(Matrix3x32);
			// Rows are dotted with rows, so this is a times its transpose.
			ASTASSTAT.M00 = a.M00*a.M00 + a.M01*a.M01 + a.M02*a.M02;
			ASTASSTAT.M11 = a.M10*a.M10 + a.M11*a.M11 + a.M12*a.M12;
			ASTASSTAT.M22 = a.M20*a.M20 + a.M21*a.M21 + a.M22*a.M22;
			ASTASSTAT.M01 = a.M00*a.M10 + a.M01*a.M11 + a.M02*a.M12;
			ASTASSTAT.M02 = a.M00*a.M20 + a.M01*a.M21 + a.M02*a.M22;
			ASTASSTAT.M12 = a.M10*a.M20 + a.M11*a.M21 + a.M12*a.M22;
			ASTASSTAT.M10 = ASTASSTAT.M01;
			ASTASSTAT.M20 = ASTASSTAT.M02;
			ASTASSTAT.M21 = ASTASSTAT.M12;

			i = Matrix3x32.Identity;

			Vector3d sigma_2;

			JacobiEigen(ASTASSTAT, out e, out sigma_2);

			s = default(Matrix3x32);
			s.M00 = Math.Sqrt(Math.Max(0.0, sigma_2.x));
			s.M11 = Math.Sqrt(Math.Max(0.0, sigma_2.y));
			s.M22 = Math.Sqrt(Math.Max(0.0, sigma_2.z));
			
			double recipsigma_x = sigma_2.x;
			if (recipsigma_x<=1e-15)
			{
				recipsigma_x = 0;
			}
			else
			{
				recipsigma_x = 1 / s.M00;
			}

			double recipsigma_y = sigma_2.y;
			if (recipsigma_y <= 1e-15)
			{
				recipsigma_y = 0;
			}
			else
			{
				recipsigma_y = 1 / s.M11;
			}

			double recipsigma_z = sigma_2.z;
			if (recipsigma_z <= 1e-15)
			{
				recipsigma_z = 0;
			}
			else
			{
				recipsigma_z = 1 / s.M22;
			}

			// e * diag(1/sigma) * e^T, an inverse square root of a*a^T. Squared values at or below
			// 1e-15 (sigma below about 3e-8) contribute nothing.
			Matrix3x32 BTB = default(Matrix3x32);
			BTB.M00 = recipsigma_x * e.M00 * e.M00 + recipsigma_y * e.M01 * e.M01 + recipsigma_z * e.M02 * e.M02;
			BTB.M11 = recipsigma_x * e.M10 * e.M10 + recipsigma_y * e.M11 * e.M11 + recipsigma_z * e.M12 * e.M12;
			BTB.M22 = recipsigma_x * e.M20 * e.M20 + recipsigma_y * e.M21 * e.M21 + recipsigma_z * e.M22 * e.M22;
			BTB.M01 = recipsigma_x * e.M00 * e.M10 + recipsigma_y * e.M01 * e.M11 + recipsigma_z * e.M02 * e.M12;
			BTB.M02 = recipsigma_x * e.M00 * e.M20 + recipsigma_y * e.M01 * e.M21 + recipsigma_z * e.M02 * e.M22;
			BTB.M12 = recipsigma_x * e.M10 * e.M20 + recipsigma_y * e.M11 * e.M21 + recipsigma_z * e.M12 * e.M22;
			BTB.M10 = BTB.M01;
			BTB.M20 = BTB.M02;
			BTB.M21 = BTB.M12;

			i = Matrix3x32.Multiply(BTB, a);

			Vector3d clmn0 = i.GetColumn(0);
			Vector3d clmn1 = i.GetColumn(1);
			Vector3d clmn2 = i.GetColumn(2);

			if (clmn0.SqrMagnitude < 1e-15)
			{
				clmn0 = clmn1.Cross(clmn2);
			}
			else if (clmn1.SqrMagnitude < 1e-15)
			{
				clmn1 = clmn2.Cross(clmn0);
			}
			else
			{
				clmn2 = clmn0.Cross(clmn1);
			}

			i.SetColumn(0, clmn0);
			i.SetColumn(1, clmn1);
			i.SetColumn(2, clmn2);
		}

		public static double MaxColumnSumNorm(Matrix3x32 a)
		{
			double op0 = Math.Abs(a.M00) + Math.Abs(a.M10) + Math.Abs(a.M20);
			double op1 = Math.Abs(a.M01) + Math.Abs(a.M11) + Math.Abs(a.M21);
			double op2 = Math.Abs(a.M02) + Math.Abs(a.M12) + Math.Abs(a.M22);

			double op = op0;
			if (op1>op)
			{
				op = op1;
			}
			if (op2 > op)
			{
				op = op2;
			}

			return op;
		}

		public static double MaxRowSumNorm(Matrix3x32 a)
		{
			double op0 = Math.Abs(a.M00) + Math.Abs(a.M01) + Math.Abs(a.M02);
			double op1 = Math.Abs(a.M10) + Math.Abs(a.M11) + Math.Abs(a.M12);
			double op2 = Math.Abs(a.M20) + Math.Abs(a.M21) + Math.Abs(a.M22);

			double op = op0;
			if (op1 > op)
			{
				op = op1;
			}
			if (op2 > op)
			{
				op = op2;
			}

			return op;
		}

		public static void ComputePolarDecomposition(Matrix3x32 a, double epsilon, out Matrix3x32 ret)
		{
			Matrix3x32 A = a.Transpose;

			double A1 = MaxColumnSumNorm(a);
			double A_1 = MaxRowSumNorm(a);

			double E1;
			Matrix3x32 B = default(Matrix3x32);
			Matrix3x32 Ek = default(Matrix3x32);

			do {
				// Rows of B are the cofactors of A, so B / det is the inverse transpose of A.
				B.SetRow(0, A.GetRow(1).Cross(A.GetRow(2)));
				B.SetRow(1, A.GetRow(2).Cross(A.GetRow(0)));
				B.SetRow(2, A.GetRow(0).Cross(A.GetRow(1)));

				double det = A.M00 * B.M00 + A.M01 * B.M01 + A.M02 * B.M02;

				if (Math.Abs(det) < 1e-15)
				{
					int index = int.MaxValue;
					for (int i = 0; i < 3; i++)
					{
						if (B.GetRow(i).SqrMagnitude > 1e-15)
						{
							index = i;
							break;
						}
					}

					// Every cofactor is near zero, meaning rank one or less, so there is no usable
					// rotation and the identity is returned.
					if (index == int.MaxValue)
					{
						ret = Matrix3x32.Identity;
						return;
					}

					// Only the degenerate row of A is replaced. B's row at index still crosses the
					// two unchanged rows, so only the other two cofactor rows are rebuilt.
					A.SetRow(index, A.GetRow((index + 1) % 3).Cross(A.GetRow((index + 2) % 3)));
					B.SetRow((index + 1) % 3, A.GetRow((index + 2) % 3).Cross(A.GetRow(index)));
					B.SetRow((index + 2) % 3, A.GetRow(index).Cross(A.GetRow((index + 1) % 3)));

					Matrix3x32 At = A.Transpose;
					A1 = MaxColumnSumNorm(At);
					A_1 = MaxRowSumNorm(At);

					det = A.M00 * B.M00 + A.M01 * B.M01 + A.M02 * B.M02;
				}

				double B1 = MaxColumnSumNorm(B);
				double B_1 = MaxRowSumNorm(B);

				// Scale factor for the Newton step that averages A with its inverse transpose.
				// Since each norm of B is |det| times that norm of the inverse, this equals the
				// fourth root of (inverse norms / A norms).
				double gamma = Math.Sqrt(Math.Sqrt(B1 * B_1 / (A1 * A_1)) / Math.Abs(det));

				double A2 = gamma * 0.5;
				double A3 = 0.5 / (gamma * det);

				for (int i = 0;i<3 ;i++)
				{
					for (int j = 0; j < 3; j++)
					{
						Ek[i, j] = A[i, j];
						A[i, j] = A2 * A[i, j] + A3 * B[i, j];
						Ek[i, j] -= A[i, j];
					}
				}

				E1 = MaxColumnSumNorm(Ek);
				A1 = MaxColumnSumNorm(A);
				A_1 = MaxRowSumNorm(A);

			} while (E1 > A1 * epsilon);

			ret = A.Transpose;
		}

		public static void ComputeSignedSvd(Matrix3x32 TInput, out Vector3d Diagnolization, out Matrix3x32 ItransfromTrans, out Matrix3x32 xtransform)
		{
			Vector3d um0;
			Matrix3x32 L;
			JacobiEigen(Matrix3x32.Multiply(TInput.Transpose, TInput), out L, out um0);

			int infinalized;
			int zeroCount;

			// Flip the eigenvector with the smallest eigenvalue so L has positive determinant.
			if (L.Determinant < 0)
			{
				double minv = double.PositiveInfinity;

				infinalized = 0;
				for (int i = 0; i < 3; i++)
				{
					if (um0[i] < minv)
					{
						infinalized = i;
						minv = um0[i];
					}
				}

				L[0, infinalized] = -L[0, infinalized];
				L[1, infinalized] = -L[1, infinalized];
				L[2, infinalized] = -L[2, infinalized];
			}

			// Rounding can make eigenvalues of T^T T slightly negative, and Sqrt would then return
			// NaN.
			if (um0.x < 0)
			{
				um0.x = 0;
			}
			if (um0.y < 0)
			{
				um0.y = 0;
			}
			if (um0.z < 0)
			{
				um0.z = 0;
			}

			Diagnolization.x = Math.Sqrt(um0.x);
			Diagnolization.y = Math.Sqrt(um0.y);
			Diagnolization.z = Math.Sqrt(um0.z);

			xtransform = L.Transpose;

			zeroCount = 0;
			infinalized = 0;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(Diagnolization[i]) < 0.0001)
				{
					infinalized = i;
					zeroCount++;
				}
			}

			if (zeroCount > 0)
			{
				if (zeroCount > 1)
				{
					ItransfromTrans = Matrix3x32.Identity;
				}
				else
				{
					ItransfromTrans = Matrix3x32.Multiply(TInput, L);
					for (int j = 0; j < 3; j++)
					{
						if (j!= infinalized)
						{
							for (int i = 0; i < 3; i++)
							{
								ItransfromTrans[i, j] *= (1 / Diagnolization[j]);
							}
						}
					}
					Vector3d[] omg = new Vector3d[2];
					int mn = 0;

					for (int i = 0; i < 3; i++)
					{
						if (i != infinalized)
						{
							omg[mn++] = new Vector3d(ItransfromTrans[0, i], ItransfromTrans[1, i], ItransfromTrans[2, i]);
						}
					}

					// The cross product is not oriented. The determinant check below fixes the
					// handedness.
					Vector3d mg = (omg[0].Cross(omg[1]));
					mg.Normalize();
					ItransfromTrans[0, infinalized] = mg[0];
					ItransfromTrans[1, infinalized] = mg[1];
					ItransfromTrans[2, infinalized] = mg[2];
				}
			}
			else
			{
				Vector3d frv = new Vector3d(1 / Diagnolization.x, 1 / Diagnolization.y, 1 / Diagnolization.z);
				ItransfromTrans = Matrix3x32.Multiply(TInput, L);
				for (int j = 0; j < 3; j++)
				{
					for (int i = 0; i < 3; i++)
					{
						ItransfromTrans[i, j] *= frv[j];
					}
				}
			}

			// The reflection is moved into the smallest singular value, so ItransfromTrans stays a
			// rotation while ItransfromTrans * diag * xtransform is unchanged.
			if (ItransfromTrans.Determinant < 0)
			{
				double minv = double.PositiveInfinity;

				infinalized = 0;
				for (int i = 0; i < 3; i++)
				{
					if (Diagnolization[i] < minv)
					{
						infinalized = i;
						minv = Diagnolization[i];
					}
				}

				Diagnolization[infinalized] = - Diagnolization[infinalized];

				ItransfromTrans[0, infinalized] = -ItransfromTrans[0, infinalized];
				ItransfromTrans[1, infinalized] = -ItransfromTrans[1, infinalized];
				ItransfromTrans[2, infinalized] = -ItransfromTrans[2, infinalized];
			}
		}
	}
}
