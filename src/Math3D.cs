/*
 * Value types for 2D and 3D geometry: vectors, an orientation quaternion, triangles and a triangle
 * mesh, plus unit constants. Vectors are the base layer. Triangles build their normals, planes,
 * bounding boxes and intersection tests from vector subtraction, the dot product (*) and the cross
 * product (^), and the mesh loops those triangle tests over its list. Matrices are applied with &,
 * treating each point as a row vector on the left, so Tri3 and TriMesh3 transform by transforming
 * each vertex. Equality on every vector, quaternion and triangle compares components through
 * MathLib.CompareScalar rather than ==. All types except TriMesh3, HitResult and UnitsConverter
 * are structs, so the in-place methods such as Transform and RotateAround change only the variable
 * they are called on.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace Valvilio
{
	// Orientation quaternion
	public struct Quat : IEquatable<Quat>
	{
		/// <summary>
		/// All four components are zero, which is not the identity rotation (that has w = 1); Unit
		/// also returns this value when the magnitude compares equal to zero.
		/// </summary>
		public static Quat Zero							{ get { return new Quat(0.0, 0.0, 0.0, 0.0); } }
		
		/// <summary>
		/// Converts pitch, yaw and roll in degrees to a quaternion from half-angle sines and
		/// cosines. The abbreviations are paired crosswise: cr/sr come from yaw, cp/sp from roll
		/// and cy/sy from pitch, so keep those pairings when editing the products below.
		/// </summary>
		public static Quat FromOrient(Orient o)
		{
			Quat q = new Quat();
			
			double pitch = MathLib.ToRad(o.pitch);
			double yaw = MathLib.ToRad(o.yaw);
			double roll = MathLib.ToRad(o.roll);

			// Abbreviations for the various angular functions
			double cr = Math.Cos(yaw * 0.5);
			double sr = Math.Sin(yaw * 0.5);
			double cp = Math.Cos(roll * 0.5);
			double sp = Math.Sin(roll * 0.5);
			double cy = Math.Cos(pitch * 0.5);
			double sy = Math.Sin(pitch * 0.5);

			// With all angles 0, every sine is 0 and every cosine 1, giving (1, 0, 0, 0).
			q.w = cr * cp * cy + sr * sp * sy;
			q.x = cr * sp * cy - sr * cp * sy;
			q.y = cr * cp * sy + sr * sp * cy;
			q.z = sr * cp * cy - cr * sp * sy;

			return q;		
		}

		/// <summary>
		/// Converts back to degrees: roll about x from atan2, pitch about y from asin, and yaw
		/// about z from atan2. Roll and yaw fall in (-180, 180] and pitch in [-90, 90].
		/// </summary>
		public Orient Orient
		{
			get
			{
				double t0 = 2.0 * (w * x + y * z);
				double t1 = 1.0 - 2.0 * (x*x + y*y);
				double roll = Math.Atan2(t0,t1);

				double t2 = 2.0 * (w * y - z * x);
				double pitch;
				// Rounding can push t2 slightly past ±1 when the rotation points straight up or
				// down, where Asin would return NaN, so the value is pinned to ±90 degrees
				// instead.
				if (Math.Abs(t2) >= 1.0)
					pitch = 1.5707963267948966 * (t2 >= 0.0 ? 1.0 : -1.0); // use 90 degrees if out of range
				else
					pitch = Math.Asin(t2);

				double t3 = 2.0 * (w * z + x * y);
				double t4 = 1.0 - 2.0 * (y*y + z*z);  
				double yaw = Math.Atan2(t3, t4);

				return new Orient(MathLib.ToDeg(pitch), MathLib.ToDeg(yaw), MathLib.ToDeg(roll));
			}
		}
		
		public double w;
		public double x;
		public double y;
		public double z;

		public Quat(double _w, double _x, double _y, double _z)
		{
			w = _w; x = _x; y = _y; z = _z;
		}

		public override int GetHashCode() { return w.GetHashCode() +x.GetHashCode() + y.GetHashCode() + z.GetHashCode(); }
		public override bool Equals(object obj) { return obj != null && Equals((Quat)obj); }
		public override string ToString() {  return w.ToString("#0.0000") + ", " + x.ToString("#0.0000") + "/" + y.ToString("#0.0000") + "/" + z.ToString("#0.0000"); }
		/// <summary>
		/// Divides by the magnitude, except that a magnitude comparing equal to zero returns Zero
		/// instead of dividing by zero.
		/// </summary>
		public Quat Unit
		{
			get
			{
				double mag = Magnitude;
				if (MathLib.CompareScalar(mag, 0.0) == 0)
					return Quat.Zero;
				return this / mag;
			}
		}

		public double Magnitude			{ get { return Math.Sqrt(w*w + x*x + y*y + z*z); } }

		/// <summary>
		/// Negates the vector part. For a unit quaternion this is the inverse rotation, since q *
		/// q.Conjugate gives (1, 0, 0, 0).
		/// </summary>
		public Quat Conjugate			{ get { return new Quat(w, -x, -y, -z); } }

		/// <summary>
		/// Hamilton product: w = aw·bw − a.v·b.v and v = aw·b.v + bw·a.v + a.v × b.v. Order
		/// matters, since a * b generally differs from b * a.
		/// </summary>
		public static Quat operator*(Quat a, Quat b)
		{
			return new Quat {
				x = a.x * b.w + a.y * b.z - a.z * b.y + a.w * b.x,
				y = -a.x * b.z + a.y * b.w + a.z * b.x + a.w * b.y,
				z = a.x * b.y - a.y * b.x + a.z * b.w + a.w * b.z,
				w = -a.x * b.x - a.y * b.y - a.z * b.z + a.w * b.w
			};
		}

		public static Quat operator+(Quat a, Quat b)		{ return new Quat(a.w + b.w, a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Quat operator-(Quat a, Quat b)		{ return new Quat(a.w - b.w, a.x - b.x, a.y - b.y, a.z - b.z); }
		
		public static Quat operator/(Quat v, double s)		{ return new Quat(v.w / s, v.x / s, v.y / s, v.z / s);}
		/// <summary>
		/// Divides s by each component separately, so a zero component gives an infinite or NaN
		/// result in that slot.
		/// </summary>
		public static Quat operator/(double s, Quat v)		{ return new Quat(s / v.w, s / v.x, s / v.y, s / v.z); }
		public static Quat operator*(Quat v, double s)		{ return new Quat(v.w * s, v.x * s, v.y * s, v.z * s); }
		public static Quat operator*(double s, Quat v)		{ return new Quat(v.w * s, v.x * s, v.y * s, v.z * s); }

		#region Equality/Inequality Operators/Functions
		/// <summary>
		/// Compares component by component with MathLib.CompareScalar. The == and != operators
		/// repeat the same test, so change all three together.
		/// </summary>
		public bool Equals(Quat o)							{ return	MathLib.CompareScalar(w, o.w) == 0 &&
																		MathLib.CompareScalar(x, o.x) == 0 &&
																		MathLib.CompareScalar(y, o.y) == 0 &&
																		MathLib.CompareScalar(z, o.z) == 0; }
		public static bool operator== (Quat a, Quat b)		{ return	MathLib.CompareScalar(a.w, b.w) == 0 &&
																		MathLib.CompareScalar(a.x, b.x) == 0 &&
																		MathLib.CompareScalar(a.y, b.y) == 0 &&
																		MathLib.CompareScalar(a.z, b.z) == 0; }
		public static bool operator!= (Quat a, Quat b)		{ return	MathLib.CompareScalar(a.w, b.w) != 0 ||
																		MathLib.CompareScalar(a.x, b.x) != 0 ||
																		MathLib.CompareScalar(a.y, b.y) != 0 ||
																		MathLib.CompareScalar(a.z, b.z) != 0; }
		#endregion Equality/Inequality Operators/Functions


	}

	// Triangle data (2D version)
	public struct Tri2 : IEquatable<Tri2>
	{
		public Tri2(Vec2 _a, Vec2 _b, Vec2 _c)		{ a = _a; b = _b; c = _c; }

		/// <summary>
		/// Lifts the corners to z = 0, reuses Tri3.CalculateCircumsphere and keeps the XY of the
		/// centre. The centre lies in the triangle's own plane, z = 0, so dropping z loses nothing.
		/// </summary>
		public void CalculateCircumcircle(out Vec2 center, out double radius)
		{
			// Slow but works...
			Tri3 t3 = new Tri3(Vec3.ToXY0(a), Vec3.ToXY0(b), Vec3.ToXY0(c));
			Vec3 c3; t3.CalculateCircumsphere(out c3, out radius);
			center = c3.XY;
		}

		public Vec2 Centroid					{ get { return (a + b + c) / 3.0; } }

		public override int GetHashCode()		{ return a.GetHashCode() + b.GetHashCode() + c.GetHashCode(); }
		public override bool Equals(object obj)	{ return obj != null && Equals((Tri2)obj); }
		public bool Equals(Tri2 o)				{ return a == o.a && b == o.b && c == o.c; }
		public static bool operator== (Tri2 a, Tri2 b)		{ return a.a == b.a && a.b == b.b && a.c == b.c; }
		public static bool operator!= (Tri2 a, Tri2 b)		{ return a.a != b.a || a.b != b.b || a.c != b.c; }

		public Vec2 a;
		public Vec2 b;
		public Vec2 c;
	};

		// Triangle data
		public struct Tri3 : IEquatable<Tri3>
	{
		public Tri3(Vec3 _a, Vec3 _b, Vec3 _c)		{ a = _a; b = _b; c = _c; }

		/// <summary>
		/// Normalized cross product of the edges a→b and a→c, so it points to the side from which
		/// a, b, c run counterclockwise in a right-handed frame. A degenerate triangle gives Zero
		/// through Unit.
		/// </summary>
		public Vec3 Normal						{ get { return ((b - a) ^ (c - a)).Unit; } }
		public Vec3[] Vertices					{ get { return new Vec3[] { a, b, c }; } }
		public Plane3 Plane						{ get { return new Plane3(a, b, c); } }
		public Poly3 Polygon					{ get { return new Poly3(new Vec3[] { a, b, c }); } }
		/// <summary>
		/// Starts from Box3.Expandable and grows it by each corner. The local box is named b, so
		/// the second corner must be written this.b.
		/// </summary>
		public Box3 AABB						{ get {	Box3 b = Box3.Expandable;
														b.Expand(a);
														b.Expand(this.b);
														b.Expand(c);
														return b;} }
		/// <summary>
		/// Projects each corner onto axis with the dot product and keeps the extremes. For example,
		/// axis (1,0,0) with corner x values 2, -1 and 5 gives min -1 and max 5. A non-unit axis
		/// scales the interval by its length.
		/// </summary>
		public void GetInterval(Vec3 axis, out double min, out double max)
		{
			min = max = axis * a;
			double x = axis * b;
			min = Math.Min(min, x);
			max = Math.Max(max, x);
			x = axis * c;
			min = Math.Min(min, x);
			max = Math.Max(max, x);
		}

		/// <summary>
		/// Works relative to c: abDelta = a − c and bcDelta = b − c, n is their cross product with
		/// |n| equal to twice the area, and ca is |a − b|. The radius is the product of the sides
		/// over 2|n|, the usual abc / (4·area). For example, legs 3 and 4 with hypotenuse 5 give 60
		/// / (2·12) = 2.5. Collinear corners make |n| zero, so the divisions yield infinities or
		/// NaN.
		/// </summary>
		public void CalculateCircumsphere(out Vec3 center, out double radius)
		{
			Vec3 abDelta = a - c;
			Vec3 bcDelta = b - c;
			Vec3 n = abDelta ^ bcDelta;
			double ab = abDelta.Magnitude;
			double bc = bcDelta.Magnitude;
			double nMag = n.Magnitude;
			double ca = (abDelta - bcDelta).Magnitude;

			radius = (ab * bc * ca) / (2 * nMag);

			// C# binds ^ looser than - and *, so this reads as (ab²·bcDelta − bc²·abDelta) × n,
			// divided by 2|n|² and shifted back by c. Parentheses that change this grouping would
			// move the centre.
			center = ((ab*ab) * bcDelta - (bc*bc) * abDelta ^ n) / (2 * (nMag * nMag)) + c;
		}

		public Vec3 Centroid					{ get { return (a + b + c) / 3.0; } }

		// Directional transform: a = row = X, b = up = Y, c = normal = Z, d = translation = origin
		public Mat4 ProjectTo
		{
			get
			{
				// y is taken as n × x, so x, y and n form a right-handed set with its origin at
				// corner a.
				var n = Plane.n;
				var x = (b - a).Unit;
				var y = (n ^ x);
				return new Mat4(x, y, n, a);
			}
		}

		/// <summary>
		/// Recomputes ProjectTo and inverts it on every read, so hold the result in a variable when
		/// mapping many points.
		/// </summary>
		public Mat4 ProjectFrom					{ get { return ProjectTo.Inverse; } }

		/// <summary>
		/// Changes this copy's corners. On a triangle read from a list or a property, only the
		/// temporary copy changes.
		/// </summary>
		public void Transform(Mat4 m)			{ a &= m; b &= m; c &= m;}
		public Tri3 Transformed(Mat4 m)			{ return new Tri3(a & m, b & m, c & m); }
		public static Tri3 operator &(Tri3 t, Mat4 m)    { return new Tri3(t.a & m, t.b & m, t.c & m); }
		/// <summary>
		/// Both operand orders give the same result, because each vertex is always multiplied on
		/// the left of the matrix.
		/// </summary>
		public static Tri3 operator &(Mat4 m, Tri3 t)	 { return new Tri3(t.a & m, t.b & m, t.c & m); }

		/// <summary>
		/// First finds where the line meets the triangle's plane, then keeps that point only if it
		/// lies within all three edges. hitPoint is written only on success, so callers must check
		/// the return value.
		/// </summary>
		public bool IntersectLine(Vec3 la, Vec3 lb, ref Vec3 hitPoint)
		{
			Vec3 iPoint = new Vec3();
			if (Plane.IntersectLine(la, lb, ref iPoint) == false)
				return false;

			Vec3 ac = c - b;
			Vec3 ab = c - a;
		
			Vec3 bb = b - a;
			Vec3 bp = iPoint - a;
			Vec3 bc = iPoint - b;


			// Same-side tests: each pair of cross products has a dot product ≥ 0 when the hit
			// point and the opposite corner lie on the same side of an edge. This is checked for
			// edge b–c against a, edge a–c against b and edge a–b against c. A point on an edge
			// gives zero and counts as inside.
			if	((MathLib.CompareScalar((ac ^ bc) * (ac ^ (a - b)), 0.0) >= 0) &&
				(MathLib.CompareScalar((ab ^ bp) * (ab ^ (b - a)), 0.0) >= 0) &&
				(MathLib.CompareScalar((bb ^ bp) * (bb ^ (c - a)), 0.0) >= 0))
			{
				hitPoint = iPoint;
				return true;
			}

			return false;
		}
		

		public override int GetHashCode()		{ return a.GetHashCode() + b.GetHashCode() + c.GetHashCode(); }
		public override bool Equals(object obj)	{ return obj != null && Equals((Tri3)obj); }
		public bool Equals(Tri3 o)				{ return a == o.a && b == o.b && c == o.c; }
		public static bool operator== (Tri3 a, Tri3 b)		{ return a.a == b.a && a.b == b.b && a.c == b.c; }
		public static bool operator!= (Tri3 a, Tri3 b)		{ return a.a != b.a || a.b != b.b || a.c != b.c; }

		public Vec3 a;
		public Vec3 b;
		public Vec3 c;
	};

	// Triangle mesh data
	public class TriMesh3 : List<Tri3>, IEquatable<TriMesh3>
	{
		public TriMesh3()
		{}

		/// <summary>
		/// Copies triangles in the order the sequence yields them. That order matters because
		/// Equals compares by index.
		/// </summary>
		public TriMesh3(IEnumerable<Tri3> tris)
		{
			foreach (Tri3 t in tris)
				Add(t);
		}

		public void Add(IEnumerable<Tri3> tris)
		{
			foreach (Tri3 t in tris)
				base.Add(t);
		}

		public Box3 AABB
		{
			get
			{
				// For an empty mesh the loop never runs and the result is Box3.Expandable exactly
				// as created.
				Box3 aabb = Box3.Expandable;
				foreach (Tri3 t in this)
				{
					aabb.Expand(t.a);
					aabb.Expand(t.b);
					aabb.Expand(t.c);
				}
				return aabb;
			}
		}

		public void Transform(Mat4 m)
		{
			// Tri3 is a struct, so each element is replaced by its transformed copy. Calling
			// Transform on this[i] would change only a temporary.
			for (int i = this.Count - 1; i >= 0; --i)
				this[i] = this[i].Transformed(m);
		}

		/// <summary>
		/// One entry per triangle the line passes through, with the crossing point.
		/// </summary>
		public class HitResult
		{
			public HitResult(Tri3 _Triangle, Vec3 _HitPoint) {Triangle = _Triangle; HitPoint = _HitPoint; }
			public Tri3 Triangle;
			public Vec3 HitPoint;
		}

		/// <summary>
		/// Tests every triangle independently and returns hits in list order, not sorted along the
		/// line. An empty list means no triangle was crossed. A line through a shared edge can
		/// report each adjoining triangle.
		/// </summary>
		public List<HitResult> IntersectLine(Vec3 a, Vec3 b)
		{
			List<HitResult> HitResults = new List<HitResult>();
			foreach (Tri3 t in this)
			{
				// Reset on each pass; it is read only when the test returns true.
				Vec3 P = new Vec3();
				if (t.IntersectLine(a, b, ref P))
					HitResults.Add(new HitResult(t, P));
			}
			return HitResults;
		}

		public override int GetHashCode()
		{
			// Count plus the sum of the triangle hashes, so the same triangles in any order hash
			// alike, while Equals also requires the same order.
			int h = this.Count;
			foreach (Tri3 t in this)
				h += t.GetHashCode();
			return h;
		}

		public override bool Equals(object obj)	{ return obj != null && Equals((TriMesh3)obj); }
		/// <summary>
		/// Equal only when the counts match and each index holds triangles whose corners compare
		/// equal. The same triangles in another order, or a triangle with its corners rotated, are
		/// not equal.
		/// </summary>
		public bool Equals(TriMesh3 o)
		{
			if (o == null)
				return false;
			if (this.Count != o.Count)
				return false;
			for (int i = this.Count-1; i>=0; --i)
				if (this[i] != o[i])
					return false;
			return true;
		}
	};

	public class UnitsConverter
	{
		public UnitsConverter()
		{}
		/// <summary>
		/// 1 / InchesToCM rounded to nine decimal places.
		/// </summary>
		public const double CMToInches = 0.393700787;
		public const double InchesToCM = 2.54;
		public const double CMToMM = 10.0;
	}

	// Position
	public struct Vec2 : IEquatable<Vec2>
	{
		public static Vec2 operator-(Vec2 v)
		{
			return new Vec2(-v.x, -v.y);
		}

		public Vec2(double _x, double _y)	{ x = _x; y = _y; }
		/// <summary>
		/// Integer arguments resolve here and are stored as doubles.
		/// </summary>
		public Vec2(Int32 _x, Int32 _y)		{ x = (Int32)_x; y = (Int32)_y; }
		public Vec2(Vec2 o)					{ x = o.x; y = o.y; }
		public Vec2(System.Drawing.Point pt){ x = pt.X; y = pt.Y; }
		public Vec2(System.Drawing.PointF pt){ x = pt.X; y = pt.Y; }
		public Vec2(System.Drawing.Size sz)	{ x = sz.Width; y = sz.Height; }
		public Vec2(System.Drawing.SizeF sz){ x = sz.Width; y = sz.Height; }
		/// <summary>
		/// Unit vector at angle rad from +x; for example, Vec2(Math.PI / 2) gives about (0, 1).
		/// </summary>
		public Vec2(double rad)				{ x = Math.Cos(rad); y = Math.Sin(rad); }

		/// <summary>
		/// Rounds by adding 0.5 and truncating: 2.4 → 2 and 2.6 → 3. Negative values truncate
		/// toward zero, so -1.7 → -1.2 → -1.
		/// </summary>
		public static explicit operator System.Drawing.Point(Vec2 v)			{ return new System.Drawing.Point((int)(v.x + .5), (int)(v.y + .5)); }
		public static implicit operator System.Drawing.PointF(Vec2 v)		{ return new System.Drawing.PointF((float)v.x, (float)v.y); }
		public static explicit operator System.Drawing.Size(Vec2 v)				{ return new System.Drawing.Size((int)(v.x + .5), (int)(v.y + .5)); }
		public static implicit operator System.Drawing.SizeF(Vec2 v)		{ return new System.Drawing.SizeF((float)v.x, (float)v.y); }

		/// <summary>
		/// One method both writes and reads, so the field order x then y defines the stream layout.
		/// Reading fills this copy's fields, and the method always returns true.
		/// </summary>
		public bool Serialize(ZipUtil zip, bool IsStoring)
		{
			if (IsStoring)
			{
				zip.WriteDouble(x);
				zip.WriteDouble(y);
			}
			else
			{
				x = zip.ReadDouble();
				y = zip.ReadDouble();
			}
			return true;
		}

		public void ToXML(XmlElement root)
		{
			// Invariant culture writes a decimal point whatever the user's locale, matching the
			// parse in _FromXML.
			root.SetAttribute("X", x.ToString(System.Globalization.CultureInfo.InvariantCulture));
			root.SetAttribute("Y", y.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}

		public static Vec2 FromXML(XmlNode root)
		{
			Vec2 v = new Vec2();
			v._FromXML(root);
			return v;
		}

		/// <summary>
		/// A missing X or Y attribute leaves that component unchanged, which is zero when called
		/// from FromXML. A present but malformed value makes double.Parse throw.
		/// </summary>
		public void _FromXML(XmlNode root)
		{
			XmlNode subnode;

			subnode = root.Attributes.GetNamedItem("X");
			if (subnode != null)
				x = double.Parse(subnode.InnerText, System.Globalization.CultureInfo.InvariantCulture);

			subnode = root.Attributes.GetNamedItem("Y");
			if (subnode != null)
				y = double.Parse(subnode.InnerText, System.Globalization.CultureInfo.InvariantCulture);
		}

		public override int GetHashCode() { return x.GetHashCode() + y.GetHashCode(); }
		public override bool Equals(object obj) { return obj != null && Equals((Vec2)obj); }
		public bool Equals(Vec2 o) { return MathLib.CompareScalar(x, o.x) == 0 && MathLib.CompareScalar(y, o.y) == 0; }
		public static bool operator== (Vec2 a, Vec2 b) { return MathLib.CompareScalar(a.x, b.x) == 0 && MathLib.CompareScalar(a.y, b.y) == 0; }
		public static bool operator!= (Vec2 a, Vec2 b) { return MathLib.CompareScalar(a.x, b.x) != 0 || MathLib.CompareScalar(a.y, b.y) != 0; }

		public double Magnitude						{ get { return Math.Sqrt(x*x + y*y); } }
		public Vec2 Unit
		{
			get
			{
				double mag = Magnitude;
				if (MathLib.CompareScalar(mag, 0.0) == 0)
					return Zero;
				return this / mag;
			}
		}
		
		/// <summary>
		/// Radians from +x, in (-π, π]; Vec2(double) reverses this for unit vectors.
		/// </summary>
		public double Angle							{ get { return Math.Atan2(y, x); } }
		/// <summary>
		/// A swap with a sign change: (1, 0) gives (0, -1) here and (0, 1) from CW90. Which way
		/// that looks on screen depends on whether y points up or down.
		/// </summary>
		public Vec2 CCW90							{ get { return new Vec2(y, -x); } }
		public Vec2 CW90							{ get { return new Vec2(-y, x); } }

		public Vec3 At3DZ(double z)							{ return new Vec3(x, y, z); }
		/// <summary>
		/// Puts this vector's y into Z and the given value into Y, placing the 2D point on the XZ
		/// plane at height _y.
		/// </summary>
		public Vec3 At3DY(double _y)							{ return new Vec3(x, _y, y); }

		public void RotateAround(double rad, Vec2 center)	{ this = RotatedAround(rad, center); }
		/// <summary>
		/// Moves center to the origin, rotates with Mat3.Rotation through &amp;, then moves back.
		/// </summary>
		public Vec2 RotatedAround(double rad, Vec2 center)	{ return ((this - center) & Mat3.Rotation(rad)) + center; }

		public Vec2 ClosestPointOnLine(Vec2 start, Vec2 end) { return MathLib.ClosestPointOnLineToPoint(this, start, end); }
		public Vec2 InterpolateLinear(Vec2 target, double t)	{ return new Vec2(MathLib.InterpolateLinear(x, target.x, t), MathLib.InterpolateLinear(y, target.y, t)); }

		/// <summary>
		/// Uses 25.4 mm per inch: 96 px at 96 dpi is 25.4 mm. MMToPix is the inverse.
		/// </summary>
		public Vec2 PixToMM(Vec2 dpi)						{ return new Vec2((x / dpi.x)*25.4, (y / dpi.y)*25.4); }
		public Vec2 MMToPix(Vec2 dpi)						{ return new Vec2((x / 25.4) * dpi.x, (y / 25.4) * dpi.y); }
		/// <summary>
		/// Clamps x into Left..Right and y into Top..Bottom. Because of the else-if, each axis is
		/// checked against its lower bound first.
		/// </summary>
		public Vec2 Clamped(Box2 b)
		{
			Vec2 v = this;
			if (v.x < b.Left)			v.x = b.Left;
			else if (v.x > b.Right)		v.x = b.Right;
			if (v.y < b.Top)			v.y = b.Top;
			else if (v.y > b.Bottom)	v.y = b.Bottom;
			return v;
		}


		public override string ToString()	{ return x.ToString("#0.0000") + ", " + y.ToString("#0.0000"); }

		public static Vec2 operator+(Vec2 a, Vec2 b)		{ return new Vec2(a.x + b.x, a.y + b.y); }
		public static Vec2 operator-(Vec2 a, Vec2 b)		{ return new Vec2(a.x - b.x, a.y - b.y); }

		public static double operator*(Vec2 a, Vec2 b)		{ return a.x * b.x + a.y * b.y; }

		/// <summary>
		/// Z component of the 3D cross product: positive when b turns counterclockwise from a in
		/// y-up axes, for example (1,0) ^ (0,1) = 1, and zero when the two are parallel.
		/// </summary>
		public static double operator^(Vec2 a, Vec2 b)		{ return a.x * b.y - a.y * b.x; }

		public static Vec2 operator*(Vec2 v, double s)		{ return new Vec2(v.x * s, v.y * s); }
		public static Vec2 operator*(double s, Vec2 v)		{ return new Vec2(v.x * s, v.y * s); }
		public static Vec2 operator/(Vec2 v, double s)		{ return new Vec2(v.x / s, v.y / s); }
		public static Vec2 operator/(double s, Vec2 v)		{ return new Vec2(s / v.x, s / v.y); }
		public Vec2 MultComps(Vec2 o)						{ return new Vec2(this.x * o.x, this.y * o.y); }
		public Vec2 MultComps(double _x, double _y)			{ return new Vec2(this.x * _x, this.y * _y); }
		public Vec2 DivComps(Vec2 o)						{ return new Vec2(this.x / o.x, this.y / o.y); }
		public Vec2 DivComps(double _x, double _y)			{ return new Vec2(this.x / _x, this.y / _y); }

		public void Transform(Mat3 m)						{ this = this & m; }
		/// <summary>
		/// Multiplies the row vector (x, y, 1) by the matrix, so _31 and _32 act as translation and
		/// the third column is ignored.
		/// </summary>
		public Vec2 Transformed(Mat3 m)						{ return new Vec2(this.x * m._11 + this.y * m._21 + m._31,
																			  this.x * m._12 + this.y * m._22 + m._32); }
		public static Vec2 operator&(Vec2 v, Mat3 m)		{ return v.Transformed(m);}
		public static Vec2 operator&(Mat3 m, Vec2 v)		{ return v.Transformed(m);}

		public static Vec2 Zero								{ get { return new Vec2(0.0, 0.0); } }
		public static Vec2 One								{ get { return new Vec2(1.0, 1.0); } }
		public static Vec2 PosX								{ get { return new Vec2(1.0, 0.0); } }
		public static Vec2 NegX								{ get { return new Vec2(-1.0, 0.0); } }
		public static Vec2 PosY								{ get { return new Vec2(0.0, 1.0); } }
		public static Vec2 NegY								{ get { return new Vec2(0.0, -1.0); } }
		public static Vec2 Infinity							{ get { return new Vec2(999999.0, 999999.0); } }

		public double x;
		public double y;
	}


	// Position
	public struct Vec3 : IEquatable<Vec3>
	{
		public Vec3(double _x, double _y, double _z)		{ x = _x; y = _y; z = _z; }

		public double this[int i]
		{
			// Index 0 is x, 1 is y, and any other value, including negatives or 3, is z.
			get { return i == 0 ? x : i == 1 ? y : z; }
			set { if (i == 0) x = value; else if (i == 1) y = value; else z = value; }
		}

		/// <summary>
		/// Getters return copies, so change components by assigning a whole Vec2 through the
		/// setter. XZ carries z in the Vec2's y.
		/// </summary>
		public Vec2 XY										{ get { return new Vec2 {x=this.x, y=this.y}; } set { x = value.x; y = value.y; } }
		public Vec2 XZ										{ get { return new Vec2 {x=this.x, y=this.z}; } set { x = value.x; z = value.y; } } 
		public Vec2 YZ										{ get { return new Vec2 {x=this.y, y=this.z}; } set { y = value.x; z = value.y; } }
		public static Vec3 ToXY0(Vec2 v)					{ return new Vec3(v.x, v.y, 0); }
		public static Vec3 ToX0Y(Vec2 v)					{ return new Vec3(v.x, 0, v.y); }
		public static Vec3 To0XY(Vec2 v)					{ return new Vec3(0, v.x, v.y); }

		public static Vec3 One								{ get { return new Vec3() { x = 1, y = 1, z = 1 }; } }
		public static Vec3 Zero								{ get { return new Vec3() { x = 0, y = 0, z = 0 }; } }
		public static Vec3 RandomUnit
		{
			get
			{
				// Draws each component in [-0.5, 0.5) from Program.random and normalizes. If all
				// three draws are zero, Unit returns Zero rather than a unit vector.
				Vec3 v = new Vec3();
				v.x = Program.random.NextDouble() - .5;
				v.y = Program.random.NextDouble() - .5;
				v.z = Program.random.NextDouble() - .5;
				return v.Unit;
			}
		}

		// Move toward target, clamping to it and failing to pass it
		public Vec3 Toward(Vec3 target, double dist)
		{
			var delt = target - this;
			// When this equals target, the direction is Zero and ret stays at this.
			var ret = this + ((target - this).Unit * dist);

			// Prevent wrong-way travel
			var retDelt = target - ret;
			// An axis whose remaining delta changes sign has crossed target and snaps to it. For
			// example, from (0,0,0) toward (1,0,0) with dist 3, ret.x is 3, the delta flips from 1
			// to -2, and x becomes 1.
			if (retDelt.x < 0 != delt.x < 0)
				ret.x = target.x;
			if (retDelt.y < 0 != delt.y < 0)
				ret.y = target.y;
			if (retDelt.z < 0 != delt.z < 0)
				ret.z = target.z;
			return ret;
		}

		public static Vec3 RandomOffsetInRadius(double radius)
		{
			// A random direction scaled by a distance drawn uniformly in [0, radius).
			return Vec3.RandomUnit * (Program.random.NextDouble() * radius);
		}

		public static Vec3 RandomOffsetXYInRadius(double radius)
		{
			// Keeps only the XY of the direction and renormalizes it, so the offset length matches
			// the drawn distance. A direction straight along z yields a zero offset.
			var v = RandomUnit.XY.Unit * (Program.random.NextDouble() * radius);
			return new Vec3(v.x, v.y, 0);
		}

		public static Vec3 Infinite							{ get { return new Vec3(999999.0, 999999.0, 999999.0); } }

		public static Vec3 PosX								{ get { return new Vec3(1.0, 0.0, 0.0); } }
		public static Vec3 NegX								{ get { return new Vec3(-1.0, 0.0, 0.0); } }
		public static Vec3 PosY								{ get { return new Vec3(0.0, 1.0, 0.0); } }
		public static Vec3 NegY								{ get { return new Vec3(0.0, -1.0, 0.0); } }
		public static Vec3 PosZ								{ get { return new Vec3(0.0, 0.0, 1.0); } }
		public static Vec3 NegZ								{ get { return new Vec3(0.0, 0.0, -1.0); } }

		public override int GetHashCode()		{ return x.GetHashCode() + y.GetHashCode() + z.GetHashCode(); }
		public override bool Equals(object obj)	{ return obj != null && Equals((Vec3)obj); }
		public override string ToString()	{ return x.ToString("#0.0000") + ", " + y.ToString("#0.0000") + ", " + z.ToString("#0.0000"); }
		public bool Equals(Vec3 o)				{ return MathLib.CompareScalar(x, o.x) == 0 && MathLib.CompareScalar(y, o.y) == 0 && MathLib.CompareScalar(z, o.z) == 0; }
		public static bool operator== (Vec3 a, Vec3 b)		{ return MathLib.CompareScalar(a.x, b.x) == 0 && MathLib.CompareScalar(a.y, b.y) == 0 && MathLib.CompareScalar(a.z, b.z) == 0; }
		public static bool operator!= (Vec3 a, Vec3 b)		{ return MathLib.CompareScalar(a.x, b.x) != 0 || MathLib.CompareScalar(a.y, b.y) != 0 || MathLib.CompareScalar(a.z, b.z) != 0; }

		public static Vec3 operator+(Vec3 a, Vec3 b)		{ return new Vec3() { x = a.x + b.x, y = a.y + b.y, z = a.z + b.z }; }
		public static Vec3 operator-(Vec3 a, Vec3 b)		{ return new Vec3() { x = a.x - b.x, y = a.y - b.y, z = a.z - b.z }; }

		public static double operator*(Vec3 a, Vec3 b)		{ return a.x * b.x + a.y * b.y + a.z * b.z; }

		/// <summary>
		/// Right-handed cross product: PosX ^ PosY is PosZ.
		/// </summary>
		public static Vec3 operator^(Vec3 a, Vec3 b)		{ return new Vec3() { x = a.y * b.z - a.z * b.y,
																				  y = a.z * b.x - a.x * b.z,
																				  z = a.x * b.y - a.y * b.x }; }

		public static Vec3 operator*(Vec3 v, double s)		{ return new Vec3() { x = v.x * s, y = v.y * s, z = v.z * s }; }
		public static Vec3 operator*(double s, Vec3 v)		{ return new Vec3() { x = v.x * s, y = v.y * s, z = v.z * s }; }
		public static Vec3 operator/(Vec3 v, double s)		{ return new Vec3() { x = v.x / s, y = v.y / s, z = v.z / s }; }
		public static Vec3 operator/(double s, Vec3 v)		{ return new Vec3() { x = s / v.x, y = s / v.y, z = s / v.z }; }
		public static Vec3 operator-(Vec3 v)				{ return new Vec3() { x = -v.x, y = -v.y, z = -v.z }; }
		public Vec3 MultComps(Vec3 v)						{ return new Vec3() { x = this.x * v.x, y = this.y * v.y, z = this.z * v.z }; }
		public Vec3 MultComps(double vx, double vy, double vz){ return new Vec3() { x = this.x * vx, y = this.y * vy, z = this.z * vz }; }
		public Vec3 DivComps(Vec3 v)						{ return new Vec3() { x = this.x / v.x, y = this.y / v.y, z = this.z / v.z }; }
		public Vec3 DivComps(double vx, double vy, double vz){ return new Vec3() { x = this.x / vx, y = this.y / vy, z = this.z / vz }; }

		/// <summary>
		/// Multiplies the row vector (x, y, z, 1) by the matrix: _41.._43 is the translation, and
		/// the fourth column is unused, so there is no perspective divide.
		/// </summary>
		public Vec3 Transformed(Mat4 m)			{ return new Vec3() { x = this.x * m._11 + this.y * m._21 + this.z * m._31 + m._41, 
																	 y = this.x * m._12 + this.y * m._22 + this.z * m._32 + m._42,
														 			 z = this.x * m._13 + this.y * m._23 + this.z * m._33 + m._43 }; }
		/// <summary>
		/// Same as Transformed but computes only x and y, dropping the output z.
		/// </summary>
		public Vec2 Transformed2D(Mat4 m)		{ return new Vec2() { x = this.x * m._11 + this.y * m._21 + this.z * m._31 + m._41, 
																	 y = this.x * m._12 + this.y * m._22 + this.z * m._32 + m._42};}
		public void Transform(Mat4 m)			{ this = this & m; }
		public static Vec3 operator&(Vec3 v, Mat4 m)		{ return v.Transformed(m); }
		public static Vec3 operator&(Mat4 m, Vec3 v)		{ return v.Transformed(m); }

		public double Magnitude						{ get { return Math.Sqrt(x*x + y*y + z*z); } }
		public double DistanceTo(Vec3 v)			{ return (this - v).Magnitude; }
		public Vec3 Unit
		{
			get
			{
				double mag = Magnitude;
				if (MathLib.CompareScalar(mag, 0.0) == 0)
					return Zero;
				return this / mag;
			}
		}

		/// <summary>
		/// Math.Floor rounds toward negative infinity: (-0.5, 1.5, 2) gives (-1, 1, 2).
		/// </summary>
		public Vec3 Floored { get { return new Vec3(Math.Floor(x), Math.Floor(y), Math.Floor(z)); } }

		public Vec3 ClosestPointOnLine(Vec3 start, Vec3 end) { return MathLib.ClosestPointOnLineToPoint(this, start, end); }

		public double x;
		public double y;
		public double z;
	};
}
