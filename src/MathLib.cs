using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

// Math utility/helper functions

namespace Valvilio
{
	public class MathLib
	{
		//-----------------------------------------------------------------------------------------
		// Constants

		public const double Infinity = 999999.0;

		/// <summary>
		/// Tolerance used by CompareScalar, and through it by the Orient and Plane3 equality
		/// operators and plane tests, so changing it shifts every approximate comparison at once.
		/// </summary>
		public const double ScalarComparisonThreshold = 0.000001;

		public const string ScalarFormattingString = "#0.0000";

		//-----------------------------------------------------------------------------------------
		// Simple Numerics

		/// <summary>
		/// Returns -1 if double a is less than b, +1 if double a is greater than b, and 0 if they're about the same
		/// while acknowledging errors introduced by floating point precision
		/// </summary>
		public static int CompareScalar(double a, double b)
		{
			double dif = (a - b);

			// A difference within the threshold either way counts as equal; for example, 1.0
			// against 1.0000005 gives 0.
			if (dif > MathLib.ScalarComparisonThreshold) { return 1; }
			if (dif < -MathLib.ScalarComparisonThreshold) { return -1; }
			return 0;
		}

		//-----------------------------------------------------------------------------------------
		// Angle Helpers

		public static double ToRad(double deg)
		{
			return deg * System.Math.PI / 180.0;
		}

		public static double ToDeg(double rad)
		{
			return rad * 180.0 / System.Math.PI;
		}

		/// <summary>
		/// Wraps by repeated 360 steps, so the loop count grows with the magnitude; 725 takes two
		/// passes down to 5.
		/// </summary>
		public static double ClampDegrees(double deg)
		{
			while (deg < 0.0) { deg += 360.0; }
			while (deg >= 360.0) { deg -= 360.0; }

			return deg;
		}

		//-----------------------------------------------------------------------------------------
		// Clamping Functions

		/// <summary>
		/// Clamps a value to the range [min, max]
		/// </summary>
		public static int Clamp(int i, int min = 0, int max = 100)
		{
			if (i < min) { return min; }
			if (i > max) { return max; }
			return i;
		}

		/// <summary>
		/// Clamps a value to the range [min, max], where min and max default to 0 and 1 respectively
		/// </summary>
		public static decimal Clamp(decimal d, decimal min = 0.0M, decimal max = 1.0M)
		{
			if (d < min) { return min; }
			if (d > max) { return max; }
			return d;
		}

		/// <summary>
		/// Clamps a value to the range [min, max], where min and max default to 0 and 1 respectively
		/// </summary>
		public static double Clamp(double d, double min = 0.0, double max = 1.0)
		{
			if (d < min) { return min; }
			if (d > max) { return max; }
			return d;
		}

		public static double RoundToMultipleOf(double d, double multiple)
		{
			// A multiple of zero divides by zero and yields NaN or infinity instead of throwing.
			return System.Math.Round(d / multiple) * multiple;
		}

		/// <summary>
		/// Clamps an angle in degrees to the range [0, 360) by adding or subtracting multiple of 360˚
		/// </summary>
		public static double NormalizeAngle(double deg)
		{
			double n;

			if (deg >= 0.0) {
				if (deg < 360.0) { return deg; }
				// Floor removes whole turns in one step; 725 gives 725 - 2 * 360 = 5.
				n = deg - System.Math.Floor(deg / 360.0) * 360.0;
			}
			else {
				if ((-deg) >= 360.0) {
					// Works on the magnitude and mirrors back; -370 gives 360 - 10 = 350.
					n = 360.0 - ((-deg) - System.Math.Floor((-deg) / 360.0) * 360.0);
				}
				else {
					n = 360.0 + deg;
				}
			}

			// Rounding in the subtraction can land exactly on 360, which is folded to 0 to keep
			// the result below 360.
			if (n == 360.0) { n = 0.0; }
			return n;
		}

		/// <summary>
		/// Clamps an angle in degrees to the range [-180, 180] by adding or subtracting multiple of 360˚
		/// </summary>
		public static double NormalizeAngleAcute(double deg)
		{
			deg = NormalizeAngle(deg);
			// 181 becomes -179; exactly 180 stays positive, so the result covers (-180, 180].
			if (deg > 180.0) { return -(360.0 - deg); }
			return deg;
		}

