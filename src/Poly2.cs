/*
 * Stores a 2D polygon as an ordered vertex list that closes from the last vertex back to the
 * first. It answers geometric queries such as orientation, convexity, self-intersection, point
 * containment, nearest points and line hits. It also edits the polygon in place (sorting by angle,
 * normalizing, beveling, coalescing, wrap-around insert and remove) and converts it to GDI+ point
 * arrays, XML and a zip stream. Most edge loops walk index pairs (j, i) with j starting at Count -
 * 1, so the closing edge is included. Methods named with -ed copy the polygon and call the
 * in-place version. FastHitTest hands out a disposable tester that holds unmanaged or pinned
 * memory.
 */
using System;
using System.Drawing;
using System.Xml;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Valvilio
{
	/// <summary>
	/// Derives from List&lt;Vec2&gt;, so all list operations work on the vertices directly;
	/// equality compares vertex values in order.
	/// </summary>
	public class Poly2 : List<Vec2>, IEquatable<Poly2>
	{
		public    Poly2()                                  { }
		/// <summary>
		/// Looks only at the corner at vertex 1: it takes the angle from the direction toward
		/// vertex 0 to the direction toward vertex 2, wrapped into [0, 360). A result of 180 or
		/// more gives true. For example, direction 90 degrees to vertex 2 and 0 degrees to vertex 0
		/// give diff 90, so false. Fewer than three vertices give false.
		/// </summary>
		public bool Clockwise {
			get {
				if (Count < 3) return false;
				Vec2 a = this[2];
				Vec2 b = this[1];
				Vec2 c = this[0];
				Vec2 u3 = (a - b).Unit;
				Vec2 u2 = (c - b).Unit;
				double angle3 = u3.Angle;
				double angle2 = u2.Angle;
				double diff = MathLib.ToDeg(angle3 - angle2);
				if (diff < 0) diff += 360;
				if (diff >= 180)
					return true;
				return false;
			}
		}
		public Poly2(                  IEnumerable<Vec2> verts) { foreach (Vec2  v in verts) Add(v); }
		public Poly2(                  IEnumerable<Point> verts) { foreach (Point v in verts) Add(new Vec2(v)); }
		public Poly2(                  IEnumerable<PointF> verts) { foreach (PointF v in verts) Add(new Vec2(v)); }
		public Poly2 Sorted(bool clockwise) {
			var sorted = new Poly2(this);
			sorted.Sort(clockwise);
			return sorted;
		}
		/// <summary>
		/// Orders vertices by their angle about the vertex average, ascending when clockwise is
		/// true and descending otherwise. Fewer than three vertices are left as they are.
		/// </summary>
		public void Sort(bool clockwise) {
			if (Count < 3) return;
			Vec2 cent = Centroid;
			Sort((Vec2 a, Vec2 b) => {
				double ad = MathLib.ToDeg((a - cent).Angle);
				double bd = MathLib.ToDeg((b - cent).Angle);
				if (clockwise) return MathLib.CompareScalar(ad, bd);
				return MathLib.CompareScalar(bd, ad);
			});
		}
		/// <summary>
		/// Candidate angles are the directions from vertex 0 to every other vertex. For each one,
		/// the polygon is rotated by minus that angle and its axis-aligned box is measured; the
		/// smallest-area box and its angle win. The box is returned in the rotated frame. With
		/// fewer than two vertices there are no candidates, so the outputs stay Box2.Infinite and
		/// 999999.
		/// </summary>
		public void CalculateOOBB(out Box2 aabb, out double angle) {
			var rads = new List<double>();
			for (int i = 1; i < Count; i++) {
				Vec2 dir = (this[i] - this[0]);
				double rad = dir.Angle;
				// Exact duplicate angles are skipped so each rotation is measured once.
				if (!rads.Contains(rad))
					rads.Add(rad);
			}
			double radbest = 999999;
			Box2 bbbest = Box2.Infinite;

			foreach (double rad in rads) {
				Box2 bb = Transformed(Mat3.Rotation(-rad)).AABB;
				// The strict comparison keeps the first of several equal-area boxes.
				if (bb.Area < bbbest.Area) {
					radbest = rad;
					bbbest = bb;
				}
			}
			aabb = bbbest;
			angle = radbest;
		}
		public Poly2 OOBB {
			get {
				CalculateOOBB(out Box2 bb, out double rad);
				// Rotates the winning box's polygon back by the winning angle, which places the
				// oriented box around the original vertices.
				return bb .Polygon .Transformed(Mat3.Rotation(rad));
			}
		}
		/// <summary>
		/// Fan triangulation from vertex 0 gives Count - 2 triangles; 5 vertices yield (0,1,2),
		/// (0,2,3) and (0,3,4). A fan covers the polygon exactly when it is convex.
		/// </summary>
		public Tri2[] Triangulated {
			get {
				if (Count < 3) return null;
				var tris = new Tri2[Count - 2];
				for (int i = 0; i < tris.Length; i++) tris[i] = new Tri2(this[0], this[i + 1], this[i + 2]);
				return tris;
			}
		}
		/// <summary>
		/// This is the plain average of the vertices, not the area centroid; an empty polygon gives
		/// zero.
		/// </summary>
		public Vec2 Centroid {
			get {
				if (Count == 0) return Vec2.Zero;
				Vec2 ret = Vec2.Zero;
				foreach (Vec2 v in this) ret += v;
				return ret / Count;
			}
		}
		public Box2 AABB {
			get {
				var ret = Box2.Expandable;
				foreach (var v in this) ret.Expand(v);
				return ret;
			}
		}
		public Poly2 Normalized() => Normalized(out _, out _);
		public Poly2 Normalized(out Vec2 centroid, out double size) {
			var ret = new Poly2(this);
			size = ret.Normalize(out centroid);
			return ret;
		}
		public double Normalize() => Normalize(out _);
		/// <summary>
		/// Shifts the vertices so their average sits at the origin, then scales so the farthest
		/// vertex is at distance 1, and returns that original distance. For example, (0,0) and
		/// (4,0) have centroid (2,0), become (-1,0) and (1,0), and the call returns 2. With fewer
		/// than two vertices nothing moves and 0 is returned, but centroid is still reported.
		/// </summary>
		public double Normalize(out Vec2 centroid) {
			centroid = Centroid;
			if (Count < 2) return 0;
			double distmax = 0;
			for (int i = 0; i < Count; i++) {
				this[i] -= centroid;
				var dist = this[i].Magnitude;
				if (dist > distmax) distmax = dist;
			}
			for (int i = 0; i < Count; i++) {
				this[i] /= distmax;
			}
			return distmax;
		}
		/// <summary>
		/// Even-odd ray casting: for each edge that straddles pos.y, it computes the edge's x at
		/// that height and toggles when pos lies to the left; an odd count means inside. The
		/// straddle test rules out horizontal edges, so the division never sees a zero denominator.
		/// </summary>
		public bool HitTest(Vec2 pos) {
			bool oddNodes = false;
			int j = Count - 1;
			for (int i = 0; i < Count; i++) {
				if ((this[i].y > pos.y) != (this[j].y > pos.y)
				 && pos.x < (this[j].x - this[i].x) * (pos.y - this[i].y) / (this[j].y - this[i].y) + this[i].x) {
					oddNodes = !oddNodes;
				}
				// prev point on current
				j = i;
			}
			return oddNodes;
		}
		/// <summary>
		/// Tests every pair of non-adjacent edges for a crossing, so the cost is quadratic and each
		/// pair is checked twice.
		/// </summary>
		public bool Simple {
			get {
				if (Count < 4) return true; // can't self-intersect with < 4 verts
				for (int i = 0, j = Count - 1; i < Count; j = i++) {
					Vec2 a0 = this[i];
					Vec2 a1 = this[j];
					for (int k = 0, l = Count - 1; k < Count; l = k++) {
						if (i == k || i == l || j == k || j == l) continue; // edges share a vertex
						Vec2 b0 = this[k];
						Vec2 b1 = this[l];
						if (MathLib.IntersectLineSegments(a0, a1, b0, b1) != null) return false;
					}
				}
				return true;
			}
		}
		/// <summary>
		/// Visits each corner with offset2 as its middle vertex, offset3 before it and i after it,
		/// starting at the corner of vertex Count - 1. The turn is measured in the direction
		/// opposite to Clockwise, so any corner of 180 degrees or more makes the polygon
		/// non-convex. Fewer than four vertices count as convex.
		/// </summary>
		public bool Convex {
			get {
				if (Count < 4) return true;
				bool clockwise = !Clockwise;
				int offset3 = Count - 2;
				int offset2 = Count - 1;
				for (int i = 0; i < Count; i++) {
					Vec2 v1 = this[ i ];
					Vec2 v2 = this[offset2];
					Vec2 v3 = this[offset3];
					Vec2 u1 = (v1 - v2).Unit;
					Vec2 u3 = (v3 - v2).Unit;
					double angle3 = u3.Angle;
					double angle1 = u1.Angle;
					double diff = clockwise
					? MathLib.ToDeg(angle1 - angle3)
					: MathLib.ToDeg(angle3 - angle1);
					if (diff < 0) diff += 360;
					if (diff >= 180)
						return false;
					offset3 = offset2;
					offset2 = i;
				}
				return true;
			}
		}
		/// <summary>
		/// Implicit, so a Poly2 can go straight into System.Drawing calls that take PointF[].
		/// </summary>
		public static implicit   operator PointF[](Poly2 p) {
			var output = new PointF[p.Count];
			for (int i = p.Count - 1; i >= 0; i--) output[i] = (PointF) p[i];
			return output;
		}
		public static explicit   operator Point[](Poly2 p) {
			var output = new Point[p.Count];
			for (int i = p.Count - 1; i >= 0; i--) output[i] = (Point) p[i];
			return output;
		}
		/// <summary>
		/// Returns the first edge, starting with the closing edge (Count - 1, 0), whose closest
		/// point lies strictly within edgeThickness of pos; when no edge qualifies, both outputs
		/// are -1.
		/// </summary>
		public bool GetEdgeByPosition(Vec2 pos, double edgeThickness, out int startVertex, out int endVertex) {
			int i, j = Count - 1;
			Vec2 diff;
			for (i = 0; i < Count; j = i++) {
				diff = pos - MathLib.ClosestPointOnLineToPoint(pos, this[j], this[i]);
				if (diff.Magnitude < edgeThickness) {
					startVertex = j;
					endVertex = i;
					return true;
				}
			}
			startVertex = -1;
			endVertex = -1;
			return false;
		}
		/// <summary>
		/// Searches from the last vertex down, so overlapping vertices resolve to the highest
		/// index; the inclusive test lets a radius of 0 match exact positions.
		/// </summary>
		public int GetVertexByPosition(Vec2 pos, double vRadius) {
			for (int i = Count - 1; i >= 0; i--)
				if ((this[i] - pos).Magnitude <= vRadius) return i;
			return -1;
		}
		public delegate void CompareCallback(string info);
		/// <summary>
		/// Compares the vertices as unordered sets within threshold: counts must match and each
		/// vertex of a needs some vertex of b within threshold. Order and winding are ignored, and
		/// one vertex of b may match several of a. If a callback is given, it receives a short
		/// reason for the outcome.
		/// </summary>
		public static bool Compare(Poly2 a, Poly2 b, double threshold = 0, CompareCallback callback = null) {
			if ((a != null) != (b != null)) {
				if (callback != null) {
					if (a == null)
						callback("a == null, b != null");
					else
						callback("a != null, b == null");
				}
				return false;
			}
			if (a == null) {
				if (callback != null)
					callback("a == b (null)");
				return true;
			}
			if (a.Count != b.Count) {
				if (callback != null)
					callback("a.Count == " + a.Count + ", b.Count == " + b.Count);
				return false;
			}
			foreach (var av in a) {
				if (b.GetVertexByPosition(av, threshold) != -1)
					continue;
				if (callback != null)
					callback("a and b points do not match");
				return false;
			}
			if (callback != null)
				callback("a == b (valid)");
			return true;
		}
		/// <summary>
		/// Only edges where start lies strictly on the side their CCW-rotated direction points to
		/// are tried. The first such edge, in edge order, that the segment hits is returned, not
		/// necessarily the hit nearest to start.
		/// </summary>
		public Vec2? IntersectLine(Vec2 start, Vec2 end) {
			for (int i = 0, j = Count - 1; i < Count; j = i++) {
				Vec2 norm =
						(this[   i ] - this[j]);
				norm = norm.     Unit;
				norm = norm.CCW90;
				if ((norm * start - norm * this[   i]) > 0) {
					Vec2? isect =
							MathLib.IntersectLineSegments(start, end,
									this[j], this[i]);
					if (isect != null) return isect;
				}
			}
			return null;
		}
		/// <summary>
		/// With three or more vertices it keeps the nearest point over all edges, including the
		/// closing edge. Two vertices act as one segment, one vertex is returned as is, and an
		/// empty polygon gives null.
		/// </summary>
		public Vec2? ClosestPointToPoint(Vec2 pt) {
			switch (Count) {
				default:
					    int i, j;
					Vec2? result = null;
					Vec2 res;
					double dist,
					       smalldist = 999999;
					for (i = 0, j = Count - 1; i < Count; j = i++) {
						res = pt.ClosestPointOnLine(this[j], this[i]);
						dist = (res - pt).Magnitude;
						if (dist < smalldist) {
							smalldist = dist;
							result = res;
						}
					}
					return result;
				case  2: return pt.ClosestPointOnLine(this[0], this[1]);
				case  1: return this[0];
				case  0: return null;
			}
		}
		/// <summary>
		/// Sutherland–Hodgman clipping against each clipper edge in turn, with each pass feeding
		/// its output to the next. Vertices with ClassifyPointToLine &gt;= 0 are kept, and a
		/// crossing point is added wherever consecutive vertices fall on opposite sides. Each clip
		/// line runs from clipper[i] to clipper[j], against the loop's direction.
		/// </summary>
		public Poly2 Clipped(Poly2 clipper) {
			var p = this;
			for (int i = 0, j = clipper.Count - 1; i < clipper.Count; j = i++) {
				Vec2 vstart = clipper[i], vend = clipper[j];
				var poly = p;
				int count = poly.Count;
				p = new Poly2();
				// Once fewer than two vertices remain, every later pass yields an empty polygon,
				// and an empty polygon is returned.
				if (count < 2) continue;
				// vprev starts at the last vertex so the closing edge is clipped too.
				Vec2 vprev = poly[count - 1];
				foreach (Vec2 verthis in poly) {
					if (MathLib.ClassifyPointToLine(verthis, vstart, vend) >= 0) {
						if (MathLib.ClassifyPointToLine(vprev, vstart, vend) <  0) {
							Vec2? isect  = MathLib.IntersectRays(vprev, verthis, vstart, vend);
							// When the rays give no intersection, the midpoint of the clip edge is
							// used instead.
							if (isect != null) p.Add(isect.Value);
							else p.Add((vstart + vend) / 2);
						}
						p.Add(verthis);
					} else if (MathLib.ClassifyPointToLine(vprev, vstart, vend) >= 0) {
						Vec2? isect  = MathLib.IntersectRays(vprev, verthis, vstart, vend);
						if (isect != null) p.Add(isect.Value);
						else p.Add((vstart + vend) / 2);
					}
					vprev = verthis;
				}
			}
			return p;
		}
		/// <summary>
		/// Returns false only for an empty polygon. With three or more vertices it stops at the
		/// first edge the line crosses; otherwise it keeps the edge point nearest the line. Two
		/// vertices act as one segment, and a single vertex is returned with intersects false.
		/// </summary>
		public bool ClosestPointToLine(Vec2 start, Vec2 end, out Vec2 closestPoint, out bool intersects) {
			intersects = false;
			closestPoint = Vec2.Zero;
			switch (Count) {
				default:
					    int i, j;
					Vec2 cp, cpl;
					double dist,
					       smalldist = 999999;
					for (i = 0, j = Count - 1; i < Count; j = i++) {
						intersects = MathLib.ClosestPointOnLineToLine(start, end, this[j], this[i], out cp);
						if (intersects) {
							closestPoint = cp;
							break;
						}
						cpl = cp.ClosestPointOnLine(start, end);
						dist = (cp - cpl).Magnitude;
						if (dist < smalldist) {
							smalldist = dist;
							closestPoint = cp;
						}
					}
					break;
				case  2:
					intersects = MathLib.ClosestPointOnLineToLine(start, end, this[0], this[1], out closestPoint);
					break;
				case  1:
					closestPoint = this[0];
					break;
				case  0:
					return false; // no points to resolve a line to, fail
			}
			return true;
		}
		/// <summary>
		/// One method both writes and reads, chosen by IsStoring: a vertex count followed by each
		/// vertex. Reading clears the list first, and the method always returns true.
		/// </summary>
		public bool Serialize(ZipUtil zip, bool IsStoring) {
			if (IsStoring) {
				zip.WriteInt(Count);
				for (int i = 0; i < Count; i++)
					this[i] .Serialize(zip, true);
			} else {
				var vc = zip.ReadInt();
				Clear();
				for (int i = 0; i < vc; i++) {
					Vec2 v=default;
					v.Serialize(zip, false);
					Add(v);
				}
			}
			return true;
		}
		public new Vec2 this[int index]  { get  => base[index];  set  => base[index] = value; }
		/// <summary>
		/// Wraps any index into [0, Count) by repeatedly adding or subtracting Count; with 5
		/// vertices, -1 gives 4 and 7 gives 2. It requires Count &gt; 0, or the first loop never
		/// ends.
		/// </summary>
		public int FixedIndex(int index) {
			while (index >= Count) index -= Count;
			while (index <  0    ) index += Count;
			return index;
		}
		/// <summary>
		/// Wraps with period Count + 1 because insertion may also use index Count; with 4 vertices,
		/// 6 becomes 1 and -3 becomes 2.
		/// </summary>
		public void Insert_Safe(int index, Vec2 v) {
			while (index < -1     ) index += Count + 1;
			while (index > Count  ) index -= Count + 1;
			Insert(index, v);
		}
		public void RemoveAt_Safe(int index            ) => RemoveAt(FixedIndex(index));
		public Vec2 GetAt_Safe(int index               ) => this [FixedIndex(index)];
		public void SetAt_Safe(int index, Vec2 v) { this[FixedIndex(index)] = v; }
		/// <summary>
		/// Replaces each corner with two points cut back dist along its two edges, skipping the cut
		/// on any edge no longer than dist. Neighbours can be points already inserted for adjacent
		/// corners, so a square of side 10 with dist 2 ends with 8 vertices. The index is moved so
		/// inserted points are never revisited.
		/// </summary>
		public void BevelCorners(double dist) {
			for (int i = 0; i < Count; i++) {
				Vec2 value  =           this[i],
				     before = GetAt_Safe(i - 1) - value,
				     after  = GetAt_Safe(i + 1) - value;
				if (dist < before.Magnitude) Insert_Safe(i++, value + before.Unit * dist);
				if (dist < after .Magnitude) Insert_Safe(i + 1, value + after .Unit * dist);
				// Both branches remove the original corner at i; when there is no after-cut, the
				// post-decrement steps back so the loop's i++ lands on the next corner.
				RemoveAt_Safe(dist < after .Magnitude ? i : i--);
			}
		}
		/// <summary>
		/// Bevels repeatedly while dist shrinks by iterationScale; dist 4, minDist 1 and scale 0.5
		/// bevel at 4, 2 and 1. A scale of 1 or more returns at once because dist would never
		/// shrink.
		/// </summary>
		public void BevelCornersIterative(double dist, double minDist, double iterationScale = 0.5) {
			if (iterationScale >= 1) return;
			while (dist >= minDist) {
				BevelCorners(dist);
				dist *= iterationScale;
			}
		}
		/// <summary>
		/// Merges the first adjacent pair (including last and first) closer than maxVertSpacing
		/// into its midpoint, then rescans from the start. It stops when no pair is close or Count
		/// is at most minVerts; each merge removes one vertex.
		/// </summary>
		public void Coalesce(double maxVertSpacing, int minVerts) {
			while (true) {
				if (Count <= minVerts) break;
				bool foundAny = false;
				for (int i = 0, j = Count - 1; i < Count; j = i++) {
					Vec2 vi = GetAt_Safe(i), vj = GetAt_Safe(j);
					if ((vi - vj).Magnitude < maxVertSpacing) {
						int idxlow =           Math.Min(i, j);
						int idxhigh =           Math.Max(i, j);
						// The higher index is removed first so the lower one stays valid; the
						// midpoint then goes in before the lower vertex, which now sits at idxlow
						// + 1.
						RemoveAt_Safe(idxhigh        );
						Insert_Safe(  idxlow  , (vi + vj) / 2);
						RemoveAt_Safe(idxlow +   1);
						foundAny = true;
						break;
					}
				}
				if (!foundAny) break;
			}
		}
		/// <summary>
		/// Appends one Point child per vertex, in order; _FromXML reads back only the Point
		/// children.
		/// </summary>
		public void ToXML(XmlElement root) {
			var doc = root.OwnerDocument;
			foreach (var v in this) {
				var vert = doc.CreateElement("Point");
				v                 .ToXML(vert);
				root.AppendChild(vert);
			}
		}
		public static Poly2 FromXML(XmlNode root) {
			var p = new Poly2();
			p._FromXML(root);
			return p;
		}
		/// <summary>
		/// Replaces the current vertices rather than appending to them.
		/// </summary>
		public void _FromXML(XmlNode root) {
			var prims = root.SelectNodes("Point");
			Clear();
			foreach (XmlNode prim in prims) Add(Vec2.FromXML(prim));
		}
		public void Transform(Mat3 mat) { for (int i = Count - 1; i >= 0; i--) { int t = i; this[t] &= mat; } }
		public Poly2 Transformed(Mat3 mat) {
			var ret = new Poly2(this);
			ret.Transform(mat);
			return ret;
		}
		/// <summary>
		/// Both operand orders return a transformed copy and leave p unchanged.
		/// </summary>
		public static Poly2 operator  &(Poly2 p, Mat3 m) => p.Transformed(m);
		public static Poly2 operator  &(Mat3 m, Poly2 p) => p.Transformed(m);
		/// <summary>
		/// Sums Count and the vertex hashes. This ignores order while Equals is order-sensitive,
		/// yet equal polygons still hash alike.
		/// </summary>
		public override int GetHashCode() {
			int x = Count;
			foreach (var v in this) x += v.GetHashCode();
			return x;
		}
		/// <summary>
		/// Casts obj before calling the typed overload, so obj must be a Poly2.
		/// </summary>
		public override bool Equals(object obj) => obj != null && Equals((Poly2) obj);
		public bool Equals(Poly2 o) {
			if (o == null) return false;
			if (Count != o.Count) return false;
			for (int i = Count - 1; i >= 0; i--) if (this[i] != o[i]) return false;
			return true;
		}
		/// <summary>
		/// Read on each FastHitTest access: true gives the scanline tester, false the exact
		/// even-odd tester.
		/// </summary>
		public static bool UseIntegerFastHitTest = true;
		/// <summary>
		/// Both testers copy the vertices when built, so later edits to the polygon do not reach
		/// them; dispose them to release their memory.
		/// </summary>
		public interface FastHitTester : IDisposable {
			bool HitTest(Vec2 pos);
		}
		public FastHitTester FastHitTest {
			get {
				if (UseIntegerFastHitTest) return new FastHitTester_Fast(this);
				return new FastHitTester_Precise(this);
			}
		}
		/// <summary>
		/// For each integer row from the box top, it precomputes the leftmost and rightmost rounded
		/// x where a horizontal line crosses any edge. A test then checks only that row's span, so
		/// interior gaps in concave rows count as inside.
		/// </summary>
		public class FastHitTester_Fast : FastHitTester {
			int    Width;
			int    Height;
			double OffsetY;
			IntPtr pMinX;
			IntPtr pMaxX;
			public unsafe FastHitTester_Fast(Poly2 poly) {
				Box2 bb = poly.AABB;
				// Dimensions are rounded up; each table holds one 4-byte int per row.
				Width  = (int) Math.Ceiling(bb.Width );
				Height = (int) Math.Ceiling(bb.Height);
				pMinX =
				System.Runtime.InteropServices.Marshal.AllocHGlobal(Height * 4);
				pMaxX =
				System.Runtime.InteropServices.Marshal.AllocHGlobal(Height * 4);
				Vec2 a;
				a = default;
				Vec2 b;
				b = default;
				// The scan line extends one unit past the box on both sides so it reaches every
				// edge.
				a.x = bb.Left  - 1;
				b.x = bb.Right + 1;
				int count = poly.Count;
				OffsetY = bb.Top;
				Vec2* polyverts =
				stackalloc Vec2[ count];
				for (int i = 0; i < count; i++) polyverts[i] = poly[i];
				for (int y = 0; y < Height; y++) {
					a.y = b.y = OffsetY + y;
					// Rows that cross no edge keep int.MaxValue and int.MinValue, which rejects
					// every x on them.
					int min = int.MaxValue, max = int.MinValue;
					for (int i2 = 0; i2 < count; i2++) {
						Vec2? isect =
								MathLib.IntersectLineSegments(
										a, b, polyverts[         i2           ],
										polyverts[(i2 + 1) % count]);
						if (isect != null) {
							var fx = (int) Math.Round(isect.Value.x);
							if (fx <  min) min = fx;
							if (fx >  max) max = fx;
						}
					}
					((int *) (void *) pMinX)[y] = min;
					((int *) (void *) pMaxX)[y] = max;
				}
			}
			unsafe bool FastHitTester.HitTest(Vec2 pos) {
				// Rounds the offset from the top to pick a row; outside the rows is a miss. The
				// span is half-open, so span 2..8 accepts x rounding to 2 through 7.
				int y = (int) Math.Round(pos.y - OffsetY);
				if (y <  0) return false;
				if (y >= Height) return false;
				var px = (int) Math.Round(pos.x);
				var min = ((int *) (void *) pMinX)[y];
				var max = ((int *) (void *) pMaxX)[y];
				if (px <  min) return false;
				if (px >= max) return false;
				return true;
			}
			#region IDisposable
			~FastHitTester_Fast()       => Dispose(false);
			public void Dispose() {
				Dispose(true);
				GC.SuppressFinalize(this);
			}
			private volatile bool disposed;
			/// <summary>
			/// Frees both tables once; after disposed is set, further calls and the finalizer do
			/// nothing.
			/// </summary>
			protected virtual void Dispose(bool disposing) {
				if (!disposed) {
					System.Runtime.InteropServices.Marshal.FreeHGlobal(pMinX);
					pMinX = IntPtr.Zero;
					System.Runtime.InteropServices.Marshal.FreeHGlobal(pMaxX);
					pMaxX = IntPtr.Zero;
					disposed = true;
				}
			}
			#endregion
		}
		/// <summary>
		/// Pins a copy of the vertex array and runs the same even-odd test as Poly2.HitTest through
		/// a raw pointer.
		/// </summary>
		public class FastHitTester_Precise : FastHitTester {
			int        Count;
			GCHandle   GCH;
			IntPtr pVec2;
			public FastHitTester_Precise(Poly2 poly) {
				Count = poly.Count;
				GCH =
				GCHandle.Alloc(poly.ToArray(), GCHandleType.Pinned);
				pVec2 = GCH.AddrOfPinnedObject();
			}
			unsafe bool FastHitTester.HitTest(Vec2 pos) {
				Vec2* verts = (Vec2 *) (void *) pVec2;
				bool oddNodes = false;
				int j = Count - 1;
				for (int i = 0; i < Count; i++) {
					if ((verts[i].y > pos.y) != (verts[j].y > pos.y)
							&& pos.x < (verts[j].x - verts[i].x) *
									(pos.y - verts[i].y) /
									(verts[j].y - verts[i].y) + verts[i].x)
						oddNodes = !oddNodes;
					j = i;
				}
				return oddNodes;
			}
			#region IDisposable
			~FastHitTester_Precise() => Dispose(false);
			public void Dispose() {
				Dispose(true);
				GC.SuppressFinalize(this);
			}
			private volatile bool disposed;
			/// <summary>
			/// Clears the pointer and releases the pin once.
			/// </summary>
			protected virtual void Dispose(bool disposing) {
				if (!disposed) {
					pVec2 = default;
					GCH.Free();
					disposed = true;
				}
			}
			#endregion
		}
	}
}
