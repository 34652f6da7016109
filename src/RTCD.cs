using System;
using System.Linq;

namespace Valvilio
{
    /// <summary>
    /// Collision tests over Vec3 and Poly3. The sphere and capsule tests compare squared distances
    /// with squared radii to avoid square roots, and they count touching shapes as hits because
    /// they use &lt;=.
    /// </summary>
    public static class RTCD
    {
        public struct Sphere
        {
            public Vec3 c;
            public double r;
        }

        /// <summary>
        /// ClosestPtSegmentSegment treats squared lengths at or below this as zero, so segments
        /// shorter than 0.01 become points. TriangleIsCCW requires more than this, so nearly
        /// collinear points do not count as counter-clockwise.
        /// </summary>
        public const double EPSILON = 0.0001;

        public struct Plane
        {
            public Vec3 n; // normal
            /// <summary>
            /// The sphere-plane tests read n ∙ X - d as a signed distance, which holds only when n
            /// has unit length.
            /// </summary>
            public double d; // 'd' value in the plane equation n ∙ X = d
        }

        public struct Capsule
        {
            public Vec3 a, b;
            public double r;
        }

        public static double CalcAngleSum(Vec3 q, Poly3 p)
        {
            int n = p.Count;
            double angle = 0.0;

            for (int i = 0; i < n; i++)
            {
                Vec3 v1 = p[i] - q;
                Vec3 v2 = p[(i + 1) % n] - q;

                double m1 = v1.Magnitude, m2 = v2.Magnitude;

                // When q sits on a vertex, the angle is undefined. Returning 2π makes Poly3HitTest
                // report a hit.
                if (m1 * m2 <= 1e-7)
                    return Math.PI * 2.0;

                double cos_theta = (v1 * v2) / (m1 * m2);

                angle += Math.Acos(cos_theta);
            }

            return angle;
        }
        public static bool Poly3HitTest(Vec3 q, Poly3 p)
        {
            return MathLib.CompareScalar(CalcAngleSum(q, p), 2 * Math.PI) >= 0;
        }

        // Returns the plane of the triangle
        // points must be ordered counter-clockwise
        public static Plane ComputePlane(Vec3 a, Vec3 b, Vec3 c)
        {
            Plane p = new Plane();
            p.n = ((b - a) ^ (c - a)).Unit;
            p.d = p.n * a;
            return p;
        }

        // Returns 2 times the signed triangle area. The result is positive if
        // abc is ccw, negative if abc is cw, zero if abc is degenerate.
        public static double TriArea2D(double x1, double y1, double x2, double y2, double x3, double y3)
        {
            // Example: (0,0), (1,0), (0,1) gives (0-1)(0-1) - (1-0)(0-0) = 1, which is positive
            // for this counter-clockwise triangle.
            return (x1 - x2) * (y2 - y3) - (x2 - x3) * (y1 - y2);
        }

