/*
 * Polygon geometry: vertex lists whose Add returns the new index, a polygon holding positions with
 * a parallel list of texture vertices, and a polygon list. The normal field is filled only by
 * CalcNormal or Recalc, and CalcD, Planarize, ExtrudeSize and IsOnPlane read it, so recompute it
 * after vertices change. AddVertex, InsertVertex and DeleteVertex keep both lists index-aligned.
 */
using System;
using System.Collections.Generic;

namespace Valvilio.NED
{
	public class Vertices : List<Vertex>
	{
		/// <summary>
		/// Scans in order and returns the first index whose position is equal, or -1 if none is.
		/// </summary>
		public int Find(Vec3 pt)
		{
			for (int i = 0; i < Count; i++)
				if (this[i].v == pt)
					return i;
			return -1;
		}

		public int Add(Vertex v)
		{
			int i = this.Count;
			base.Add(v);
			return i;
		}
	}

	public class TexVertices : List<TexVertex>
	{
		public int Find(Vec2 pt)
		{
			for (int i = 0; i < Count; i++)
				if (this[i].v == pt)
					return i;
			return -1;
		}

		public int Add(TexVertex tv)
		{
			int i = this.Count;
			base.Add(tv);
			return i;
		}
	}

	public class Polygon
	{
		public Poly3 Poly3
		{
			get
			{
				Poly3 plist = new Poly3();
				foreach (Vertex v in vertices)
					plist.Add(v.v);
				return plist;
			}
		}

		public Vertices vertices = new Vertices();
		public TexVertices texvertices = new TexVertices();
		public Vec3 normal;
		public int num;

		/// <summary>
		/// Uses the first two vertices as a base and tries each later vertex as the third, stopping
		/// at the first whose product magnitude exceeds 0.01. If none does, it retries with the
		/// vertex that gave the largest magnitude. The result is scaled to unit length unless its
		/// magnitude is zero. With exactly two vertices it stays Vec3.Zero, and it needs at least
		/// two.
		/// </summary>
		public void CalcNormal(out Vec3 nvec)
		{
			nvec = Vec3.Zero;
			Vec3 v1 = vertices[0].v;
			Vec3 v2 = vertices[1].v;
			int i3 = 2;
			double maxMagnitude = 0.0;
			double mag = 0.0;
			for (int i = 2; i < vertices.Count; i++)
			{
				Vec3 v3 = vertices[i].v;
				nvec = (v2 - v1) ^ (v3 - v1);
				mag = nvec.Magnitude;
				if (mag > 0.01) break;
				if (mag > maxMagnitude)
				{
					maxMagnitude = mag;
					i3 = i;
				}
				if (i == vertices.Count - 1) // Wasn't able to find a large enough polygon
				{
					v3 = vertices[i3].v;
					nvec = (v2 - v1) ^ (v3 - v1);
					mag = nvec.Magnitude;
					break;
				}
			}
			if (mag != 0.0)
				nvec = nvec / mag;
		}

		public void CalcNormal()
		{
			CalcNormal(out normal);
		}

		public void Recalc()
		{
			CalcNormal();
		}

		/// <summary>
		/// Scalar product of the normal and the first vertex, the plane offset that IsOnPlane
		/// solves against.
		/// </summary>
		public double CalcD()
		{
			return normal * vertices[0].v;
		}

		/// <summary>
		/// Moves each vertex after the first along the normal by its offset from the plane through
		/// vertex 0; the move is exact only for a unit normal.
		/// </summary>
		public void Planarize()
		{
			for (int i = 1; i < vertices.Count; i++)
			{
				double vd = normal * (vertices[i].v - vertices[0].v);
				vertices[i].v -= (vd * normal);
			}
		}

		public int AddVertex(Vertex v)
		{
			int n = vertices.Count;
			vertices.Add(v);
			texvertices.Add(new TexVertex());
			return n;
		}

		public void InsertVertex(int n, Vertex v)
		{
			vertices.Insert(n, v);
			texvertices.Insert(n, new TexVertex());
		}

		public void DeleteVertex(int n)
		{
			vertices.RemoveAt(n);
			texvertices.RemoveAt(n);
		}

