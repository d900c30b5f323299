/*
 * Computes 3×3 decompositions over Matrix3x32: a classical Jacobi eigen solver for symmetric
 * matrices, two singular value decompositions built on it, and an iterative polar decomposition
 * with its norm helpers. JacobiEigen repeatedly calls ApplyJacobiRotation on the largest
 * off-diagonal entry. ComputeSvd and ComputeSignedSvd both pass a Gram matrix (A·Aᵀ or Tᵀ·T) to
 * JacobiEigen and take square roots of its eigenvalues as singular values.
 * ComputePolarDecomposition instead runs a scaled Newton iteration on the cofactor matrix,
 * measured with the two norm helpers. No state is shared; methods work on struct copies and their
 * ref/out parameters.
 */
using System;
using Common.Mathematics;

namespace Common.Mathematics.LinearAlgebra
{
	public static class MatrixDecompositions
	{
		/// <summary>
		/// Zeroes the symmetric pair a[p,q], a[q,p] with one rotation and applies the same rotation
		/// to columns p and q of v. t is the smaller-magnitude root, so |t| ≤ 1. Example: a block
		/// [[2,1],[1,2]] gives phi = 0, t = 1 and c = s = 1/√2, and the diagonal becomes 3 and 1.
		/// </summary>
		public static void ApplyJacobiRotation(ref Matrix3x32 a, ref Matrix3x32 v, int p, int q)
		{
			// An entry that is already zero needs no rotation, and phi below would divide by zero.
			if (a[p,q]==0) return;

			double t, s, c, pp, pq;
			double phi = (a[p,p]-a[q,q])/(2*a[p,q]);
			t = Math.Abs(phi) + Math.Sqrt(phi * phi + 1);
			t = 1 / t;
			if (phi<0)
			{
				t = -t;
			}

			c = 1 / Math.Sqrt(t * t + 1);
			s = t * c;
			
			// Both diagonal updates read a[p,q] before the next statement clears it, so these
			// three statements must stay in this order.
			a[p,p] +=t*a[p,q];
			a[q,q] -=t*a[p,q];
			a[q,p] = a[p,q] = 0;
			for (int i = 0; i < 3; i++)
			{
				// Only the third index is updated, and both a[p,i] and a[i,p] are written so a
				// stays symmetric, because callers read just one triangle.
				if(i!=p && i!= q)
				{
					pp = c * a[i,p] + s * a[i,q];
					pq = -s * a[i,p] + c * a[i,q];
					a[p,i] = a[i,p] = pp;
					a[q,i] = a[i,q] = pq;
				}
			}
			
			// v accumulates the product of all rotations so far.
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
			// Runs at most ten rotations and stops early once every upper off-diagonal entry is
			// below 1e-15. Only M01, M02 and M12 are inspected, so a must be symmetric.
			// Eigenvalues come out in diagonal order, unsorted.
			int i;
			Matrix3x32 temp = a;

			v = Matrix3x32.Identity;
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
			// Builds A·Aᵀ from row dot products, filling the upper triangle and then mirroring it.
			Matrix3x32 aTimesATranspose = default(Matrix3x32);
			aTimesATranspose.M00 = a.M00*a.M00 + a.M01*a.M01 + a.M02*a.M02;
			aTimesATranspose.M11 = a.M10*a.M10 + a.M11*a.M11 + a.M12*a.M12;
			aTimesATranspose.M22 = a.M20*a.M20 + a.M21*a.M21 + a.M22*a.M22;
			aTimesATranspose.M01 = a.M00*a.M10 + a.M01*a.M11 + a.M02*a.M12;
			aTimesATranspose.M02 = a.M00*a.M20 + a.M01*a.M21 + a.M02*a.M22;
			aTimesATranspose.M12 = a.M10*a.M20 + a.M11*a.M21 + a.M12*a.M22;
			aTimesATranspose.M10 = aTimesATranspose.M01;
			aTimesATranspose.M20 = aTimesATranspose.M02;
			aTimesATranspose.M21 = aTimesATranspose.M12;

			i = Matrix3x32.Identity;

			Vector3d sigmaSquared;

			JacobiEigen(aTimesATranspose, out e, out sigmaSquared);

			s = default(Matrix3x32);
			s.M00 = Math.Sqrt(Math.Max(0.0, sigmaSquared.x));
			s.M11 = Math.Sqrt(Math.Max(0.0, sigmaSquared.y));
			s.M22 = Math.Sqrt(Math.Max(0.0, sigmaSquared.z));
			
			// Squares at or below 1e-15 get a zero reciprocal, so rank-deficient input never
			// divides by zero.
			double recipsigma_x = sigmaSquared.x;
			if (recipsigma_x<=1e-15)
			{
				recipsigma_x = 0;
			}
			else
			{
				recipsigma_x = 1 / s.M00;
			}

			double recipsigma_y = sigmaSquared.y;
			if (recipsigma_y <= 1e-15)
			{
				recipsigma_y = 0;
			}
			else
			{
				recipsigma_y = 1 / s.M11;
			}

			double recipsigma_z = sigmaSquared.z;
			if (recipsigma_z <= 1e-15)
			{
				recipsigma_z = 0;
			}
			else
			{
				recipsigma_z = 1 / s.M22;
			}

			// Forms e·diag(1/σ)·eᵀ, the pseudo-inverse square root of A·Aᵀ; multiplying it into a
			// gives the orthogonal polar factor in i.
			Matrix3x32 inverseSqrt = default(Matrix3x32);
			inverseSqrt.M00 = recipsigma_x * e.M00 * e.M00 + recipsigma_y * e.M01 * e.M01 + recipsigma_z * e.M02 * e.M02;
			inverseSqrt.M11 = recipsigma_x * e.M10 * e.M10 + recipsigma_y * e.M11 * e.M11 + recipsigma_z * e.M12 * e.M12;
			inverseSqrt.M22 = recipsigma_x * e.M20 * e.M20 + recipsigma_y * e.M21 * e.M21 + recipsigma_z * e.M22 * e.M22;
			inverseSqrt.M01 = recipsigma_x * e.M00 * e.M10 + recipsigma_y * e.M01 * e.M11 + recipsigma_z * e.M02 * e.M12;
			inverseSqrt.M02 = recipsigma_x * e.M00 * e.M20 + recipsigma_y * e.M01 * e.M21 + recipsigma_z * e.M02 * e.M22;
			inverseSqrt.M12 = recipsigma_x * e.M10 * e.M20 + recipsigma_y * e.M11 * e.M21 + recipsigma_z * e.M12 * e.M22;
			inverseSqrt.M10 = inverseSqrt.M01;
			inverseSqrt.M20 = inverseSqrt.M02;
			inverseSqrt.M21 = inverseSqrt.M12;

			i = Matrix3x32.Multiply(inverseSqrt, a);

			Vector3d column0 = i.GetColumn(0);
			Vector3d column1 = i.GetColumn(1);
			Vector3d column2 = i.GetColumn(2);

			// A column lost to a zero singular value is rebuilt from the cross product of the
			// other two. Otherwise column 2 is recomputed from columns 0 and 1, which fixes its
			// sign so the columns form a right-handed set.
			if (column0.SqrMagnitude < 1e-15)
			{
				column0 = column1.Cross(column2);
			}
			else if (column1.SqrMagnitude < 1e-15)
			{
				column1 = column2.Cross(column0);
			}
			else
			{
				column2 = column0.Cross(column1);
			}

			i.SetColumn(0, column0);
			i.SetColumn(1, column1);
			i.SetColumn(2, column2);
		}