        // Computes barycentric coordinates (u, v, w) for
        // point p with respect to triangle (a, b, c)
        public static void Barycentric(Vec3 a, Vec3 b, Vec3 c, Vec3 p, out double u, out double v, out double w)
        {
            // m is the unnormalised normal. Its largest component picks the projection plane that
            // loses the least area. A degenerate triangle makes that component zero, so the
            // results become infinite or NaN. Example: a=(0,0,0), b=(1,0,0), c=(0,1,0),
            // p=(0.25,0.25,0) projects to xy and gives u=0.5, v=0.25, w=0.25.
            Vec3 m = (b - a) ^ (c - a);

            double nu, nv, ood;
            double x = Math.Abs(m.x), y = Math.Abs(m.y), z = Math.Abs(m.z);
            // Compute areas in plane of largest projection
            if (x >= y && x >= z)
            {
                // x is largest, project to the yz plane
                nu = TriArea2D(p.y, p.z, b.y, b.z, c.y, c.z); // Area of PBC in yz plane
                nv = TriArea2D(p.y, p.z, c.y, c.z, a.y, a.z); // Area of PCA in yz plane
                ood = 1.0 / m.x;
            }
            else if (y >= x && y >= z)
            {
                // y is largest, project to the xz plane
                nu = TriArea2D(p.x, p.z, b.x, b.z, c.x, c.z);
                nv = TriArea2D(p.x, p.z, c.x, c.z, a.x, a.z);
                // Taking the xz plane as (x, z) reverses its handedness relative to the normal's y
                // component. The sign flip keeps u and v positive inside the triangle.
                ood = 1.0 / -m.y;
            }
            else
            {
                // z is largest, project to the xy plane
                nu = TriArea2D(p.x, p.y, b.x, b.y, c.x, c.y);
                nv = TriArea2D(p.x, p.y, c.x, c.y, a.x, a.y);
                ood = 1.0 / m.z;
            }
            u = nu * ood;
            v = nv * ood;
            w = 1.0 - u - v;
        }
        public static bool TriangleIsCCW(Vec3 p0, Vec3 p1, Vec3 p2, Vec3 n)
        {
            Vec3 edge1 = p0 - p1;
            Vec3 edge2 = p0 - p2;
            edge1 ^= edge2;
            // A projection of (p0-p1)×(p0-p2) onto n above EPSILON means p0, p1, p2 wind
            // counter-clockwise about n.
            return n * edge1 > EPSILON;
        }
        // Answers true if 'p' is inside the convex polygon formed by 'v'
        public static bool PointInConvexPolygon(Vec3 p, int n, Vec3[] v)
        {
            // Binary search over the fan of triangles (v[0], v[k], v[k+1]), costing O(log n)
            // orientation tests. It needs n >= 3 and vertices wound counter-clockwise about the
            // normal of the first three.
            RTCD.Plane p0 = ComputePlane(v[0], v[1], v[2]);
            int lo = 0, hi = n;
            do
            {
                int med = (lo + hi) / 2;
                if (TriangleIsCCW(v[0], v[med], p, p0.n))
                    lo = med; // search top half
                else
                    hi = med; // search bottom half
            } while (lo + 1 < hi);

            // An unmoved bound means p lies outside the wedges spanned from v[0]. The check also
            // keeps v[hi] from reading past the array.
            if (lo == 0 || hi == n)
                return false;

            // p is inside wedge lo. It is inside the polygon only if it is also left of the outer
            // edge v[lo] to v[hi].
            return TriangleIsCCW(v[lo], v[hi], p, p0.n);
        }
        public static bool PointInPolygon(Vec3 q, Poly3 p)
        {
            // could add SAT test for co-linearities
            return PointInConvexPolygon(q, p.Count, p.ToArray());
        }

        // Returns true if 'p' is inside the triangle 'abc'
        public static bool TestPointTriangle(Vec3 p, Vec3 a, Vec3 b, Vec3 c)
        {
            // v >= 0, w >= 0 and v + w <= 1 together imply u >= 0, so u is never tested. Points on
            // an edge count as inside.
            double u, v, w;
            Barycentric(a, b, c, p, out u, out v, out w);
            return v >= 0.0 && w >= 0.0 && (v + w) <= 1.0;
        }

        public static bool IsConvexQuad(Vec3 a, Vec3 b, Vec3 c, Vec3 d)
        {
            // The quad is convex only if each diagonal separates the other two vertices: a and c
            // lie on opposite sides of BD, and b and d on opposite sides of AC. Any collinear case
            // gives a zero product and returns false.
            Vec3 m = (d - b) ^ (a - b), n = (d - b) ^ (c - b);
            if (m * n >= 0f)
                return false;

            Vec3 o = (c - a) ^ (d - a), p = (c - a) ^ (b - a);
            if (o * p >= 0f)
                return false;

            return true;
        }

