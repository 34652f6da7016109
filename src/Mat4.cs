using System;

namespace Valvilio
{
	/// <summary>
	/// 4x4 matrix for row vectors (p' = p * M): rows 1-3 are the X, Y and Z axes, row 4 the
	/// translation, so in a * b the transform a is applied first. The row-major element order is
	/// GL's column-major order.
	/// </summary>
	public struct Mat4 : IEquatable<Mat4>
	{
		public double _11, _12, _13, _14, _21, _22, _23, _24, _31, _32, _33, _34, _41, _42, _43, _44;

		public Mat4(Vec3 xAxisRow, Vec3 yAxisRow, Vec3 zAxisRow, Vec3 translationRow)
		{
			_11 = xAxisRow.x; _12 = xAxisRow.y; _13 = xAxisRow.z; _14 = 0;
			_21 = yAxisRow.x; _22 = yAxisRow.y; _23 = yAxisRow.z; _24 = 0;
			_31 = zAxisRow.x; _32 = zAxisRow.y; _33 = zAxisRow.z; _34 = 0;
			_41 = translationRow.x; _42 = translationRow.y; _43 = translationRow.z; _44 = 1;
		}

		/// <summary>
		/// The 16 values in row-major order.
		/// </summary>
		Mat4(double[] m)
		{
			_11 = m[0]; _12 = m[1]; _13 = m[2]; _14 = m[3];
			_21 = m[4]; _22 = m[5]; _23 = m[6]; _24 = m[7];
			_31 = m[8]; _32 = m[9]; _33 = m[10]; _34 = m[11];
			_41 = m[12]; _42 = m[13]; _43 = m[14]; _44 = m[15];
		}

		/// <summary>
		/// default(Mat4) and new Mat4() are all zeros, not the identity.
		/// </summary>
		public static Mat4 Identity => Scaling(1);

		public static Mat4 Translation(Vec3 v) => Translation(v.x, v.y, v.z);
		public static Mat4 Translation(double x, double y, double z)
		{
			Mat4 m = Identity;
			m._41 = x; m._42 = y; m._43 = z;
			return m;
		}

		public static Mat4 Scaling(double s) => Scaling(new Vec3(s, s, s));
		public static Mat4 Scaling(Vec3 s) => new Mat4(new Vec3(s.x, 0, 0), new Vec3(0, s.y, 0), new Vec3(0, 0, s.z), Vec3.Zero);

		/// <summary>
		/// Right-handed rotations written for row vectors (the transposes of the column-vector
		/// textbook matrices). RotationX(-90°) sends +Y to -Z and +Z to +Y.
		/// </summary>
		public static Mat4 RotationX(double rad)
		{
			double c = Math.Cos(rad), s = Math.Sin(rad);
			return new Mat4(new Vec3(1, 0, 0), new Vec3(0, c, s), new Vec3(0, -s, c), Vec3.Zero);
		}
		public static Mat4 RotationY(double rad)
		{
			double c = Math.Cos(rad), s = Math.Sin(rad);
			return new Mat4(new Vec3(c, 0, -s), new Vec3(0, 1, 0), new Vec3(s, 0, c), Vec3.Zero);
		}
		public static Mat4 RotationZ(double rad)
		{
			double c = Math.Cos(rad), s = Math.Sin(rad);
			return new Mat4(new Vec3(c, s, 0), new Vec3(-s, c, 0), new Vec3(0, 0, 1), Vec3.Zero);
		}

		/// <summary>
		/// Rodrigues' formula in row-vector form, right-handed about the normalised axis; equals
		/// RotationZ for the +Z axis.
		/// </summary>
		public static Mat4 RotationAroundAxis(Vec3 axis, double rad)
		{
			Vec3 k = axis.Unit;
			double c = Math.Cos(rad), s = Math.Sin(rad), t = 1 - c;
			return new Mat4(
				new Vec3(t * k.x * k.x + c, t * k.x * k.y + s * k.z, t * k.x * k.z - s * k.y),
				new Vec3(t * k.x * k.y - s * k.z, t * k.y * k.y + c, t * k.y * k.z + s * k.x),
				new Vec3(t * k.x * k.z + s * k.y, t * k.y * k.z - s * k.x, t * k.z * k.z + c),
				Vec3.Zero);
		}

		/// <summary>
		/// Roll about the forward axis, then pitch about X, then yaw about world Z, angles in
		/// degrees: RotationY(roll) * RotationX(pitch) * RotationZ(yaw).
		/// </summary>
		public static Mat4 RotationPYR(Orient degrees) => Mat34D.Build(new Vec3(degrees.pitch, degrees.yaw, degrees.roll), Vec3.Zero).Mat4;

		/// <summary>
		/// A local-to-world frame at eye whose +Z axis points toward center (not a gluLookAt view
		/// matrix).
		/// </summary>
		public static Mat4 LookTo(Vec3 eye, Vec3 center, Vec3 up)
		{
			Vec3 z = (center - eye).Unit;
			Vec3 x = (up ^ z).Unit;
			return new Mat4(x, z ^ x, z, eye);
		}