		public static double MaxColumnSumNorm(Matrix3x32 a)
		{
			double column0Sum = Math.Abs(a.M00) + Math.Abs(a.M10) + Math.Abs(a.M20);
			double column1Sum = Math.Abs(a.M01) + Math.Abs(a.M11) + Math.Abs(a.M21);
			double column2Sum = Math.Abs(a.M02) + Math.Abs(a.M12) + Math.Abs(a.M22);

			double norm = column0Sum;
			if (column1Sum>norm)
			{
				norm = column1Sum;
			}
			if (column2Sum > norm)
			{
				norm = column2Sum;
			}

			return norm;
		}

		public static double MaxRowSumNorm(Matrix3x32 a)
		{
			double row0Sum = Math.Abs(a.M00) + Math.Abs(a.M01) + Math.Abs(a.M02);
			double row1Sum = Math.Abs(a.M10) + Math.Abs(a.M11) + Math.Abs(a.M12);
			double row2Sum = Math.Abs(a.M20) + Math.Abs(a.M21) + Math.Abs(a.M22);

			double norm = row0Sum;
			if (row1Sum > norm)
			{
				norm = row1Sum;
			}
			if (row2Sum > norm)
			{
				norm = row2Sum;
			}

			return norm;
		}

		public static void ComputePolarDecomposition(Matrix3x32 a, double epsilon, out Matrix3x32 ret)
		{
			// Iterates on the transpose so cofactor rows are cross products of rows; the result is
			// transposed back at the end.
			Matrix3x32 A = a.Transpose;

			double A1 = MaxColumnSumNorm(a);
			double A_1 = MaxRowSumNorm(a);

			double E1;
			Matrix3x32 B = default(Matrix3x32);
			Matrix3x32 Ek = default(Matrix3x32);

			do {
				// B is the cofactor matrix of A, so B/det is the inverse transpose of A.
				B.SetRow(0, A.GetRow(1).Cross(A.GetRow(2)));
				B.SetRow(1, A.GetRow(2).Cross(A.GetRow(0)));
				B.SetRow(2, A.GetRow(0).Cross(A.GetRow(1)));

				double det = A.M00 * B.M00 + A.M01 * B.M01 + A.M02 * B.M02;

				if (Math.Abs(det) < 1e-15)
				{
					// When A is singular, the first cofactor row with length picks a row of A,
					// which is replaced by the cross product of the other two rows. B's row at
					// that index depends only on the unchanged rows, so only the other two are
					// recomputed. If every cofactor row is near zero, identity is returned.
					int index = int.MaxValue;
					for (int i = 0; i < 3; i++)
					{
						if (B.GetRow(i).SqrMagnitude > 1e-15)
						{
							index = i;
							break;
						}
					}

					if (index == int.MaxValue)
					{
						ret = Matrix3x32.Identity;
						return;
					}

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

				// Scale factor for the Newton step. Only the product A1·A_1 enters, and it is the
				// same whether the norms are taken on A or on its transpose.
				double gamma = Math.Sqrt(Math.Sqrt(B1 * B_1 / (A1 * A_1)) / Math.Abs(det));

				double weightA = gamma * 0.5;
				double weightB = 0.5 / (gamma * det);

				// Newton update A ← (γA + (γA)⁻ᵀ)/2, with Ek left holding the change.
				for (int i = 0;i<3 ;i++)
				{
					for (int j = 0; j < 3; j++)
					{
						Ek[i, j] = A[i, j];
						A[i, j] = weightA * A[i, j] + weightB * B[i, j];
						Ek[i, j] -= A[i, j];
					}
				}

				// The loop ends once the column-sum norm of the change is at most epsilon times
				// that of the new A.
				E1 = MaxColumnSumNorm(Ek);
				A1 = MaxColumnSumNorm(A);
				A_1 = MaxRowSumNorm(A);

			} while (E1 > A1 * epsilon);

			ret = A.Transpose;
		}

		public static void ComputeSignedSvd(Matrix3x32 TInput, out Vector3d singularValues, out Matrix3x32 u, out Matrix3x32 vTransposed)
		{
			Vector3d eigenvalues;
			Matrix3x32 L;
			// Eigenvectors of Tᵀ·T are the right singular vectors, and its eigenvalues are the
			// squared singular values.
			JacobiEigen(Matrix3x32.Multiply(TInput.Transpose, TInput), out L, out eigenvalues);

			int column;
			int zeroCount;

			// Negating the column with the smallest eigenvalue makes L a rotation while Tᵀ·T =
			// L·diag·Lᵀ still holds.
			if (L.Determinant < 0)
			{
				double minv = double.PositiveInfinity;

				column = 0;
				for (int i = 0; i < 3; i++)
				{
					if (eigenvalues[i] < minv)
					{
						column = i;
						minv = eigenvalues[i];
					}
				}

				L[0, column] = -L[0, column];
				L[1, column] = -L[1, column];
				L[2, column] = -L[2, column];
			}

			// Rounding can leave slightly negative eigenvalues, so they are clamped before the
			// square root.
			if (eigenvalues.x < 0)
			{
				eigenvalues.x = 0;
			}
			if (eigenvalues.y < 0)
			{
				eigenvalues.y = 0;
			}
			if (eigenvalues.z < 0)
			{
				eigenvalues.z = 0;
			}

			singularValues.x = Math.Sqrt(eigenvalues.x);
			singularValues.y = Math.Sqrt(eigenvalues.y);
			singularValues.z = Math.Sqrt(eigenvalues.z);

			vTransposed = L.Transpose;

			// Counts singular values below 1e-4; column ends as the last such index.
			zeroCount = 0;
			column = 0;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(singularValues[i]) < 0.0001)
				{
					column = i;
					zeroCount++;
				}
			}