        #region Sphere vs Primitive
        public static bool TestSphereSphere(Sphere a, Sphere b)
        {
            // Calculate squared distance between centers
            Vec3 d = a.c - b.c;
            double dist2 = d * d;
            // Spheres intersect is distance is less than sum of spheres
            double radiusSum = a.r + b.r;
            return dist2 <= radiusSum * radiusSum;
        }
        // Returns the squared distance of point C to segment AB
        public static double SqDistPointSegment(Vec3 a, Vec3 b, Vec3 c)
        {
            // Example: a=(0,0,0), b=(2,0,0), c=(1,1,0) gives e=2, f=4 and 2 - 4/4 = 1.
            Vec3 ab = b - a, ac = c - a, bc = c - b;
            double e = ac * ab;
            // Handle cases where c projects outside ab
            if (e <= 0.0f) return ac * ac;

            double f = ab * ab;
            // e is the projection scaled by |ab|², so e >= f means c projects beyond b.
            if (e >= f) return bc * bc;
            // Handle cases where c projects onto ab
            return ac * ac - e * e / f;
        }
        public static bool TestSphereCapsule(Sphere s, Capsule capsule)
        {
            // Compute (squared) distance between sphere center and capsule line segment
            double dist2 = SqDistPointSegment(capsule.a, capsule.b, s.c);
            // If (squared) distance smaller than (squared) sum of radii, they collide
            double radius = s.r + capsule.r;
            return dist2 <= radius * radius;
        }
        // Limits a value to the range of min and max (inclusive)
        public static double Clamp(double n, double min, double max)
        {
            if (n < min)
                return min;
            if (n > max)
                return max;
            return n;
        }
        // Returns the squared shortest distance between the two line segments [p1,q1] and [p2,q2],
        // by also computing (s,t) such that the points c1 = p1 + s (q1 - p1) and 
        // c2 = p2 + t (q2 - p2) are the closest points on the respective segments
        public static double ClosestPtSegmentSegment(Vec3 p1, Vec3 q1, Vec3 p2, Vec3 q2, out double s, out double t, out Vec3 c1, out Vec3 c2)
        {
            // Closest points are found on the infinite lines first and then clamped. Clamping t
            // forces s to be recomputed and clamped again.
            Vec3 d1 = q1 - p1; // Direction vector of segment S1
            Vec3 d2 = q2 - p2; // Direction vector of segment S2
            Vec3 r = p1 - p2;
            double a = d1 * d1; // Squared length of segment S1, always nonnegative
            double e = d2 * d2; // Squared length of segment S2, always nonnegative
            double f = d2 * r;
            // Check if either or both segments degenerate into points
            if (a <= EPSILON && e <= EPSILON)
            {
                // Both segments degenerate into points
                s = t = 0.0f;
                c1 = p1;
                c2 = p2;
                return (c1 - c2) * (c1 - c2);
            }
            if (a <= EPSILON)
            {
                // First segment degenerates into a point
                s = 0.0f;
                t = f / e; // s = 0 => t = (b*s + f) / e = f / e
                t = Clamp(t, 0.0f, 1.0f);
            }
            else
            {
                double c = d1 * r;
                if (e <= EPSILON)
                {
                    // Second segment degenerates into a point
                    t = 0.0f;
                    s = Clamp(-c / a, 0.0f, 1.0f); // t = 0 => s = (b*t - c) / a = -c / a
                }
                else
                {
                    // The general nondegenerate case starts here
                    double b = d1 * d2;
                    // denom is exactly zero only for exactly parallel segments. Nearly parallel
                    // ones still divide and rely on the clamps.
                    double denom = a * e - b * b; // Always nonnegative
                                                   // If segments not parallel, compute closest point on L1 to L2, and
                                                   // clamp to segment S1. Else pick arbitrary s (here 0)
                    if (denom != 0.0f)
                        s = Clamp((b * f - c * e) / denom, 0.0f, 1.0f);
                    else s = 0.0;

                    t = (b * s + f) / e;
                    // If t in [0,1] done. Else clamp t, recompute s for the new value
                    // of t using s = Dot((P2 + D2*t) - P1,D1) / Dot(D1,D1)= (t*b - c) / a
                    // and clamp s to [0, 1]
                    if (t < 0.0f)
                    {
                        t = 0.0f;
                        s = Clamp(-c / a, 0.0f, 1.0f);
                    }
                    else if (t > 1.0f)
                    {
                        t = 1.0f;
                        s = Clamp((b - c) / a, 0.0f, 1.0f);
                    }
                }
            }
            c1 = p1 + d1 * s;
            c2 = p2 + d2 * t;
            return (c1 - c2) * (c1 - c2);
        }
        public static bool TestCapsuleCapsule(Capsule capsule1, Capsule capsule2)
        {
            // Compute (squared) distance between the inner structures of the capsules
            double s, t;
            Vec3 c1, c2;
            double dist2 = ClosestPtSegmentSegment(capsule1.a, capsule1.b, capsule2.a, capsule2.b, out s, out t, out c1, out c2);
            // If (squared) distance smaller than (squared) sum of radii, they collide
            double radius = capsule1.r + capsule2.r;
            return dist2 <= radius * radius;
        }

