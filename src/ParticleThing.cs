/*
 * Implements a particle-cloud Thing that scatters particles around its origin and draws each
 * particle as a flat coloured quad. Template arguments set the spawn radius, quad size, count and
 * angle limits. The constructor then spawns Count particles using the Timer value it captures at
 * spawn. Each Process step can push particles outward and advance their colour cels. Once Timer
 * runs out, it either sheds one particle per step or destroys the Thing at once. Render builds a
 * colour per material cel and draws through a shader vertex buffer or immediate-mode quads;
 * Destroy queues that buffer for release by the renderer.
 */
namespace Valvilio {
	public unsafe class ParticleThing : Thing {
		#region " Variables "
		public string MaterialName = string.Empty;
		public double Range;
		public double ElementSize;
		public int Count;
		public double Rate;
		public double MinSize;
		public double InitialTimer;
		/// <summary>
		/// PitchRange and YawRange are in degrees, since CreateParticle converts them with
		/// MathLib.ToRad. A particle's angle is drawn from minus to plus this value.
		/// </summary>
		public double PitchRange = 180.0;
		public double YawRange = 180.0;
		public System.Collections.Generic.List<Particle> Particles = new System.Collections.Generic.List<Particle>();
		public int NumMatCels;
		/// <summary>
		/// Holds the GL buffer created on the first shader-path Render; zero means none has been
		/// created yet.
		/// </summary>
		private uint bufferID;

		#endregion

		#region " Properties "
		public override bool AllowBumpMap { get { return false; } }
		public override bool CanCastShadows { get { return false; } }
		[System.Flags()]
		public enum ParticleFlag : uint {
			OutwardExpanding = 0x0001,
			Unknown_0x02 = 0x0002,
			RandomStartCel = 0x0004,
			FadeOutOverTime = 0x0008,
			GlowInTheDark = 0x0010,
			AnimateCel = 0x0020,
		}
		/// <summary>
		/// Reuses the base TypeFlags bits, so template type flags select the behaviours listed in
		/// ParticleFlag.
		/// </summary>
		public ParticleFlag ParticleFlags { get { return (ParticleFlag)TypeFlags; } set { TypeFlags = (uint)value; } }

		#endregion

		#region " Methods "
		public ParticleThing(JKL _jkl, int _ID, int _UniqueID) : base(_jkl, _ID, _UniqueID) { }

		protected override void _CloneForSlomo(Thing _r, bool allowPuppet) {
			base._CloneForSlomo(_r, allowPuppet);
			var r = (ParticleThing)_r;
		}

