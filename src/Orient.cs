/*
 * Stores pitch, yaw and roll in degrees and does vector arithmetic on them as if they were x, y
 * and z: add, scale, dot, cross, magnitude and unit length. Direction vectors come from the
 * rotation matrix built by Mat4.RotationPYR. Wrapping and shortest-angle subtraction are passed to
 * MathLib's angle helpers. Equality compares each component within
 * MathLib.ScalarComparisonThreshold.
 */
using System;
using System.Linq;

namespace Valvilio
{
	public struct Orient : IEquatable<Orient>
	{
		public double pitch;
		public double yaw;
		public double roll;

		public Orient(double _pitch, double _yaw, double _roll)
		{
			this.pitch = _pitch;
			this.yaw = _yaw;
			this.roll = _roll;
		}

		public static Orient Zero => new Orient(0, 0, 0);

		public static Orient Infinite => new Orient(MathLib.Infinity, MathLib.Infinity, MathLib.Infinity);

		/// <summary>
		/// Each component is drawn uniformly from [-180, 180) using the shared Program.random.
		/// </summary>
		public static Orient Random => new Orient(Program.random.NextDouble() * 360.0 - 180.0, Program.random.NextDouble() * 360.0 - 180.0, Program.random.NextDouble() * 360.0 - 180.0);

		public Mat4 Matrix => Mat4.RotationPYR(this);

		public static implicit operator Mat4(Orient o)
		{
			return o.Matrix;
		}

		/// <summary>
		/// Maps each component into [0, 360); for example, a pitch of -90 becomes -90 - 360 *
		/// floor(-90 / 360) = 270.
		/// </summary>
		public Orient Wrapped => new Orient(
				MathLib.Wrap(pitch, 0.0, 360.0),
				MathLib.Wrap(yaw, 0.0, 360.0),
				MathLib.Wrap(roll, 0.0, 360.0)
			);

		/// <summary>
		/// Moves dist along the unit direction of the raw component difference, not the
		/// shortest-angle difference. For example, going from pitch 0 to pitch 10 with dist 15
		/// gives pitch 15.
		/// </summary>
		public Orient Toward(Orient target, double dist)
		{
			Orient dir = target - this;

			Orient ret = this + (target - this).Unit * dist;

			Orient res = target - ret;
			// A component overshoots when the sign of what remains differs from the sign of the
			// original difference; it then snaps to the target. In the example, 10 - 15 = -5 while
			// the difference was 10, so pitch becomes 10.
			if ((res.pitch < 0.0) != (dir.pitch < 0.0)) { ret.pitch = target.pitch; }
			if ((res.yaw < 0.0) != (dir.yaw < 0.0)) { ret.yaw = target.yaw; }
			if ((res.roll < 0.0) != (dir.roll < 0.0)) { ret.roll = target.roll; }

			return ret;
		}

		public Orient ClosesetDifferenceFrom(Orient src)
		{
			// The shortest signed difference of each component, in [-180, 180].
			return SubtractClosest(this, src);
		}

		/// <summary>
		/// Up, Right and Forward transform the Z, X and Y basis vectors by Matrix, so their meaning
		/// depends on how RotationPYR orders its rotations.
		/// </summary>
		public Vec3 Up => new Vec3(0.0, 0.0, 1.0).Transformed(Matrix);

		public Vec3 Right => new Vec3(1, 0, 0).Transformed(Matrix);

		public Vec3 Forward => new Vec3(0, 1, 0).Transformed(Matrix);

		/// <summary>
		/// Clamps pitch, yaw, and roll in the range [-180, 180]
		/// </summary>
		public void NormalizeAcute()
		{
			pitch = MathLib.NormalizeAngleAcute(pitch);
			yaw = MathLib.NormalizeAngleAcute(yaw);
			roll = MathLib.NormalizeAngleAcute(roll);
		}

		/// <summary>
		/// Yaw comes from the angle of the look direction projected onto the plane through the
		/// origin with normal up, shifted by 90 degrees. That yaw rotates +Y about up, and the
		/// angle between the result and look gives the pitch magnitude.
		/// </summary>
		public static Orient FromVec(Vec3 lookVec, Vec3 up)
		{
			var look = lookVec.Unit;
			var ors = Orient.Zero;
			var plane = new Plane3(up, 0.0);
			var proj = plane.Unproject(look, up).Unit;
			ors.yaw = (MathLib.ToDeg(proj.Angle) - 90.0);

			var yawMat = Mat4.RotationAroundAxis(up, MathLib.ToRad(ors.yaw));
			var yawInv = new Vec3(0.0, 1.0, 0.0).Transformed(yawMat);

			// Mirror because acos returns 0...Pi while pitch needs to be 0...-Pi
			var dot = MathLib.Clamp(look * yawInv, -1.0, 1.0);
			ors.pitch = MathLib.ToDeg(System.Math.Acos(dot));
			// acos gives only a magnitude, so the sign is checked: if Forward with positive pitch
			// misses look by more than 0.01, the pitch is negated.
			if ((ors.Forward - look).Magnitude > 0.01) { ors.pitch *= -1.0; }

			// Roll can't be derived from this
			return ors;
		}

		/// <summary>
		/// Builds the orientation facing lookVec, using this orientation's Up as the up reference.
		/// It then converts that orientation to a Quat and back before returning it.
		/// </summary>
		public Orient DetermineAimOrientation(Vec3 lookVec)
		{
			// Initial
			Orient goal = Orient.FromVec(lookVec, this.Up);

			Quat local = Quat.FromOrient(this);
			Quat global = Quat.FromOrient(goal);
			Quat diff = global;
			return diff.Orient;
		}