			if (zeroCount > 0)
			{
				if (zeroCount > 1)
				{
					u = Matrix3x32.Identity;
				}
				else
				{
					// With one zero value, the other columns of T·L are scaled by 1/σ. The zero
					// column becomes the normalized cross product of the other two, taken in index
					// order.
					u = Matrix3x32.Multiply(TInput, L);
					for (int j = 0; j < 3; j++)
					{
						if (j!= column)
						{
							for (int i = 0; i < 3; i++)
							{
								u[i, j] *= (1 / singularValues[j]);
							}
						}
					}
					Vector3d[] otherColumns = new Vector3d[2];
					int otherCount = 0;

					for (int i = 0; i < 3; i++)
					{
						if (i != column)
						{
							otherColumns[otherCount++] = new Vector3d(u[0, i], u[1, i], u[2, i]);
						}
					}

					Vector3d normal = (otherColumns[0].Cross(otherColumns[1]));
					normal.Normalize();
					u[0, column] = normal[0];
					u[1, column] = normal[1];
					u[2, column] = normal[2];
				}
			}
			else
			{
				// Full rank: u = T·L·diag(1/σ).
				Vector3d inverseSingularValues = new Vector3d(1 / singularValues.x, 1 / singularValues.y, 1 / singularValues.z);
				u = Matrix3x32.Multiply(TInput, L);
				for (int j = 0; j < 3; j++)
				{
					for (int i = 0; i < 3; i++)
					{
						u[i, j] *= inverseSingularValues[j];
					}
				}
			}

			// The reflection is moved into the smallest singular value, so u stays a
			// rotation while u * diag * vTransposed is unchanged.
			if (u.Determinant < 0)
			{
				// Example: T = diag(1,1,-1) gives L = I, σ = (1,1,1) and u = diag(1,1,-1). The tie
				// picks index 0, so σ becomes (-1,1,1) and u becomes diag(-1,1,-1).
				double minv = double.PositiveInfinity;

				column = 0;
				for (int i = 0; i < 3; i++)
				{
					if (singularValues[i] < minv)
					{
						column = i;
						minv = singularValues[i];
					}
				}

				singularValues[column] = - singularValues[column];

				u[0, column] = -u[0, column];
				u[1, column] = -u[1, column];
				u[2, column] = -u[2, column];
			}
		}
	}
}
