using System;

namespace Valvilio
{
	/// <summary>
	/// An immutable view: everything is computed in the constructor. Camera-local forward is +Y
	/// and up +Z (camera to world = Orientation.Matrix * Translation(Position)); GL eye space looks
	/// down -Z with +Y up. All frustum planes face inward (Halfspace &gt; 0 inside).
	/// </summary>
	public class Camera : IDisposable
	{
		/// <summary>
		/// VR tracking-space units (metres) per game unit. (inferred)
		/// </summary>
		public const double VRUnitsPerGameUnit = 10.0;

		/// <summary>
		/// fovDeg is the vertical field of view, as in gluPerspective.
		/// </summary>
		public Camera(Vec3 pos, Orient ori, int w, int h, double fovDeg, double near, double far)
		{
			double f = 1.0 / Math.Tan(MathLib.ToRad(fovDeg) / 2.0);
			Mat4 proj = new Mat4();
			proj._11 = f * h / Math.Max(w, 1);
			proj._22 = f;
			proj._33 = (far + near) / (near - far);
			proj._34 = -1;
			proj._43 = 2 * far * near / (near - far);
			Init(pos, ori, w, h, proj, WorldToEye(pos, ori), near, far);
		}

		/// <summary>
		/// VR eye: proj, eye (eye to head) and head (head pose in tracking space) are already in
		/// Mat4 (row-vector) form. The view is world to GL-style tracking space (scaled to metres),
		/// then into the head, then into the eye. (inferred)
		/// </summary>
		public Camera(Vec3 pos, Orient ori, int w, int h, Mat4 proj, Mat4 eye, Mat4 head, double near, double far)
		{
			Init(pos, ori, w, h, proj, WorldToEye(pos, ori) * Mat4.Scaling(VRUnitsPerGameUnit) * head.Inverse * eye.Inverse, near, far);
		}

		static Mat4 WorldToEye(Vec3 pos, Orient ori)
		{
			return (ori.Matrix * Mat4.Translation(pos)).Inverse * Mat4.RotationX(MathLib.ToRad(-90));
		}

		void Init(Vec3 pos, Orient ori, int w, int h, Mat4 proj, Mat4 view, double near, double far)
		{
			Position = pos;
			Orientation = ori;
			Near = near;
			Far = far;
			ViewportLeft = 0;
			ViewportBottom = 0;
			ViewportWidth = w;
			ViewportHeight = h;
			ClientRectangle = new System.Drawing.Rectangle(0, 0, w, h);
			ProjectionMatrix = proj;
			ViewMatrix = view;
			FinalMatrix = view * proj;
			inverseFinal = FinalMatrix.Inverse;

			LowerLeftNear = FromNDC(-1, -1, -1);
			UpperRightNear = FromNDC(1, 1, -1);
			LowerLeftFar = FromNDC(-1, -1, 1);
			UpperRightFar = FromNDC(1, 1, 1);
			Vec3 lrn = FromNDC(1, -1, -1), uln = FromNDC(-1, 1, -1);
			Vec3 lrf = FromNDC(1, -1, 1), ulf = FromNDC(-1, 1, 1);
			Vec3 inside = (LowerLeftNear + UpperRightNear + LowerLeftFar + UpperRightFar) * 0.25;

			LeftPlane = Inward(new Plane3(LowerLeftNear, uln, LowerLeftFar), inside);
			RightPlane = Inward(new Plane3(lrn, UpperRightNear, lrf), inside);
			TopPlane = Inward(new Plane3(uln, UpperRightNear, ulf), inside);
			BottomPlane = Inward(new Plane3(LowerLeftNear, lrn, LowerLeftFar), inside);
			NearPlane = Inward(new Plane3(LowerLeftNear, lrn, UpperRightNear), inside);
			NearPolygon = new Poly3(new Vec3[] { LowerLeftNear, lrn, UpperRightNear, uln });
		}

		static Plane3 Inward(Plane3 p, Vec3 inside)
		{
			return p.Halfspace(inside) < 0 ? p.Inverse : p;
		}

		Vec3 FromNDC(double x, double y, double z)
		{
			Vec4 v = new Vec4(x, y, z, 1).Transformed(inverseFinal);
			return v.XYZ / v.w;
		}

		Mat4 inverseFinal;

		public Vec3 Position { get; private set; }
		public Orient Orientation { get; private set; }
		public double Near { get; private set; }
		public double Far { get; private set; }
		public int ViewportLeft { get; private set; }
		public int ViewportBottom { get; private set; }
		public int ViewportWidth { get; private set; }
		public int ViewportHeight { get; private set; }
		/// <summary>
		/// (0, 0, width, height).
		/// </summary>
		public System.Drawing.Rectangle ClientRectangle { get; private set; }
		public Plane3 LeftPlane { get; private set; }
		public Plane3 RightPlane { get; private set; }
		public Plane3 TopPlane { get; private set; }
		public Plane3 BottomPlane { get; private set; }
		/// <summary>
		/// Normal = forward through the near-plane centre; Halfspace &gt; 0 in front.
		/// </summary>
		public Plane3 NearPlane { get; private set; }
		/// <summary>
		/// The near-plane corners in world space: lower left, lower right, upper right, upper left.
		/// </summary>
		public Poly3 NearPolygon { get; private set; }
		public Vec3 LowerLeftNear { get; private set; }
		public Vec3 UpperRightNear { get; private set; }
		public Vec3 LowerLeftFar { get; private set; }
		public Vec3 UpperRightFar { get; private set; }
		/// <summary>
		/// The transpose of the GL (column-vector) projection matrix.
		/// </summary>
		public Mat4 ProjectionMatrix { get; private set; }
		/// <summary>
		/// World to GL eye space.
		/// </summary>
		public Mat4 ViewMatrix { get; private set; }
		/// <summary>
		/// ViewMatrix * ProjectionMatrix: world to clip space.
		/// </summary>
		public Mat4 FinalMatrix { get; private set; }

		/// <summary>
		/// World point to GUI pixel coordinates (origin upper left, y down).
		/// </summary>
		public Vec2 Project2D(Vec3 world)
		{
			Vec4 c = Vec4.ToXYZ1(world).Transformed(FinalMatrix);
			return new Vec2((c.x / c.w + 1) * 0.5 * ViewportWidth, (1 - c.y / c.w) * 0.5 * ViewportHeight);
		}

		/// <summary>
		/// (window x, window y from the bottom, NDC z from -1 near to +1 far) to a world point.
		/// </summary>
		public Vec3 Unproject(Vec3 windowXY_ndcZ)
		{
			return FromNDC(2 * (windowXY_ndcZ.x - ViewportLeft) / ViewportWidth - 1, 2 * (windowXY_ndcZ.y - ViewportBottom) / ViewportHeight - 1, windowXY_ndcZ.z);
		}

		public Camera Clone()
		{
			Camera c = (Camera)MemberwiseClone();
			c.NearPolygon = new Poly3(NearPolygon);
			return c;
		}

		/// <summary>
		/// A camera holds no resources.
		/// </summary>
		public void Dispose() { }
	}
}
