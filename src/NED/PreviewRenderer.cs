using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace Valvilio.NED
{
	/// <summary>
	/// Renderer of the textured, lit 3D preview (Preview3D) and of the model preview in ResPicker
	/// (ModelRenderControl). It draws with the fixed-function pipeline: the level's surfaces with
	/// their materials through the sector colormaps, lit by the vertex light the editor calculates,
	/// and the things' models. The caller makes the context current, sets the viewport and clears;
	/// Redraw sets the camera and draws.
	/// </summary>
	public class PreviewRenderer : RendererBase
	{
		/// <summary>When set, every sector and thing is drawn without the view frustum test.</summary>
		public bool SkipViewFrustumTest;

		/// <summary>The camera, in the game's convention (yaw 0 looks along +Y, Z is up).</summary>
		public Vec3 CamPos = Vec3.Zero;
		public Orient CamOrient = Orient.Zero;

		/// <summary>Colormap used to light the things added with AddThing.</summary>
		public string thing_cmp = string.Empty;

		/// <summary>Vertical field of view in degrees.</summary>
		public double FieldOfView = 70.0;

		/// <summary>The level drawn before the things added with AddThing; null draws none.</summary>
		public JKLevel Level;

		/// <summary>Level drawing options (Preview3D sets them from GlobalVars).</summary>
		public bool FullLit;
		public bool ColoredLights;
		public bool VisibleLayersOnly;
		public bool ShowThings = true;
		public bool ShowWeirdAdjoins;

		double gamma = 1.0;
		readonly List<JKThing> things = new List<JKThing>();

		// Orbit camera of SetViewToThing / SetPCHYAW.
		Vec3 orbitCenter = Vec3.Zero;
		double orbitDistance = 1.0;

		class TexEntry
		{
			public uint id;
			public int width = 64, height = 64;
			public bool transparent;
			public Color4 color = Color4.white();
		}

		readonly Dictionary<string, TexEntry> textures = new Dictionary<string, TexEntry>(StringComparer.InvariantCultureIgnoreCase);

		static readonly Dictionary<string, Material> materialCache = new Dictionary<string, Material>(StringComparer.InvariantCultureIgnoreCase);
		static readonly Dictionary<string, Colormap> colormapCache = new Dictionary<string, Colormap>(StringComparer.InvariantCultureIgnoreCase);

		public PreviewRenderer(Control ctrl) : base(ctrl.Handle, 32, 16, 8, 0, true)
		{
		}

		public double Gamma { get { return gamma; } }

		public void SetGamma(double gamma)
		{
			this.gamma = gamma > 0.05 ? gamma : 1.0;
		}

		public void ClearThings()
		{
			things.Clear();
		}

		public void AddThing(JKThing thing)
		{
			if (thing != null)
				things.Add(thing);
		}

		/// <summary>The things added with AddThing.</summary>
		public IList<JKThing> Things { get { return things; } }

		/// <summary>
		/// Aims the camera at the thing's model (its box when it has no model) from far enough
		/// away to show all of it; SetPCHYAW then turns the camera around it.
		/// </summary>
		public void SetViewToThing(JKThing thing)
		{
			Box3 bb = thing.model != null ? thing.model.GetBBox() : thing.box;
			Vec3 size = bb.Size;
			double radius = Math.Max(0.05, Math.Max(size.x, Math.Max(size.y, size.z)) * 0.6);
			if (thing.model != null)
				radius = Math.Max(radius, thing.model.FindRadius() * 0.8);
			orbitCenter = thing.pos + bb.Center.Transformed(thing.orient.Matrix);
			orbitDistance = radius / Math.Tan(MathLib.ToRad(FieldOfView) / 2.0) * 1.2;
			SetPCHYAW(CamOrient.pitch, CamOrient.yaw);
		}

		/// <summary>Turns the camera around the point SetViewToThing aimed it at.</summary>
		public void SetPCHYAW(double pch, double yaw)
		{
			CamOrient = new Orient(pch, yaw, 0);
			CamPos = orbitCenter - CamOrient.Forward * orbitDistance;
		}

		/// <summary>Forgets the textures, materials and colormaps (after resources changed).</summary>
		public void ReloadTextures()
		{
			DeleteOwnTextures();
			ClearResourceCache();
		}

		public static void ClearResourceCache()
		{
			materialCache.Clear();
			colormapCache.Clear();
		}

		void DeleteOwnTextures()
		{
			foreach (TexEntry t in textures.Values)
			{
				if (t.id == 0)
					continue;
				uint id = t.id;
				unsafe
				{
					gl.DeleteTextures(1, (IntPtr)(&id));
				}
				AllocatedTextureIDs.Remove(id);
				TextureSizesMap.Remove(id);
			}
			textures.Clear();
			BindTexture(0);
		}

		public override void DestroyTextures()
		{
			DeleteOwnTextures();
			base.DestroyTextures();
		}

		/// <summary>
		/// Draws the level and the things with the current camera into the current viewport. Call
		/// it inside the renderer's context.
		/// </summary>
		public unsafe void Redraw()
		{
			int* vp = stackalloc int[4];
			gl.GetIntegerv(gl.VIEWPORT, (IntPtr)vp);
			int w = Math.Max(1, vp[2]), h = Math.Max(1, vp[3]);
			using (var cam = new Camera(CamPos, CamOrient, w, h, FieldOfView, 0.005, 500.0))
			{
				gl.MatrixMode(gl.PROJECTION);
				gl.LoadMatrixd((double[])cam.ProjectionMatrix);
				gl.MatrixMode(gl.MODELVIEW);
				gl.LoadMatrixd((double[])cam.ViewMatrix);

				gl.Enable(gl.DEPTH_TEST);
				gl.DepthFunc(gl.LEQUAL);
				gl.DepthMask(1);
				gl.Disable(gl.LIGHTING);
				gl.Enable(gl.CULL_FACE);
				gl.CullFace(gl.BACK);
				gl.FrontFace(gl.CCW);
				gl.Disable(gl.BLEND);
				gl.Enable(gl.ALPHA_TEST);
				gl.AlphaFunc(gl.GREATER, 0.5f);
				gl.TexEnvi(gl.TEXTURE_ENV, gl.TEXTURE_ENV_MODE, (int)gl.MODULATE);

				var translucent = new List<JKSurface>();
				if (Level != null)
				{
					string master = Level.GetMasterCMP();
					foreach (JKSector sec in Level.sectors)
					{
						if (VisibleLayersOnly && GlobalVars.NedMain != null && !GlobalVars.NedMain.Toolbar.IsLayerVisible(sec.layer))
							continue;
						if (!SkipViewFrustumTest && !SectorInView(cam, sec))
							continue;
						string cmp = string.IsNullOrEmpty(sec.colormap) ? master : sec.colormap;
						foreach (JKSurface surf in sec.surfaces)
						{
							if (surf.geo == Surface.GeoModeType.NotRendered || surf.vertices.Count < 3)
								continue;
							if ((surf.faceFlags & Surface.FaceFlag.Transparent) != 0 || (surf.adjoin != null && (surf.faceFlags & Surface.FaceFlag.TwoSided) != 0))
							{
								translucent.Add(surf);
								continue;
							}
							DrawSurface(surf, cmp, 1.0);
						}
					}
				}

				if (ShowThings)
				{
					if (Level != null)
					{
						foreach (JKThing th in Level.things)
						{
							if (th.model == null)
								continue;
							if (VisibleLayersOnly && GlobalVars.NedMain != null && !GlobalVars.NedMain.Toolbar.IsLayerVisible(th.layer))
								continue;
							if (!SkipViewFrustumTest && !PointInView(cam, th.pos, th.model.FindRadius()))
								continue;
							DrawThing(th, th.sec != null && !string.IsNullOrEmpty(th.sec.colormap) ? th.sec.colormap : Level.GetMasterCMP(), th.sec);
						}
					}
				}
				foreach (JKThing th in things)
					DrawThing(th, string.IsNullOrEmpty(thing_cmp) ? "dflt.cmp" : thing_cmp, null);

				// See-through surfaces last, blended, without writing depth.
				if (translucent.Count > 0)
				{
					gl.Enable(gl.BLEND);
					gl.BlendFunc(gl.SRC_ALPHA, gl.ONE_MINUS_SRC_ALPHA);
					gl.Disable(gl.ALPHA_TEST);
					gl.DepthMask(0);
					gl.Disable(gl.CULL_FACE);
					string master = Level.GetMasterCMP();
					foreach (JKSurface surf in translucent)
						DrawSurface(surf, string.IsNullOrEmpty(surf.sector.colormap) ? master : surf.sector.colormap, (surf.faceFlags & Surface.FaceFlag.Transparent) != 0 ? 0.5 : 1.0);
					gl.DepthMask(1);
				}

				if (ShowWeirdAdjoins && Level != null)
					DrawWeirdAdjoins();

				BindTexture(0);
				gl.Disable(gl.TEXTURE_2D);
				gl.Disable(gl.ALPHA_TEST);
				gl.Disable(gl.CULL_FACE);
				gl.Disable(gl.DEPTH_TEST);
			}
		}

		static bool PointInView(Camera cam, Vec3 p, double radius)
		{
			// The camera's combined matrix takes world points to clip space.
			Mat4 m = cam.FinalMatrix;
			double x = p.x * m._11 + p.y * m._21 + p.z * m._31 + m._41;
			double y = p.x * m._12 + p.y * m._22 + p.z * m._32 + m._42;
			double w = p.x * m._14 + p.y * m._24 + p.z * m._34 + m._44;
			double r = radius * Math.Max(Math.Abs(m._11), Math.Abs(m._22)) + 1e-6;
			if (w < -radius)
				return false;
			double lim = Math.Abs(w) + r;
			return x >= -lim && x <= lim && y >= -lim && y <= lim;
		}

		static bool SectorInView(Camera cam, JKSector sec)
		{
			if (sec.vertices.Count == 0)
				return false;
			Box3 bb = Box3.Expandable;
			foreach (JKVertex v in sec.vertices)
				bb.Expand(v.v);
			Vec3 c = bb.Center;
			double r = (bb.Max - c).Magnitude;
			if ((cam.Position - c).Magnitude <= r)
				return true;
			return PointInView(cam, c, r);
		}

		/// <summary>0..1 light of one surface vertex, before gamma.</summary>
		Color4 VertexLight(JKSurface surf, int i)
		{
			if (FullLit || surf.light == Surface.LightModeType.FullyLit)
				return Color4.white();
			double extra = surf.extraLight + (surf.sector != null ? surf.sector.extra : 0);
			TexVertex tv = i < surf.texvertices.Count ? surf.texvertices[i] : null;
			double l = tv != null ? tv.intensity : 0;
			if (ColoredLights && tv != null && (tv.r != 0 || tv.g != 0 || tv.b != 0))
				return new Color4(MathLib.Clamp(tv.r + extra, 0, 1), MathLib.Clamp(tv.g + extra, 0, 1), MathLib.Clamp(tv.b + extra, 0, 1));
			l = MathLib.Clamp(l + extra, 0, 1);
			return new Color4(l, l, l);
		}

		Color4 Gammad(Color4 c, double alpha)
		{
			if (gamma != 1.0)
			{
				double g = 1.0 / gamma;
				c = new Color4(Math.Pow(c.r, g), Math.Pow(c.g, g), Math.Pow(c.b, g));
			}
			return new Color4(c.r, c.g, c.b, alpha);
		}

		void DrawSurface(JKSurface surf, string cmp, double alpha)
		{
			TexEntry tex = surf.geo == Surface.GeoModeType.Textured || surf.geo == Surface.GeoModeType.Dunno
				? GetTexture(surf.material, cmp)
				: GetTexture(surf.material, cmp, true);
			bool wire = surf.geo == Surface.GeoModeType.Wireframe || surf.geo == Surface.GeoModeType.Vertices;
			UseTexture(tex);
			gl.Begin(wire ? gl.LINE_LOOP : gl.POLYGON);
			for (int i = 0; i < surf.vertices.Count; i++)
			{
				Color4 c = VertexLight(surf, i).MultComps(tex.id == 0 ? tex.color : Color4.white());
				gl.Color(Gammad(c, alpha));
				if (tex.id != 0 && i < surf.texvertices.Count)
					gl.TexCoord2d(surf.texvertices[i].v.x / tex.width, surf.texvertices[i].v.y / tex.height);
				gl.Vertex(surf.vertices[i].v);
			}
			gl.End();
		}

		/// <summary>
		/// Marks the adjoins that look wrong: a rendered surface that is an adjoin, or an adjoin
		/// whose other side does not point back.
		/// </summary>
		void DrawWeirdAdjoins()
		{
			gl.Disable(gl.TEXTURE_2D);
			gl.Disable(gl.DEPTH_TEST);
			gl.Enable(gl.BLEND);
			gl.BlendFunc(gl.SRC_ALPHA, gl.ONE_MINUS_SRC_ALPHA);
			gl.Disable(gl.CULL_FACE);
			foreach (JKSector sec in Level.sectors)
			{
				foreach (JKSurface surf in sec.surfaces)
				{
					if (surf.adjoin == null)
						continue;
					bool weird = surf.adjoin.adjoin != surf || surf.geo != Surface.GeoModeType.NotRendered && (surf.faceFlags & Surface.FaceFlag.Transparent) == 0;
					if (!weird)
						continue;
					gl.Color(new Color4(1, 0, 1, 0.35));
					gl.Begin(gl.POLYGON);
					foreach (Vertex v in surf.vertices)
						gl.Vertex(v.v);
					gl.End();
				}
			}
			gl.Enable(gl.DEPTH_TEST);
		}

		void DrawThing(JKThing th, string cmp, JKSector sec)
		{
			JKModel model = th.model;
			if (model == null)
				return;
			Mat4 place = th.orient.Matrix * Mat4.Translation(th.pos);
			Mat4[] nodes = model.NodeMatrices();
			bool[] drawn = new bool[model.meshes.Count];
			double light = FullLit ? 1.0 : sec != null ? MathLib.Clamp(Math.Max(sec.ambient, sec.extra), 0.2, 1.0) : 1.0;
			for (int i = 0; i < model.hnodes.Count; i++)
			{
				int mi = model.hnodes[i].nmesh;
				if (mi < 0 || mi >= model.meshes.Count)
					continue;
				drawn[mi] = true;
				DrawMesh(model, model.meshes[mi], Mat4.Translation(model.hnodes[i].pivot) * nodes[i] * place, cmp, light);
			}
			for (int mi = 0; mi < model.meshes.Count; mi++)
				if (!drawn[mi])
					DrawMesh(model, model.meshes[mi], place, cmp, light);
		}

		void DrawMesh(JKModel model, JKModel.Mesh mesh, Mat4 m, string cmp, double light)
		{
			foreach (Polygon p in mesh.faces)
			{
				JKModel.Face f = p as JKModel.Face;
				if (p.vertices.Count < 3)
					continue;
				string mat = f != null ? model.GetMat(f.imat) : null;
				TexEntry tex = GetTexture(mat, cmp);
				UseTexture(tex);
				double l = FullLit || f != null && f.light == (int)JKModel.Face.LightingMode.FULLYLIT ? 1.0 : MathLib.Clamp(light + (f != null ? f.extra_l : 0), 0, 1);
				Color4 c = Gammad(new Color4(l, l, l).MultComps(tex.id == 0 ? tex.color : Color4.white()), 1.0);
				gl.Color(c);
				gl.Begin(gl.POLYGON);
				for (int i = 0; i < p.vertices.Count; i++)
				{
					if (tex.id != 0 && i < p.texvertices.Count)
						gl.TexCoord2d(p.texvertices[i].v.x / tex.width, p.texvertices[i].v.y / tex.height);
					gl.Vertex(p.vertices[i].v.Transformed(m));
				}
				gl.End();
			}
		}

		void UseTexture(TexEntry tex)
		{
			if (tex.id != 0)
			{
				gl.Enable(gl.TEXTURE_2D);
				BindTexture(tex.id);
			}
			else
			{
				gl.Disable(gl.TEXTURE_2D);
			}
		}

		/// <summary>
		/// The texture of a material through a colormap, made on first use. A colour material, or
		/// solid when set, is drawn untextured in its colour; a missing material is grey.
		/// </summary>
		TexEntry GetTexture(string mat, string cmp, bool solid = false)
		{
			string key = (cmp ?? string.Empty) + "|" + (mat ?? string.Empty) + (solid ? "|solid" : string.Empty);
			TexEntry t;
			if (textures.TryGetValue(key, out t))
				return t;
			t = new TexEntry();
			t.color = new Color4(0.6, 0.6, 0.6);
			textures[key] = t;
			Material m = string.IsNullOrEmpty(mat) ? null : LoadMaterial(mat);
			if (m == null || m.Cels.Count == 0)
				return t;
			Colormap c = LoadColormap(cmp);
			Color4? sc = m.GetSolidColor(c, 0);
			if (sc.HasValue)
			{
				t.color = sc.Value;
				return t;
			}
			Bitmap bmp = null, emissive = null;
			try
			{
				m.GenerateBitmap(out bmp, out emissive, c, 0);
				if (solid)
				{
					t.color = AverageColor(bmp);
					return t;
				}
				t.width = bmp.Width;
				t.height = bmp.Height;
				t.id = Upload(bmp);
			}
			catch (Exception ex)
			{
				Log.Warning("Preview: can't make the texture of " + mat + ": " + ex.Message);
			}
			finally
			{
				if (bmp != null) bmp.Dispose();
				if (emissive != null) emissive.Dispose();
			}
			return t;
		}

		static Color4 AverageColor(Bitmap bmp)
		{
			double r = 0, g = 0, b = 0;
			int n = 0;
			for (int y = 0; y < bmp.Height; y += Math.Max(1, bmp.Height / 8))
				for (int x = 0; x < bmp.Width; x += Math.Max(1, bmp.Width / 8))
				{
					Color p = bmp.GetPixel(x, y);
					r += p.R; g += p.G; b += p.B; n++;
				}
			n = Math.Max(1, n);
			return new Color4(r / n / 255, g / n / 255, b / n / 255);
		}

		unsafe uint Upload(Bitmap bmp)
		{
			uint id;
			gl.GenTextures(1, (IntPtr)(&id));
			if (id == 0)
				return 0;
			AllocatedTextureIDs.Add(id);
			BindTexture(id);
			BitmapData d = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			try
			{
				gl.TexImage2D(gl.TEXTURE_2D, 0, 4, bmp.Width, bmp.Height, 0, gl.BGRA, gl.UNSIGNED_BYTE, d.Scan0);
			}
			finally
			{
				bmp.UnlockBits(d);
			}
			gl.TexParameteri(gl.TEXTURE_2D, gl.TEXTURE_MIN_FILTER, (int)gl.NEAREST);
			gl.TexParameteri(gl.TEXTURE_2D, gl.TEXTURE_MAG_FILTER, (int)gl.NEAREST);
			gl.TexParameteri(gl.TEXTURE_2D, gl.TEXTURE_WRAP_S, (int)gl.REPEAT);
			gl.TexParameteri(gl.TEXTURE_2D, gl.TEXTURE_WRAP_T, (int)gl.REPEAT);
			TextureSizesMap[id] = (uint)(bmp.Width * bmp.Height * 4);
			return id;
		}

		/// <summary>
		/// Opens a resource the way the editor finds it: "container&gt;path" names directly,
		/// other names in the project, the project GOB and the game's archives, then in the
		/// resources the game registered. Null when it is nowhere.
		/// </summary>
		static byte[] ReadResource(string name)
		{
			try
			{
				BaseFile f = name.IndexOf('>') != -1 ? FileOperations.OpenFileRead(name) : FileOperations.OpenGameFile(FileOperations.ExtractName(name));
				if (f == null)
					return null;
				using (f)
					return f.Read(f.Length);
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>The colormap of that name (dflt.cmp for an empty name), cached; null when it can't be found.</summary>
		public static Colormap LoadColormap(string name)
		{
			if (string.IsNullOrEmpty(name))
				name = "dflt.cmp";
			Colormap c;
			if (colormapCache.TryGetValue(name, out c))
				return c;
			byte[] data = ReadResource(name);
			try
			{
				c = data != null ? new Colormap(FileOperations.ExtractName(name), new MemoryStream(data)) : null;
			}
			catch (Exception ex)
			{
				Log.Warning("Can't read colormap " + name + ": " + ex.Message);
				c = null;
			}
			colormapCache[name] = c;
			return c;
		}

		/// <summary>The material of that name, cached; null when it can't be found or read.</summary>
		public static Material LoadMaterial(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			Material m;
			if (materialCache.TryGetValue(name, out m))
				return m;
			byte[] data = ReadResource(name);
			try
			{
				m = data != null ? new Material(FileOperations.ExtractName(name), new MemoryStream(data), false) : null;
			}
			catch (Exception ex)
			{
				Log.Warning("Can't read material " + name + ": " + ex.Message);
				m = null;
			}
			materialCache[name] = m;
			return m;
		}

		/// <summary>
		/// An image file (BMP, PNG, ...) found through the resources as a texture; 0 when it can't
		/// be found or read.
		/// </summary>
		protected override uint LoadTexture(string filename)
		{
			try
			{
				using (Stream s = Resource.GetFile(filename))
				{
					if (s == null)
						return 0;
					using (var img = new Bitmap(s))
					using (var bmp = new Bitmap(img.Width, img.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
					{
						using (Graphics g = Graphics.FromImage(bmp))
							g.DrawImage(img, 0, 0, img.Width, img.Height);
						using (Context)
							return Upload(bmp);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning("Can't load texture " + filename + ": " + ex.Message);
				return 0;
			}
		}
	}
}
