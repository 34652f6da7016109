using System;
using System.Linq;

namespace Valvilio
{
	public struct Plane3 : IEquatable<Plane3>
	{
		public Vec3 n; // normal
		public double d; // offset

		public static Plane3 Zero => new Plane3(Vec3.Zero, 0.0);

		public Plane3(Vec3 _n, double _d)
		{
			this.n = _n;
			this.d = _d;
		}

		public Plane3(Vec3 normal, Vec3 ptOnPlane)
		{
			this.n = normal;
			// d is the normal's dot with the point; it is a true distance only when the normal is
			// unit length.
			this.d = normal * ptOnPlane;
		}

		public Plane3(Vec3 ptA, Vec3 ptB, Vec3 ptC)
		{
			// The winding order of A, B and C sets which side the normal faces; collinear points
			// give a zero normal.
			this.n = ((ptB - ptA) ^ (ptC - ptA)).Unit;
			this.d = this.n * ptA;
		}

		// Returns the matrix that will put a 3D point into the 2D plane space
		public Mat4 UnprojectionMatrix(Vec3 up)
		{
			// Derive the X/Z axes of our local space from our plane normal and the scene up vector
			Vec3 zAxis = this.n;
			Vec3 xAxis = zAxis ^ up; // Rotate Z to X
			// When the normal is parallel to up, the cross product is near zero, so +X is used as
			// the fallback axis.
			if (xAxis.Magnitude <= 0.0001) { xAxis = Vec3.PosX; }

			// Initialize the transformation with our local space
			Mat4 ret = new Mat4(xAxis, zAxis, up, this.Point);

			// Invert this matrix, so it will move a point /from/ where our locals are to where the parent's are
			// In other words, proj move local point to parent, unproj move parent point to local
			return ret.Inverse;
		}

		// Returns the matrix that will put a 2D point into the 3D space
		public Mat4 ProjectionMatrix(Vec3 up)
		{
			return UnprojectionMatrix(up).Inverse;
		}

		public Vec2 Unproject(Vec3 pt, Vec3 up)
		{
			Mat4 m = UnprojectionMatrix(up);
			return pt.Transformed(m).XY;
		}

		public Vec3 Project(Vec2 pt, Vec3 up)
		{
			Mat4 m = ProjectionMatrix(up);
			return new Vec3(pt.x, pt.y, 0.0).Transformed(m);
		}

		// The "base" point on this plane
		public Vec3 Point => n * d;

		public Plane3 Inverse => new Plane3(-n, -d);

		// Returns <0 if behind, 0 if on, or >0 for infront
		public double Halfspace(Vec3 pt)
		{
			// Signed distance only when n is unit length; otherwise it is scaled by |n|.
			return (this.n * pt) - d;
		}

		// Returns true if a plane intersects another plane (but isn't on that plane)
		public bool IntersectPlane(Plane3 o, out Vec3 rayPt, out Vec3 rayVec)
		{
			double norms = this.n * o.n;
			// Nearly parallel normals (|dot| about 1, assuming unit normals) give no line.
			if (MathLib.CompareScalar(System.Math.Abs(norms), 1.0) >= 0) {
				rayPt = Vec3.Zero;
				rayVec = Vec3.Zero;
				return false; // Planes are parallel
			}

			double n00 = this.n * this.n;
			double n11 = o.n * o.n;
			double det = (n00 * n11) - (norms * norms);

			if (MathLib.CompareScalar(det, 0.0) == 0) {
				rayPt = Vec3.Zero;
				rayVec = Vec3.Zero;
				return false; // Planes are parallel
			}

			// Solves for the point on the line made from the two normals, so it satisfies both
			// plane equations.
			double c0 = ((this.d * n11) - (o.d * norms)) / det;
			double c1 = ((o.d * n00) - (this.d * norms)) / det;

			rayPt = (this.n * c0) + (o.n * c1);
			rayVec = this.n ^ o.n;

			return true;
		}

		public bool IntersectRay(Vec3 a, Vec3 vec, ref Vec3 hitPt)
		{
			double div = this.n * vec;
			if (MathLib.CompareScalar(div, 0.0) == 0) { return false; }
			// t is not range-checked, so hits behind a or past the end of vec are reported too.
			double t = this.n * (this.Point - a) / div;
			hitPt = a + vec * t;
			return true;
		}

		/// <summary>
		/// Clip a vector in-place to this planes
		/// </summary>
		/// <param name="hitPt">The resulting clipped locating, or starting location if no clip</param>
		/// <returns>If clip was successful, if false no clip was needed</returns>
		public bool IntersectLine(Vec3 a, Vec3 b, ref Vec3 hitPt)
		{
			Vec3 vec = b - a;

			double div = this.n * vec;
			if (MathLib.CompareScalar(div, 0.0) == 0) { return false; }
			double t = this.n * (this.Point - a) / div;
			// Only hits within the segment, with tolerance at both ends, count.
			if (MathLib.CompareScalar(t, 0.0) >= 0 && MathLib.CompareScalar(t, 1.0) <= 0) {
				hitPt = a + vec * t;
				return true;
			}

			return false;
		}

		public Vec3 NearestPointToPoint(Vec3 pt)
		{
			double hs = this.Halfspace(pt);
			return pt - (n * hs);
		}