		/// <summary>
		/// The base class gets the first chance at each argument; false is returned for names
		/// neither level knows, so the caller can treat them as unhandled.
		/// </summary>
		protected override bool _ParseArg(string name, Flex param) {
			if(base._ParseArg(name, param)) return true;
			switch(name) {
			case "material": MaterialName = param.Text; return true;
			case "range": Range = param.AsDouble; return true;
			case "elementsize": ElementSize = param.AsDouble; return true;
			case "count": Count = param.AsInt; return true;
			case "rate": Rate = param.AsDouble; return true;
			case "minsize": MinSize = param.AsDouble; return true;
			case "pitchrange": PitchRange = param.AsDouble; return true;
			case "yawrange": YawRange = param.AsDouble; return true;
			default: return false;
			}
		}
		/// <summary>
		/// Writes the particle count, then each particle's position and cel time; _SerializeFrom
		/// reads them back in this exact order.
		/// </summary>
		public override void _SerializeTo(ZipUtil zip, bool frameRecord) {
			base._SerializeTo(zip, frameRecord);
			zip.WriteInt(Particles.Count);
			foreach(var p in Particles) {
				zip.WriteVec3Float(p.Position);
				zip.WriteFloat((float)p.CelTime);
			}
		}
		/// <summary>
		/// The existing list is cleared and rebuilt from the stream. CelTime comes back at float
		/// precision because it was written as a float.
		/// </summary>
		public override void _SerializeFrom(ZipUtil zip, bool frameRecord) {
			base._SerializeFrom(zip, frameRecord);
			int count = zip.ReadInt();
			Particles.Clear();
			for(int i = 0; i < count; i++) {
				var p = new Particle();
				p.Position = zip.ReadVec3Float();
				p.CelTime = zip.ReadFloat();
				Particles.Add(p);
			}
		}
		public ParticleThing(Thing parent, JKL jkl, int _ID, int _SectorId, Vec3 pos, Orient orient, bool ignoreTemplateOrient, Template t, Renderer r)
		: base(parent, jkl, _ID, _SectorId, pos, orient, ignoreTemplateOrient, t, r) {
			// The remaining Timer at spawn becomes the full span for cel animation and the range
			// for random start cels. For example, Timer 2.0 makes a CelTime of 2.0 the final cel.
			InitialTimer = Timer;
			{
				var m = Resource.GetMaterial(MaterialName);
				if(m == null) {
					// With no material the cel count is zero; Render also returns early in that
					// case because it looks the material up again.
					NumMatCels = 0;
				} else {
					NumMatCels = m.NumCels;
				}
			}
			CreateParticle(Count);
		}
		public void CreateParticle(int num = 1) {
			for(int i = 0; i < num; i++) {
				var p = new Particle();
				// The radius is uniform between MinSize and Range; for example, MinSize 0.1, Range
				// 0.5 and a random value of 0.5 give 0.3.
				double r = MinSize + (Program.random.NextDouble() * (Range - MinSize));
				// Maps the random value from [0,1) to [-PitchRange, PitchRange); the default 180
				// covers a full turn.
				double pitch = (Program.random.NextDouble() - 0.5) * 2.0 * PitchRange;
				double yaw = (Program.random.NextDouble() - 0.5) * 2.0 * YawRange;
				var m =
					Mat4.Translation(0, r, 0) *
					Mat4.RotationX(MathLib.ToRad(pitch)) *
					Mat4.RotationZ(MathLib.ToRad(yaw));
				p.Position = Vec3.Zero.Transformed(m);
				if((ParticleFlags & ParticleFlag.RandomStartCel) != 0) {
					// Without RandomStartCel the particle keeps CelTime 0 and starts on the first
					// cel.
					p.CelTime = Program.random.NextDouble() * InitialTimer;
				}
				Particles.Add(p);
			}
		}
		public override void Process(double dt, double truedt) {
			base.Process(dt, truedt);
			foreach(var p in Particles) {
				if((ParticleFlags & ParticleFlag.OutwardExpanding) != 0) {
					// Each particle moves along its own direction from the origin at MaxThrust/100
					// units per second. For example, MaxThrust 50 with dt 0.1 moves it 0.05.
					p.Position += p.Position.Unit * (MaxThrust / 100.0) * dt;
				}
				if((ParticleFlags & ParticleFlag.AnimateCel) != 0) {
					// Cel time is capped at InitialTimer so the cel index in Render never passes
					// the last cel.
					p.CelTime = System.Math.Min(p.CelTime + dt, InitialTimer);
				}
			}
			// With FadeOutOverTime, one particle is removed per Process call after the timer
			// expires. The Thing is destroyed only on the call that finds the list already empty.
			if(Timer <= 0) {
				bool destroy = false;
				if((ParticleFlags & ParticleFlag.FadeOutOverTime) != 0) {
					if(Particles.Count > 0) {
						Particles.RemoveAt(0);
					} else {
						destroy = true;
					}
				} else {
					destroy = true;
				}
				if(destroy) Destroy();
			}
		}
		public override void Destroy() {
			base.Destroy();
			// The buffer id is handed to the renderer's collection list under its lock, not
			// deleted here. Zeroing it stops the same id from being queued twice.
			if(bufferID != 0) {
				using(Game.Renderer.gc_crit.Lock) {
					Game.Renderer.gc_bufferids.Add(bufferID);
				}
				bufferID = 0;
			}
		}
		public override void Render(Renderer r, WorldRenderer.RenderPassInfo rpi) {
			if(rpi.Pass != WorldRenderer.RenderPass.SpecialEffect) return;
			if(Sector == null) return;
			var mat = Resource.GetMaterial(MaterialName);
			if(mat == null) return;
			if(rpi.DepthOnly) return;
			bool glow = (ParticleFlags & ParticleFlag.GlowInTheDark) != 0;
			// Glowing particles draw only in the emissive pass and others only in the normal pass,
			// so each set is drawn once.
			if(rpi.EmissiveOnly != glow) return;
			double light = 0;
			if(rpi.EmissiveOnly) {
				light = 1;
			} else {
				if(Sector != null) {
					if(rpi.ThingLightAmbientSector) light += Sector.AmbientLight;
					if(rpi.ThingLightExtraSector) light += Sector.ExtraLight;
				}
				if(rpi.ThingLightSelf) light += Light;
			}
			// Ambient, extra and self light are summed and clamped; for example, 0.6 + 0.3 + 0.4
			// gives 1.
			light = MathLib.Clamp(light, 0, 1);
			var colors = new Color4[mat.NumCels];
			for(int cel = 0; cel < mat.NumCels; cel++) {
				var c = mat.GetSolidColor(Sector.Colormap, cel);
				// If any cel lacks a solid colour in the sector colormap, nothing is drawn this
				// frame.
				if(c == null) return;
				colors[cel] = c.Value.ScaledRGB(light);
			}
			var camdir = rpi.Camera.Orientation.Forward;
			var camright = new Vec3(0, 0, 1) ^ camdir;
			var m = ThingMat();
			int elementCount = Particles.Count * 2 * 3; // 2 triangles * 3 verts each
			int vec3Size = elementCount * 4 * 3; // 3 floats per vertex
			int vec4Size = elementCount * 4 * 4; // 4 floats per vertex
			// Byte size for three blocks: corner offsets, particle positions and RGBA colours. For
			// example, 2 particles give 12 vertices, 144 + 144 + 192 = 480 bytes.
			int size = vec3Size + vec3Size + vec4Size;
			var data = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
			float* psPositions = (float*)data;
			float* psOffets = psPositions + elementCount * 3;
			float* psColors = psOffets + elementCount * 3;
			float* pPositions = psPositions;
			float* pOffsets = psOffets;
			float* pColors = psColors;
			var offsets = new Vec3[] {
				new Vec3(-ElementSize / 2, 0, ElementSize / 2),
				new Vec3(ElementSize / 2, 0, ElementSize / 2),
				new Vec3(ElementSize / 2, 0, -ElementSize / 2),
				new Vec3(-ElementSize / 2, 0, -ElementSize / 2),
			};
			foreach(var p in Particles) {
				// The capped cel time is scaled onto the cel range. For example, CelTime 1,
				// InitialTimer 2 and 5 cels give round(0.5 * 4) = 2.
				int cel = (int)System.Math.Round(System.Math.Min(p.CelTime, InitialTimer) / InitialTimer * (NumMatCels - 1));
				// Two triangles share corners 0 and 2 to make one quad, six vertices per particle.
				int[] indices = { 0, 1, 2, 2, 3, 0 };
				foreach(int i in indices) {
					var offset = offsets[i];
					*pPositions = (float)offset.x;
					*(pPositions + 1) = (float)offset.y;
					*(pPositions + 2) = (float)offset.z;
					*pOffsets = (float)p.Position.x;
					*(pOffsets + 1) = (float)p.Position.y;
					*(pOffsets + 2) = (float)p.Position.z;
					*pColors = (float)colors[cel].r;
					*(pColors + 1) = (float)colors[cel].g;
					*(pColors + 2) = (float)colors[cel].b;
					*(pColors + 3) = (float)colors[cel].a;
					pPositions += 3;
					pOffsets += 3;
					pColors += 4;
				}
			}
			if(bufferID == 0) {
				uint newBufferID;
				gl.GenBuffers(1, (System.IntPtr)(&newBufferID), "ParticleThing");
				bufferID = newBufferID;
				gl.BindBuffer(gl.ARRAY_BUFFER, bufferID);
				// The first upload allocates the buffer at this size; later frames overwrite it
				// from offset 0.
				gl.BufferData(gl.ARRAY_BUFFER, size, data, gl.DYNAMIC_DRAW);
			} else {
				gl.BindBuffer(gl.ARRAY_BUFFER, bufferID);
				gl.BufferSubData(gl.ARRAY_BUFFER, 0, size, data);
			}
			// The buffer contents have been handed to GL by now, so the unmanaged block can be
			// freed.
			System.Runtime.InteropServices.Marshal.FreeHGlobal(data);
			if(WorldRenderer.ParticlesUpgrade) {
				r.PushShader(r.particles, rpi);
				r.CurrentShader.SetupVertexBuffer("ParticleThing", bufferID, elementCount);
				var sh = r.CurrentShader as Renderer.Particles;
				// The shader receives the camera orientation and the Thing's matrix, which it
				// combines with the per-vertex corner offsets and particle positions.
				sh.SetExtraMatrices(rpi.Camera.Orientation.Matrix, m);
				gl.PushAttrib(gl.COLOR_BUFFER_BIT);
				gl.BlendFunc(gl.SRC_ALPHA, gl.ONE_MINUS_SRC_ALPHA);
				gl.DrawArrays(gl.TRIANGLES, 0, elementCount);
				gl.PopAttrib();
				r.CurrentShader.FinishVertexBuffer();
				r.PopShader(rpi);
			} else {
				gl.PushAttrib(gl.TEXTURE_BIT | gl.COLOR_BUFFER_BIT | gl.ENABLE_BIT | gl.POLYGON_BIT);
				gl.Disable(gl.CULL_FACE);
				gl.BlendFunc(gl.SRC_ALPHA, gl.ONE_MINUS_SRC_ALPHA);
				gl.Disable(gl.TEXTURE_2D);
				var expand = Box3.Expandable;
				foreach(var p in Particles) {
					int cel = (int)System.Math.Round(System.Math.Min(p.CelTime, InitialTimer) / InitialTimer * (NumMatCels - 1));
					var pos = p.Position.Transformed(m);
					expand.Expand(pos);
					gl.Color(colors[cel].alphad(Alpha));
					r.PushModelMatrix();
					// The camera orientation matrix turns each quad to the view at the particle's
					// position transformed by the Thing's matrix.
					r.MultModelMatrix(rpi.Camera.Orientation.Matrix * Mat4.Translation(pos));
					gl.Begin(gl.POLYGON);
					gl.TexCoord(new Vec2(0, 0));
					gl.Normal(-camdir);
					gl.Vertex(new Vec3(-ElementSize / 2, 0, ElementSize / 2));
					gl.TexCoord(new Vec2(1, 0));
					gl.Normal(-camdir);
					gl.Vertex(new Vec3(ElementSize / 2, 0, ElementSize / 2));
					gl.TexCoord(new Vec2(1, 1));
					gl.Normal(-camdir);
					gl.Vertex(new Vec3(ElementSize / 2, 0, -ElementSize / 2));
					gl.TexCoord(new Vec2(0, 1));
					gl.Normal(-camdir);
					gl.Vertex(new Vec3(-ElementSize / 2, 0, -ElementSize / 2));
					gl.End();
					r.PopModelMatrix();
				}
				gl.PopAttrib();
			}
		}

		#endregion

		#region " Sub-Classes "
		public class Particle {
			public Vec3 Position = Vec3.Zero;
			public double CelTime = 0;
		}

		#endregion
	}
}