		/// <summary>
		/// Like glOrtho(Left, Right, Bottom, Top, -1, 1): pixel coordinates with y growing down,
		/// Top maps to NDC +1.
		/// </summary>
		public static Mat4 Ortho(Box2 r)
		{
			Mat4 m = Identity;
			m._11 = 2 / (r.Right - r.Left);
			m._22 = 2 / (r.Top - r.Bottom);
			m._33 = -1;
			m._41 = -(r.Right + r.Left) / (r.Right - r.Left);
			m._42 = -(r.Top + r.Bottom) / (r.Top - r.Bottom);
			return m;
		}

		/// <summary>
		/// General inverse: adjugate divided by the determinant. A singular matrix divides by zero
		/// and yields infinities or NaN rather than throwing.
		/// </summary>
		public Mat4 Inverse
		{
			get
			{
				double[] m = this, inv = new double[16];
				inv[0] = m[5] * m[10] * m[15] - m[5] * m[11] * m[14] - m[9] * m[6] * m[15] + m[9] * m[7] * m[14] + m[13] * m[6] * m[11] - m[13] * m[7] * m[10];
				inv[4] = -m[4] * m[10] * m[15] + m[4] * m[11] * m[14] + m[8] * m[6] * m[15] - m[8] * m[7] * m[14] - m[12] * m[6] * m[11] + m[12] * m[7] * m[10];
				inv[8] = m[4] * m[9] * m[15] - m[4] * m[11] * m[13] - m[8] * m[5] * m[15] + m[8] * m[7] * m[13] + m[12] * m[5] * m[11] - m[12] * m[7] * m[9];
				inv[12] = -m[4] * m[9] * m[14] + m[4] * m[10] * m[13] + m[8] * m[5] * m[14] - m[8] * m[6] * m[13] - m[12] * m[5] * m[10] + m[12] * m[6] * m[9];
				inv[1] = -m[1] * m[10] * m[15] + m[1] * m[11] * m[14] + m[9] * m[2] * m[15] - m[9] * m[3] * m[14] - m[13] * m[2] * m[11] + m[13] * m[3] * m[10];
				inv[5] = m[0] * m[10] * m[15] - m[0] * m[11] * m[14] - m[8] * m[2] * m[15] + m[8] * m[3] * m[14] + m[12] * m[2] * m[11] - m[12] * m[3] * m[10];
				inv[9] = -m[0] * m[9] * m[15] + m[0] * m[11] * m[13] + m[8] * m[1] * m[15] - m[8] * m[3] * m[13] - m[12] * m[1] * m[11] + m[12] * m[3] * m[9];
				inv[13] = m[0] * m[9] * m[14] - m[0] * m[10] * m[13] - m[8] * m[1] * m[14] + m[8] * m[2] * m[13] + m[12] * m[1] * m[10] - m[12] * m[2] * m[9];
				inv[2] = m[1] * m[6] * m[15] - m[1] * m[7] * m[14] - m[5] * m[2] * m[15] + m[5] * m[3] * m[14] + m[13] * m[2] * m[7] - m[13] * m[3] * m[6];
				inv[6] = -m[0] * m[6] * m[15] + m[0] * m[7] * m[14] + m[4] * m[2] * m[15] - m[4] * m[3] * m[14] - m[12] * m[2] * m[7] + m[12] * m[3] * m[6];
				inv[10] = m[0] * m[5] * m[15] - m[0] * m[7] * m[13] - m[4] * m[1] * m[15] + m[4] * m[3] * m[13] + m[12] * m[1] * m[7] - m[12] * m[3] * m[5];
				inv[14] = -m[0] * m[5] * m[14] + m[0] * m[6] * m[13] + m[4] * m[1] * m[14] - m[4] * m[2] * m[13] - m[12] * m[1] * m[6] + m[12] * m[2] * m[5];
				inv[3] = -m[1] * m[6] * m[11] + m[1] * m[7] * m[10] + m[5] * m[2] * m[11] - m[5] * m[3] * m[10] - m[9] * m[2] * m[7] + m[9] * m[3] * m[6];
				inv[7] = m[0] * m[6] * m[11] - m[0] * m[7] * m[10] - m[4] * m[2] * m[11] + m[4] * m[3] * m[10] + m[8] * m[2] * m[7] - m[8] * m[3] * m[6];
				inv[11] = -m[0] * m[5] * m[11] + m[0] * m[7] * m[9] + m[4] * m[1] * m[11] - m[4] * m[3] * m[9] - m[8] * m[1] * m[7] + m[8] * m[3] * m[5];
				inv[15] = m[0] * m[5] * m[10] - m[0] * m[6] * m[9] - m[4] * m[1] * m[10] + m[4] * m[2] * m[9] + m[8] * m[1] * m[6] - m[8] * m[2] * m[5];
				double det = m[0] * inv[0] + m[1] * inv[4] + m[2] * inv[8] + m[3] * inv[12];
				for (int i = 0; i < 16; i++)
					inv[i] /= det;
				return new Mat4(inv);
			}
		}

