/*
 * Represents 2D affine transforms as 3x3 double matrices that act on row vectors, so translation
 * sits in the third row and a product A * B applies A first, then B. Static factories build
 * translation, scaling and rotation matrices, and the composite builders chain them through the
 * matrix product. Decompose reads the same pieces back out. Conversions to and from
 * System.Drawing.Drawing2D.Matrix copy only the six affine entries. Equality compares the nine
 * entries one by one through MathLib.CompareScalar, and Inverse relies on Determinant and the
 * scalar division operator.
 */
using System;


namespace Valvilio
{
    /// <summary>
    /// A value type with public mutable fields, so each copy is independent and changing a copy
    /// leaves the original unchanged.
    /// </summary>
    public struct Mat3 : IEquatable<Mat3>
    {

        /// <summary>
        /// Arguments are in row-major order: the first digit of each name is the row and the second
        /// is the column.
        /// </summary>
        public Mat3(double __11, double __12, double __13,
                double __21, double __22, double __23,
                double __31, double __32, double __33)
        {
            _11 = __11;
            _12 = __12;
            _13 = __13;
            _21 = __21;
            _22 = __22;
            _23 = __23;
            _31 = __31;
            _32 = __32;
            _33 = __33;
        }
        /// <summary>
        /// Elements lists m11, m12, m21, m22, dx and dy, which fill the first two columns row by
        /// row. The third column is set to (0, 0, 1) so the result stays affine.
        /// </summary>
        public Mat3(System.Drawing.Drawing2D.Matrix m)
        {
            _11 = m.Elements[0];
            _12 = m.Elements[1];
            _13 = 0;
            _21 = m.Elements[2];
            _22 = m.Elements[3];
            _23 = 0;
            _31 = m.Elements[4];
            _32 = m.Elements[5];
            _33 = 1;
        }

        /// <summary>
        /// The offset goes in the third row because points are row vectors (x, y, 1) multiplied on
        /// the left, so (px, py, 1) times this gives (px + t.x, py + t.y, 1).
        /// </summary>
        public static Mat3 Translation(Vec2 t)
        {
            return new Mat3(1, 0, 0,
                            0, 1, 0,
                            t.x, t.y, 1);
        }
        public static Mat3 Translation(double x, double y)
        {
            return new Mat3(1, 0, 0,
                            0, 1, 0,
                            x, y, 1);
        }

        public static Mat3 Scaling(Vec2 s)
        {
            return new Mat3(s.x, 0, 0,
                            0, s.y, 0,
                            0, 0, 1);
        }
        public static Mat3 Scaling(double x, double y)
        {
            return new Mat3(x, 0, 0,
                            0, y, 0,
                            0, 0, 1);
        }

        /// <summary>
        /// r is in radians, as System.Math.Sin and Cos expect. With row vectors the point (1, 0)
        /// maps to (cos r, sin r), so r = π/2 sends it to (0, 1).
        /// </summary>
        public static Mat3 Rotation(double r)
        {
            double bp = System.Math.Sin(r), p = System.Math.Cos(r);
            return new Mat3(p, bp, 0,
                           -bp, p, 0,
                            0, 0, 1);
        }

        /// <summary>
        /// Read left to right: move center to the origin, rotate, then move back, so center itself
        /// maps to center.
        /// </summary>
        public static Mat3 RotationAround(Vec2 center, double r)
        {
            return Translation(-center) * Rotation(r) * Translation(center);
        }

        /// <summary>
        /// Applies scale, then rotation, then translation. For example, s = (2, 2), r = 0 and t =
        /// (5, 0) send (1, 0) first to (2, 0) and then to (7, 0).
        /// </summary>
        public static Mat3 Transformation(Vec2 t, Vec2 s, double r)
        {
            return Scaling(s) * Rotation(r) * Translation(t);
        }

        public static implicit operator System.Drawing.Drawing2D.Matrix(Mat3 m)
        {
            // Only the first two columns are passed, narrowed to float, so _13, _23 and _33 are
            // dropped and any precision beyond float is lost.
            return new System.Drawing.Drawing2D.Matrix((float)m._11, (float)m._12, (float)m._21, (float)m._22, (float)m._31, (float)m._32);
        }


