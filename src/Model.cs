/*
 * Loads a model from a sectioned text format into material names, geosets of meshes and faces, and
 * a node hierarchy, then draws it or exports it to OBJ. At draw time each mesh groups its visible
 * faces by texture, writes their triangulated vertices into one VBOHelper shared by its geoset,
 * and draws each group as a single vertex range; a separate per-mesh line buffer serves
 * RenderL33tHax. Node traversal has two paths: a flat walk over every node using precomputed
 * hierarchy matrices, or a recursion through child and sibling indices that pushes each node's
 * orientation, position and pivot onto the renderer's model-matrix stack. A curGeoset reference
 * threads through the traversal so the shader's vertex buffer is switched only when the geoset
 * changes, and the public entry points finish the last one. Disposing the model disposes its
 * geosets, which free their buffers unless they were borrowed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using static Valvilio.Renderer;
using static Valvilio.ValvilioMain;
using static Valvilio.Thing;
using static Valvilio.WorldRenderer;

namespace Valvilio
{
	/// <summary>
	/// Each draw picks one geoset by index, clamped to the last one, so geosets act as alternative
	/// mesh sets over the same node hierarchy.
	/// </summary>
	public class Model : IDisposable
	{
		/// <summary>
		/// Owns a list of meshes and one VBOHelper that all of them write into; borrowedVBO marks a
		/// buffer taken from another geoset, which Cleanup drops without disposing.
		/// </summary>
		public class Geoset : IDisposable
		{
			public VBOHelper vbo = null;
			public bool borrowedVBO = false;

			public List<Mesh> Meshes = new List<Mesh>();

			private bool disposed = false;

			/// <summary>
			/// Mesh line buffers are released first, then the VBO unless borrowed; vbo is nulled in
			/// both cases, so a later GenerateBuffers call builds a fresh one.
			/// </summary>
			public void Cleanup()
			{
				foreach (Mesh mesh in Meshes)
				{
					mesh.Cleanup();
				}
				if (vbo != null)
				{
					if (!borrowedVBO)
					{
						vbo.Dispose();
					}
					vbo = null;
				}
			}

			/// <summary>
			/// Runs only once per buffer, because a non-null vbo returns at once. Every mesh
			/// appends its batches to the same helper in list order, so their offsets all index
			/// this one buffer, and GenerateSelfBuffer runs only after every vertex is written.
			/// </summary>
			public void GenerateBuffers(Renderer r, string modelname, string colormapName)
			{
				if (vbo != null)
				{
					return;
				}
				vbo = new VBOHelper();
				foreach (Mesh mesh in Meshes)
				{
					mesh.GenerateBuffers(vbo, r, colormapName);
				}
				vbo.GenerateSelfBuffer(modelname);
			}

			/// <summary>
			/// The finalizer passes false, so only an explicit Dispose runs Cleanup; the disposed
			/// flag turns repeated calls into no-ops.
			/// </summary>
			~Geoset()
			{
				Dispose(false);
			}
			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}
			protected virtual void Dispose(bool disposing)
			{
				if (disposed)
				{
					return;
				}

				if (disposing)
				{
					Cleanup();
				}

				disposed = true;
			}
		}
		public class Mesh
		{
			/// <summary>
			/// Standard OpenGL enum values passed to the gl wrapper calls below.
			/// </summary>
			private const uint GL_LINES = 0x0001;
			private const uint GL_TRIANGLES = 0x0004;
			private const uint GL_ONE = 1;
			private const uint GL_SRC_ALPHA = 0x0302;
			private const uint GL_ONE_MINUS_SRC_ALPHA = 0x0303;
			private const uint GL_TEXTURE_2D = 0x0DE1;
			private const uint GL_TEXTURE0 = 0x84C0;
			private const uint GL_TEXTURE2 = 0x84C2;
			private const uint GL_TEXTURE3 = 0x84C3;
			private const uint GL_ARRAY_BUFFER = 0x8892;
			private const uint GL_STATIC_DRAW = 0x88E4;

			public string Name = string.Empty;
			public double Radius;
			/// <summary>
			/// Only NotVisible (0) is named; any other integer read from the file is stored as a
			/// cast value and treated as visible.
			/// </summary>
			public GeoModeType GeoMode;
			public Face[] Faces = null;

			/// <summary>
			/// Groups faces by texture. GetHashCode is constant, so every key falls into the same
			/// bucket and matching rests on Equals, which compares the two entries with ==.
			/// </summary>
			public class FaceBatchKey
			{
				public TextureEntry te;
				public override bool Equals(object obj)
				{
					FaceBatchKey other = obj as FaceBatchKey;
					if (other == null) return false;
					return this.te == other.te;
				}

				public override int GetHashCode()
				{
					return 0;
				}
			}
			/// <summary>
			/// A contiguous vertex range in the geoset's buffer; the fields are filled in the
			/// second pass of GenerateBuffers and used directly by DrawArrays in Render.
			/// </summary>
			public class FaceBatchEntry
			{
				public int vertOffset = 0;
				public int numVerts = 0;
				public List<Face> faces = new List<Face>();
			}

			public Dictionary<FaceBatchKey, FaceBatchEntry> faceBatches = new Dictionary<FaceBatchKey, FaceBatchEntry>();

			// for lines (l33t hax)
			private uint linevbo = 0;
			/// <summary>
			/// The colour baked into the line buffer; asking for a different colour rebuilds the
			/// buffer.
			/// </summary>
			private Color4 linevboclr = Color4.black();
			private int linebvoverts = 0;

			public static int GeometryRebuilds = 0;

			/// <summary>
			/// Works in two passes: visible faces are first grouped by texture, then each group is
			/// written into the helper as one contiguous range. Example: faces A (quad, tex1), B
			/// (triangle, tex2) and C (triangle, tex1) give two batches; if the tex1 batch is
			/// written first from index 0, it gets offset 0 and 9 vertices (6 for the quad, 3 for
			/// C), and tex2's batch starts at 9.
			/// </summary>
			public void GenerateBuffers(VBOHelper vbo, Renderer r, string colormapName)
			{
				// Clearing keeps a rebuild after Cleanup from adding faces to batches left over
				// from the previous build.
				faceBatches.Clear();
				foreach (Face face in Faces)
				{
					if (face.GeoMode == GeoModeType.NotVisible)
					{
						continue;
					}
					// A cached entry is reused; the property returns null for an invalid one, so
					// an invalidated texture is looked up again. Faces whose lookup also gives
					// null join no batch and are never drawn.
					TextureEntry te = face.TextureEntry ?? r.GetTexture(face.MaterialName, colormapName, 0, false, true);
					if (te != null)
					{
						if (face.TextureEntry == null)
						{
							face.TextureEntry = te;
						}
						FaceBatchKey key = new FaceBatchKey();
						key.te = te;
						FaceBatchEntry fbe;
						if (!faceBatches.TryGetValue(key, out fbe))
						{
							fbe = new FaceBatchEntry();
							faceBatches.Add(key, fbe);
						}
						fbe.faces.Add(face);
					}
				}

				foreach (FaceBatchKey k in faceBatches.Keys)
				{
					FaceBatchEntry v = faceBatches[k];
					v.vertOffset = vbo.CurrentIndex;
					foreach (Face f in v.faces)
					{
						// Faces with fewer than three vertices write nothing, so they add nothing
						// to numVerts.
						if (f.Vertices.Length < 3) continue;
						f.FillGeometryPointers(vbo, f.TextureEntry);
					}
					// The count is how far the helper's CurrentIndex moved while this batch's
					// faces were written.
					v.numVerts = vbo.CurrentIndex - v.vertOffset;
				}
			}

			/// <summary>
			/// The GL buffer is not deleted here; its id is queued on the renderer's gc_bufferids
			/// under the gc_crit lock, or just dropped when there is no live renderer. The colour
			/// and count are reset to match an empty buffer.
			/// </summary>
			private void DestroyLineVBO()
			{
				if (linevbo != 0)
				{
					if (Game.Renderer != null && !Game.Renderer.Disposed)
					{
						using (Game.Renderer.gc_crit.Lock)
						{
							Game.Renderer.gc_bufferids.Add(linevbo);
						}
					}

					linevbo = 0;
				}
				linevboclr = Color4.black();
				linebvoverts = 0;
			}

			/// <summary>
			/// Builds the buffer lazily and rebuilds it on a colour change. Each polygon edge
			/// becomes a segment from the previous vertex to the current one, wrapping at j = 0, so
			/// an n-vertex face gives 2n line vertices. Example: a quad and a triangle give 14
			/// vertices, laid out as 14×12 = 168 bytes of positions followed by 14×16 = 224 bytes
			/// of colours, 392 in all. Every face with at least three vertices is included,
			/// whatever its face GeoMode.
			/// </summary>
			private unsafe void GetLineVBO(Renderer r, Color4 clr, out uint bufferID, out int numverts)
			{
				if (linevbo != 0 && clr != linevboclr)
				{
					DestroyLineVBO();
				}

				if (linevbo == 0)
				{
					int numFVerts = 0;
					foreach (Face face in Faces)
					{
						if (face.Vertices.Length < 3) continue;
						numFVerts += face.Vertices.Length;
					}

					int lineVerts = numFVerts * 2;
					linebvoverts = lineVerts;
					linevboclr = clr;

					int sizeOfVertex = 4 * 3;
					int byteSizeVerts = lineVerts * sizeOfVertex;
					int sizeOfColor = 4 * 4;
					int byteSizeColors = lineVerts * sizeOfColor;
					int totalByteSize = byteSizeVerts + byteSizeColors;

					IntPtr data = Marshal.AllocHGlobal(totalByteSize);
					float* verts = (float*)data;
					// Colours start right after the lineVerts × 3 position floats in the same
					// block.
					float* colors = verts + lineVerts * 3;
					float* pverts = verts;
					float* pcolors = colors;
					foreach (Face face in Faces)
					{
						if (face.Vertices.Length < 3) continue;

						for (int j = 0; j < face.Vertices.Length; j++)
						{
							Vec3 P1 = face.Vertices[j == 0 ? face.Vertices.Length - 1 : j - 1].v;
							Vec3 P2 = face.Vertices[j].v;

							for (int lr = 0; lr < 2; lr++)
							{
								pverts[0] = (float)((lr == 0) ? P1.x : P2.x);
								pverts[1] = (float)((lr == 0) ? P1.y : P2.y);
								pverts[2] = (float)((lr == 0) ? P1.z : P2.z);
								pcolors[0] = (float)clr.r;
								pcolors[1] = (float)clr.g;
								pcolors[2] = (float)clr.b;
								pcolors[3] = (float)clr.a;

								pverts += 3;
								pcolors += 4;
							}
						}
					}

					// The GL calls run inside the renderer's context scope; the array-buffer
					// binding is reset to 0 so later code does not inherit it, and the unmanaged
					// block is freed only after BufferData has taken the data.
					using (r.Context)
					{
						uint id;
						gl.GenBuffers(1, new IntPtr(&id), "ModelMeshLineVBO");
						linevbo = id;
						gl.BindBuffer(GL_ARRAY_BUFFER, linevbo);
						gl.BufferData(GL_ARRAY_BUFFER, totalByteSize, data, GL_STATIC_DRAW);
						gl.BindBuffer(GL_ARRAY_BUFFER, 0);
					}

					Marshal.FreeHGlobal(data);
				}

				bufferID = linevbo;
				numverts = linebvoverts;
			}

			/// <summary>
			/// Draws the mesh outline with the renderer's l33thax shader in a BaseGeometry pass. It
			/// sets up its own vertex buffer on that shader and finishes it before popping, so the
			/// geoset buffer on the outer shader is left alone.
			/// </summary>
			public void RenderL33tHax(Renderer r, Color4 clr)
			{
				if (GeoMode == GeoModeType.NotVisible)
				{
					return;
				}

				uint iii;
				int numverts;
				GetLineVBO(r, clr, out iii, out numverts);

				RenderPassInfo rpi = new RenderPassInfo();
				rpi.Pass = RenderPass.BaseGeometry;

				r.PushShader(r.l33thax, rpi);
				r.CurrentShader.SetupVertexBuffer(Name + "(l33thax)", iii, numverts);
				gl.DrawArrays(GL_LINES, 0, numverts);

				r.CurrentShader.FinishVertexBuffer();
				r.PopShader(rpi);
			}

			public void Cleanup()
			{
				DestroyLineVBO();
			}

			/// <summary>
			/// Static, so the unsupported-mode warning is logged once for all meshes.
			/// </summary>
			private static bool warnedGeoMode = false;
			/// <summary>
			/// Assumes the current shader already has this mesh's geoset buffer set up
			/// (PickAndPrepareMesh does that) and draws each batch by its offset and count. Only
			/// Textured and FullDraw draw anything.
			/// </summary>
			public void Render(string modelname, Renderer r, bool allowBumpMap, double light,
				Thing.GeoMode geoMode, double alpha, RenderPassInfo rpi)
			{
				if (geoMode == Thing.GeoMode.DontDraw)
				{
					return;
				}

				if (GeoMode == GeoModeType.NotVisible)
				{
					return;
				}

				if (geoMode != Thing.GeoMode.Textured && geoMode != Thing.GeoMode.FullDraw)
				{
					if (!warnedGeoMode)
					{
						warnedGeoMode = true;
						Log.Warning("Geo mode not supported " + geoMode.ToString());
					}
					return;
				}

				// Texture disabling is pushed here and popped at the end under the same condition,
				// so the two stay paired.
				if (!rpi.Textures)
				{
					r.PushTextureEnable(false);
				}

				// In an emissive-only pass the vertex colour is white scaled by the light level;
				// otherwise it is plain white.
				gl.Color(rpi.EmissiveOnly ? Color4.white().ScaledRGB(light) : Color4.white());

				BaseGeoShader bgs = r.CurrentShader as BaseGeoShader;
				if (bgs != null)
				{
					bgs.SetBaseLight(light);
				}

				foreach (FaceBatchKey faceBatch in faceBatches.Keys)
				{
					FaceBatchEntry faceBatchEntry = faceBatches[faceBatch];
					TextureEntry te = faceBatch.te;

					if (te == null)
					{
						continue;
					}

					r.BindTexture(te.ID);

					// Bump mapping needs all of: the caller allowing it, a pass that is neither
					// emissive-only nor depth-only, the global switch on, a bump map on the
					// texture, and a bumpmappable shader. A bumpmappable shader gets strength 0
					// when any of these fail.
					bool bumpEnable = allowBumpMap;
					if (bumpEnable) bumpEnable &= !rpi.EmissiveOnly && !rpi.DepthOnly;
					if (bumpEnable) bumpEnable &= WorldRenderer.EnableBumpmaps;
					if (bumpEnable) bumpEnable &= te.BumpMapID != 0;
					if (bumpEnable) bumpEnable &= r.CurrentShader is BumpmappableShader;

					BumpmappableShader bs = r.CurrentShader as BumpmappableShader;
					if (bs != null)
					{
						bs.UseBumpMap = bumpEnable ? WorldRenderer.BumpmapStrength : 0.0;
					}

					// The bump map goes on texture unit 2, and unit 0 is made active again so
					// later BindTexture calls still target the base texture; it is unbound after
					// the draw.
					if (bumpEnable)
					{
						gl.ActiveTexture(GL_TEXTURE2);
						gl.BindTexture(GL_TEXTURE_2D, te.BumpMapID);
						gl.ActiveTexture(GL_TEXTURE0);
					}

					if (bs != null)
					{
						bs.UpdateBumpMapParams();
					}

					gl.DrawArrays(GL_TRIANGLES, faceBatchEntry.vertOffset, faceBatchEntry.numVerts);

					if (bumpEnable)
					{
						gl.ActiveTexture(GL_TEXTURE2);
						gl.BindTexture(GL_TEXTURE_2D, 0);
						gl.ActiveTexture(GL_TEXTURE0);
					}

					// Draws the same range a second time with additive blending and the emissive
					// texture on unit 3, then restores standard alpha blending.
					if (rpi.EmissiveOnly && te.EmissiveID != 0 && rpi.GeoLightSurfaceEmissive && WorldRenderer.ColorExtensions)
					{
						gl.BlendFunc(GL_SRC_ALPHA, GL_ONE);
						gl.ActiveTexture(GL_TEXTURE3);
						gl.BindTexture(GL_TEXTURE_2D, te.EmissiveID);
						gl.ActiveTexture(GL_TEXTURE0);
						gl.Color(Color4.white());

						EmissiveShader es = r.CurrentShader as EmissiveShader;
						if (es != null)
						{
							es.SetTintColor(Color4.white());
						}

						gl.DrawArrays(GL_TRIANGLES, faceBatchEntry.vertOffset, faceBatchEntry.numVerts);

						gl.ActiveTexture(GL_TEXTURE3);
						gl.BindTexture(GL_TEXTURE_2D, 0);
						gl.ActiveTexture(GL_TEXTURE0);

						gl.BlendFunc(GL_SRC_ALPHA, GL_ONE_MINUS_SRC_ALPHA);
					}
				}

				if (!rpi.Textures)
				{
					r.PopTextureEnable();
				}
			}

			public class Face
			{
				public GeoModeType GeoMode;

				public class Vertex
				{
					public Vec3 v;
					public Vec3 n;
					public Vec2 tv;
					/// <summary>
					/// Clamped to 0..1 and written as the grey vertex colour in
					/// FillGeometryPointers.
					/// </summary>
					public double ExtraLight;
				}

				public Vertex[] Vertices = null;
				public string MaterialName = string.Empty;
				public Vec3 Normal = Vec3.Zero;

				public Poly3 leethaxpoly = null;

				private TextureEntry _TextureEntry = null;
				/// <summary>
				/// The getter hides entries that are no longer valid, so callers see null and look
				/// the texture up again.
				/// </summary>
				public TextureEntry TextureEntry
				{
					get
					{
						if (_TextureEntry == null || !_TextureEntry.Valid) return null;
						return _TextureEntry;
					}
					set
					{
						_TextureEntry = value;
					}
				}

				private static bool warnedBadModelFaceVecs = false;
				/// <summary>
				/// Writes Vertices.Length − 2 triangles, three vertices each, using the index list
				/// from Surface.GetTriangulationIndices. Texture coordinates are divided by the
				/// texture size capped at 256 per side, except for IJIF, where they are used as
				/// stored. Example: a 512×128 texture gives a divisor of (256, 128), so tv (64, 32)
				/// becomes (0.25, 0.25).
				/// </summary>
				public void FillGeometryPointers(VBOHelper vbo, TextureEntry te)
				{
					int[] indis = Surface.GetTriangulationIndices(Vertices.Length);

					Vec2 texSize;
					if (JK.GameType == GameType.IJIF)
						texSize = Vec2.One;
					else
						texSize = new Vec2(Math.Min(te.origWidth, 256), Math.Min(te.origHeight, 256));

					// One tangent and one bitangent are computed for the whole face from the first
					// vertex triple whose texture-coordinate determinant is non-zero, and every
					// vertex of the face gets them.
					Vec3 tangent = Vec3.Zero;
					Vec3 bitangent = Vec3.Zero;

					for (int i = 0; i < Vertices.Length - 2; i++)
					{
						Vec3 vert1 = Vertices[i + 1].v - Vertices[i].v;
						Vec3 vert2 = Vertices[i + 2].v - Vertices[i].v;

						Vec2 texCoords1 = (Vertices[i + 1].tv - Vertices[i].tv).DivComps(texSize);
						Vec2 texCoords2 = (Vertices[i + 2].tv - Vertices[i].tv).DivComps(texSize);

						double tcDet = texCoords1.x * texCoords2.y - texCoords2.x * texCoords1.y;
						if (tcDet != 0)
						{
							double f = 1.0 / tcDet;
							tangent.x = f * (texCoords2.y * vert1.x - texCoords1.y * vert2.x);
							tangent.y = f * (texCoords2.y * vert1.y - texCoords1.y * vert2.y);
							tangent.z = f * (texCoords2.y * vert1.z - texCoords1.y * vert2.z);
							tangent = tangent.Unit;

							bitangent.x = f * (-texCoords2.x * vert1.x + texCoords1.x * vert2.x);
							bitangent.y = f * (-texCoords2.x * vert1.y + texCoords1.x * vert2.y);
							bitangent.z = f * (-texCoords2.x * vert1.z + texCoords1.x * vert2.z);
							bitangent = bitangent.Unit;

							break; // they're all the same silly
						}
					}

					// When no triple gave a non-zero determinant, or normalising left a zero
					// vector, the face falls back to +X and +Y.
					if (tangent.Magnitude == 0 || bitangent.Magnitude == 0)
					{
						if (!warnedBadModelFaceVecs)
						{
							warnedBadModelFaceVecs = true;
							Log.Warning("Uh oh, bad model face tangent vecs for bumpmaps LOL");
						}
						tangent = Vec3.PosX;
						bitangent = Vec3.PosY;
					}

					// Vertices are written at explicit indices from the helper's current index, in
					// triangle order, so a quad writes six.
					int si = vbo.CurrentIndex;
					int i2 = 0;
					for (int k = 0; k < Vertices.Length - 2; k++)
					{
						for (int l = 0; l < 3; l++)
						{
							Vertex v = Vertices[indis[k * 3 + l]];
							double extraLight = MathLib.Clamp(v.ExtraLight, 0, 1);
							Color4 clr;
							clr.r = extraLight;
							clr.g = extraLight;
							clr.b = extraLight;
							clr.a = 1;
							vbo.WriteVert(si + i2++, v.v, v.n, v.tv.DivComps(texSize), clr, tangent, bitangent);
						}
					}
				}
			}

			/// <summary>
			/// Each visible face goes to the OBJ builder as one untriangulated polygon with its raw
			/// texture coordinates, not divided by texture size as they are for rendering.
			/// </summary>
			public void Export(ExportOBJBuilder obj, string thingName, double alpha, string colormapName)
			{
				if (GeoMode == GeoModeType.NotVisible)
				{
					return;
				}

				foreach (Face face in Faces)
				{
					if (face.GeoMode == GeoModeType.NotVisible)
					{
						continue;
					}
					List<Vec3> lverts = new List<Vec3>();
					List<Vec3> lnormals = new List<Vec3>();
					List<Vec2> ltverts = new List<Vec2>();
					foreach (Face.Vertex v in face.Vertices)
					{
						lverts.Add(v.v);
						lnormals.Add(v.n);
						ltverts.Add(v.tv);
					}
					obj.AddPolygon(lverts, lnormals, ltverts, false, thingName, Name, face.MaterialName, colormapName, 0, 1);
				}
			}
		}

		/// <summary>
		/// Index fields refer to positions in the model's Nodes list, and −1 means none; traversal
		/// follows ChildIndex to the first child and SiblingIndex to the next sibling.
		/// </summary>
		public class Node
		{
			public string Name = string.Empty;
			public int MeshIndex = -1;
			public int ParentIndex = -1;
			public int ChildIndex = -1;
			public int SiblingIndex = -1;
			public Vec3 Position = Vec3.Zero;
			public Orient Orientation = Orient.Zero;
			public Vec3 PivotPosition = Vec3.Zero;
			public NodeType Type;
			public int NumChildren;

			/// <summary>
			/// Type is compared for equality, so a node whose type combines several flags does not
			/// count.
			/// </summary>
			public bool AffectedByDKMode { get { return Type == NodeType.Head || Type == NodeType.LeftArm || Type == NodeType.RightArm; } }
		}

		public enum GeoModeType
		{
			NotVisible = 0
		}

		[Flags]
		public enum NodeType : uint
		{
			Unknown = 0,
			Torso = (1 << 0),
			LeftArm = (1 << 1),
			RightArm = (1 << 2),
			Head = (1 << 3),
			Hip = (1 << 4),
			LeftLeg = (1 << 5),
			RightLeg = (1 << 6),
			LowerBodyMask = (Hip | LeftLeg | RightLeg),
			/// <summary>
			/// Masks that group the flags into lower-body and upper-body parts.
			/// </summary>
			UpperBodyMask = (Torso | LeftArm | RightArm | Head),
		};

		public readonly string Name;

		public Vec3 InsertOffset = Vec3.Zero;
		public double Radius;

		/// <summary>
		/// Uniform scale applied to every node matrix on the flat traversal path when forceDKMode
		/// is set and the DK mode checkbox is checked.
		/// </summary>
		public const double DKModeScale = 2.0;

		public List<Geoset> Geosets = new List<Geoset>();
		public List<Node> Nodes = new List<Node>();

		private bool disposed = false;

		~Model()
		{
			Dispose(false);
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Disposes every geoset, then empties the list; the finalizer path skips this.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposed)
			{
				return;
			}

			if (disposing)
			{
				foreach (Geoset geoset in Geosets)
				{
					geoset.Dispose();
				}
				Geosets.Clear();
			}

			disposed = true;
		}

		/// <summary>
		/// The first node in list order whose ParentIndex is −1, or null when there is none.
		/// </summary>
		public Node DummyNode
		{
			get
			{
				foreach (Node node in Nodes)
				{
					if (node.ParentIndex == -1)
					{
						return node;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Replaces the file contents when the model name is shard0.3do (case-insensitive); it
		/// follows the same section layout the constructor parses.
		/// </summary>
		private const string shardOverride3DO = "SECTION: HEADER\n" +
			"3DO 2.1\n" +
			"SECTION: MODELRESOURCE\n" +
			"MATERIALS 1\n" +
			"0:   00wglas2.mat\n" +
			"SECTION: GEOMETRYDEF\n" +
			"RADIUS   0.042000\n" +
			"INSERT OFFSET  -0.000631   0.000122   0.002809\n" +
			"GEOSETS 1\n" +
			"GEOSET 0\n" +
			"MESHES 1\n" +
			"MESH 0\n" +
			"NAME huh02\n" +
			"RADIUS   0.042000\n" +
			"GEOMETRYMODE\t4\n" +
			"LIGHTINGMODE\t2\n" +
			"TEXTUREMODE\t0\n" +
			"VERTICES 3\n" +
			"0:  -0.031330   0.000001   0.003690   0.000000\n" +
			"1:   0.031989   0.000001   0.027215   0.000000\n" +
			"2:  -0.006087  -0.000001  -0.038594   0.000000\n" +
			"TEXTURE VERTICES 3\n" +
			"0:   0.0 0.0\n" +
			"1:   64.0 0.0\n" +
			"2:   32.0 128.0\n" +
			"VERTEX NORMALS\n" +
			"0:  -0.512594   0.000039   0.858631\n" +
			"1:  -0.512594   0.000039   0.858631\n" +
			"2:  -0.512594   0.000039   0.858631\n" +
			"FACES 1\n" +
			"0:         0  0x0003     4       3      0       0.0000       3    1, 1   2, 2   0, 0 \n" +
			"FACE NORMALS\n" +
			"0:   0.000014   1.000000  -0.000037\n" +
			"SECTION: HIERARCHYDEF\n" +
			"HIERARCHY NODES 1\n" +
			"0:  0x0000 0x00001        0       -1      -1        -1             0   0.000000   0.000000   0.000000   0.000000   0.000000   0.000000   0.000000   0.000000   0.000000  huh02\n";

		/// <summary>
		/// Indexed by each face's material number; stays null when the modelresource section is
		/// missing or declares no materials.
		/// </summary>
		public string[] MaterialNames = null;

		/// <summary>
		/// One state per node, index-aligned with Nodes, holding the node's rest position and
		/// orientation and not amputated.
		/// </summary>
		public ModelState.NodeState[] GenerateNodeStates()
		{
			ModelState.NodeState[] dat = new ModelState.NodeState[Nodes.Count];
			for (int x = 0; x < Nodes.Count; x++)
			{
				ModelState.NodeState ns = new ModelState.NodeState();
				Node node = Nodes[x];

				ns.Amputated = false;
				ns.Position = node.Position;
				ns.Orientation = node.Orientation;

				dat[x] = ns;
			}
			return dat;
		}

		/// <summary>
		/// On the flat path the node argument is ignored: every non-amputated node is drawn in list
		/// order with its precomputed hierarchy matrix, and both arrays must be index-aligned with
		/// Nodes (nothing is drawn if either is null). On the recursive path each node pushes its
		/// orientation and position, then its pivot for its own mesh only; children inherit the
		/// first matrix, and siblings are drawn after it is popped.
		/// </summary>
		public void RenderNodeL33tHax(Renderer r, bool forceOldAnimation, Model.Node node,
									  ModelState modelState, Color4 clr, int geosetIndex, Mat4[] hierarchyMatrices, bool[] amputated,
									  bool forceDKMode, int debugDrawNodeId = -1, bool debugDrawExtraStuff = false)
		{
			if (!forceOldAnimation)
			{
				if (hierarchyMatrices == null || amputated == null)
				{
					return;
				}

				r.PushModelMatrix();
				r.IdentityModelMatrix();
				for (int i = 0; i < Nodes.Count; i++)
				{
					if (amputated[i])
					{
						continue;
					}

					node = Nodes[i];
					Mat4 dkmatrix = Mat4.Identity;
					if (forceDKMode && Program.MainForm.cheatDKMode.Checked)
					{
						dkmatrix = Mat4.Scaling(DKModeScale);
					}
					r.PushModelMatrix();
					r.MultModelMatrix(dkmatrix * hierarchyMatrices[i]);

					Mesh mesh = PickMesh(i, modelState, geosetIndex);
					if (mesh != null)
					{
						mesh.RenderL33tHax(r, clr);
					}

					r.PopModelMatrix();
				}
				r.PopModelMatrix();

				return;
			}

			int nodeID = Nodes.IndexOf(node);
			ModelState.NodeState ns = modelState.NodeStates[nodeID];

			if (!ns.Amputated)
			{
				r.PushModelMatrix();

				Mat4 localmat = ns.FinalOrientation.Matrix * Mat4.Translation(ns.Position);
				r.MultModelMatrix(localmat);

				r.PushModelMatrix();
				r.MultModelMatrix(Mat4.Translation(node.PivotPosition));

				if (node.MeshIndex != -1 && (debugDrawNodeId == -1 || debugDrawNodeId == nodeID))
				{
					// This path indexes the mesh directly and ignores ModelNodeOverrides, while
					// the flat path goes through PickMesh.
					Mesh mesh = Geosets[Math.Min(Geosets.Count - 1, geosetIndex)].Meshes[node.MeshIndex];
					mesh.RenderL33tHax(r, clr);

					// Pops both node matrices to draw a half-alpha copy offset along whichever
					// track control the mouse is over, then pushes the same two matrices again so
					// the pops below stay balanced.
					if (debugDrawExtraStuff && Program.MainForm.IsOnThingAnimatorTab)
					{
						r.PopModelMatrix();
						r.PopModelMatrix();

						// Oscillates with the preview time: a position offset of up to ±0.02 and
						// an angle offset of up to ±40; at time 0 both are at their maximum.
						double fakeOrient = Math.Cos(Program.MainForm.animTimeline1.MeshMovePreviewTime * 8) * 0.02;
						double fakeOrient2 = Math.Cos(Program.MainForm.animTimeline1.MeshMovePreviewTime * 8) * 40;
						Vec3 ofs = Vec3.Zero;
						Orient ofset = Orient.Zero;
						if (Program.MainForm.trackPosX.MouseHovering) ofs.x += fakeOrient;
						else if (Program.MainForm.trackPosY.MouseHovering) ofs.y += fakeOrient;
						else if (Program.MainForm.trackPosZ.MouseHovering) ofs.z += fakeOrient;
						else if (Program.MainForm.trackOrientP.MouseHovering) ofset.pitch += fakeOrient2;
						else if (Program.MainForm.trackOrientY.MouseHovering) ofset.yaw += fakeOrient2;
						else if (Program.MainForm.trackOrientR.MouseHovering) ofset.roll += fakeOrient2;

						r.PushModelMatrix();
						Mat4 nodematrix2 = (ns.FinalOrientation + ofset).Matrix * Mat4.Translation(ns.Position + ofs);
						r.MultModelMatrix(nodematrix2);
						r.MultModelMatrix(Mat4.Translation(node.PivotPosition));
						mesh.RenderL33tHax(r, clr.alphad(0.5));
						r.PopModelMatrix();

						r.PushModelMatrix();
						Mat4 localmat2 = ns.FinalOrientation.Matrix * Mat4.Translation(ns.Position);
						r.MultModelMatrix(localmat2);
						r.PushModelMatrix();
						r.MultModelMatrix(Mat4.Translation(node.PivotPosition));
					}
				}

				if (debugDrawNodeId == nodeID)
				{
					if (debugDrawExtraStuff && debugDrawNodeId != -1)
					{
						r.BeginDebugDraw();
						r.DebugDrawLine(Vec3.Zero, new Vec3(0.02, 0, 0), Color4.blue());
						r.DebugDrawLine(Vec3.Zero, new Vec3(0, 0.02, 0), Color4.red());
						r.DebugDrawLine(Vec3.Zero, new Vec3(0, 0, 0.02), Color4.green());
						r.EndDebugDraw();
					}
				}

				r.PopModelMatrix();

				// Recursion into the child needs an in-range index and a child whose own
				// ChildIndex does not point back to this node.
				if ((node.ChildIndex >= 0 && node.ChildIndex < Nodes.Count) &&
					Nodes[node.ChildIndex].ChildIndex != Nodes.IndexOf(node))
				{
					RenderNodeL33tHax(r, forceOldAnimation, Nodes[node.ChildIndex], modelState,
						clr, geosetIndex, hierarchyMatrices, amputated, forceDKMode,
						debugDrawNodeId, debugDrawExtraStuff);
				}

				r.PopModelMatrix();
			}

			// Siblings are visited even when this node is amputated, outside this node's matrices.
			if ((node.SiblingIndex >= 0 && node.SiblingIndex < Nodes.Count) &&
				Nodes[node.SiblingIndex].SiblingIndex != Nodes.IndexOf(node))
			{
				RenderNodeL33tHax(r, forceOldAnimation, Nodes[node.SiblingIndex], modelState,
					clr, geosetIndex, hierarchyMatrices, amputated, forceDKMode,
					debugDrawNodeId, debugDrawExtraStuff);
			}
		}

		/// <summary>
		/// Callers need a shader already current; after traversal, the vertex buffer of the last
		/// geoset set up, if any, is finished.
		/// </summary>
		public void RenderNode(Renderer r, bool forceOldAnimation, bool allowBumpMap, double light, GeoMode geoMode, double alpha, string colormapName,
			Node node, ModelState modelState,
			 Mat4[] hierarchyMatrices, bool[] amputated, bool forceDKMode, RenderPassInfo rpi, int geosetIndex)
		{
			Geoset curGeoset = null;
			RenderNodeInternal(r, forceOldAnimation, allowBumpMap, light, geoMode, alpha, colormapName, node, modelState,
				hierarchyMatrices, amputated, forceDKMode, rpi, geosetIndex, ref curGeoset);
			if (curGeoset != null)
			{
				r.CurrentShader.FinishVertexBuffer();
			}
		}

		/// <summary>
		/// The same wrapper for the recursive-only POV traversal, with geoset 0 by default.
		/// </summary>
		public void RenderNodePOV(Renderer r, bool allowBumpMap, double light, GeoMode geoMode, double alpha, string colormapName,
			Node node, ModelState modelState, 
			Mat4[] hierarchyMatrices, bool[] amputated, RenderPassInfo rpi, int geosetIndex = 0)
		{
			Geoset curGeoset = null;
			RenderNodePOVInternal(r, allowBumpMap, light, geoMode, alpha, colormapName, node, modelState,
				hierarchyMatrices, amputated, rpi, geosetIndex, ref curGeoset);
			if (curGeoset != null)
			{
				r.CurrentShader.FinishVertexBuffer();
			}
		}

		/// <summary>
		/// An override model in ModelNodeOverrides replaces the node's mesh with mesh 0 of that
		/// model; otherwise the node's own MeshIndex is used. The geoset index is clamped, so index
		/// 3 on a model with two geosets picks geoset 1. The mesh is null for an index of −1 or one
		/// out of range.
		/// </summary>
		private void PickMesh(int nodeID, ModelState modelState, int geosetIndex,
			out Model mdl, out Geoset geo, out Mesh mesh)
		{
			int meshIndex;
			if (modelState.ModelNodeOverrides.TryGetValue(nodeID, out mdl))
			{
				meshIndex = 0;
			}
			else
			{
				mdl = this;
				meshIndex = mdl.Nodes[nodeID].MeshIndex;
			}

			if (mdl == null || mdl.Geosets.Count == 0)
			{
				geo = null;
				mesh = null;
				return;
			}

			geo = mdl.Geosets[Math.Min(geosetIndex, mdl.Geosets.Count - 1)];
			if (meshIndex < 0 || meshIndex >= geo.Meshes.Count)
			{
				mesh = null;
				return;
			}

			mesh = geo.Meshes[meshIndex];
		}

		private Mesh PickMesh(int nodeID, ModelState modelState, int geosetIndex)
		{
			Model mdl;
			Geoset geo;
			Mesh mesh;
			PickMesh(nodeID, modelState, geosetIndex, out mdl, out geo, out mesh);
			return mesh;
		}

		/// <summary>
		/// When the picked geoset differs from the one now set up, the previous buffer is finished,
		/// the new geoset's buffers are built on first use, and the shader is set up with them;
		/// consecutive nodes in the same geoset share one setup.
		/// </summary>
		private Mesh PickAndPrepareMesh(Renderer r, int nodeID, ModelState modelState, int geosetIndex, string colormapName, ref Geoset curGeoset)
		{
			Model mdl;
			Geoset geo;
			Mesh mesh;
			PickMesh(nodeID, modelState, geosetIndex, out mdl, out geo, out mesh);

			if (mesh == null)
			{
				return null;
			}

			if (geo != curGeoset)
			{
				if (curGeoset != null)
				{
					r.CurrentShader.FinishVertexBuffer();
				}
				curGeoset = geo;
				geo.GenerateBuffers(r, Name, colormapName);
				r.CurrentShader.SetupVertexBuffer(mdl.Name, geo.vbo.bufferID, geo.vbo.TotalVerts);
			}

			return mesh;
		}

		/// <summary>
		/// Same two paths as RenderNodeL33tHax, but meshes come from PickAndPrepareMesh and are
		/// drawn with Mesh.Render.
		/// </summary>
		private void RenderNodeInternal(Renderer r, bool forceOldAnimation, bool allowBumpMap, double light, GeoMode geoMode, double alpha, string colormapName,
			Node node, ModelState modelState,
			 Mat4[] hierarchyMatrices, bool[] amputated, bool forceDKMode, RenderPassInfo rpi, int geosetIndex,
			 ref Geoset curGeoset)
		{
			if (!forceOldAnimation)
			{
				if (hierarchyMatrices == null || amputated == null)
				{
					return;
				}

				r.PushModelMatrix();
				r.IdentityModelMatrix();
				for (int i = 0; i < Nodes.Count; i++)
				{
					if (amputated[i])
					{
						continue;
					}

					node = Nodes[i];
					Mat4 dkmatrix = Mat4.Identity;
					if (forceDKMode && Program.MainForm.cheatDKMode.Checked)
					{
						dkmatrix = Mat4.Scaling(DKModeScale);
					}
					r.PushModelMatrix();
					r.MultModelMatrix(dkmatrix * hierarchyMatrices[i]);

					Mesh mesh = PickAndPrepareMesh(r, i, modelState, geosetIndex, colormapName, ref curGeoset);
					if (mesh != null)
					{
						mesh.Render(Name, r, allowBumpMap, light, geoMode, alpha, rpi);
					}

					r.PopModelMatrix();
				}
				r.PopModelMatrix();

				return;
			}

			// The node must belong to Nodes; its position there also indexes
			// modelState.NodeStates.
			int nodeID = Nodes.IndexOf(node);
			ModelState.NodeState ns = modelState.NodeStates[nodeID];

			if (!ns.Amputated)
			{
				r.PushModelMatrix();

				// Orientation and position form one matrix kept for the node and its children; the
				// pivot translation is pushed separately and popped right after the mesh is drawn,
				// so children do not inherit it.
				Mat4 localmat = ns.FinalOrientation.Matrix * Mat4.Translation(ns.Position);
				r.MultModelMatrix(localmat);

				r.PushModelMatrix();
				r.MultModelMatrix(Mat4.Translation(node.PivotPosition));

				Mesh mesh = PickAndPrepareMesh(r, nodeID, modelState, geosetIndex, colormapName, ref curGeoset);
				if (mesh != null)
				{
					mesh.Render(Name, r, allowBumpMap, light, geoMode, alpha, rpi);
				}

				r.PopModelMatrix();

				// The child is skipped when it is this node itself or when its own ChildIndex
				// points back to this node.
				if (node.ChildIndex != nodeID && (node.ChildIndex >= 0 && node.ChildIndex < Nodes.Count))
				{
					var cnode = Nodes[node.ChildIndex];
					if (cnode.ChildIndex != nodeID)
					{
						RenderNodeInternal(r, forceOldAnimation, allowBumpMap, light, geoMode, alpha, colormapName, cnode, modelState,
							hierarchyMatrices, amputated, forceDKMode, rpi, geosetIndex, ref curGeoset);
					}
				}

				r.PopModelMatrix();
			}

			// Only −1 is checked here before the sibling index is used.
			if (node.SiblingIndex != -1)
			{
				RenderNodeInternal(r, forceOldAnimation, allowBumpMap, light, geoMode, alpha, colormapName, Nodes[node.SiblingIndex], modelState,
					 hierarchyMatrices, amputated, forceDKMode, rpi, geosetIndex, ref curGeoset);
			}
		}

		/// <summary>
		/// The recursive path of RenderNodeInternal without DK scaling or the flat matrix walk.
		/// </summary>
		private void RenderNodePOVInternal(Renderer r, bool allowBumpMap, double light, GeoMode geoMode, double alpha, string colormapName,
			Node node, ModelState modelState, 
			Mat4[] hierarchyMatrices, bool[] amputated, RenderPassInfo rpi, int geosetIndex,
			ref Geoset curGeoset)
		{
			int nodeID = Nodes.IndexOf(node);
			ModelState.NodeState ns = modelState.NodeStates[nodeID];

			if (!ns.Amputated)
			{
				r.PushModelMatrix();

				Mat4 localmat = ns.FinalOrientation.Matrix * Mat4.Translation(ns.Position);
				r.MultModelMatrix(localmat);

				r.PushModelMatrix();
				r.MultModelMatrix(Mat4.Translation(node.PivotPosition));

				Mesh mesh = PickAndPrepareMesh(r, nodeID, modelState, geosetIndex, colormapName, ref curGeoset);
				if (mesh != null)
				{
					mesh.Render(Name, r, allowBumpMap, light, geoMode, alpha, rpi);
				}

				r.PopModelMatrix();

				if (node.ChildIndex != nodeID && (node.ChildIndex >= 0 && node.ChildIndex < Nodes.Count))
				{
					var cnode = Nodes[node.ChildIndex];
					if (cnode.ChildIndex != nodeID)
					{
						RenderNodePOVInternal(r, allowBumpMap, light, geoMode, alpha, colormapName, cnode, modelState,
							 hierarchyMatrices, amputated, rpi, geosetIndex, ref curGeoset);
					}
				}

				r.PopModelMatrix();
			}

			if (node.SiblingIndex != -1)
			{
				RenderNodePOVInternal(r, allowBumpMap, light, geoMode, alpha, colormapName, Nodes[node.SiblingIndex], modelState,
					 hierarchyMatrices, amputated, rpi, geosetIndex, ref curGeoset);
			}
		}

		/// <summary>
		/// Mirrors the recursive traversal on the OBJ builder's own matrix stack, taking meshes
		/// from geoset 0 of an override model or of this model.
		/// </summary>
		public void ExportNode(ExportOBJBuilder obj, string thingName, double alpha, string colormapName,
			Node node, ModelState modelState)
		{
			int nodeID = Nodes.IndexOf(node);
			ModelState.NodeState ns = modelState.NodeStates[nodeID];

			if (!ns.Amputated)
			{
				obj.PushMatrix();

				Mat4 localmat = ns.FinalOrientation.Matrix * Mat4.Translation(ns.Position);
				obj.MultMatrix(localmat);

				obj.PushMatrix();
				obj.MultMatrix(Mat4.Translation(node.PivotPosition));

				// An override always supplies mesh 0 of its geoset 0, so the node's own MeshIndex
				// is used only when no override is registered.
				Mesh curMesh = modelState.ModelNodeOverrides.ContainsKey(nodeID)
					? modelState.ModelNodeOverrides[nodeID].Geosets[0].Meshes[0]
					: null;
				if (curMesh == null)
				{
					curMesh = node.MeshIndex == -1 ? null : Geosets[0].Meshes[node.MeshIndex];
				}

				if (curMesh != null)
				{
					curMesh.Export(obj, thingName, alpha, colormapName);
				}
				obj.PopMatrix();

				if (node.ChildIndex != nodeID && node.ChildIndex >= 0 && node.ChildIndex < Nodes.Count)
				{
					ExportNode(obj, thingName, alpha, colormapName, Nodes[node.ChildIndex], modelState);
				}

				obj.PopMatrix();
			}

			if (node.SiblingIndex != -1)
			{
				ExportNode(obj, thingName, alpha, colormapName, Nodes[node.SiblingIndex], modelState);
			}
		}

		/// <summary>
		/// A position plus the optional per-vertex light value read from the file.
		/// </summary>
		private class VertexEntry
		{
			public Vec3 Position;
			public double ExtraLight;
		}

		private Model()
		{
		}

		/// <summary>
		/// Builds a one-node model around a single mesh of geoset 0. The mesh object is shared
		/// rather than copied. The new node keeps ParentIndex −1, so it is the DummyNode. The
		/// source VBO is reused and marked borrowed, so disposing the new model leaves it intact;
		/// if the source was not built yet, vbo stays null and the new geoset builds its own buffer
		/// on first draw.
		/// </summary>
		public Model GenerateModelFromNode(int nodeIndex)
		{
			if (nodeIndex < 0 || nodeIndex >= Nodes.Count) return null;
			Node node = Nodes[nodeIndex];
			if (node.MeshIndex == -1) return null;
			Mesh mesh = Geosets[0].Meshes[node.MeshIndex];
			Model mdl = new Model();
			mdl.Radius = mesh.Radius;
			mdl.InsertOffset = new Vec3(0, 0, mesh.Radius);
			Node rnode = new Node();
			rnode.MeshIndex = 0;
			mdl.Nodes.Add(rnode);
			Geoset geo = new Geoset();
			geo.vbo = Geosets[0].vbo; // for animation purposes that won't actually rebuild...
			if (geo.vbo != null)
			{
				geo.borrowedVBO = true;
			}
			geo.Meshes.Add(mesh);
			mdl.Geosets.Add(geo);

			return mdl;
		}

		/// <summary>
		/// Each section is located by its header line. A missing modelresource or geometrydef
		/// section logs a warning and parsing continues; a missing hierarchydef section returns
		/// with Nodes left empty.
		/// </summary>
		public Model(string nm, Stream s)
		{
			Name = nm;

			// The name check replaces the caller's stream with the embedded text.
			if (nm.Equals("shard0.3do", StringComparison.InvariantCultureIgnoreCase))
			{
				s = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(shardOverride3DO));
			}

			Tokenizer tk = new Tokenizer(s);
			if (!tk.SeekToLine("section: modelresource"))
			{
				Log.Warning("Could not find section: modelresource");
			}
			else
			{
				tk.EatToken(1);
				int matCount = tk.ReadInt();
				if (matCount > 0)
				{
					MaterialNames = new string[matCount];
					for (int x = 0; x < matCount; x++)
					{
						// Keeps the text after the first colon, trimmed of spaces and tabs, up to
						// the next whitespace; for example "3:  wall.mat  0.5" becomes "wall.mat".
						string mlnam = tk.ReadLine();
						int colon = mlnam.IndexOf(':');
						if (colon != -1)
						{
							mlnam = mlnam.Substring(colon + 1);
						}
						mlnam = mlnam.Trim(new char[] { ' ', '\t' });
						int space = mlnam.IndexOfAny(new char[] { ' ', '\t' });
						if (space != -1)
						{
							mlnam = mlnam.Substring(0, space);
						}
						MaterialNames[x] = mlnam;
					}
				}
			}

			if (!tk.SeekToLine("section: geometrydef"))
			{
				Log.Warning("Could not find section: geometrydef");
			}
			else
			{
				tk.EatToken(1);
				Radius = tk.ReadDouble();
				tk.EatToken(2);
				InsertOffset = tk.ReadVec3();
				tk.EatToken(1);
				int geosetCount = tk.ReadInt();
				for (int g = 0; g < geosetCount; g++)
				{
					Geoset geoset = new Geoset();
					tk.EatLine(1);
					tk.EatToken(1);
					int meshCount = tk.ReadInt();
					for (int m = 0; m < meshCount; m++)
					{
						Mesh mesh = new Mesh();

						// The line read here is consumed; if it starts with "section", the mesh
						// loop ends early and the geoset holds fewer meshes than declared.
						if (tk.ReadLine().StartsWith("section", StringComparison.InvariantCultureIgnoreCase))
						{
							break;
						}

						tk.EatToken(1);
						mesh.Name = tk.ReadLine(false, true);
						if (string.IsNullOrEmpty(mesh.Name))
						{
							// For example, the third mesh with no name becomes "UNNAMED2".
							mesh.Name = string.Format("UNNAMED{0}", m);
						}
						tk.EatToken(1);
						mesh.Radius = tk.ReadDouble();
						tk.EatToken(1);
						mesh.GeoMode = (GeoModeType)tk.ReadInt();
						tk.EatLine(2);
						tk.EatToken(1);
						int vertCount = tk.ReadInt();
						VertexEntry[] verts = new VertexEntry[vertCount];
						for (int v = 0; v < vertCount; v++)
						{
							tk.EatToken(1);
							VertexEntry ventry = new VertexEntry();
							ventry.Position = tk.ReadVec3();
							bool workedVL;
							// The per-vertex light is optional; when it fails to read, the rest of
							// the line is skipped and ExtraLight keeps the returned value.
							ventry.ExtraLight = tk.ReadDouble(out workedVL);
							if (!workedVL)
							{
								tk.ReadLine(false, true); // Skip remains of line
							}
							verts[v] = ventry;
						}
						tk.EatToken(2);
						int tvertCount = tk.ReadInt();
						Vec2[] tverts = new Vec2[tvertCount];
						for (int tv = 0; tv < tvertCount; tv++)
						{
							tk.EatToken(1);
							tverts[tv] = tk.ReadVec2();
						}
						tk.EatLine(1);
						// There is one normal per vertex, indexed by the same vertex number the
						// faces use.
						Vec3[] normals = new Vec3[vertCount];
						for (int n = 0; n < vertCount; n++)
						{
							tk.EatToken(1);
							normals[n] = tk.ReadVec3();
						}
						tk.EatToken(1);
						int faceCount = tk.ReadInt();
						mesh.Faces = new Mesh.Face[faceCount];
						int f = 0;
						for (f = 0; f < faceCount; f++)
						{
							Mesh.Face face = new Mesh.Face();
							tk.EatToken(1);
							// The material number must be a valid index into MaterialNames.
							face.MaterialName = MaterialNames[tk.ReadInt()];
							tk.EatToken(1);
							face.GeoMode = (GeoModeType)tk.ReadInt();
							tk.EatToken(1);
							tk.EatToken(1);
							tk.EatToken(1);
							int fvCount = tk.ReadInt();
							face.Vertices = new Mesh.Face.Vertex[fvCount];
							// The vertex list is normalised to "v,t" pairs separated by single
							// spaces: tabs become spaces, and spaces at the start or right after a
							// comma are dropped. Traced, "1, 1   2, 2" becomes "1,1 2,2", which
							// splits into the pairs "1,1" and "2,2".
							string iln = tk.ReadLine();
							string il = string.Empty;
							bool gotComma = false;
							for (int i = 0; i < iln.Length; i++)
							{
								char chr = iln[i];
								if (chr == '\t')
								{
									chr = ' ';
								}
								if (!gotComma && chr == ' ')
								{
									continue;
								}
								if (chr == ',')
								{
									gotComma = false;
								}
								else
								{
									gotComma = true;
								}
								if (chr == ' ')
								{
									gotComma = false;
								}
								il += chr;
							}
							il = il.Trim();
							string[] ils = il.Split(new char[] { ' ' });
							for (int i = 0; i < fvCount; i++)
							{
								string[] vis = ils[i].Split(new char[] { ',' });
								Mesh.Face.Vertex fv = new Mesh.Face.Vertex();
								int vi = int.Parse(vis[0]);
								VertexEntry ventry = verts[vi];
								fv.v = ventry.Position;
								fv.ExtraLight = ventry.ExtraLight;
								fv.n = normals[vi];
								// The texture index is used only when the mesh has texture
								// vertices; otherwise tv keeps its default value.
								if (tverts.Length != 0)
								{
									fv.tv = tverts[int.Parse(vis[1])];
								}
								face.Vertices[i] = fv;
							}
							mesh.Faces[f] = face;
						}
						tk.EatLine(1);
						// Reads one face normal per line until a line's first token does not end
						// in a colon; that token is consumed, and the remaining faces copy the
						// previous face's normal, or +Z if none was read. Example: five faces with
						// three normals listed give faces 3 and 4 the normal of face 2.
						for (f = 0; f < faceCount; f++)
						{
							if (!tk.ReadToken().EndsWith(":"))
							{
								Vec3 defaultNormal = f > 0 ? mesh.Faces[f - 1].Normal : Vec3.PosZ;
								while (f < faceCount)
								{
									mesh.Faces[f].Normal = defaultNormal;
									f++;
								}
								break;
							}
							mesh.Faces[f].Normal = tk.ReadVec3();
						}

						geoset.Meshes.Add(mesh);
					}
					Geosets.Add(geoset);
				}
			}

			if (!tk.SeekToLine("section: hierarchydef"))
			{
				Log.Warning("Couldn't find section: hierarchydef");
				return;
			}

			// Each node line holds flag-type, mesh, parent, child and sibling indices, child
			// count, position, pitch/yaw/roll, pivot, and the rest of the line as the name.
			tk.EatToken(2);
			int nodeCount = tk.ReadInt();
			for (int n = 0; n < nodeCount; n++)
			{
				Node node = new Node();
				tk.EatToken(2);
				node.Type = (NodeType)tk.ReadFlags();
				node.MeshIndex = tk.ReadInt();
				node.ParentIndex = tk.ReadInt();
				node.ChildIndex = tk.ReadInt();
				node.SiblingIndex = tk.ReadInt();
				node.NumChildren = tk.ReadInt();
				node.Position = tk.ReadVec3();
				node.Orientation = tk.ReadPYR();
				node.PivotPosition = tk.ReadVec3();
				node.Name = tk.ReadLine().Trim();
				Nodes.Add(node);
			}
		}
	}
}
