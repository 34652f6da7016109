/*
 * Four-component double vector for homogeneous math: it transforms as a row vector by Mat4,
 * converts from Vec3 with w set to 0 or 1, and compares each component through
 * MathLib.CompareScalar rather than exact ==.
 */
using System;

namespace Valvilio
{
	public struct Vec4 : IEquatable< Vec4 >
	{
		public double x, y, z, w;

		public Vec4( double _x, double _y, double _z, double _w )
		{ x = _x; y = _y; z = _z; w = _w; }

		public Vec3 XYZ { get { return new Vec3{x = x,y = y,z = z}; } }
		
		/// <summary>
		/// With w = 0 the vector ignores the matrix's translation row (_41 to _43), while ToXYZ1
		/// with w = 1 picks it up: (1,2,3) through an identity matrix with _41 = 5 gives x = 6 for
		/// ToXYZ1 but x = 1 for ToXYZ0.
		/// </summary>
		public static Vec4 ToXYZ0( Vec3 v )
		{ return new Vec4( v.x, v.y, v.z, 0.0 ); }
		
		public static Vec4 ToXYZ1( Vec3 v )
		{ return new Vec4( v.x, v.y, v.z, 1.0 ); }

		public override int GetHashCode()
		{ return x.GetHashCode() + y.GetHashCode() + z.GetHashCode() + w.GetHashCode(); }
		public override bool Equals( object obj )
		{ return obj != null && Equals( (Vec4)obj ); }
		public override string ToString()
		{ return x.ToString( "#0.0000" ) + ", " + y.ToString( "#0.0000" ) + ", " + z.ToString( "#0.0000" ) + ", " + w.ToString( "#0.0000" ); }

		/// <summary>
		/// Equals, == and != all test every component with CompareScalar, so they agree with one
		/// another.
		/// </summary>
		public bool Equals( Vec4 o )
		{ return MathLib.CompareScalar( x, o.x ) == 0 && MathLib.CompareScalar( y, o.y ) == 0 && MathLib.CompareScalar( z, o.z ) == 0 && MathLib.CompareScalar( w, o.w ) == 0; }
		public static bool operator ==( Vec4 a, Vec4 b )
		{ return MathLib.CompareScalar( a.x, b.x ) == 0 && MathLib.CompareScalar( a.y, b.y ) == 0 && MathLib.CompareScalar( a.z, b.z ) == 0 && MathLib.CompareScalar( a.w, b.w ) == 0; }
		public static bool operator !=( Vec4 a, Vec4 b )
		{ return MathLib.CompareScalar( a.x, b.x ) != 0 || MathLib.CompareScalar( a.y, b.y ) != 0 || MathLib.CompareScalar( a.z, b.z ) != 0 || MathLib.CompareScalar( a.w, b.w ) != 0; }

		/// <summary>
		/// Row vector times matrix: each output component is the dot product of (x,y,z,w) with one
		/// column of m.
		/// </summary>
		public Vec4 Transformed( Mat4 m )
		{
			return new Vec4
			{
				x = x * m._11 + y * m._21 + z * m._31 + w * m._41,
				y = x * m._12 + y * m._22 + z * m._32 + w * m._42,
				z = x * m._13 + y * m._23 + z * m._33 + w * m._43,
				w = x * m._14 + y * m._24 + z * m._34 + w * m._44,
			};
		}

		/// <summary>
		/// Replaces this vector in place with its transform.
		/// </summary>
		public void Transform( Mat4 m ) { this &= m; }
		public static Vec4 operator &( Vec4 v, Mat4 m ) { return v.Transformed( m ); }
		/// <summary>
		/// Both operand orders give the same row-vector product.
		/// </summary>
		public static Vec4 operator &( Mat4 m, Vec4 v ) { return v.Transformed( m ); }

		public double Magnitude { get { return Math.Sqrt( x * x + y * y + z * z + w * w ); } }
	}
}
