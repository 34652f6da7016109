// Stand-in for the outside FMOD audio engine (its managed wrapper and native library), which
// can't be had here. Occlusion geometry: the polygons are kept, nothing is computed from them.
using System.Collections.Generic;

namespace FMOD
{
	public class Geometry
	{
		internal class Polygon
		{
			public float DirectOcclusion;
			public float ReverbOcclusion;
			public bool DoubleSided;
			public VECTOR[] Vertices;
		}

		readonly int maxPolygons;
		readonly int maxVertices;
		int numVertices;
		internal readonly List<Polygon> Polygons = new List<Polygon>();
		internal bool Released { get; private set; }

		internal Geometry( int maxpolygons, int maxvertices )
		{
			maxPolygons = maxpolygons;
			maxVertices = maxvertices;
		}

		public RESULT addPolygon( float directocclusion, float reverbocclusion, bool doublesided, int numvertices, VECTOR[] vertices, out int polygonindex )
		{
			polygonindex = -1;
			if ( Released )
				return RESULT.ERR_INVALID_HANDLE;
			if ( numvertices < 3 || vertices == null || vertices.Length < numvertices )
				return RESULT.ERR_INVALID_PARAM;
			if ( Polygons.Count >= maxPolygons || numVertices + numvertices > maxVertices )
				return RESULT.ERR_INVALID_PARAM;
			Polygon p = new Polygon();
			p.DirectOcclusion = directocclusion;
			p.ReverbOcclusion = reverbocclusion;
			p.DoubleSided = doublesided;
			p.Vertices = new VECTOR[ numvertices ];
			global::System.Array.Copy( vertices, p.Vertices, numvertices );
			Polygons.Add( p );
			numVertices += numvertices;
			polygonindex = Polygons.Count - 1;
			return RESULT.OK;
		}

		public RESULT release()
		{
			Released = true;
			Polygons.Clear();
			numVertices = 0;
			return RESULT.OK;
		}
	}
}
