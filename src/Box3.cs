/*
 * Box3 is a mutable axis-aligned box held as six bounds: x runs Left to Right, y runs Back to
 * Front, and z runs Bottom to Top. Corner, size and center properties are computed from those
 * fields, and their setters write back into them. Tests against points, boxes, segments, capsules,
 * triangles and polygons share the same fields. The triangle and polygon tests project both shapes
 * onto a list of axes through GetInterval and OverlapOnAxis. Methods such as Offset, Inflate,
 * Expand and Normalize change the struct in place, while the Offsetted, Inflated, Expanded and
 * Normalized forms return a changed copy.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;

namespace Valvilio {
    /// <summary>
    /// Axis aligned box
    /// </summary>
    public struct Box3 : IEquatable<Box3> {
        /// <summary>
        /// Bounding coordinates of the box on each axis
        /// </summary>
        public double Left, Bottom, Back, Right, Top, Front;

        /// <summary>
        /// Left, far, bottom corner of the box (with least positive coordinates)
        /// </summary>
        public Vec3 Min { get { return new Vec3(Left, Back, Bottom); } set { Left = value.x; Back = value.y; Bottom = value.z; } }
        /// <summary>
        /// Right, near top corner of the box (with greatest positive coordinates)
        /// </summary>
        public Vec3 Max { get { return new Vec3(Right, Front, Top); } set { Right = value.x; Front = value.y; Top = value.z; } }

        /// <summary>
        /// Accessors to Min and Max that deal directly with the exact values of corners respective to the box
        /// </summary>
        public Vec3 LLB { get { return new Vec3(Left, Back, Bottom); } set { Left = value.x; Back = value.y; Bottom = value.z; } }
        /// <summary>
        /// Each corner getter reads three bounds, and its setter writes those same three, so it
        /// moves only the faces that meet at that corner.
        /// </summary>
        public Vec3 LRB { get { return new Vec3(Right, Back, Bottom); } set { Right = value.x; Back = value.y; Bottom = value.z; } }
        public Vec3 ULB { get { return new Vec3(Left, Back, Top); } set { Left = value.x; Back = value.y; Top = value.z; } }
        public Vec3 URB { get { return new Vec3(Right, Back, Top); } set { Right = value.x; Back = value.y; Top = value.z; } }
        public Vec3 LLF { get { return new Vec3(Left, Front, Bottom); } set { Left = value.x; Front = value.y; Bottom = value.z; } }
        public Vec3 LRF { get { return new Vec3(Right, Front, Bottom); } set { Right = value.x; Front = value.y; Bottom = value.z; } }
        public Vec3 ULF { get { return new Vec3(Left, Front, Top); } set { Left = value.x; Front = value.y; Top = value.z; } }
        public Vec3 URF { get { return new Vec3(Right, Front, Top); } set { Right = value.x; Front = value.y; Top = value.z; } }

        /// <summary>
        /// Midpoint of the box
        /// </summary>
        public Vec3 Center { get { return new Vec3((Left + Right) / 2, (Back + Front) / 2, (Bottom + Top) / 2); } set { Offset(value - Center); } }

        /// <summary>
        /// Total volume of the box
        /// </summary>
        public double Volume { get { return Width * Height * Length; } }

        /// <summary>
        /// Dimensions of the box
        /// </summary>
        public double Width { get { return Right - Left; } set { double deltaw = (value - Width) / 2; Left -= deltaw; Right += deltaw; } }
        /// <summary>
        /// Height is the z extent and Length is the y extent. Like Width, each setter spreads the
        /// change evenly on both sides and keeps the center fixed. For example, Left=0, Right=4
        /// with Width set to 6 gives a delta of 1, so Left=-1 and Right=5.
        /// </summary>
        public double Height { get { return Top - Bottom; } set { double deltah = (value - Height) / 2; Top += deltah; Bottom -= deltah; } }
        public double Length { get { return Front - Back; } set { double deltad = (value - Length) / 2; Back -= deltad; Front += deltad; } }
        /// <summary>
        /// Rebuilds the whole box around the current Center, so all three axes change size
        /// symmetrically in one assignment.
        /// </summary>
        public Vec3 Size { get { return new Vec3(Right - Left, Front - Back, Top - Bottom); } set { this = Box3.Around(Center, value); } }

        /// <summary>
        /// Get all bounding planes as a series of out parameters
        /// </summary>
        public void GetPlanes(bool outward, out Plane3 left, out Plane3 back, out Plane3 bottom, out Plane3 right, out Plane3 front, out Plane3 top) {
            // With outward set, each normal points away from the box interior. Otherwise each
            // normal points inward. The distance is the bound value, negated when the normal
            // points toward a negative axis.
            left = new Plane3(outward ? Vec3.NegX : Vec3.PosX, outward ? -Left : Left);
            back = new Plane3(outward ? Vec3.NegY : Vec3.PosY, outward ? -Back : Back);
            bottom = new Plane3(outward ? Vec3.NegZ : Vec3.PosZ, outward ? -Bottom : Bottom);
            right = new Plane3(outward ? Vec3.PosX : Vec3.NegX, outward ? Right : -Right);
            front = new Plane3(outward ? Vec3.PosY : Vec3.NegY, outward ? Front : -Front);
            top = new Plane3(outward ? Vec3.PosZ : Vec3.NegZ, outward ? Top : -Top);
        }

        /// <summary>
        /// Get all faces as 3d polygons
        /// </summary>
        public Poly3[] Faces {  get { return new Poly3[] { LeftFace, BackFace, BottomFace, RightFace, FrontFace, TopFace }; } }
        /// <summary>
        /// Each face lists its four corners in order around its edge, so consecutive vertices,
        /// including the last and the first, share an edge of the box.
        /// </summary>
        public Poly3 FrontFace { get { return new Poly3(new Vec3[] { ULF, URF, LRF, LLF }); } }
        public Poly3 BackFace { get { return new Poly3(new Vec3[] { ULB, URB, LRB, LLB }); } }
        public Poly3 LeftFace { get { return new Poly3(new Vec3[] { ULF, ULB, LLB, LLF }); } }
        public Poly3 RightFace { get { return new Poly3(new Vec3[] { URF, URB, LRB, LRF }); } }
        public Poly3 TopFace { get { return new Poly3(new Vec3[] { ULF, ULB, URB, URF }); } }
        public Poly3 BottomFace { get { return new Poly3(new Vec3[] { LLF, LLB, LRB, LRF }); } }

        /// <summary>
        /// Parameters run as the three minimum bounds in x, y, z order, followed by the three
        /// maximum bounds in the same order.
        /// </summary>
        public Box3(double _Left, double _Back, double _Bottom, double _Right, double _Front, double _Top) {
            Left = _Left; Back = _Back; Bottom = _Bottom; Right = _Right; Front = _Front; Top = _Top;
        }

        /// <summary>
        /// The vector y component maps to Back and Front and the z component maps to Bottom and
        /// Top, matching Min and Max.
        /// </summary>
        public Box3(Vec3 _Min, Vec3 _Max) {
            Left = _Min.x; Back = _Min.y; Bottom = _Min.z; Right = _Max.x; Front = _Max.y; Top = _Max.z;
        }

        /// <summary>
        /// fDst1 and fDst2 are signed distances of P1 and P2 from one bounding plane. The segment
        /// crosses that plane only when the signs differ, and an endpoint lying exactly on the
        /// plane gives a product of 0 and no hit. For example, -2 and 6 give t = 2/8 = 0.25, so Hit
        /// is a quarter of the way from P1 to P2.
        /// </summary>
        private static bool GetIntersection(double fDst1, double fDst2, Vec3 P1, Vec3 P2, ref Vec3 Hit) {
            if ((fDst1 * fDst2) >= 0) return false;
            if (fDst1 == fDst2) return false;
            Hit = P1 + (P2 - P1) * (-fDst1 / (fDst2 - fDst1));
            return true;
        }

        /// <summary>
        /// Axis 1, 2 and 3 name the x, y and z planes. The hit must lie strictly inside the face
        /// rectangle spanned by the other two axes, so points on a face's edges are rejected.
        /// </summary>
        private bool InBox(Vec3 Hit, int Axis) {
            if (Axis == 1 && Hit.z > Bottom && Hit.z < Top && Hit.y > Back && Hit.y < Front) return true;
            if (Axis == 2 && Hit.z > Bottom && Hit.z < Top && Hit.x > Left && Hit.x < Right) return true;
            if (Axis == 3 && Hit.x > Left && Hit.x < Right && Hit.y > Back && Hit.y < Front) return true;
            return false;
        }

        /// <summary>
        /// Returns the point between two points L1 and L2 that this box was intersected at, or null if no such point exists
        /// </summary>
        public Vec3? IntersectLine(Vec3 L1, Vec3 L2) {
            // Quick rejection: if both endpoints are beyond the same bound, the segment cannot
            // touch the box.
            if (L2.x < Left && L1.x < Left) return null; if (L2.x > Right && L1.x > Right) return null;
            if (L2.y < Back && L1.y < Back) return null; if (L2.y > Front && L1.y > Front) return null;
            if (L2.z < Bottom && L1.z < Bottom) return null; if (L2.z > Top && L1.z > Top) return null;
            // An endpoint L1 strictly inside the box is itself the answer.
            if (L1.x > Left && L1.x < Right && L1.y > Back && L1.y < Front && L1.z > Bottom && L1.z < Top) return L1;
            Vec3 Hit = Vec3.Zero;
            // Planes are tried in the order left, back, bottom, right, front, top, and the first
            // crossing that lands within its face wins. It is not picked by distance from L1.
            if ((GetIntersection(L1.x - Left, L2.x - Left, L1, L2, ref Hit) && InBox(Hit, 1))
            || (GetIntersection(L1.y - Back, L2.y - Back, L1, L2, ref Hit) && InBox(Hit, 2))
            || (GetIntersection(L1.z - Bottom, L2.z - Bottom, L1, L2, ref Hit) && InBox(Hit, 3))
            || (GetIntersection(L1.x - Right, L2.x - Right, L1, L2, ref Hit) && InBox(Hit, 1))
            || (GetIntersection(L1.y - Front, L2.y - Front, L1, L2, ref Hit) && InBox(Hit, 2))
            || (GetIntersection(L1.z - Top, L2.z - Top, L1, L2, ref Hit) && InBox(Hit, 3))) {
                return Hit;
            }
            return null;
        }

        /// <summary>
        /// Returns true if the vector p is within the bounding box
        /// </summary>
        public bool HitTest(Vec3 p) {
            // Bounds are inclusive here, so a point lying exactly on a face counts as inside,
            // unlike InBox and HasArea.
            if (p.x < Left || p.y < Back || p.z < Bottom || p.x > Right || p.y > Front || p.z > Top) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Intersect with another bounding box
        /// </summary>
        public bool Intersect(Box3 b) {
            // The boxes overlap unless one lies wholly past the other on some axis. Touching faces
            // count as intersecting.
            if ((Top < b.Bottom) || (Bottom > b.Top) || (Right < b.Left) || (Left > b.Right) || (Front < b.Back) || (Back > b.Front)) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Intersect with a capsule
        /// </summary>
        public bool Intersect(Cap3 c) {
            Vec3 closestPointOnCap = c.ClosestToPoint(this.Center);
            return this.HitTest(closestPointOnCap);
        }

        /// <summary>
        /// All eight corners of the box
        /// </summary>
        public Vec3[] Vertices {  get { return new Vec3[] { ULB, ULF, URB, URF, LLB, LLF, LRB, LRF }; } }

        /// <summary>
        /// Returns the lowest and highest value of axis * vertex over all eight corners. Seeding
        /// both values from the first corner means no sentinel value is needed.
        /// </summary>
        public void GetInterval(Vec3 axis, out double min, out double max) {
            var vertices = Vertices;
            min = max = axis * vertices[0];
            foreach (var vertex in vertices) {
                double proj = axis * vertex;
                min = Math.Min(min, proj);
                max = Math.Max(max, proj);
            }
        }

        /// <summary>
        /// Two closed intervals overlap when each one starts at or before the other's end.
        /// Intervals that merely touch count as overlapping.
        /// </summary>
        public bool OverlapOnAxis(Tri3 tri, Vec3 axis) {
            GetInterval(axis, out double aMin, out double aMax);
            tri.GetInterval(axis, out double bMin, out double bMax);
            return (bMin <= aMax) && (aMin <= bMax);
        }

        /// <summary>
        /// Intersect with a triangle
        /// </summary>
        public bool Intersect(Tri3 t) {
            // The edges run a to b, b to c and c to a.
            Vec3 f0 = t.b - t.a, f1 = t.c - t.b, f2 = t.a - t.c;

            // Thirteen candidate axes: the three box axes, f0 ^ f1, and each box axis combined by
            // ^ with each of the three edges.
            var axes = new Vec3[] {
                Vec3.PosX, Vec3.PosY, Vec3.PosZ,
                f0 ^ f1, Vec3.PosX ^ f0, Vec3.PosX ^ f1, Vec3.PosX ^ f2,
                Vec3.PosY ^ f0, Vec3.PosY ^ f1, Vec3.PosY ^ f2,
                Vec3.PosZ ^ f0, Vec3.PosZ ^ f1, Vec3.PosZ ^ f2
            };

            // This is a separating axis test. A single axis with no overlap proves the shapes are
            // apart, and only passing every axis reports an intersection.
            foreach (var axis in axes) {
                if (!OverlapOnAxis(t, axis)) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same interval comparison as the triangle overload, using Poly3.GetInterval for the other
        /// shape.
        /// </summary>
        public bool OverlapOnAxis(Poly3 poly, Vec3 axis) {
            GetInterval(axis, out double aMin, out double aMax);
            poly.GetInterval(axis, out double bMin, out double bMax);
            return (bMin <= aMax) && (aMin <= bMax);
        }

        /// <summary>
        /// Intersect with an arbitrary 3d polygon
        /// </summary>
        public bool Intersect(Poly3 p) {
            // Indexing edgeVectors[0] and [1] requires the polygon to have at least two edges.
            var edgeVectors = p.EdgeVectors;
            // Four fixed axes: the three box axes plus the first two edges combined by ^.
            var axes = new List<Vec3> {
                Vec3.PosX, Vec3.PosY, Vec3.PosZ, edgeVectors[0] ^ edgeVectors[1]
            };
            // Adds three axes per edge, so a polygon with n edges is tested on 4 + 3n axes.
            foreach (var edge in edgeVectors) {
                var p0 = Vec3.PosX ^ edge;
                var p1 = Vec3.PosY ^ edge;
                var p2 = Vec3.PosZ ^ edge;
                axes.AddRange(new[] { p0, p1, p2 });
            }
            // Returns false at the first axis with no overlap, otherwise true.
            foreach (var axis in axes) {
                if (!OverlapOnAxis(p, axis)) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Create a bounding box centered around a point with a certain size
        /// </summary>
        public static Box3 Around(Vec3 center, Vec3 size) {
            // Half the size goes to each side of the center. For example, center (0,0,0) with size
            // (2,4,6) gives bounds -1..1, -2..2 and -3..3.
            return new Box3(center.x - size.x / 2, center.y - size.y / 2, center.z - size.z / 2, center.x + size.x / 2, center.y + size.y / 2, center.z + size.z / 2);
        }

        // IEquatable
        public override int GetHashCode() { return Left.GetHashCode() + Bottom.GetHashCode() + Back.GetHashCode() + Right.GetHashCode() + Top.GetHashCode() + Front.GetHashCode(); }
        public override bool Equals(object obj) { return obj != null && Equals((Box3)obj); }
        /// <summary>
        /// Fields are compared with exact ==, with no tolerance, unlike Cap3, which compares its
        /// radius through MathLib.CompareScalar.
        /// </summary>
        public bool Equals(Box3 o) { return Left == o.Left && Back == o.Back && Bottom == o.Bottom && Right == o.Right && Front == o.Front && Top == o.Top; }
        public static bool operator ==(Box3 a, Box3 b) { return a.Left == b.Left && a.Back == b.Back && a.Bottom == b.Bottom && a.Right == b.Right && a.Front == b.Front && a.Top == b.Top; }
        public static bool operator !=(Box3 a, Box3 b) { return a.Left != b.Left || a.Back != b.Back || a.Bottom != b.Bottom || a.Right != b.Right || a.Front != b.Front || a.Top != b.Top; }

        /// <summary>
        /// Returns true if this box has a volume and false otherwise
        /// </summary>
        public bool HasArea { get { return Left < Right && Back < Front && Bottom < Top; } }
        
        /// <summary>
        /// Offset the box by a delta vector OR by individual deltas
        /// </summary>
        public void Offset(Vec3 o) { Left += o.x; Back += o.y; Bottom += o.z; Right += o.x; Front += o.y; Top += o.z; }
        /// <summary>
        /// Moves every bound by the same delta on each axis, so the size stays unchanged.
        /// </summary>
        public void Offset(double ox, double oy, double oz) { Left += ox; Back += oy; Bottom += oz; Right += ox; Front += oy; Top += oz; }
        /// <summary>
        /// Returns a shifted copy and leaves this box unchanged.
        /// </summary>
        public Box3 Offsetted(Vec3 o) { return new Box3(Left + o.x, Back + o.y, Bottom + o.z, Right + o.x, Front + o.y, Top + o.z); }
        public Box3 Offsetted(double ox, double oy, double oz) { return new Box3(Left + ox, Back + oy, Bottom + oz, Right + ox, Front + oy, Top + oz); }
        /// <summary>
        /// Get as normalized vector set
        /// </summary>
        public Box3 Normalized { get {
                // rbox starts unassigned. Each of the three branches sets both fields for its
                // axis, so all six fields are assigned before the return.
                Box3 rbox;
                // Swaps a reversed pair so the smaller value becomes the minimum bound. For
                // example, Left=5, Right=2 becomes Left=2, Right=5.
                if (Left < Right) { rbox.Left = Left; rbox.Right = Right; } else { rbox.Left = Right; rbox.Right = Left; }
                if (Back < Front) { rbox.Back = Back; rbox.Front = Front; } else { rbox.Back = Front; rbox.Front = Back; }
                if (Bottom < Top) { rbox.Bottom = Bottom; rbox.Top = Top; } else { rbox.Bottom = Top; rbox.Top = Bottom; }
                return rbox;
            } }

        /// <summary>
        /// Grows only the bounds the point lies outside of. A point already inside leaves the box
        /// unchanged.
        /// </summary>
        public void Expand(Vec3 p) {
            if (p.x < Left) Left = p.x;
            if (p.x > Right) Right = p.x;
            if (p.y < Back) Back = p.y;
            if (p.y > Front) Front = p.y;
            if (p.z < Bottom) Bottom = p.z;
            if (p.z > Top) Top = p.z;
        }
        /// <summary>
        /// s is the total growth per axis, split equally between the two sides. For example, s.x=2
        /// moves Left down by 1 and Right up by 1.
        /// </summary>
        public void Inflate(Vec3 s) { Left -= s.x / 2; Right += s.x / 2; Back -= s.y / 2; Front += s.y / 2; Top += s.z / 2; Bottom -= s.z / 2; }
        public Box3 Inflated(Vec3 s) { return new Box3(Left - s.x / 2, Back - s.y / 2, Bottom - s.z / 2, Right + s.x / 2, Front + s.y / 2, Top + s.z / 2); }
        /// <summary>
        /// Maps only the stored Min and Max corners through the &amp; operator with m.
        /// </summary>
        public void Transform(Mat4 m) { Min &= m; Max &= m; }
        public Box3 Transformed(Mat4 m) { return new Box3(Min & m, Max & m); }
        public void Normalize() { this = this.Normalized; }
        /// <summary>
        /// Grows the box to take in b's Min and Max corners.
        /// </summary>
        public void Expand(Box3 b) { Expand(b.Min); Expand(b.Max); }
        /// <summary>
        /// Box3 is a struct, so rb is a copy and expanding it leaves this box unchanged.
        /// </summary>
        public Box3 Expanded(Box3 b) {
            Box3 rb = this;
            rb.Expand(b);
            return rb;
        }
        public void Union(Box3 b) {
            if (this.Left  < b.Left)   this.Left   = b.Left;   if (this.Right > b.Right) this.Right = b.Right;
            if (this.Back  < b.Back)   this.Back   = b.Back;   if (this.Front > b.Front) this.Front = b.Front;
            if (this.Bottom< b.Bottom) this.Bottom = b.Bottom; if (this.Top   > b.Top)   this.Top   = b.Top;
        }
        public Box3 Unioned(Box3 b) =>
            new Box3(Math.Max(this.Left, b.Left), Math.Max(this.Back, b.Back), Math.Max(this.Bottom, b.Bottom),
                     Math.Min(this.Right, b.Right), Math.Min(this.Front, b.Front), Math.Min(this.Top, b.Top));
        
        /// <summary>
        /// Empty is a zero-size box at the origin.
        /// </summary>
        public static Box3 Empty { get { return new Box3(0, 0, 0, 0, 0, 0); } }
        /// <summary>
        /// Expandable has every minimum above its matching maximum, so the first Expand call sets
        /// both bounds on each axis to that point. Cap3.AABB builds its bounds this way. This holds
        /// for coordinates within ±999999.
        /// </summary>
        public static Box3 Expandable { get { return new Box3(999999, 999999, 999999, -999999, -999999, -999999); } }
        /// <summary>
        /// Infinite only covers coordinates from -999999 to 999999.
        /// </summary>
        public static Box3 Infinite { get { return new Box3(-999999, -999999, -999999, 999999, 999999, 999999); } }
    }
}