		public bool IntersectSphere(Vec3 pt, double rad, ref Vec3 hitPt)
		{
			Vec3 nearest = this.NearestPointToPoint(pt);

			// Tests the distance from pt to its nearest point on the plane.
			if ((nearest - pt).Magnitude > rad) { return false; }

			// The reported point is the sphere's surface point along -n, whichever side the center
			// is on.
			hitPt = pt + (this.n * -rad);

			return true;
		}

		public bool IntersectCapsule(Cap3 c, ref Vec3 hitPt)
		{
			// A zero-length capsule is a sphere.
			if (c.Start.x == c.End.x && c.Start.y == c.End.y && c.Start.z == c.End.z) {
				return IntersectSphere(c.Start, c.Radius, ref hitPt);
			}

			if (this.IntersectLine(c.Start, c.End, ref hitPt)) { return true; }

			double hsA = this.Halfspace(c.Start);
			double hsB = this.Halfspace(c.End);
			if ((hsA >= 0.0) != (hsB >= 0.0)) {
				Log.Warning("Plane.IntersectCapsule is dumb");
				return false;
			}

			Vec3 normal;
			if (hsA >= 0.0) {
				normal = -this.n;
			}
			else {
				normal = this.n;
			}

			// Parallel to the plane: the hit point set here is later replaced by the endpoint test
			// below.
			if (MathLib.CompareScalar(hsA, hsB) == 0) {
				if (System.Math.Abs(hsA) > c.Radius) {
					return false;
				}

				Vec3 hit = (c.Start + c.End) / 2.0;
				hitPt = hit + (normal * hsA);
			}

			// Distance of each end from the plane; the nearer end decides whether the radius
			// reaches.
			Vec3 pA = this.NearestPointToPoint(c.Start);
			Vec3 pB = this.NearestPointToPoint(c.End);

			double dA = (c.Start - pA).Magnitude;
			double dB = (c.End - pB).Magnitude;
			Vec3 near;
			double mag;
			if (dA < dB) {
				mag = dA;
				near = pA;
			}
			else {
				mag = dB;
				near = pB;
			}

			if (mag > c.Radius) {
				return false;
			}

			hitPt = c.ClosestToPoint(near);
			return true;
		}

		// Clips polygon to halfspace
		public Poly3 Clip(Poly3 poly)
		{
			int a = poly.Count;
			Poly3 clip = new Poly3();

			int cAdd = 0;
			int i = 0;
			int j = a - 1;
			// j trails i, so the first edge is from the last vertex to vertex 0, closing the loop.
			for (; i < a; j = i++) {
				Vec3 ptStart = poly[j];
				Vec3 ptEnd = poly[i];

				// "For each edge e of P"

				if (this.ClipLineNew(ref ptStart, ref ptEnd)) {
					if (i == 0) {
						clip.Add(ptStart);
						clip.Add(ptEnd);
						cAdd += 2;
					}
					else {
						// Skips a start point equal to the previous end so shared vertices are not
						// added twice.
						if ((cAdd == 0) || (clip[cAdd - 1] != ptStart)) {
							clip.Add(ptStart);
							cAdd++;
						}

						if ((i != a - 1) || (clip[0] != ptEnd)) {
							clip.Add(ptEnd);
							cAdd++;
						}
					}
				}
			}

			return clip;
		}

		public bool ClipLineNew(ref Vec3 a, ref Vec3 b)
		{
			double hsA = this.Halfspace(a);
			double hsB = this.Halfspace(b);

			// Points exactly on the plane (0) count as in front.
			if ((hsA < 0.0 && hsB < 0.0)) {
				return false; // behind both
			}

			if ((hsA >= 0.0 && hsB >= 0.0)) {
				return true; // infront of both
			}

			if (hsA < 0.0) {
				// Parameter order makes IntersectLine write the crossing point into the endpoint
				// that lies behind.
				this.IntersectLine(b, a, ref a);
			}

			if (hsB < 0.0) {
				this.IntersectLine(a, b, ref b);
			}

			return true;
		}

		// Clips a line to the halfspace of this plane
		public bool ClipLine(ref Vec3 a, ref Vec3 b)
		{
			Vec3 hit = default;

			// Check for a and clip, or if fail, b.
			// Order isn't too important, we just need it so
			// that we always end up with a clipped/same <a, b> line.

			if (this.IntersectLine(a, b, ref hit)) {
				// Crossing found from a with a in front: b is cut back to the crossing point.
				if (MathLib.CompareScalar(this.Halfspace(a), 0.0) > 0) {
					b = hit;
					return true;
				}
			}

			if (this.IntersectLine(b, a, ref hit)) {
				if (MathLib.CompareScalar(this.Halfspace(b), 0.0) > 0) {
					a = hit;
					return true;
				}
			}

			return false;
		}

		public override int GetHashCode() { return n.GetHashCode() + d.GetHashCode(); }
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			return obj is Plane3 && Equals((Plane3)obj);
		}

		public bool Equals(Plane3 o)
		{
			if ((this.n == o.n) && (MathLib.CompareScalar(this.d, o.d) == 0)) {
				return true;
			}

			return false;
		}

		public static bool operator ==(Plane3 a, Plane3 b)
		{
			if ((a.n == b.n) && (MathLib.CompareScalar(a.d, b.d) == 0)) {
				return true;
			}

			return false;
		}

		public static bool operator !=(Plane3 a, Plane3 b)
		{
			if ((a.n != b.n) || (MathLib.CompareScalar(a.d, b.d) != 0)) {
				return true;
			}

			return false;
		}
	}
}