		/// <summary>
		/// Row 4; setting it writes only _41, _42 and _43.
		/// </summary>
		public Vec3 Position
		{
			get { return new Vec3(_41, _42, _43); }
			set { _41 = value.x; _42 = value.y; _43 = value.z; }
		}
		/// <summary>
		/// Row 2, the local +Y axis.
		/// </summary>
		public Vec3 Forward => new Vec3(_21, _22, _23);
		/// <summary>
		/// Row 3, the local +Z axis.
		/// </summary>
		public Vec3 Up => new Vec3(_31, _32, _33);

		/// <summary>
		/// Row-major index i = 4·row + col, from 0 to 15; outside that range 0.
		/// </summary>
		public double this[int rowMajorIndex]
		{
			get { return rowMajorIndex >= 0 && rowMajorIndex < 16 ? ((double[])this)[rowMajorIndex] : 0; }
		}

		public static Mat4 operator *(Mat4 a, Mat4 b)
		{
			return new Mat4()
			{
				_11 = a._11 * b._11 + a._12 * b._21 + a._13 * b._31 + a._14 * b._41,
				_12 = a._11 * b._12 + a._12 * b._22 + a._13 * b._32 + a._14 * b._42,
				_13 = a._11 * b._13 + a._12 * b._23 + a._13 * b._33 + a._14 * b._43,
				_14 = a._11 * b._14 + a._12 * b._24 + a._13 * b._34 + a._14 * b._44,
				_21 = a._21 * b._11 + a._22 * b._21 + a._23 * b._31 + a._24 * b._41,
				_22 = a._21 * b._12 + a._22 * b._22 + a._23 * b._32 + a._24 * b._42,
				_23 = a._21 * b._13 + a._22 * b._23 + a._23 * b._33 + a._24 * b._43,
				_24 = a._21 * b._14 + a._22 * b._24 + a._23 * b._34 + a._24 * b._44,
				_31 = a._31 * b._11 + a._32 * b._21 + a._33 * b._31 + a._34 * b._41,
				_32 = a._31 * b._12 + a._32 * b._22 + a._33 * b._32 + a._34 * b._42,
				_33 = a._31 * b._13 + a._32 * b._23 + a._33 * b._33 + a._34 * b._43,
				_34 = a._31 * b._14 + a._32 * b._24 + a._33 * b._34 + a._34 * b._44,
				_41 = a._41 * b._11 + a._42 * b._21 + a._43 * b._31 + a._44 * b._41,
				_42 = a._41 * b._12 + a._42 * b._22 + a._43 * b._32 + a._44 * b._42,
				_43 = a._41 * b._13 + a._42 * b._23 + a._43 * b._33 + a._44 * b._43,
				_44 = a._41 * b._14 + a._42 * b._24 + a._43 * b._34 + a._44 * b._44,
			};
		}

		/// <summary>
		/// Exact comparison of all 16 elements.
		/// </summary>
		public static bool operator ==(Mat4 a, Mat4 b) { return a.Equals(b); }
		public static bool operator !=(Mat4 a, Mat4 b) { return !a.Equals(b); }

		/// <summary>
		/// The 16 values in row-major order, which is GL's column-major order.
		/// </summary>
		public static implicit operator double[](Mat4 m)
		{
			return new double[] { m._11, m._12, m._13, m._14, m._21, m._22, m._23, m._24, m._31, m._32, m._33, m._34, m._41, m._42, m._43, m._44 };
		}

		public bool Equals(Mat4 o)
		{
			return _11 == o._11 && _12 == o._12 && _13 == o._13 && _14 == o._14 &&
				_21 == o._21 && _22 == o._22 && _23 == o._23 && _24 == o._24 &&
				_31 == o._31 && _32 == o._32 && _33 == o._33 && _34 == o._34 &&
				_41 == o._41 && _42 == o._42 && _43 == o._43 && _44 == o._44;
		}
		public override bool Equals(object obj) { return obj is Mat4 && Equals((Mat4)obj); }
		public override int GetHashCode()
		{
			int h = 17;
			foreach (double d in (double[])this)
				h = h * 31 + d.GetHashCode();
			return h;
		}
		public override string ToString()
		{
			return "[" + _11.ToString("#0.0000") + " " + _12.ToString("#0.0000") + " " + _13.ToString("#0.0000") + " " + _14.ToString("#0.0000") + "]\n" +
				"[" + _21.ToString("#0.0000") + " " + _22.ToString("#0.0000") + " " + _23.ToString("#0.0000") + " " + _24.ToString("#0.0000") + "]\n" +
				"[" + _31.ToString("#0.0000") + " " + _32.ToString("#0.0000") + " " + _33.ToString("#0.0000") + " " + _34.ToString("#0.0000") + "]\n" +
				"[" + _41.ToString("#0.0000") + " " + _42.ToString("#0.0000") + " " + _43.ToString("#0.0000") + " " + _44.ToString("#0.0000") + "]";
		}
	}
}
