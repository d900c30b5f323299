/*
 * A 3x3 single-precision matrix value type whose nine public fields are named by row then column,
 * with vectors treated as columns so that Multiply(matrix, vector) dots each row with the vector.
 * Two storage views coexist: the fields and the float[,] constructor are row-major, while the
 * float[] constructor and both indexers map through the column-major flat index row + column * 3.
 * Inversion is computed once in TryInvert from the adjugate and determinant, and the Inverse
 * property wraps it. Factory methods build 2D homogeneous translation and scale, 3D axis rotations
 * from degrees, and a rotation through FloatQuaternion.
 */
using System;

namespace Common.Mathematics.LinearAlgebra
{
    /// <summary>
    /// Being a struct, default(Matrix3x3) and new Matrix3x3() are the zero matrix, not Identity;
    /// assignment copies all nine fields, and mutators such as SetRow change only the instance they
    /// are called on.
    /// </summary>
    public struct Matrix3x3
    {
        /// <summary>
        /// Ones on the diagonal and zeros elsewhere; TryInvert also falls back to this value when
        /// the matrix is singular.
        /// </summary>
        public static readonly Matrix3x3 Identity = new Matrix3x3(1f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 1f);
        /// <summary>
        /// Field names give row then column: M01 is row 0, column 1, which is why Multiply with a
        /// vector pairs M00, M01, M02 with X, Y, Z.
        /// </summary>
        public float M00;
        public float M01;
        public float M02;
        public float M10;
        public float M11;
        public float M12;
        public float M20;
        public float M21;
        public float M22;
        /// <summary>
        /// Arguments are taken row by row, so the third argument lands in row 0, column 2;
        /// CreateTranslation relies on this to put the offset in the last column.
        /// </summary>
        public Matrix3x3(float m00, float m01, float m02, float m10, float m11, float m12, float m20, float m21, float m22)
        {
            this.M00 = m00;
            this.M01 = m01;
            this.M02 = m02;
            this.M10 = m10;
            this.M11 = m11;
            this.M12 = m12;
            this.M20 = m20;
            this.M21 = m21;
            this.M22 = m22;
        }
        /// <summary>
        /// Fills every entry, diagonal included, with the same value; new Matrix3x3(0f) is the zero
        /// matrix.
        /// </summary>
        public Matrix3x3(float value)
        {
            this.M00 = value;
            this.M01 = value;
            this.M02 = value;
            this.M10 = value;
            this.M11 = value;
            this.M12 = value;
            this.M20 = value;
            this.M21 = value;
            this.M22 = value;
        }
        /// <summary>
        /// Reads values[row, column] row-major; the array must be at least 3 by 3 or indexing
        /// throws, and any further entries are ignored.
        /// </summary>
        public Matrix3x3(float[,] values)
        {
            this.M00 = values[0, 0];
            this.M01 = values[0, 1];
            this.M02 = values[0, 2];
            this.M10 = values[1, 0];
            this.M11 = values[1, 1];
            this.M12 = values[1, 2];
            this.M20 = values[2, 0];
            this.M21 = values[2, 1];
            this.M22 = values[2, 2];
        }
        /// <summary>
        /// Reads a flat column-major array: values[0..2] is column 0, values[3..5] column 1,
        /// values[6..8] column 2, matching the single-index indexer. Example: {1,2,3,4,5,6,7,8,9}
        /// gives row 0 = 1, 4, 7. Fewer than nine elements throws.
        /// </summary>
        public Matrix3x3(float[] values)
        {
            this.M00 = values[0];
            this.M01 = values[3];
            this.M02 = values[6];
            this.M10 = values[1];
            this.M11 = values[4];
            this.M12 = values[7];
            this.M20 = values[2];
            this.M21 = values[5];
            this.M22 = values[8];
        }
        /// <summary>
        /// Copies each field; plain assignment of the struct gives the same result.
        /// </summary>
        public Matrix3x3(Matrix3x3 matrix)
        {
            this.M00 = matrix.M00;
            this.M01 = matrix.M01;
            this.M02 = matrix.M02;
            this.M10 = matrix.M10;
            this.M11 = matrix.M11;
            this.M12 = matrix.M12;
            this.M20 = matrix.M20;
            this.M21 = matrix.M21;
            this.M22 = matrix.M22;
        }
        /// <summary>
        /// Sum of the diagonal entries; Identity gives 3.
        /// </summary>
        public float Trace
        {
            get
            {
                return this.M00 + this.M11 + this.M22;
            }
        }
        /// <summary>
        /// Flat column-major access, index = row + column * 3, in the same order as the float[]
        /// constructor: index 1 is M10 and index 3 is M01. Only 0 through 8 are accepted; anything
        /// else throws IndexOutOfRangeException from both get and set.
        /// </summary>
        public float this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0:
                        {
                            return this.M00;
                        }
                    case 1:
                        {
                            return this.M10;
                        }
                    case 2:
                        {
                            return this.M20;
                        }
                    case 3:
                        {
                            return this.M01;
                        }
                    case 4:
                        {
                            return this.M11;
                        }
                    case 5:
                        {
                            return this.M21;
                        }
                    case 6:
                        {
                            return this.M02;
                        }
                    case 7:
                        {
                            return this.M12;
                        }
                    case 8:
                        {
                            return this.M22;
                        }
                    default:
                        {
                            throw new IndexOutOfRangeException("Matrix3x3f index out of range: " + index);
                        }
                }
            }
            set
            {
                switch (index)
                {
                    case 0:
                        {
                            this.M00 = value;
                            break;
                        }
                    case 1:
                        {
                            this.M10 = value;
                            break;
                        }
                    case 2:
                        {
                            this.M20 = value;
                            break;
                        }
                    case 3:
                        {
                            this.M01 = value;
                            break;
                        }
                    case 4:
                        {
                            this.M11 = value;
                            break;
                        }
                    case 5:
                        {
                            this.M21 = value;
                            break;
                        }
                    case 6:
                        {
                            this.M02 = value;
                            break;
                        }
                    case 7:
                        {
                            this.M12 = value;
                            break;
                        }
                    case 8:
                        {
                            this.M22 = value;
                            break;
                        }
                    default:
                        {
                            throw new IndexOutOfRangeException("Matrix3x3f index out of range: " + index);
                        }
                }
            }
        }
        public float this[int row, int column]
        {
            get
            {
                // Converts to the same column-major flat index as the single indexer, so (row 1,
                // column 0) gives 1 and reaches M10, and (0, 2) gives 6 and reaches M02.
                int i = row + column * 3;
                switch (i)
                {
                    case 0:
                        {
                            return this.M00;
                        }
                    case 1:
                        {
                            return this.M10;
                        }
                    case 2:
                        {
                            return this.M20;
                        }
                    case 3:
                        {
                            return this.M01;
                        }
                    case 4:
                        {
                            return this.M11;
                        }
                    case 5:
                        {
                            return this.M21;
                        }
                    case 6:
                        {
                            return this.M02;
                        }
                    case 7:
                        {
                            return this.M12;
                        }
                    case 8:
                        {
                            return this.M22;
                        }
                    default:
                        {
                            // The message reports the combined index, not the row and column that
                            // were passed in.
                            throw new IndexOutOfRangeException("Matrix3x3f index out of range: " + i);
                        }
                }
            }
            set
            {
                // Same mapping as the getter; setting on a struct changes only the instance it is
                // called on.
                int i = row + column * 3;
                switch (i)
                {
                    case 0:
                        {
                            this.M00 = value;
                            break;
                        }
                    case 1:
                        {
                            this.M10 = value;
                            break;
                        }
                    case 2:
                        {
                            this.M20 = value;
                            break;
                        }
                    case 3:
                        {
                            this.M01 = value;
                            break;
                        }
                    case 4:
                        {
                            this.M11 = value;
                            break;
                        }
                    case 5:
                        {
                            this.M21 = value;
                            break;
                        }
                    case 6:
                        {
                            this.M02 = value;
                            break;
                        }
                    case 7:
                        {
                            this.M12 = value;
                            break;
                        }
                    case 8:
                        {
                            this.M22 = value;
                            break;
                        }
                    default:
                        {
                            throw new IndexOutOfRangeException("Matrix3x3f index out of range: " + i);
                        }
                }
            }
        }
        /// <summary>
        /// Returns a new matrix with rows and columns swapped; the diagonal stays in place and this
        /// instance is unchanged.
        /// </summary>
        public Matrix3x3 Transpose
        {
            get
            {
                return new Matrix3x3
                {
                    M00 = this.M00,
                    M01 = this.M10,
                    M02 = this.M20,
                    M10 = this.M01,
                    M11 = this.M11,
                    M12 = this.M21,
                    M20 = this.M02,
                    M21 = this.M12,
                    M22 = this.M22
                };
            }
        }
        /// <summary>
        /// Cofactor expansion along row 0. Each cofactor already carries its sign: cofactor1 is
        /// written M12*M20 - M10*M22, the negated minor. Example: the diagonal 2, 2, 1 gives 2 *
        /// (2*1 - 0) = 4.
        /// </summary>
        public float Determinant
        {
            get
            {
                float cofactor0 = this.M11 * this.M22 - this.M12 * this.M21;
                float cofactor1 = this.M12 * this.M20 - this.M10 * this.M22;
                float cofactor2 = this.M10 * this.M21 - this.M11 * this.M20;
                return this.M00 * cofactor0 + this.M01 * cofactor1 + this.M02 * cofactor2;
            }
        }
        /// <summary>
        /// Discards the success flag from TryInvert, so a singular matrix yields Identity here
        /// rather than an error; call TryInvert directly when the caller must know.
        /// </summary>
        public Matrix3x3 Inverse
        {
            get
            {
                Matrix3x3 result;
                this.TryInvert(out result);
                return result;
            }
        }
        /// <summary>
        /// Entry-by-entry sum; Subtract below mirrors it with differences.
        /// </summary>
        public static Matrix3x3 Add(Matrix3x3 left, Matrix3x3 right)
        {
            return new Matrix3x3
            {
                M00 = left.M00 + right.M00,
                M01 = left.M01 + right.M01,
                M02 = left.M02 + right.M02,
                M10 = left.M10 + right.M10,
                M11 = left.M11 + right.M11,
                M12 = left.M12 + right.M12,
                M20 = left.M20 + right.M20,
                M21 = left.M21 + right.M21,
                M22 = left.M22 + right.M22
            };
        }
        public static Matrix3x3 Subtract(Matrix3x3 left, Matrix3x3 right)
        {
            return new Matrix3x3
            {
                M00 = left.M00 - right.M00,
                M01 = left.M01 - right.M01,
                M02 = left.M02 - right.M02,
                M10 = left.M10 - right.M10,
                M11 = left.M11 - right.M11,
                M12 = left.M12 - right.M12,
                M20 = left.M20 - right.M20,
                M21 = left.M21 - right.M21,
                M22 = left.M22 - right.M22
            };
        }
        /// <summary>
        /// Each entry is a row of left dotted with a column of right. Applied to a column vector,
        /// the product performs right first and then left, so Multiply(A, B) and Multiply(B, A)
        /// differ in general.
        /// </summary>
        public static Matrix3x3 Multiply(Matrix3x3 left, Matrix3x3 right)
        {
            return new Matrix3x3
            {
                M00 = left.M00 * right.M00 + left.M01 * right.M10 + left.M02 * right.M20,
                M01 = left.M00 * right.M01 + left.M01 * right.M11 + left.M02 * right.M21,
                M02 = left.M00 * right.M02 + left.M01 * right.M12 + left.M02 * right.M22,
                M10 = left.M10 * right.M00 + left.M11 * right.M10 + left.M12 * right.M20,
                M11 = left.M10 * right.M01 + left.M11 * right.M11 + left.M12 * right.M21,
                M12 = left.M10 * right.M02 + left.M11 * right.M12 + left.M12 * right.M22,
                M20 = left.M20 * right.M00 + left.M21 * right.M10 + left.M22 * right.M20,
                M21 = left.M20 * right.M01 + left.M21 * right.M11 + left.M22 * right.M21,
                M22 = left.M20 * right.M02 + left.M21 * right.M12 + left.M22 * right.M22
            };
        }
        /// <summary>
        /// Treats value as a column vector: each output component is one matrix row dotted with (X,
        /// Y, Z). With CreateTranslation the input Z acts as the homogeneous weight, so Z = 1 moves
        /// a point and Z = 0 leaves a direction unmoved.
        /// </summary>
        public static Vector32 Multiply(Matrix3x3 matrix, Vector32 value)
        {
            return new Vector32
            {
                X = matrix.M00 * value.X + matrix.M01 * value.Y + matrix.M02 * value.Z,
                Y = matrix.M10 * value.X + matrix.M11 * value.Y + matrix.M12 * value.Z,
                Z = matrix.M20 * value.X + matrix.M21 * value.Y + matrix.M22 * value.Z
            };
        }
        /// <summary>
        /// Scales all nine entries, including the homogeneous row of a 2D transform, so scaling a
        /// translation matrix also changes its M22.
        /// </summary>
        public static Matrix3x3 Multiply(Matrix3x3 left, float scale)
        {
            return new Matrix3x3
            {
                M00 = left.M00 * scale,
                M01 = left.M01 * scale,
                M02 = left.M02 * scale,
                M10 = left.M10 * scale,
                M11 = left.M11 * scale,
                M12 = left.M12 * scale,
                M20 = left.M20 * scale,
                M21 = left.M21 * scale,
                M22 = left.M22 * scale
            };
        }
        /// <summary>
        /// Exact float comparison of all nine entries: 0 and -0 compare equal, and any NaN entry
        /// makes the matrix unequal even to itself.
        /// </summary>
        public static bool Equality(Matrix3x3 left, Matrix3x3 right)
        {
            return left.M00 == right.M00 && left.M01 == right.M01 && left.M02 == right.M02 && left.M10 == right.M10 && left.M11 == right.M11 && left.M12 == right.M12 && left.M20 == right.M20 && left.M21 == right.M21 && left.M22 == right.M22;
        }
        /// <summary>
        /// True when any entry differs under !=, so a NaN entry makes this true even when both
        /// arguments are the same matrix.
        /// </summary>
        public static bool Inequality(Matrix3x3 left, Matrix3x3 right)
        {
            return left.M00 != right.M00 || left.M01 != right.M01 || left.M02 != right.M02 || left.M10 != right.M10 || left.M11 != right.M11 || left.M12 != right.M12 || left.M20 != right.M20 || left.M21 != right.M21 || left.M22 != right.M22;
        }
        /// <summary>
        /// Only a boxed Matrix3x3 can match; any other type or null returns false.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is Matrix3x3 && Matrix3x3.Equality(this, (Matrix3x3)obj);
        }
        public bool IsEqualTo(Matrix3x3 other)
        {
            return Matrix3x3.Equality(this, other);
        }
        /// <summary>
        /// Absolute, inclusive per-entry tolerance with no relative scaling: with tolerance 0.001,
        /// entries 1.0 and 1.0009 match. A NaN on either side fails the comparison, as does a
        /// negative tolerance.
        /// </summary>
        public bool IsApproximatelyEqual(Matrix3x3 matrix, float tolerance)
        {
            return Math.Abs(this.M00 - matrix.M00) <= tolerance && Math.Abs(this.M10 - matrix.M10) <= tolerance && Math.Abs(this.M20 - matrix.M20) <= tolerance && Math.Abs(this.M01 - matrix.M01) <= tolerance && Math.Abs(this.M11 - matrix.M11) <= tolerance && Math.Abs(this.M21 - matrix.M21) <= tolerance && Math.Abs(this.M02 - matrix.M02) <= tolerance && Math.Abs(this.M12 - matrix.M12) <= tolerance && Math.Abs(this.M22 - matrix.M22) <= tolerance;
        }
        public override int GetHashCode()
        {
            // XORs the hashes of the nine entries read through the column-major indexer. Because
            // XOR ignores order, matrices holding the same entries in different places, such as a
            // matrix and its transpose, hash alike.
            int hash = 0;
            for (int i = 0; i < 9; i++)
            {
                hash ^= this[i].GetHashCode();
            }
            return hash;
        }
        public override string ToString()
        {
            // Writes rows top to bottom with commas between entries and a newline between rows;
            // each float is formatted by its own ToString, so the decimal separator follows the
            // current culture.
            return string.Concat(new object[]
            {
                this[0, 0],
                ",",
                this[0, 1],
                ",",
                this[0, 2],
                "\n",
                this[1, 0],
                ",",
                this[1, 1],
                ",",
                this[1, 2],
                "\n",
                this[2, 0],
                ",",
                this[2, 1],
                ",",
                this[2, 2]
            });
        }
        /// <summary>
        /// Computes the adjugate, the transposed cofactor matrix, straight into inverse, then
        /// divides it by the determinant. On failure inverse is set to Identity and the return is
        /// false.
        /// </summary>
        public bool TryInvert(out Matrix3x3 inverse)
        {
            inverse.M00 = this.M11 * this.M22 - this.M12 * this.M21;
            inverse.M01 = this.M02 * this.M21 - this.M01 * this.M22;
            inverse.M02 = this.M01 * this.M12 - this.M02 * this.M11;
            inverse.M10 = this.M12 * this.M20 - this.M10 * this.M22;
            inverse.M11 = this.M00 * this.M22 - this.M02 * this.M20;
            inverse.M12 = this.M02 * this.M10 - this.M00 * this.M12;
            inverse.M20 = this.M10 * this.M21 - this.M11 * this.M20;
            inverse.M21 = this.M01 * this.M20 - this.M00 * this.M21;
            inverse.M22 = this.M00 * this.M11 - this.M01 * this.M10;
            // Row 0 of this times column 0 of the adjugate, which equals the value the Determinant
            // property computes, reusing the cofactors already stored in inverse.
            float determinant = this.M00 * inverse.M00 + this.M01 * inverse.M10 + this.M02 * inverse.M20;
            bool result;
            // Determinants whose magnitude is at most 1E-06 count as singular; this cut-off is
            // absolute, so a diagonal of 0.005, determinant 1.25E-07, returns false.
            if (Math.Abs(determinant) <= 1E-06f)
            {
                inverse = Matrix3x3.Identity;
                result = false;
            }
            else
            {
                // One reciprocal multiplied into all nine entries. Example: diagonal 2, 2, 1 gives
                // adjugate diagonal 2, 2, 4 and determinant 4, so the inverse diagonal is 0.5,
                // 0.5, 1.
                float inverseDeterminant = 1f / determinant;
                inverse.M00 *= inverseDeterminant;
                inverse.M01 *= inverseDeterminant;
                inverse.M02 *= inverseDeterminant;
                inverse.M10 *= inverseDeterminant;
                inverse.M11 *= inverseDeterminant;
                inverse.M12 *= inverseDeterminant;
                inverse.M20 *= inverseDeterminant;
                inverse.M21 *= inverseDeterminant;
                inverse.M22 *= inverseDeterminant;
                result = true;
            }
            return result;
        }
        /// <summary>
        /// Reads entries (0, column), (1, column), (2, column) through the two-index indexer; a
        /// column outside 0 to 2 throws IndexOutOfRangeException.
        /// </summary>
        public Vector32 GetColumn(int column)
        {
            return new Vector32(this[0, column], this[1, column], this[2, column]);
        }
        /// <summary>
        /// Writes through the two-index indexer, changing only this instance; a column outside 0 to
        /// 2 throws on the first write, before anything is stored.
        /// </summary>
        public void SetColumn(int column, Vector32 value)
        {
            this[0, column] = value.X;
            this[1, column] = value.Y;
            this[2, column] = value.Z;
        }
        /// <summary>
        /// Reads columns 0 to 2 of the given row; a row outside 0 to 2 ends in
        /// IndexOutOfRangeException.
        /// </summary>
        public Vector32 GetRow(int row)
        {
            return new Vector32(this[row, 0], this[row, 1], this[row, 2]);
        }
        /// <summary>
        /// Writes X, Y, Z into columns 0, 1, 2 in that order. A row outside 0 to 2 throws, but for
        /// row 3 the combined indices 3 and 6 are valid, so M01 and M02 are overwritten before the
        /// third write throws.
        /// </summary>
        public void SetRow(int row, Vector32 value)
        {
            this[row, 0] = value.X;
            this[row, 1] = value.Y;
            this[row, 2] = value.Z;
        }
        public Matrix4x42 ToMatrix4x4()
        {
            // Passes the three rows, each followed by 0, then four more zeros, so every added
            // entry, the last one included, is 0.
            return new Matrix4x42(this.M00, this.M01, this.M02, 0f, this.M10, this.M11, this.M12, 0f, this.M20, this.M21, this.M22, 0f, 0f, 0f, 0f, 0f);
        }
        public static Matrix3x3 CreateTranslation(Vector2f value)
        {
            // 2D homogeneous translation: the offset sits in column 2, so multiplying (x, y, 1)
            // gives (x + value.X, y + value.Y, 1).
            return new Matrix3x3(1f, 0f, value.X, 0f, 1f, value.Y, 0f, 0f, 1f);
        }
        public static Matrix3x3 CreateScale(Vector2f value)
        {
            // Scales x and y independently and keeps the homogeneous entry M22 at 1.
            return new Matrix3x3(value.X, 0f, 0f, 0f, value.Y, 0f, 0f, 0f, 1f);
        }
        public static Matrix3x3 CreateScale(float scale)
        {
            // Uniform 2D scale; only x and y are scaled and M22 stays 1, so the determinant is
            // scale squared.
            return new Matrix3x3(scale, 0f, 0f, 0f, scale, 0f, 0f, 0f, 1f);
        }
        /// <summary>
        /// Converts degrees to radians in double, then casts the sine and cosine to float. Rotates
        /// in the y-z plane for column vectors: 90 degrees takes (0, 1, 0) to about (0, 0, 1).
        /// </summary>
        public static Matrix3x3 CreateRotationX(double degrees)
        {
            float cos = (float)Math.Cos(degrees * Math.PI / 180.0);
            float sin = (float)Math.Sin(degrees * Math.PI / 180.0);
            return new Matrix3x3(1f, 0f, 0f, 0f, cos, -sin, 0f, sin, cos);
        }
        /// <summary>
        /// Sign placement differs from the X and Z rotations: +sin sits in row 0 and -sin in row 2,
        /// so 90 degrees takes (0, 0, 1) to about (1, 0, 0).
        /// </summary>
        public static Matrix3x3 CreateRotationY(double degrees)
        {
            float cos = (float)Math.Cos(degrees * Math.PI / 180.0);
            float sin = (float)Math.Sin(degrees * Math.PI / 180.0);
            return new Matrix3x3(cos, 0f, sin, 0f, 1f, 0f, -sin, 0f, cos);
        }
        /// <summary>
        /// Rotates in the x-y plane. At 90 degrees cos is about 6E-17 rather than exactly 0, so (1,
        /// 0, 0) becomes about (6E-17, 1, 0); compare such results with IsApproximatelyEqual.
        /// </summary>
        public static Matrix3x3 CreateRotationZ(double degrees)
        {
            float cos = (float)Math.Cos(degrees * Math.PI / 180.0);
            float sin = (float)Math.Sin(degrees * Math.PI / 180.0);
            return new Matrix3x3(cos, -sin, 0f, sin, cos, 0f, 0f, 0f, 1f);
        }
        /// <summary>
        /// Delegates entirely to FloatQuaternion, turning the angles, in degrees, into a quaternion
        /// and then into a matrix; the order in which the axes apply is decided there.
        /// </summary>
        public static Matrix3x3 CreateFromRotationVector(Vector32 eulerDegrees)
        {
            return FloatQuaternion.FromEulerDegrees(eulerDegrees).ToRotationMatrix();
        }
    }
}