		// Returns the value val wrapped to the range [low, hi),
		// in the manner of Julia's mod()
		public static double Wrap(double value, double min, double max)
		{
			// An empty or reversed range cannot wrap, so min is returned as is.
			if (CompareScalar(min, max) >= 0) { return min; }
			// From: https://stackoverflow.com/a/707426
			double low = min;
			double hi = max;
			double v = value;
			double range = hi - low;
			// Floor keeps negative inputs in range; with [0, 360), -30 gives 0 + (-30) - 360 * -1
			// = 330.
			return (double)(low + (v - low) - range * System.Math.Floor((v - low) / range));
		}

		public static double ParametricBlend(double t)
		{
			var sqr = System.Math.Sqrt(t);
			// Maps 0 to 0 and 1 to 1; the square root gives NaN for negative t.
			return sqr / (2 * (sqr - t) + 1);
		}

		//-----------------------------------------------------------------------------------------
		// Interpolation functions

		public static Flex InterpolateLinear(Flex a, Flex b, double _t)
		{
			var t = Flex.From(_t);
			var rs = a * (Flex.From(1.0) - t) + b * t;
			return rs;
		}

		public static double InterpolateLinear(double a, double b, double t)
		{
			// t is not clamped, so values outside [0, 1] extrapolate past a or b.
			return a * (1 - t) + b * (t);
		}

		public static float InterpolateLinear(float a, float b, float t)
		{
			return (float)InterpolateLinear((double)a, (double)b, (double)t);
		}

		public static Vec2 InterpolateLinear(Vec2 a, Vec2 b, double t)
		{
			return new Vec2(
				InterpolateLinear(a.x, b.x, t),
				InterpolateLinear(a.y, b.y, t)
			);
		}

		public static Vec3 InterpolateLinear(Vec3 a, Vec3 b, double t)
		{
			return new Vec3(
				InterpolateLinear(a.x, b.x, t),
				InterpolateLinear(a.y, b.y, t),
				InterpolateLinear(a.z, b.z, t)
			);
		}

		public static Box2 InterpolateLinear(Box2 a, Box2 b, double t)
		{
			return new Box2(
				InterpolateLinear(a.Left, b.Left, t),
				InterpolateLinear(a.Top, b.Top, t),
				InterpolateLinear(a.Right, b.Right, t),
				InterpolateLinear(a.Bottom, b.Bottom, t)
			);
		}

		public static Color4 InterpolateLinear(Color4 a, Color4 b, double t)
		{
			return new Color4(
				InterpolateLinear(a.r, b.r, t),
				InterpolateLinear(a.g, b.g, t),
				InterpolateLinear(a.b, b.b, t),
				InterpolateLinear(a.a, b.a, t)
			);
		}

		/// <summary>
		/// Each angle is blended on its own without wrapping, so 350 to 10 passes through 180
		/// rather than 0.
		/// </summary>
		public static Orient InterpolateLinear(Orient a, Orient b, double t)
		{
			return new Orient(
				InterpolateLinear(a.pitch, b.pitch, t),
				InterpolateLinear(a.yaw, b.yaw, t),
				InterpolateLinear(a.roll, b.roll, t)
			);
		}

		public static double EaseInOut(double x)
		{
			// Cosine ease: 0 maps to 0, 0.5 to 0.5 and 1 to 1, with zero slope at both ends.
			return -(System.Math.Cos(System.Math.PI * x) - 1.0) / 2.0;
		}

		public static double EaseInOut(double a, double b, double t)
		{
			return (b - a) * EaseInOut(t) + a;
		}

		public static float EaseInOut(float a, float b, float t)
		{
			return (float)EaseInOut((double)a, (double)b, (double)t);
		}

		public static Vec2 EaseInOut(Vec2 a, Vec2 b, double t)
		{
			return new Vec2(
				EaseInOut(a.x, b.x, t),
				EaseInOut(a.y, b.y, t)
			);
		}

		public static Vec3 EaseInOut(Vec3 a, Vec3 b, double t)
		{
			return new Vec3(
				EaseInOut(a.x, b.x, t),
				EaseInOut(a.y, b.y, t),
				EaseInOut(a.z, b.z, t)
			);
		}