		/// <summary>
		/// Maps any index into range: with 4 vertices, -1 gives 3 and 9 gives 1, and an empty
		/// polygon gives 0.
		/// </summary>
		public int WrapIndex(int i)
		{
			if (vertices.Count == 0)
				return 0;
			while(i < 0) i += vertices.Count;
			for (; i >= vertices.Count; i -= vertices.Count) ; // subtract is apparently faster than modulus
			return i;
		}

		public Vec3 Centroid
		{
			get
			{
				if (vertices.Count == 0)
					return Vec3.Zero;
				Vec3 c = Vec3.Zero;
				foreach (Vertex v in vertices)
					c += v.v;
				return c / vertices.Count;
			}
		}

		public double ExtrudeSize
		{
			get
			{
				double dist = 0.0; // unneeded, written to to prevent a warning
				double maxdist = 0;
				Vec3 c = this.Centroid;
				for (int i = 0; i < vertices.Count; i++)
				{
					// Projects the centroid-to-vertex vector onto the edge's perpendicular. Twice
					// the largest distance is rounded, with ties to even, e.g. 1.25 gives 2, and
					// 0.2 gives 0, which is raised to 0.01.
					dist = (
					         (normal ^ (vertices[WrapIndex(i + 1)].v - vertices[i].v)).Unit
						 ) * (vertices[i].v - c);
					maxdist = Math.Max(maxdist, Math.Abs(dist));
				}
				maxdist = Math.Round(maxdist * 2.0);
				return Math.Max(0.01, maxdist);
			}
		}

		public double Radius
		{
			get
			{
				double maxdist = 0;
				Vec3 c = this.Centroid;
				foreach (Vertex v in vertices)
					maxdist = Math.Max(maxdist, (v.v - c).Magnitude);
				return maxdist;
			}
		}

		/// <summary>
		/// When two normal components are nonzero, it solves the plane equation for two coordinates
		/// and accepts pt only if they match pt's own. When a single component is nonzero, only
		/// that axis is compared with vertex 0, e.g. for normal (0,0,1) only z is compared.
		/// </summary>
		public bool IsOnPlane(Vec3 pt)
		{
			bool fixedx = MathLib.CompareScalar(normal.x, 0.0) == 0;
			bool fixedy = MathLib.CompareScalar(normal.y, 0.0) == 0;
			bool fixedz = MathLib.CompareScalar(normal.z, 0.0) == 0;
			Vec3 calc = Vec3.Zero;
			double d = this.CalcD();

			// arrange things such that we don't divide by zero
			if (!fixedx && !fixedy)
			{
				calc.z = pt.z;
				calc.y = (d - normal.x * pt.x - normal.z * pt.z) / normal.y;
				calc.x = (d - normal.z * pt.z - normal.y * pt.y) / normal.x;
			}
			else if (!fixedx && !fixedz)
			{
				calc.y = pt.y;
				calc.z = (d - normal.x * pt.x - normal.y * pt.y) / normal.z;
				calc.x = (d - normal.z * pt.z - normal.y * pt.y) / normal.x;
			}
			else if (!fixedy && !fixedz)
			{
				calc.x = pt.x;
				calc.z = (d - normal.x * pt.x - normal.y * pt.y) / normal.z;
				calc.y = (d - normal.z * pt.z - normal.x * pt.x) / normal.y;
			}
			else
			{
				if (fixedx && fixedy)
					return MathLib.CompareScalar(pt.z, vertices[0].v.z) == 0;
				if (fixedx && fixedz)
					return MathLib.CompareScalar(pt.y, vertices[0].v.y) == 0;
				if (fixedy && fixedz)
					return MathLib.CompareScalar(pt.x, vertices[0].v.x) == 0;
			}
			if (calc == pt)
				return true;
			else
				return false;
		}
	}

	public class Polygons : List<Polygon>
	{
		public Poly3[] Poly3
		{
			get
			{
				Poly3[] plist = new Poly3[this.Count];
				for (int i = 0; i < this.Count; i++)
					plist[i] = this[i].Poly3;
				return plist;
			}
		}

		public Vertices vertices = new Vertices();
	}

	public class Geometry
	{

	}
}