        public static bool TestSpherePlane(Sphere s, RTCD.Plane p)
        {
            // True when the sphere touches or crosses the plane on either side.
            return Math.Abs(s.c * p.n - p.d) <= s.r;
        }
        public static bool InsideSpherePlane(Sphere s, RTCD.Plane p)
        {
            // True only when the whole sphere lies strictly on the negative side.
            return (s.c * p.n - p.d) < -s.r;
        }
        public static bool TestSphereHalfspace(Sphere s, Plane p)
        {
            // True when any part of the sphere is on or behind the plane.
            return (s.c * p.n - p.d) <= s.r;
        }
        public static Vec3 ClosestPtPointTriangle(Vec3 p, Vec3 a, Vec3 b, Vec3 c)
        {
            Vec3 ab = b - a, ac = c - a, bc = c - b;

            // Compute parametric position s for projection P’ of P on AB,
            // P’ = A + s*AB, s = snom/(snom+sdenom)
            double snom = (p - a) * ab, sdenom = (p - b) * (a - b);

            // Compute parametric position t for projection P’ of P on AC,
            // P’ = A + t*AC, s = tnom/(tnom+tdenom)
            double tnom = (p - a) * ac, tdenom = (p - c) * (a - c);
            // Regions are tested vertices first, then edges, so each later test may assume the
            // earlier regions were ruled out.
            if (snom <= 0.0f && tnom <= 0.0f) return a; // Vertex region early out

            // Compute parametric position u for projection P’ of P on BC,
            // P’ = B + u*BC, u = unom/(unom+udenom)
            double unom = (p - b) * bc, udenom = (p - c) * (b - c);
            if (sdenom <= 0.0f && unom <= 0.0f) return b; // Vertex region early out
            if (tdenom <= 0.0f && udenom <= 0.0f) return c; // Vertex region early out

            // P is outside (or on) AB if the triple scalar product [N PA PB] <= 0
            Vec3 n = (b - a) ^ (c - a);
            double vc = n * ((a - p) ^ (b - p));
            // If P outside AB and within feature region of AB,
            // return projection of P onto AB
            if (vc <= 0.0f && snom >= 0.0f && sdenom >= 0.0f)
                return a + snom / (snom + sdenom) * ab;

            // P is outside (or on) BC if the triple scalar product [N PB PC] <= 0
            double va = n * ((b - p) ^ (c - p));
            // If P outside BC and within feature region of BC,
            // return projection of P onto BC
            if (va <= 0.0f && unom >= 0.0f && udenom >= 0.0f)
                return b + unom / (unom + udenom) * bc;

            // P is outside (or on) CA if the triple scalar product [N PC PA] <= 0
            double vb = n * ((c - p) ^ (a - p));
            // If P outside CA and within feature region of CA,
            // return projection of P onto CA
            if (vb <= 0.0f && tnom >= 0.0f && tdenom >= 0.0f)
                return a + tnom / (tnom + tdenom) * ac;
            // P must project inside face region. Compute Q using barycentric coordinates
            double u = va / (va + vb + vc);
            // If a degenerate triangle reaches here, the shared denominator va + vb + vc is zero
            // and the weights become NaN.
            double v = vb / (va + vb + vc);
            double w = 1.0f - u - v; // = vc / (va + vb + vc)
            return u * a + v * b + w * c;
        }
        public static bool TestSphereTriangle(Sphere s, Vec3 a, Vec3 b, Vec3 c, out Vec3 p)
        {
            // Find point P on triangle ABC closest to sphere center
            p = ClosestPtPointTriangle(s.c, a, b, c);

            // Sphere and triangle intersect if the (squared) distance from sphere
            // center to point p is less than the (squared) sphere radius
            Vec3 v = p - s.c;
            return v * v <= s.r * s.r;
        }
        /// <summary>
        /// The quadratic omits the d ∙ d term, so t is a distance along d only when d has unit
        /// length. A ray starting inside the sphere returns t = 0 and q = p.
        /// </summary>
        public static bool IntersectRaySphere(Vec3 p, Vec3 d, Sphere s, out double t, out Vec3 q)
        {
            Vec3 m = p - s.c;
            double b = m * d;
            double c = m * m - s.r * s.r;
            // Exit if r’s origin outside s (c > 0) and r pointing away from s (b > 0)
            if (c > 0.0f && b > 0.0f)
            {
                t = 0.0f;
                q = Vec3.Zero;
                return false;
            }

            double discr = b * b - c;
            // A negative discriminant corresponds to ray missing sphere
            if (discr < 0.0f)
            {
                t = 0f;
                q = Vec3.Zero;
                return false;
            }
            // Ray now found to intersect sphere, compute smallest t value of intersection
            t = -b - Math.Sqrt(discr);

            // If t is negative, ray started inside sphere so clamp t to zero
            if (t < 0.0f)
                t = 0.0f;
            q = p + t * d;

            return true;
        }
        public static Vec3 ClosestPtPointPlane(Vec3 q, RTCD.Plane p)
        {
            // Dividing by n ∙ n lets n be non-unit. A zero normal gives NaN.
            double t = (p.n * q - p.d) / (p.n * p.n);
            return q - t * p.n;
        }
        public static bool TestSpherePolygon(Sphere s, Poly3 p)
        {
            // Get normal of plane fit to polygon
            Vec3 n = ((p[1] - p[0]) ^ (p[2] - p[0])).Unit;
            // Needs at least three vertices, because the normal comes from the first three.
            RTCD.Plane pp = new RTCD.Plane() { n = n, d = n * p[0] };
            
            // Check if sphere intersects plane. If yes, continue
            if (Math.Abs(p.Plane.Value.Halfspace(s.c)) > s.r)
                return false;

            // For every edge of the polygon, continue until a collision is found
            int count = p.Count;
            // j trails i, so edges run (count-1, 0), (0, 1), ..., (count-2, count-1), closing the
            // loop.
            for (int i=0, j = count - 1; i < count; j = i++)
            {
                double t;
                Vec3 q;
                if (RTCD.IntersectRaySphere(p[j], (p[i] - p[j]).Unit, s, out t, out q))
                {
                    // There's a collision, so we're done
                    if (t <= (p[i] - p[j]).Magnitude)
                        return true;
                }
            }

            // There are no collisions, so the sphere must either be intersecting the plane and not the polygon, or missing both
            return RTCD.PointInPolygon(RTCD.ClosestPtPointPlane(s.c, pp), p);
        }
        #endregion
    }
}