		public static Box2 EaseInOut(Box2 a, Box2 b, double t)
		{
			return new Box2(
				EaseInOut(a.Left, b.Left, t),
				EaseInOut(a.Top, b.Top, t),
				EaseInOut(a.Right, b.Right, t),
				EaseInOut(a.Bottom, b.Bottom, t)
			);
		}

		public static Color4 EaseInOut(Color4 a, Color4 b, double t)
		{
			return new Color4(
				EaseInOut(a.r, b.r, t),
				EaseInOut(a.g, b.g, t),
				EaseInOut(a.b, b.b, t),
				EaseInOut(a.a, b.a, t)
			);
		}

		public static Orient EaseInOut(Orient a, Orient b, double t)
		{
			return new Orient(
				EaseInOut(a.pitch, b.pitch, t),
				EaseInOut(a.yaw, b.yaw, t),
				EaseInOut(a.roll, b.roll, t)
			);
		}

		public static double SubtractDegrees(double x, double y)
		{
			double a = MathLib.ToRad(x);
			double b = MathLib.ToRad(y);

			// Atan2 of sin and cos yields the signed shortest difference in [-180, 180]; 10 minus
			// 350 gives 20.
			return MathLib.ToDeg(System.Math.Atan2(System.Math.Sin(a - b), System.Math.Cos(a - b)));
		}

		public static System.Drawing.Color InterpolateLinear(System.Drawing.Color a, System.Drawing.Color b, double t)
		{
			// Rounding before the int cast keeps channels from being biased downward; t outside
			// [0, 1] can leave 0..255 and FromArgb then throws.
			return System.Drawing.Color.FromArgb(
				(int)System.Math.Round(Valvilio.MathLib.InterpolateLinear((double)a.A, (double)b.A, t)),
				(int)System.Math.Round(Valvilio.MathLib.InterpolateLinear((double)a.R, (double)b.R, t)),
				(int)System.Math.Round(Valvilio.MathLib.InterpolateLinear((double)a.G, (double)b.G, t)),
				(int)System.Math.Round(Valvilio.MathLib.InterpolateLinear((double)a.B, (double)b.B, t))
			);
		}

		//-----------------------------------------------------------------------------------------
		// Interesection functions

		public static Vec2? IntersectLineSegments(Vec2 startA, Vec2 endA, Vec2 startB, Vec2 endB)
		{
			// get the segment's parameters
			Vec2 dA = endA - startA;        // direction of Segment S1
			Vec2 dB = endB - startB;        // direction of Segment S2
			Vec2 dAB = startA - startB;     // between segment start points

			// test if they are parallel (includes either being a point)
			double den = dB.y * dA.x - dB.x * dA.y;            // also = cross_product(S2.P1-S2.P0, S1.P1-S1.P0)
			double numA = dB.x * dAB.y - dB.y * dAB.x;     // also = cross_product(S2.P1-S2.P0, S1.P0-S2.P0);
			double numB = dA.x * dAB.y - dA.y * dAB.x;     // also = cross_product(S1.P1-S1.P0, S1.P0-S2.P0)

			// Exact zero test: nearly parallel segments fall through to the division and can give
			// very large parameters.
			if (den == 0.0) {
				if (numA == 0.0 && numB == 0.0) {       // segments are collinear
					// Collinear segments report the midpoint of their two midpoints, even if they
					// do not overlap.
					return (((startA + (dA * 0.5)) + (startB + (dB * 0.5))) * 0.5);
				}

				return new Vec2?();
			}
			else {
				numA /= den;
				numB /= den;

				// if we cannot use parametric to isolate intersection such that both s & t are valid,
				// then there is no intersection
				if (numB < 0.0 || numB > 1.0 || numA < 0.0 || numA > 1.0) {
					return new Vec2?();
				}

				// compute intersection point
				return (startB + dB * numB);
			}
		}

