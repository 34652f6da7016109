using System;
using System.Collections.Generic;

namespace Valvilio.NED
{
	/// <summary>
	/// The editor's 3DO model: materials, meshes of shared vertices and faces, and the node hierarchy.
	/// Used to import a 3DO/3DS as a level, to export sectors as 3DO/OBJ and to preview things.
	/// </summary>
	public class JKModel
	{
		public enum OBJTextureOutput
		{
			None, Bmp, Png, Tga
		}

		/// <summary>
		/// Scale applied to coordinates when writing OBJ files.
		/// </summary>
		public static double OBJScale = 1.0;

		public List<Mesh> meshes = new List<Mesh>();
		public List<string> mats = new List<string>();
		public HNodes hnodes = new HNodes();

		public JKModel()
		{
		}

		/// <summary>
		/// Loads a 3DO (disk path or game resource); throws when it can't be read.
		/// </summary>
		public JKModel(string name)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Loads a 3DO; null when it can't be read.
		/// </summary>
		public static JKModel Load3DO(string name)
		{
			throw new NotImplementedException();
		}

		public string GetMat(int n)
		{
			if (n < 0 || n >= mats.Count)
				return string.Empty;
			return mats[n];
		}

		public Box3 GetBBox()
		{
			throw new NotImplementedException();
		}

		public double FindRadius()
		{
			throw new NotImplementedException();
		}

		public void SaveTo3DO(string path)
		{
			throw new NotImplementedException();
		}

		public void SaveToOBJ(string path, double scale, bool preview3DO, string cmp, OBJTextureOutput textureOutput)
		{
			throw new NotImplementedException();
		}

		public class Mesh
		{
			public string name = string.Empty;
			public Vertices vertices = new Vertices();
			public Polygons faces = new Polygons();

			/// <summary>
			/// Returns the index of a vertex at exactly this position, adding one if there is none.
			/// </summary>
			public int AddVertex(Vec3 v)
			{
				int i = vertices.Find(v);
				if (i != -1)
					return i;
				Vertex vx = new Vertex();
				vx.v = v;
				vx.num = vertices.Count;
				return vertices.Add(vx);
			}
		}

		public class Face : Polygon
		{
			public enum FaceType
			{
				// Bits of a 3DO face's type field: 1 two-sided, 2 translucent; a plain textured face is 0.
				TEXTURED = 0, TWOSIDED = 1, TRANSLUCENT = 2
			}
			public enum GeometryMode
			{
				// Same numbers as Surface.GeoModeType.
				NOTDRAWN = 0, POINTS = 1, WIREFRAME = 2, SOLID = 3, TEXTURE0 = 4, TEXTURE = 5
			}
			public enum LightingMode
			{
				FULLYLIT = 0, NOTLIT = 1, DIFFUSE = 2, GOURAUD = 3
			}
			public enum TextureMode
			{
				AFFINE = 0, PERSPECTIVE = 1
			}

			public int imat;
			public int ftype;
			public int geo;
			public int light;
			public int tex;
			public double extra_l;
			public List<Vec3> vertNormals = new List<Vec3>();
		}

		public class HNode
		{
			public string nodename = string.Empty;
			public int nmesh = -1;
			public int parent = -1;
			public int ntype;
			public Vec3 pos;
			public Orient orient;
			public Vec3 pivot;

			public void Assign(HNode node)
			{
				nodename = node.nodename;
				nmesh = node.nmesh;
				parent = node.parent;
				ntype = node.ntype;
				pos = node.pos;
				orient = node.orient;
				pivot = node.pivot;
			}

			/// <summary>
			/// One hierarchy line of a .3dh/3DO file, numbered index.
			/// </summary>
			public string ToString(int index)
			{
				throw new NotImplementedException();
			}

			/// <summary>
			/// Reads one hierarchy line as written by ToString(int).
			/// </summary>
			public void FromString(string line)
			{
				throw new NotImplementedException();
			}
		}

		public class HNodes : List<HNode>
		{
		}
	}
}