		public override int GetHashCode() { return this.pitch.GetHashCode() + this.yaw.GetHashCode() + this.roll.GetHashCode(); }
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			return obj is Orient && Equals((Orient)obj);
		}

		public override string ToString() { return pitch.ToString(MathLib.ScalarFormattingString) + "/" + yaw.ToString(MathLib.ScalarFormattingString) + "/" + roll.ToString(MathLib.ScalarFormattingString); }

		/// <summary>
		/// Each component must match within 0.000001, so two values can compare equal without being
		/// bit-identical.
		/// </summary>
		public bool Equals(Orient o) { return MathLib.CompareScalar(pitch, o.pitch) == 0 && MathLib.CompareScalar(yaw, o.yaw) == 0 && MathLib.CompareScalar(roll, o.roll) == 0; }
		public static bool operator ==(Orient a, Orient b) { return MathLib.CompareScalar(a.pitch, b.pitch) == 0 && MathLib.CompareScalar(a.yaw, b.yaw) == 0 && MathLib.CompareScalar(a.roll, b.roll) == 0; }
		public static bool operator !=(Orient a, Orient b) { return MathLib.CompareScalar(a.pitch, b.pitch) != 0 || MathLib.CompareScalar(a.yaw, b.yaw) != 0 || MathLib.CompareScalar(a.roll, b.roll) != 0; }

		public static Orient operator +(Orient a, Orient b) { return new Orient(a.pitch + b.pitch, a.yaw + b.yaw, a.roll + b.roll); }
		public static Orient operator -(Orient a, Orient b) { return new Orient(a.pitch - b.pitch, a.yaw - b.yaw, a.roll - b.roll); }

		public static Orient SubtractClosest(Orient a, Orient b) => new Orient(
				MathLib.SubtractDegrees(a.pitch, b.pitch),
				MathLib.SubtractDegrees(a.yaw, b.yaw),
				MathLib.SubtractDegrees(a.roll, b.roll)
			);

		/// <summary>
		/// This is a dot product and ^ is a cross product, with (pitch, yaw, roll) in the places of
		/// (x, y, z).
		/// </summary>
		public static double operator *(Orient a, Orient b) { return (a.pitch * b.pitch) + (a.yaw * b.yaw) + (a.roll * b.roll); }
		public static Orient operator ^(Orient a, Orient b) { return new Orient((a.yaw * b.roll) - (a.roll * b.yaw), (a.roll * b.pitch) - (a.pitch * b.roll), (a.pitch * b.yaw) - (a.yaw * b.pitch)); }

		public static Orient operator *(Orient v, double s) { return new Orient(v.pitch * s, v.yaw * s, v.roll * s); }
		public static Orient operator *(double s, Orient v) { return new Orient(v.pitch * s, v.yaw * s, v.roll * s); }
		public static Orient operator /(Orient v, double s) { return new Orient(v.pitch / s, v.yaw / s, v.roll / s); }
		public static Orient operator /(double s, Orient v) { return new Orient(s / v.pitch, s / v.yaw, s / v.roll); }

		public static Orient operator -(Orient v) { return new Orient(-v.pitch, -v.yaw, -v.roll); }

		public Orient MultComps(Orient v) { return new Orient(this.pitch * v.pitch, this.yaw * v.yaw, this.roll * v.roll); }
		public Orient MultComps(double vpitch, double vyaw, double vroll) { return new Orient(this.pitch * vpitch, this.yaw * vyaw, this.roll * vroll); }

		public Orient DivComps(Orient v) { return new Orient(this.pitch / v.pitch, this.yaw / v.yaw, this.roll / v.roll); }
		public Orient DivComps(double vpitch, double vyaw, double vroll) { return new Orient(this.pitch / vpitch, this.yaw / vyaw, this.roll / vroll); }

		/// <summary>
		/// The angles are treated as a row vector: multiplied by the upper 3x3 of m, then offset by
		/// the translation row _41, _42, _43.
		/// </summary>
		public Orient Transformed(Mat4 m) { return new Orient((this.pitch * m._11) + (this.yaw * m._21) + (this.roll * m._31) + m._41, (this.pitch * m._12) + (this.yaw * m._22) + (this.roll * m._32) + m._42, (this.pitch * m._13) + (this.yaw * m._23) + (this.roll * m._33) + m._43); }
		public void Transform(Mat4 m) { this = (this & m); }
		public static Orient operator &(Orient v, Mat4 m) { return v.Transformed(m); }
		public static Orient operator &(Mat4 m, Orient v) { return v.Transformed(m); }

		public double Magnitude => System.Math.Sqrt((this.pitch * this.pitch) + (this.yaw * this.yaw) + (this.roll * this.roll));

		/// <summary>
		/// A magnitude within the comparison threshold of zero returns Zero, so there is no
		/// division by a near-zero length.
		/// </summary>
		public Orient Unit { get { double mag = this.Magnitude; if (MathLib.CompareScalar(mag, 0.0) == 0) { return Orient.Zero; } else { return (this / mag); } } }

		public Orient Floored => new Orient(System.Math.Floor(pitch), System.Math.Floor(yaw), System.Math.Floor(roll));
	}
}
