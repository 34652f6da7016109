using System;
using System.Diagnostics.Contracts;

namespace Valvilio {
    /// <summary>
    /// Capsule, or line-sweeping-circle
    /// </summary>
    public struct Cap3 : IEquatable<Cap3> {
        /// <summary>
        /// The capsule is the segment from Start to End, swept by a sphere of Radius.
        /// </summary>
        public Vec3 Start, End;
        public double Radius;

        public Cap3(Vec3 _Start, Vec3 _End, double _Radius) { Start = _Start; End = _End; Radius = _Radius; }
        /// <summary>
        /// Bounding box of this capsule
        /// </summary>
        public Box3 AABB { get {
                // Starting from the inverted box makes Expand with Start and End yield exactly the
                // segment's extents, which are then padded by Radius on every side.
                var result = Box3.Expandable;
                result.Expand(Start);
                result.Expand(End);
                result.Left -= Radius; result.Right += Radius;
                result.Back -= Radius; result.Front += Radius;
                result.Bottom -= Radius; result.Top += Radius;
                return result;
            } }

        // IEquatable
        public override int GetHashCode() { return Start.GetHashCode() + End.GetHashCode() + (int)Radius; }
        /// <summary>
        /// The radius is formatted to four decimal places.
        /// </summary>
        public override string ToString() { return Start.ToString() + " to " + End.ToString() + " radius " + Radius.ToString("#0.0000"); }
        public override bool Equals(object obj) { return obj != null && Equals((Cap3)obj); }
        /// <summary>
        /// Radius is compared through MathLib.CompareScalar, while Start and End use Vec3.Equals.
        /// </summary>
        public bool Equals(Cap3 o) { return Start.Equals(o.Start) && End.Equals(o.End) && MathLib.CompareScalar(Radius, o.Radius) == 0; }
        public static bool operator ==(Cap3 a, Cap3 b) { return a.Start.Equals(b.Start) && a.End.Equals(b.End) && MathLib.CompareScalar(a.Radius, b.Radius) == 0; }
        public static bool operator !=(Cap3 a, Cap3 b) { return !a.Start.Equals(b.Start) || !a.End.Equals(b.End) || MathLib.CompareScalar(a.Radius, b.Radius) != 0; }

        /// <summary>
        /// Get the point in the capsule that is closest to the point pt
        /// </summary>
        public Vec3 ClosestToPoint(Vec3 pt) {
            // The point beyond the capsule is pulled toward the segment until its distance is
            // Radius. A point already within Radius is returned as it is.
            Vec3 closestOnRay = MathLib.ClosestPointOnLineToPoint(pt, Start, End);
            Vec3 towardsPoint = pt - closestOnRay;
            double iTowardsPoint = (double)towardsPoint.Magnitude;
            if (iTowardsPoint <= Radius) return pt;
            return closestOnRay + towardsPoint * (Radius / iTowardsPoint);
        }

        /// <summary>
        /// Intersect with another capsule, this function also returns the closest points on both capsules
        /// </summary>
        public bool Intersect(Cap3 o, out Vec3 closestThis, out Vec3 closestOther) {
            // A capsule with equal ends is treated as a sphere.
            bool thisCap = Start == End, otherCap = o.Start == o.End;
            if (thisCap && otherCap) {
                closestThis = Start; closestOther = o.Start;
                if ((o.Start - Start).Magnitude > (Radius + o.Radius)) return false;
                return true;
            } else if (thisCap != otherCap) {
                // For a sphere against a segment capsule, the closest point is taken on the
                // segment capsule and measured against the sphere's radius only.
                Cap3 cap = thisCap ? this : o;
                Cap3 line = thisCap ? o : this;
                Vec3 closestOnLine = line.ClosestToPoint(cap.Start);
                double closestLineDist = (closestOnLine - cap.Start).Magnitude;
                if (thisCap) { closestThis = cap.Start; closestOther = closestOnLine; }
                else { closestThis = closestOnLine; closestOther = cap.Start; }
                if (closestLineDist > cap.Radius) return false;
                return true;
            }
            Contract.Assert(thisCap == false && otherCap == false);
            // If the lines have no closest pair, fall back to Start and the nearest point on the
            // other capsule's segment.
            if (!MathLib.ClosestPointsOnTwoLines(Start, End, o.Start, o.End, out closestThis, out closestOther)) {
                closestThis = Start; closestOther = MathLib.ClosestPointOnLineToPoint(Start, o.Start, o.End);
            }
            // The capsules touch when the gap between the closest points is at most the sum of the
            // radii.
            return ((closestThis - closestOther).Magnitude <= Radius + o.Radius);
        }

        /// <summary>
        /// Intersect with another capsule
        /// </summary>
        public bool Intersect(Cap3 o) =>
            Intersect(o, out Vec3 _, out Vec3 _);
    }
}
