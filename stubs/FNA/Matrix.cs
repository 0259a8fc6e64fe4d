// Stand-in for FNA's Microsoft.Xna.Framework.Matrix (FNA is served by no registry here):
// a 4x4 float matrix for row vectors (v * M), translation in the fourth row.
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Unlike FNA's Matrix, this struct defines no == or Equals of its own and no addition or
    /// Translation members, so comparing two matrices falls to the default struct equality.
    /// </summary>
    [Serializable]
    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public static Matrix Identity
        {
            get { return new Matrix { M11 = 1, M22 = 1, M33 = 1, M44 = 1 }; }
        }

        public static Matrix CreateTranslation(Vector3 position)
        {
            Matrix m = Identity;
            m.M41 = position.X; m.M42 = position.Y; m.M43 = position.Z;
            return m;
        }

        public static Matrix CreateScale(float scale)
        {
            return new Matrix { M11 = scale, M22 = scale, M33 = scale, M44 = 1 };
        }

        /// <summary>Maps the box left..right, bottom..top, near..far to clip space (-1..1, -1..1, 0..1).</summary>
        public static Matrix CreateOrthographicOffCenter(float left, float right, float bottom, float top, float zNearPlane, float zFarPlane)
        {
            Matrix m = Identity;
            m.M11 = 2f / (right - left);
            m.M22 = 2f / (top - bottom);
            m.M33 = 1f / (zNearPlane - zFarPlane);
            m.M41 = (left + right) / (left - right);
            m.M42 = (top + bottom) / (bottom - top);
            m.M43 = zNearPlane / (zNearPlane - zFarPlane);
            return m;
        }

        /// <summary>The inverse by Gauss-Jordan elimination with partial pivoting.</summary>
        public static Matrix Invert(Matrix matrix)
        {
            Matrix result = Identity;
            for (int column = 0; column < 4; column++)
            {
                int pivot = column;
                for (int row = column + 1; row < 4; row++)
                    if (Math.Abs(matrix[row, column]) > Math.Abs(matrix[pivot, column]))
                        pivot = row;
                for (int k = 0; k < 4; k++)
                {
                    float t = matrix[column, k]; matrix[column, k] = matrix[pivot, k]; matrix[pivot, k] = t;
                    t = result[column, k]; result[column, k] = result[pivot, k]; result[pivot, k] = t;
                }
                float scale = 1f / matrix[column, column];
                for (int k = 0; k < 4; k++)
                {
                    matrix[column, k] *= scale;
                    result[column, k] *= scale;
                }
                for (int row = 0; row < 4; row++)
                {
                    if (row == column)
                        continue;
                    float factor = matrix[row, column];
                    for (int k = 0; k < 4; k++)
                    {
                        matrix[row, k] -= factor * matrix[column, k];
                        result[row, k] -= factor * result[column, k];
                    }
                }
            }
            return result;
        }

        public static Matrix CreateTranslation(float x, float y, float z) { return CreateTranslation(new Vector3(x, y, z)); }

        public static Matrix CreateRotationZ(float radians)
        {
            Matrix m = Identity;
            float c = (float)Math.Cos(radians), s = (float)Math.Sin(radians);
            m.M11 = c; m.M12 = s; m.M21 = -s; m.M22 = c;
            return m;
        }

        /// <summary>
        /// Any row and column past 0..3 lands on M44 here, and the indexer is private; FNA's
        /// matching indexer is public and throws ArgumentOutOfRangeException out of range.
        /// </summary>
        float this[int row, int column]
        {
            get
            {
                switch (row * 4 + column)
                {
                    case 0: return M11; case 1: return M12; case 2: return M13; case 3: return M14;
                    case 4: return M21; case 5: return M22; case 6: return M23; case 7: return M24;
                    case 8: return M31; case 9: return M32; case 10: return M33; case 11: return M34;
                    case 12: return M41; case 13: return M42; case 14: return M43; default: return M44;
                }
            }
            set
            {
                switch (row * 4 + column)
                {
                    case 0: M11 = value; break; case 1: M12 = value; break; case 2: M13 = value; break; case 3: M14 = value; break;
                    case 4: M21 = value; break; case 5: M22 = value; break; case 6: M23 = value; break; case 7: M24 = value; break;
                    case 8: M31 = value; break; case 9: M32 = value; break; case 10: M33 = value; break; case 11: M34 = value; break;
                    case 12: M41 = value; break; case 13: M42 = value; break; case 14: M43 = value; break; default: M44 = value; break;
                }
            }
        }

        public static Matrix operator *(Matrix a, Matrix b)
        {
            Matrix result = new Matrix();
            for (int row = 0; row < 4; row++)
                for (int column = 0; column < 4; column++)
                {
                    float sum = 0;
                    for (int k = 0; k < 4; k++)
                        sum += a[row, k] * b[k, column];
                    result[row, column] = sum;
                }
            return result;
        }
    }
}