        public override int GetHashCode()
        {
            // Sums the nine element hashes, so two matrices whose entries are a permutation of
            // each other get the same hash.
            return _11.GetHashCode() + _12.GetHashCode() + _13.GetHashCode() + _21.GetHashCode() + _22.GetHashCode() + _23.GetHashCode() + _31.GetHashCode() + _32.GetHashCode() + _33.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            return obj is Mat3 && Equals((Mat3)obj);
        }
        /// <summary>
        /// All nine entries must compare as 0 under MathLib.CompareScalar. The operators below
        /// repeat the same per-element test rather than calling this method.
        /// </summary>
        public bool Equals(Mat3 o)
        {
            return MathLib.CompareScalar(_11, o._11) == 0 &&
                    MathLib.CompareScalar(_12, o._12) == 0 &&
                    MathLib.CompareScalar(_13, o._13) == 0 &&
                    MathLib.CompareScalar(_21, o._21) == 0 &&
                    MathLib.CompareScalar(_22, o._22) == 0 &&
                    MathLib.CompareScalar(_23, o._23) == 0 &&
                    MathLib.CompareScalar(_31, o._31) == 0 &&
                    MathLib.CompareScalar(_32, o._32) == 0 &&
                    MathLib.CompareScalar(_33, o._33) == 0;
        }
        public static bool operator ==(Mat3 a, Mat3 b)
        {
            return MathLib.CompareScalar(a._11, b._11) == 0 &&
                    MathLib.CompareScalar(a._12, b._12) == 0 &&
                    MathLib.CompareScalar(a._13, b._13) == 0 &&
                    MathLib.CompareScalar(a._21, b._21) == 0 &&
                    MathLib.CompareScalar(a._22, b._22) == 0 &&
                    MathLib.CompareScalar(a._23, b._23) == 0 &&
                    MathLib.CompareScalar(a._31, b._31) == 0 &&
                    MathLib.CompareScalar(a._32, b._32) == 0 &&
                    MathLib.CompareScalar(a._33, b._33) == 0;
        }
        /// <summary>
        /// The element-by-element negation of ==, which is true as soon as any pair compares
        /// non-zero.
        /// </summary>
        public static bool operator !=(Mat3 a, Mat3 b)
        {
            return MathLib.CompareScalar(a._11, b._11) != 0 ||
                    MathLib.CompareScalar(a._12, b._12) != 0 ||
                    MathLib.CompareScalar(a._13, b._13) != 0 ||
                    MathLib.CompareScalar(a._21, b._21) != 0 ||
                    MathLib.CompareScalar(a._22, b._22) != 0 ||
                    MathLib.CompareScalar(a._23, b._23) != 0 ||
                    MathLib.CompareScalar(a._31, b._31) != 0 ||
                    MathLib.CompareScalar(a._32, b._32) != 0 ||
                    MathLib.CompareScalar(a._33, b._33) != 0;
        }

        /// <summary>
        /// Replaces the whole value in place. If this is called on a struct copy, such as one
        /// returned from a property, the change does not reach the source.
        /// </summary>
        public void Transpose()
        {
            this = this.Transposed;
        }
        public Mat3 Transposed
        {
            get { return new Mat3(_11, _21, _31, _12, _22, _32, _13, _23, _33); }
        }
        public Mat3 Inverse
        {
            get
            {
                // Each T entry is the cofactor of the transposed position, so T is the adjugate,
                // and dividing it by the determinant gives the inverse. For Scaling(2, 4), T is
                // diag(4, 2, 8) and Determinant is 8, which gives diag(0.5, 0.25, 1). A
                // determinant of 0 is not checked, so the double division then yields infinite or
                // NaN entries.
                Mat3 T;
                T._11 = _22 * _33 - _23 * _32;
                T._12 = _13 * _32 - _12 * _33;
                T._13 = _12 * _23 - _13 * _22;
                T._21 = _23 * _31 - _21 * _33;
                T._22 = _11 * _33 - _13 * _31;
                T._23 = _13 * _21 - _11 * _23;
                T._31 = _21 * _32 - _22 * _31;
                T._32 = _12 * _31 - _11 * _32;
                T._33 = _11 * _22 - _12 * _21;
                return T / Determinant;
            }
        }

        /// <summary>
        /// Uses a flat row-major index: 0–2 is the first row, 3–5 the second and 6–8 the third.
        /// Outside 0–8 the getter returns 0 and the setter does nothing.
        /// </summary>
        public double this[int i]
        {
            get
            {
                switch (i)
                {
                    case 0: return _11;
                    case 1: return _12;
                    case 2: return _13;
                    case 3: return _21;
                    case 4: return _22;
                    case 5: return _23;
                    case 6: return _31;
                    case 7: return _32;
                    case 8: return _33;
                }
                return 0;
            }
            set
            {
                switch (i)
                {
                    case 0: _11 = value; return;
                    case 1: _12 = value; return;
                    case 2: _13 = value; return;
                    case 3: _21 = value; return;
                    case 4: _22 = value; return;
                    case 5: _23 = value; return;
                    case 6: _31 = value; return;
                    case 7: _32 = value; return;
                    case 8: _33 = value; return;
                }
            }
        }
        public double Determinant
        {
            // Expands by cofactors along the first row. For an affine matrix this reduces to _11 *
            // _22 - _12 * _21, which gives 6 for Scaling(2, 3).
            get { return _11 * (_22 * _33 - _23 * _32) - _12 * (_21 * _33 - _23 * _31) + _13 * (_21 * _32 - _22 * _31); }
        }