		public static bool IntersectLineSegments(Vec3 startA, Vec3 endA, Vec3 startB, Vec3 endB, out Vec3 intersectA, out Vec3 intersectB)
		{
			Vec3 u = endA - startA;
			Vec3 v = endB - startB;
			Vec3 w = startA - startB;
			Vec3 w0 = u ^ v;

			double a = (v ^ w) * w0;
			double b = (u ^ w) * w0;
			double d = (u ^ v) * w0;

			if (d == 0.0) {
				// parallel lines
				intersectA = Vec3.Zero;
				intersectB = Vec3.Zero;
				return false;
			}

			// Uses the triple-product form on the common normal, so the parameters are not limited
			// to the segments and the two points can lie beyond the endpoints.
			intersectA = startA + (a / d) * u;
			intersectB = startB + (b / d) * v;
			return true;
		}

		public static bool IntersectLineSegments(Vec3 startA, Vec3 endA, Vec3 startB, Vec3 endB, out Vec3 intersect)
		{
			bool ret = IntersectLineSegments(startA, endA, startB, endB, out Vec3 closestA, out Vec3 closestB);
			// Midpoint of the two nearest points; for parallel input this is zero, while the
			// method returns false.
			intersect = (closestA + closestB) / 2.0;
			return ret;
		}

		/// <summary>
		/// Calculates where LineA intersects LineB.
		/// </summary>
		/// <returns>The position where (startA, endA) and (startB, endB) intersect, or null if parallel.</returns>
		public static Vec2? IntersectRays(Vec2 startA, Vec2 endA, Vec2 startB, Vec2 endB)
		{
			// get the segment's parameters
			Vec2 dA = endA - startA;        // direction of Segment S1
			Vec2 dB = endB - startB;        // direction of Segment S2
			Vec2 dAB = startA - startB;     // between segment start points

			// test if they are parallel (includes either being a point)
			double den = dB.y * dA.x - dB.x * dA.y;            // also = cross_product(S2.P1-S2.P0, S1.P1-S1.P0)
			double numA = dB.x * dAB.y - dB.y * dAB.x;     // also = cross_product(S2.P1-S2.P0, S1.P0-S2.P0);
			double numB = dA.x * dAB.y - dA.y * dAB.x;     // also = cross_product(S1.P1-S1.P0, S1.P0-S2.P0)

			// Same parallel test as the segment version, but a non-parallel pair always returns a
			// point because the parameter is not range-checked.
			if (den == 0.0) {
				if (numA == 0.0 && numB == 0.0) {       // segments are collinear
					return (((startA + (dA * 0.5)) + (startB + (dB * 0.5))) * 0.5);
				}

				return new Vec2?();
			}
			else {
				// denominator is not 0, therefore segments are not collinear

				numB /= den;

				// compute intersection point
				return (startB + (dB * numB));
			}
		}

		/// <summary>
		/// Calculates the closest position on LineA to LineB
		/// </summary>
		/// <param name="closestPoint">The closest point to LineB</param>
		/// <returns>If LineA intersects LineB</returns>
		public static bool ClosestPointOnLineToLine(Vec2 startA, Vec2 endA, Vec2 startB, Vec2 endB, out Vec2 closestPoint)
		{
			// get the segment's parameters
			Vec2 dA = endA - startA;        // direction of Segment S1
			Vec2 dB = endB - startB;        // direction of Segment S2
			Vec2 dAB = startA - startB;     // between segment start points

			// test if they are parallel (includes either being a point)
			double den = dB.y * dA.x - dB.x * dA.y;            // also = cross_product(S2.P1-S2.P0, S1.P1-S1.P0)
			double numA = dB.x * dAB.y - dB.y * dAB.x;     // also = cross_product(S2.P1-S2.P0, S1.P0-S2.P0);
			double numB = dA.x * dAB.y - dA.y * dAB.x;     // also = cross_product(S1.P1-S1.P0, S1.P0-S2.P0)

			if (den == 0.0) {
				// For parallel lines the midpoint of B is the result, and true is returned only
				// when they are collinear.
				closestPoint = startB + dB * 0.5;

				if (numA == 0.0 && numB == 0.0) {
					return true;
				}

				return false;
			}
			else {
				numA /= den;
				numB /= den;

				double d;
				// The point is clamped onto segment B, while the return value reports whether both
				// segments truly cross.
				if (numB < 0.0) { d = 0.0; }
				else if (numB > 1.0) { d = 1.0; }
				else { d = numB; }

				closestPoint = startB + dB * d;

				return !(numA < 0.0 || numA > 1.0 || numB < 0.0 || numB > 1.0);
			}
		}

