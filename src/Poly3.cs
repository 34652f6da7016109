/*
 * Stores a 3D polygon as an ordered vertex list that closes from the last vertex to the first.
 * Most queries rest on a supporting plane found from consecutive vertex triples. ProjectTo builds
 * a frame from that plane and the first edge; ProjectFrom, its inverse, maps vertices into it,
 * which lets Flattened2 and Convex reuse Poly2's 2D tests. ClosestPointToPoint and IntersectSphere
 * build on HitTest, which needs a non-null Plane.
 */
using System;
using System.Collections.Generic;

namespace Valvilio
{
	public class Poly3 : List<Vec3>, IEquatable<Poly3>
	{
		public    Poly3()                                  { }

		public    Poly3(IEnumerable<Vec3> verts)           { foreach (Vec3 v in verts) Add(v); }

		/// <summary>
		/// Builds a regular polygon around center, perpendicular to normal. The first direction is
		/// normal crossed with up (positive Y by default), and it is rotated about normal in equal
		/// steps, so 4 vertices step 90 degrees. randomRotate adds a random start angle in [0, 360)
		/// degrees.
		/// </summary>
		public static Poly3 At(Vec3 center, double radius, Vec3 normal, int vertices = 4, Vec3? up = null, bool randomRotate = false) {
			Vec3 yaw = (normal ^ (up ?? Vec3.PosY)).Unit;
			double angleStep = MathLib.ToRad(360.0 / vertices);

			var poly = new Poly3();

			double randomAngle = randomRotate ? (Program.random.NextDouble() * MathLib.ToRad(360)) : 0;
			for (int i = 0; i < vertices; i++) poly .Add(center + (yaw & Mat4.RotationAroundAxis(normal, i * angleStep + randomAngle)) * radius);

			return poly;
		}
		public Box3 AABB {
			get {
				Box3 ret = Box3.Expandable;
				foreach (var v in this) ret.Expand(v);
				return ret;
			}
		}
		public Vec3[] EdgeVectors {
			get {
				var ret = new Vec3[Count];
				int j = Count - 1;
				for (int i = 0; i < Count; j = i++) ret[i] = this[i] - this[j];
				return ret;
			}
		}
		/// <summary>
		/// Tries consecutive triples (0,1,2), (1,2,3) and so on, wrapping the third index, until
		/// one gives a nonzero normal. It returns null after (count - 2) * 20 tries, which is 60
		/// for 5 vertices.
		/// </summary>
		public Plane3? Plane {
			get {
				int count = Count;
				if (count < 3) return null;
				int tests = 0, maxTests = (count - 2) * 20;
				int
						i1 = 0,
						i2 = 1,
						i3 = 2;
				while (i1 < count) {
					var plane = new Plane3(this[i1], this[i2], this[i3]);
					if (plane.n != Vec3.Zero) return plane;
					if (++tests >= maxTests) return null;
					i1 = i2;
					i2 = i3;
					i3 = (i3 + 1) % count;
				}
				Log.Error("TERRIBLE POLYGON, CANNOT MAKE A PLANE");
				return null;
			}
		}
		/// <summary>
		/// When Plane is null, for example when all vertices are collinear, the vertices count as planar.
		/// </summary>
		public bool Planar {
			// Every vertex must give a plane distance that MathLib.CompareScalar judges equal to
			// 0; up to three vertices always count as planar.
			get {
				if (Count <= 3) return true;
				Plane3? plane = Plane;
				if (plane == null) return true;
				Plane3 p = plane.Value;
				foreach (var v in this)
					if (MathLib.CompareScalar(p.Halfspace(v), 0) != 0) return false;
				return true;
			}
		}
		/// <summary>
		/// Uses the direction of edge 0-&gt;1, the normal crossed with it, and the plane normal,
		/// anchored at vertex 0.
		/// </summary>
		public Mat4? ProjectTo {
			get {
				if (Count <  3) return null;
				if (Plane == null) return null;
				Vec3 norm = Plane.Value.n;
				Vec3 tan1 = (this[1] - this[0]).Unit;
				Vec3 tan2 =  norm ^ tan1         ;
				return new Mat4(tan1, tan2, norm, this[0]);
			}
		}
		public Mat4? ProjectFrom {
			get {
				Mat4? mat = ProjectTo;
				if (mat == null) return null;
				return mat.Value.Inverse;
			}
		}
		public Poly3 Flattened3 {
			get {
				Mat4? m = ProjectFrom;
				if (m == null) return null;
				var ret = new Poly3();
				foreach (Vec3 v in this) ret.Add(v & m.Value);
				return ret;
			}
		}
		/// <summary>
		/// Maps each vertex into the plane frame and keeps only XY, so any offset from the plane is
		/// dropped.
		/// </summary>
		public Poly2 Flattened2 {
			get {
				Mat4? m = ProjectFrom;
				if (m == null) return null;
				var ret = new Poly2();
				foreach (Vec3 v in this) ret.Add((v & m.Value).XY);
				return ret;
			}
		}
		public bool Convex {
			get {
				if (Count <= 3) return true; //triangles are always convex
				if (!Planar) return false;   //nonplanar polygon is  defintely not convex
				Poly2 flat = Flattened2;     //get the polygon as 2D
				if (flat == null ) return false;
				return flat.Convex;          //determine 2D convexity
			}
		}
		public Tri3[] Triangulated {
			get {
				if (Count < 3) return null;
				var tris = new Tri3[Count - 2];
				for (int i = 0; i < tris.Length; i++) tris[i] = new Tri3(this[0], this[i + 1], this[i + 2]);
				return tris;
			}
		}
		public Vec3 Centroid {
			get {
				if (Count == 0) return Vec3.Zero;
				Vec3 ret = Vec3.Zero;
				foreach (Vec3 v in this) ret += v;
				return ret / Count;
			}
		}
		/// <summary>
		/// Projects each vertex onto axis by dot product and returns the range; the values scale
		/// with the axis length. It reads this[0], so the polygon must not be empty.
		/// </summary>
		public void GetInterval(Vec3 axis, out double min, out double max) {
			max = min = axis * this[0];
			foreach (var p in this) {
				double dist = axis * p;
				min = Math.Min(min, dist);
				max = Math.Max(max, dist);
			}
		}
		/// <summary>
		/// True when the nearest polygon point is strictly closer than r.
		/// </summary>
		public bool IntersectSphere(Vec3 pt, double r) => (ClosestPointToPoint(pt) - pt).Magnitude < r;
		/// <summary>
		/// Same-side test: each edge direction crossed with the normal gives an in-plane edge
		/// normal, and p's signed offset from it is counted as left or right outside ±epsilon. p is
		/// inside when all counted sides agree, which decides containment for convex polygons;
		/// distance from the plane is ignored.
		/// </summary>
		public bool HitTest(Vec3 p, double epsilson = 0) {
			int vc = Count;
			if (vc < 3) return false;
			int total_left_count = 0, total_right_count = 0;
			var  plane  = Plane.Value;
			for (int i = 0, j = vc - 1; i < vc; j = i++) {
				Vec3 v1 =                        this[j];
				Vec3 v2 =             this[i] -  v1;
				Vec3 nv = v2 ^ plane.n;
				double dist = p * nv - v1 * nv;

				if (dist > epsilson)
					total_left_count++;
				else if (dist < -epsilson)
					total_right_count++;
			}
			return total_left_count == 0 || total_right_count == 0;
		}
		/// <summary>
		/// Returns pt's projection onto the plane when it falls inside, otherwise the nearest point
		/// over all edges. Fewer than three vertices or no plane return pt unchanged.
		/// </summary>
		public Vec3 ClosestPointToPoint(Vec3 pt) {
			int vc = Count;
			if (vc < 3) return pt;
			Plane3? plane = Plane;
			if (plane == null) return pt;
			Plane3 p = plane.Value;
			Vec3   o = p.NearestPointToPoint(pt);
			if (HitTest(o)) return o;
			double smalldist = double.MaxValue;
			Vec3 smallcp = pt;
			for (int i = 0, j = vc - 1; i < vc; j = i++) {
				Vec3 v1 = this[i], v0 = this[j];
				Vec3 cp =  MathLib.ClosestPointOnLineToPoint(pt, v1, v0);
				double dist = (cp - pt).Magnitude;
				if (dist < smalldist) {
					smalldist = dist;
					smallcp = cp;
				}
			}
			return smallcp;
		}
		public void Transform(Mat4 mat) { for (int i = Count - 1; i >= 0; i--) { int t = i; this[t] &= mat; } }
		public Poly3 Transformed(Mat4 mat) {
			var ret = new Poly3(this);
			ret.Transform(mat);
			return ret;
		}
		public static Poly3 operator  &(Poly3 p, Mat4 m) => p.Transformed(m);
		public static Poly3 operator  &(Mat4 m, Poly3 p) => p.Transformed(m);
		/// <summary>
		/// Sums Count and vertex hashes, so it ignores order while Equals compares in order.
		/// </summary>
		public override int GetHashCode() {
			int x = Count;
			foreach (var v in this) x += v.GetHashCode();
			return x;
		}
		/// <summary>
		/// Casts obj before calling the typed overload, so obj must be a Poly3.
		/// </summary>
		public override bool Equals(object obj) => obj != null && Equals((Poly3) obj);
		public bool Equals(Poly3 o) {
			if (o == null) return false;
			if (Count != o.Count) return false;
			for (int i = Count - 1; i >= 0; i--) if (this[i] != o[i]) return false;
			return true;
		}
	}
}