        /// <summary>
        /// Each field is named by row, then column. The fields are public and writable, so object
        /// initializers and the indexer set them directly.
        /// </summary>
        public double _11, _12, _13, _21, _22, _23, _31, _32, _33;
        public override string ToString()
        {
            // Prints four decimals per entry with each row on its own line. The decimal separator
            // follows the current culture.
            return "[" + _11.ToString("#0.0000") + " " + _12.ToString("#0.0000") + " " + _13.ToString("#0.0000") + "]\n" +
                "[" + _21.ToString("#0.0000") + " " + _22.ToString("#0.0000") + " " + _23.ToString("#0.0000") + "]\n" +
                "[" + _31.ToString("#0.0000") + " " + _32.ToString("#0.0000") + " " + _33.ToString("#0.0000") + "]";
        }

        public static Mat3 operator *(Mat3 m, double d)
        {
            return new Mat3(m._11 * d, m._12 * d, m._13 * d, m._21 * d, m._22 * d, m._23 * d, m._31 * d, m._32 * d, m._33 * d);
        }
        public static Mat3 operator *(double d, Mat3 m)
        {
            return new Mat3(m._11 * d, m._12 * d, m._13 * d, m._21 * d, m._22 * d, m._23 * d, m._31 * d, m._32 * d, m._33 * d);
        }
        public static Mat3 operator /(Mat3 m, double d)
        {
            return new Mat3(m._11 / d, m._12 / d, m._13 / d, m._21 / d, m._22 / d, m._23 / d, m._31 / d, m._32 / d, m._33 / d);
        }
        /// <summary>
        /// Works element by element: each entry becomes d divided by that entry. This is not a
        /// matrix inverse, and a zero entry gives an infinite or NaN value.
        /// </summary>
        public static Mat3 operator /(double d, Mat3 m)
        {
            return new Mat3(d / m._11, d / m._12, d / m._13, d / m._21, d / m._22, d / m._23, d / m._31, d / m._32, d / m._33);
        }
        public static Mat3 operator *(Mat3 a, Mat3 b)
        {
            // A standard row-by-column product. With row vectors, v * (a * b) equals (v * a) * b,
            // so a acts first.
            return new Mat3()
            {
                _11 = a._11 * b._11 + a._12 * b._21 + a._13 * b._31,
                _12 = a._11 * b._12 + a._12 * b._22 + a._13 * b._32,
                _13 = a._11 * b._13 + a._12 * b._23 + a._13 * b._33,

                _21 = a._21 * b._11 + a._22 * b._21 + a._23 * b._31,
                _22 = a._21 * b._12 + a._22 * b._22 + a._23 * b._32,
                _23 = a._21 * b._13 + a._22 * b._23 + a._23 * b._33,

                _31 = a._31 * b._11 + a._32 * b._21 + a._33 * b._31,
                _32 = a._31 * b._12 + a._32 * b._22 + a._33 * b._32,
                _33 = a._31 * b._13 + a._32 * b._23 + a._33 * b._33,
            };
        }

        public void Decompose(out Vec2 translation, out Vec2 scaling, out double rotation)
        {
            // The row lengths give the scale factors. For Transformation(t, s, r) the first row is
            // s.x * (cos r, sin r), so its length is |s.x|, and a negative factor comes back
            // positive.
            scaling = new Vec2(System.Math.Sqrt(_11 * _11 + _12 * _12), System.Math.Sqrt(_21 * _21 + _22 * _22));
            // Takes the angle of the first row as Vec2.Angle reports it, which recovers r when the
            // matrix was built by Transformation.
            rotation = new Vec2(_11, _12).Angle;
            // The third row holds the offset, which the scaling and rotation in the rows above do
            // not affect.
            translation = new Vec2(_31, _32);
        }

        /// <summary>
        /// Builds a fresh value on each access.
        /// </summary>
        public static Mat3 Identity => new Mat3(1, 0, 0, 0, 1, 0, 0, 0, 1);
    }
}