		public static bool ClosestPointsOnTwoLines(Vec3 startA, Vec3 endA, Vec3 startB, Vec3 endB, out Vec3 closestA, out Vec3 closestB)
		{
			Vec3 u = endA - startA;
			Vec3 v = endB - startB;

			double a = u * u;
			double b = u * v;
			double c = v * v;
			// d is zero when the lines are parallel or either has zero length.
			double d = a * c - b * b;

			if (d != 0.0) {
				Vec3 w = startA - startB;
				double e = u * w;
				double f = v * w;

				// Each parameter is clamped to [0, 1] on its own, so near the ends the pair is not
				// always the exact closest pair between the segments.
				double s = MathLib.Clamp((b * f - e * c) / d);
				double t = MathLib.Clamp((a * f - e * b) / d);

				closestA = startA + u * s;
				closestB = startB + v * t;

				return true;
			}

			closestA = Vec3.Zero;
			closestB = Vec3.Zero;
			return false;
		}

		public static Vec2 ClosestPointOnLineToPoint(Vec2 point, Vec2 start, Vec2 end)
		{
			// https://stackoverflow.com/a/3122532
			Vec2 AB = end - start;
			Vec2 AP = point - start;
			double mag = AB.Magnitude;
			// A zero-length segment makes mag zero and d NaN.
			double d = (AB.x * AP.x + AB.y * AP.y) / (mag * mag);

			if (d < 0.0) { d = 0.0; }
			if (d > 1.0) { d = 1.0; }

			return start + AB * d;
		}

		public static Vec3 ClosestPointOnLineToPoint(Vec3 point, Vec3 start, Vec3 end)
		{
			// https://stackoverflow.com/a/3122532
			Vec3 ab = end - start;
			Vec3 ap = point - start;
			double mag = ab.Magnitude;
			double d = (ab * ap) / (mag * mag);

			if (d < 0.0) { d = 0.0; }
			if (d > 1.0) { d = 1.0; }

			return start + ab * d;
		}

		// https://stackoverflow.com/a/1560510
		// Returns 0 if colinear
		// Returns a negative value if right i.e CW
		// Returns a positive value if left i.e CCW
		public static double ClassifyPointToLine(Vec2 pt, Vec2 lineA, Vec2 lineB)
		{
			// 2D cross product of (pt - lineA) and (lineB - lineA); its magnitude is twice the
			// triangle area.
			return
				((pt.x - lineA.x) * (lineB.y - lineA.y)) -
				((pt.y - lineA.y) * (lineB.x - lineA.x));
		}

		/// <summary>
		/// Gift wrapping; pts is enumerated once per hull vertex, so it must give the same sequence
		/// on every pass. Returns null when the hull passes 512 points, and an empty polygon for
		/// empty input.
		/// </summary>
		public static Poly2 ConvexHull(IEnumerable<Vec2> pts)
		{
			// From https://www.geeksforgeeks.org/convex-hull-set-1-jarviss-algorithm-or-wrapping/

			Poly2 a = new Poly2();

			// Find the leftmost point
			foreach (Vec2 pt in pts) {
				if (a.Count == 0) {
					a.Add(pt);
				}
				else if (a[0].x > pt.x || (a[0].x == pt.x && a[0].y > pt.y)) {
					a[0] = pt;
				}
			}

			// Start from leftmost point, keep moving
			// counterclockwise until reach the start
			// point again
			for (int p = 0; p < a.Count; p++) {
				Vec2 q = a[p];
				Vec2 r = q;

				foreach (Vec2 pt in pts) {
					int i = ClassifyPointToLine(r, q, pt).CompareTo(0.0);
					// Switches to any point on the turning side; collinear ties keep the farthest
					// point so middle points are skipped.
					if (i == -1 || ((i == 0) && ((q - pt).Magnitude > (q - r).Magnitude))) {
						r = pt;
					}
				}

				if (r.x != a[0].x || r.y != a[0].y) {
					a.Add(r);
				}

				// Guard against an endless loop when rounding keeps the start from being found
				// again.
				if (a.Count > 512) { return null; }
			}

			return a;
		}
	}
}
