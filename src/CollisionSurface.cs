using System;

namespace Valvilio
{
	/// <summary>
	/// A flat polygon that things collide with and rays hit: a level surface or one face of a
	/// thing's mesh, in world space. The plane's normal is the front: for a level surface it
	/// points into the owning sector, for a mesh face out of the model.
	/// </summary>
	public partial class CollisionSurface : CollisionObject
	{
		public Poly3 Polygon;
		public Plane3 Plane;
		public Vec3 Center;

		/// <summary>
		/// The level surface this polygon was built from, or null for a mesh face.
		/// </summary>
		public readonly Surface Surface;

		/// <summary>
		/// The thing whose mesh face this is, or null for a level surface.
		/// </summary>
		public readonly Thing Thing;

		public CollisionSurface(JKL jkl, Surface s)
		{
			Surface = s;
			Polygon = new Poly3();
			if (s.Vertices != null)
				foreach (var v in s.Vertices)
					Polygon.Add(jkl.Vertices[v.VertexId]);
			Vec3 normal = s.Normal;
			if (normal.Magnitude < 1e-9)
				normal = Polygon.Plane?.n ?? Vec3.PosZ;
			Plane = new Plane3(normal.Unit, Polygon.Count > 0 ? Polygon[0] : Vec3.Zero);
			Center = Polygon.Centroid;
		}

		/// <summary>
		/// The face moved into world space by m (the thing's orientation and position).
		/// </summary>
		public CollisionSurface(Thing t, Mat4 m, Model.Mesh.Face f)
		{
			Thing = t;
			Polygon = new Poly3();
			if (f.Vertices != null)
				foreach (var v in f.Vertices)
					Polygon.Add(v.v & m);
			Vec3 normal = (f.Normal & m) - (Vec3.Zero & m);
			if (normal.Magnitude < 1e-9)
				normal = Polygon.Plane?.n ?? Vec3.PosZ;
			Plane = new Plane3(normal.Unit, Polygon.Count > 0 ? Polygon[0] : Vec3.Zero);
			Center = Polygon.Centroid;
		}

		/// <summary>
		/// True when the segment from start to end crosses the polygon; hit is then the crossing.
		/// Unless twoSided, only a crossing from the front (the normal's side) to the back counts.
		/// </summary>
		public bool IntersectLine(Vec3 start, Vec3 end, ref Vec3 hit, bool twoSided)
		{
			if (Polygon.Count < 3)
				return false;
			double da = Plane.Halfspace(start);
			double db = Plane.Halfspace(end);
			if (!twoSided && da < 0)
				return false;
			if ((da > 0 && db > 0) || (da < 0 && db < 0) || da == db)
				return false;
			Vec3 p = start + (end - start) * (da / (da - db));
			if (!Polygon.HitTest(p, 1e-6))
				return false;
			hit = p;
			return true;
		}
	}
}
