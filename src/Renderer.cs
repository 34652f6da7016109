/*
 * Wraps an OpenGL renderer. Shader subclasses look up their uniform locations once when built and
 * send values in Setup or in helper setters, skipping any uniform the linked program lacks. The
 * Renderer holds one instance per shader program it creates, plus static caches of textures, BM
 * images and UNI files. Texture requests check the cache first, then build bitmaps from materials,
 * BM images or image files, optionally upscale them, upload them through GenerateTexture and store
 * the entry. Process fades the dynamic colors, advances materials and deletes queued buffer IDs,
 * and Dispose frees textures, shaders and queued buffers.
 */
using static Valvilio.JKL; using System; using System.Collections.Generic; using System.Drawing; using System.Drawing.Imaging; using System.IO; using System.Runtime.InteropServices; using System.Threading; using System.Windows.Forms;
namespace Valvilio {
	/// <summary>
	/// The shader fields below are created inside the GL context in the constructor and released in
	/// Dispose. The texture and image caches are static, so every Renderer instance shares them,
	/// and DeleteAllTextures empties the texture cache whichever instance calls it.
	/// </summary>
	public class Renderer : RendererBase {
		/// <summary>
		/// Adds two extra three-float vertex attributes in slots 4 and 5 after the base layout,
		/// plus per-pass light and camera uniforms. Its bumpmap sampler reads texture unit 2.
		/// </summary>
		public class BumpmappableShader : Renderer.Shader {
			/// <summary>
			/// Value sent by UpdateBumpMapParams. Callers set it per draw and then call that
			/// method, which skips the upload when the value equals the last one sent.
			/// </summary>
			public double UseBumpMap = 0;
			/// <summary>
			/// Last value sent to the program, or null when nothing is known to have been uploaded;
			/// null forces the next upload.
			/// </summary>
			private double? WasUseBumpMap = null;
			public BumpmappableShader(RendererBase r, string name, string vertName, string fragName) : base(r, name, vertName, fragName) {
				// Locations are looked up once on this.program. GetUniformLocation returns -1 for
				// names the program doesn't actively use, and every setter below checks for -1
				// before uploading.
				loc_bumpmap = gl.GetUniformLocation(this.program, "bumpmap");
				loc_light_position = gl.GetUniformLocation(this.program, "light_position");
				loc_camera_position = gl.GetUniformLocation(this.program, "camera_position");
				loc_usebumpmap = gl.GetUniformLocation(this.program, "usebumpmap");
				loc_inv_light_radius_squared = gl.GetUniformLocation(this.program, "inv_light_radius_squared");
				loc_light_intensity = gl.GetUniformLocation(this.program, "light_intensity");
				loc_light_color = gl.GetUniformLocation(this.program, "light_color");
			}
			private int loc_light_position = -1;
			private int loc_camera_position = -1;
			private int loc_inv_light_radius_squared = -1;
			private int loc_light_intensity = -1;
			private int loc_light_color = -1;
			private int loc_bumpmap = -1;
			private int loc_usebumpmap = -1;
			public override int ExpectedVertexBufferBytes(int numverts) {
				// Each vertex gets two more vec3 blocks of 4-byte floats, 24 bytes in all, so 100
				// vertices add 2400 bytes to the base size.
				return base.ExpectedVertexBufferBytes(numverts) + (numverts * 4 * 3 * 2);
			}
			/// <summary>
			/// Attributes sit in consecutive, non-interleaved blocks (stride 0). The offset arrives
			/// pointing past the base class's blocks and leaves pointing past these two, so its
			/// final value has to equal ExpectedVertexBufferBytes.
			/// </summary>
			public override void SetupVertexBuffer(string who, uint bufid, int numverts, ref int offset) {
				base.SetupVertexBuffer(who, bufid, numverts, ref offset);
				gl.VertexAttribPointer(4, 3, gl.FLOAT, 0/*false*/, 0, new IntPtr((int)(offset)));
				gl.EnableVertexAttribArray(4);
				// Each block holds numverts vec3 floats; 100 vertices move the offset by 1200.
				offset += numverts * 4 * 3/*float*/;
				gl.VertexAttribPointer(5, 3, gl.FLOAT, 0/*false*/, 0, new IntPtr((int)(offset)));
				gl.EnableVertexAttribArray(5);
				offset += numverts * 4 * 3/*float*/;
			}
			public override void FinishVertexBuffer() {
				// Disables in the reverse order of enabling, before the base class disables its
				// own attributes, mirroring SetupVertexBuffer.
				gl.DisableVertexAttribArray(5);
				gl.DisableVertexAttribArray(4);
				base.FinishVertexBuffer();
			}
			public override void UpdateMatrices() {
				base.UpdateMatrices();
				// A sampler uniform takes a texture unit index, so the bump map must be bound on
				// unit 2 when drawing.
				if (loc_bumpmap != -1) {
					gl.Uniform1i(loc_bumpmap, 2);
				}
			}
			public override void Setup(WorldRenderer.RenderPassInfo rpi) {
				base.Setup(rpi);
				// Cleared so that the first UpdateBumpMapParams after Setup uploads usebumpmap
				// even when UseBumpMap hasn't changed since the previous pass.
				WasUseBumpMap = null;
				if (loc_light_position != -1) {
					gl.UniformVec3(loc_light_position, rpi.Light.Position);
				}
				if (loc_camera_position != -1) {
					gl.UniformVec3(loc_camera_position, rpi.Camera.Position);
				}
				if (loc_inv_light_radius_squared != -1) {
					// Sends the reciprocal of the squared radius: radius 10 gives 0.01. A zero
					// radius divides to infinity in double before the float cast.
					gl.Uniform1f(loc_inv_light_radius_squared, (float)(1.0 / (rpi.Light.Radius * rpi.Light.Radius)));
				}
				if (loc_light_intensity != -1) {
					gl.Uniform1f(loc_light_intensity, (float)(rpi.Light.Value));
				}
				if (loc_light_color != -1) {
					// Only the RGB channels of the light color are sent; alpha is dropped.
					gl.Uniform3f(loc_light_color, (float)rpi.Light.Color.r, (float)rpi.Light.Color.g, (float)rpi.Light.Color.b);
				}
			}
			public void UpdateBumpMapParams() {
				// Skips the uniform call when the value matches the last one sent. WasUseBumpMap
				// is updated even when the location is -1, so the comparison still short-circuits
				// later calls.
				if (WasUseBumpMap == null || WasUseBumpMap.Value != UseBumpMap) {
					if (loc_usebumpmap != -1) {
						gl.Uniform1f(loc_usebumpmap, (float)UseBumpMap);
					}
					WasUseBumpMap = UseBumpMap;
				}
			}
		}
		public class LightShader : BumpmappableShader {
			public LightShader(RendererBase r, string name, string vertName, string fragName) : base(r, name, vertName, fragName) {

			}
			public override void Setup(WorldRenderer.RenderPassInfo rpi) {
				base.Setup(rpi);
			}
		}
		/// <summary>
		/// FarPlane and ShadowFarPlane must be assigned before Setup, which copies them into the
		/// program along with the global shadow strength.
		/// </summary>
		public class ShadowShader : BumpmappableShader {
			public double ShadowFarPlane;
			public double FarPlane;
			private int loc_far_plane = -1;
			private int loc_shadowmap = -1;
			private int loc_shadowfar_plane = -1;
			private int loc_shadowStrength = -1;
			public ShadowShader(RendererBase r, string name, string vertName, string fragName) : base(r, name, vertName, fragName) {
				loc_far_plane = gl.GetUniformLocation(this.program, "far_plane");
				loc_shadowmap = gl.GetUniformLocation(this.program, "shadowmap");
				loc_shadowfar_plane = gl.GetUniformLocation(this.program, "shadowfar_plane");
				loc_shadowStrength = gl.GetUniformLocation(this.program, "shadowStrength");
			}
			public override void Setup(WorldRenderer.RenderPassInfo rpi) {
				base.Setup(rpi);
				if (loc_far_plane != -1) {
					gl.Uniform1f(loc_far_plane, (float)FarPlane);
				}
				if (loc_shadowmap != -1) {
					// The shadow map sampler reads texture unit 1; the bump map uses unit 2
					// through the base class.
					gl.Uniform1i(loc_shadowmap, 1);
				}
				if (loc_shadowfar_plane != -1) {
					gl.Uniform1f(loc_shadowfar_plane, (float)ShadowFarPlane);
				}
				if (loc_shadowStrength != -1) {
					gl.Uniform1f(loc_shadowStrength, (float)WorldRenderer.ShadowStrength);
				}
			}
		}
		public class FullScreenShader : Shader {
			public FullScreenShader(RendererBase r, string name, string vertName, string fragName) : base(r, name, vertName, fragName) {
			}
			public override void Cleanup() {
				using (this.Renderer.Context) {
				}
				base.Cleanup();
			}
			public override void Setup(WorldRenderer.RenderPassInfo rpi) {
				base.Setup(rpi);
			}
		}
		/// <summary>
		/// Reads the exposure, gamma, bit-crush and bloom settings from main form controls each
		/// time Setup runs, so UI changes take effect on the next pass. The bloom sampler reads
		/// texture unit 1.
		/// </summary>
		public class HDR : FullScreenShader {
			public HDR(RendererBase r, string name, string vertName, string fragName) : base(r, name, vertName, fragName) {
				loc_bloom = gl.GetUniformLocation(this.program, "bloom");
				loc_useBloom = gl.GetUniformLocation(this.program, "useBloom");
				loc_exposure = gl.GetUniformLocation(this.program, "exposure");
				loc_gamma = gl.GetUniformLocation(this.program, "gamma");
				loc_crushR = gl.GetUniformLocation(this.program, "crushR");
				loc_crushG = gl.GetUniformLocation(this.program, "crushG");
				loc_crushB = gl.GetUniformLocation(this.program, "crushB");
			}
			private int loc_bloom = -1;
			private int loc_useBloom = -1;
			private int loc_exposure = -1;
			private int loc_gamma = -1;
			private int loc_crushR = -1;
			private int loc_crushG = -1;
			private int loc_crushB = -1;
			public override void Setup(WorldRenderer.RenderPassInfo rpi) {
				base.Setup(rpi);
				if (loc_bloom != -1) {
					gl.Uniform1i(loc_bloom, 1);
				}
				if (loc_useBloom != -1) {
					gl.Uniform1f(loc_useBloom, (float)UseBloom);
				}
				if (loc_exposure != -1) {
					gl.Uniform1f(loc_exposure, (float)this.Exposure);
				}
				if (loc_gamma != -1) {
					gl.Uniform1f(loc_gamma, (float)this.Gamma);
				}
				if (loc_crushR != -1) {
					// Crush is scaled back to 0-255 units per channel: with bit crush checked each
					// channel is 20, otherwise 255.
					gl.Uniform1f(loc_crushR, (float)(Crush.r*255.0));
				}
				if (loc_crushG != -1) {
					gl.Uniform1f(loc_crushG, (float)(Crush.g*255.0));
				}
				if (loc_crushB != -1) {
					gl.Uniform1f(loc_crushB, (float)(Crush.b*255.0));
				}
			}
			public double Exposure { get { return (double)Program.MainForm.exposure.Value; } }
			public double Gamma { get { return (double)Program.MainForm.gamma.Value; } }
			public Color4 Crush { get { return Program.MainForm.rendererBitCrush.Checked ? Color4.white() * (20.0/255.0) : Color4.white(); } }
			/// <summary>
			/// Zero turns bloom off through the useBloom uniform; otherwise the global bloom
			/// strength is sent.
			/// </summary>
			public double UseBloom { get { return Program.MainForm.renderBloom.Checked ? WorldRenderer.BloomStrength : 0; } }
		}
		/// <summary>
		/// Replaces the base vertex layout entirely: a position vec3 block followed by an RGBA vec4
		/// block, 7 floats (28 bytes) per vertex.
		/// </summary>
		public class L33tHax : Shader {
			public L33tHax(RendererBase r, string name, string vertName, string fragName) : base(r, name, vertName, fragName) {
			}
			public override void Setup(WorldRenderer.RenderPassInfo rpi) {
				base.Setup(rpi);
			}
			public override int ExpectedVertexBufferBytes(int numverts) {
				return numverts * 4 * 7;
			}
			/// <summary>
			/// Starts at offset 0 and checks that the attribute blocks add up to the expected
			/// buffer size, only logging a warning on a mismatch. For 10 vertices, 120 + 160 = 280
			/// bytes, which matches 10 * 4 * 7.
			/// </summary>
			public override void SetupVertexBuffer(string who, uint bufid, int numverts) {
				int offset = 0;
				SetupVertexBuffer(who, bufid, numverts, ref offset);
				if (offset != ExpectedVertexBufferBytes(numverts)) {
					Log.Warning("Imbalance of vertex buffer size and attrib offsets");
				}
			}
			public override void SetupVertexBuffer(string who, uint bufid, int numverts, ref int offset) {
				// The base method isn't called, so this binds the buffer itself. The static
				// counters and timer accumulate how many buffer setups ran, for whom and for how
				// long.
				ShaderBase.setupVBO++; ShaderBase.setupVBOWho.Add(who);
				PerfTimer perf = new PerfTimer(); perf.Start();
				gl.BindBuffer(gl.ARRAY_BUFFER, bufid);
				gl.VertexAttribPointer(0, 3, gl.FLOAT, 0/*false*/, 0, new IntPtr((int)(offset)));
				gl.EnableVertexAttribArray(0);
				offset += numverts * 4/*float*/ * 3/* xyz*/;
				gl.VertexAttribPointer(1, 4, gl.FLOAT, 0/*false*/, 0, new IntPtr((int)(offset)));
				gl.EnableVertexAttribArray(1);
				offset += numverts * 4/*float*/ * 4/* rgba*/;
				perf.Stop(); ShaderBase.setupVBOtime += perf.Duration;
			}
			/// <summary>
			/// Disables both attributes and unbinds the array buffer itself, without calling the
			/// base method.
			/// </summary>
			public override void FinishVertexBuffer() {
				gl.DisableVertexAttribArray(1);
				gl.DisableVertexAttribArray(0);
				gl.BindBuffer(gl.ARRAY_BUFFER, 0);
			}
		}
		/// <summary>
		/// Uses its own three-block layout (vec3, vec3, vec4) and two extra matrices that callers
		/// send with SetExtraMatrices, separately from the per-pass Setup.
		/// </summary>
		public class Particles : Shader {
			public Particles(RendererBase r,string name,string vertName,string fragName):base(r,name,vertName,fragName) {
				loc_cammat = gl.GetUniformLocation(this.program,"cammat");
				loc_thingmat = gl.GetUniformLocation(this.program,"thingmat");
			}

			private int loc_cammat = -1;
			private int loc_thingmat = -1;
			public override void Setup(WorldRenderer.RenderPassInfo rpi) {
				base.Setup(rpi);
			}
			public void SetExtraMatrices(Mat4 cammat, Mat4 thingmat) {
				if (loc_cammat != -1) {
					gl.UniformMatrix(loc_cammat, cammat);
				}
				if (loc_thingmat != -1) {
					gl.UniformMatrix(loc_thingmat, thingmat);
				}
			}
			public override int ExpectedVertexBufferBytes(int numverts) {
				// 3 + 3 + 4 floats of 4 bytes each: 50 particles need 2000 bytes.
				return numverts * 4 * 10;
			}

			public override void SetupVertexBuffer(string who,uint bufid,int numverts,ref int offset) {
				ShaderBase.setupVBO++; ShaderBase.setupVBOWho.Add(who);
				PerfTimer perf = new PerfTimer(); perf.Start();
				gl.BindBuffer(gl.ARRAY_BUFFER,/*vbo*/bufid);
				gl.VertexAttribPointer(0,3,gl.FLOAT,0/*false*/,0,new IntPtr((int)(offset)));
				gl.EnableVertexAttribArray(0);
				offset += numverts * 4/*float*/ * 3/* xyz*/;
				gl.VertexAttribPointer(1,3,gl.FLOAT,0/*false*/,0,new IntPtr((int)(offset)));
				gl.EnableVertexAttribArray(1);
				offset += numverts * 4/*float*/ * 3/* xyz*/;
				gl.VertexAttribPointer(2,4,gl.FLOAT,0/*false*/,0,new IntPtr((int)(offset)));
				gl.EnableVertexAttribArray(2);
				offset += numverts * 4/*float*/ * 4/* xyzw*/;
				perf.Stop(); ShaderBase.setupVBOtime += perf.Duration;
			}
			public override void FinishVertexBuffer() {
				gl.DisableVertexAttribArray(2);
				gl.DisableVertexAttribArray(1);
				gl.DisableVertexAttribArray(0);
				gl.BindBuffer(gl.ARRAY_BUFFER,0);
			}
		}
		/// <summary>
		/// Setup is the only place Horizontal is sent, so it must be set before Setup, and
		/// switching direction between passes needs another Setup call.
		/// </summary>
		public class Gauss : FullScreenShader {
			private int loc_horizontal = -1;
			public bool Horizontal = false;
			public Gauss(RendererBase r,string name,string vertName,string fragName):base(r,name,vertName,fragName) {
				loc_horizontal = gl.GetUniformLocation(this.program,"horizontal");
			}
			public override void Setup(WorldRenderer.RenderPassInfo rpi) {
				base.Setup(rpi);
				if (loc_horizontal != -1) {
					gl.Uniform1i(loc_horizontal, Horizontal ? 1 : 0);
				}
			}
		}
		/// <summary>
		/// Built with a geometry shader stage. Setup uploads all six entries of shadowMatrices as
		/// one uniform array, so callers fill the array before Setup.
		/// </summary>
		public class RenderDepthShaderGeo : RenderDepthShader {
			public Mat4[] shadowMatrices = new Mat4[6];
			private int loc_shadowMatrices = -1;
			public RenderDepthShaderGeo(RendererBase r, string name, string vertName, string fragName,string geoName) : base(r, name, vertName, fragName, geoName) {
				loc_shadowMatrices = gl.GetUniformLocation(this.program, "shadowMatrices");
			}
			public override void Setup(WorldRenderer.RenderPassInfo rpi) {
				base.Setup(rpi);
				if (loc_shadowMatrices != -1) {
					gl.UniformMatrices(loc_shadowMatrices, shadowMatrices);
				}
			}
		}
		/// <summary>
		/// The same depth program without a geometry stage (null geometry name), driven by a single
		/// LightSpaceMatrix that must be set before Setup.
		/// </summary>
		public class RenderDepthShaderView : RenderDepthShader {
			public Mat4 LightSpaceMatrix;
			private int loc_lightSpaceMatrix = -1;
			public RenderDepthShaderView(RendererBase r, string name, string vertName, string fragName) : base(r, name, vertName, fragName, null) {
				loc_lightSpaceMatrix = gl.GetUniformLocation(this.program, "lightSpaceMatrix");
			}
			public override void Setup(WorldRenderer.RenderPassInfo rpi) {
				base.Setup(rpi);
				if (loc_lightSpaceMatrix != -1) {
					gl.UniformMatrix(loc_lightSpaceMatrix, LightSpaceMatrix);
				}
			}
		}
		/// <summary>
		/// LightPosition and FarPlane are plain fields copied into the program only in Setup. The
		/// Renderer's renderdepth property picks between the two subclasses.
		/// </summary>
		public class RenderDepthShader : Shader {
			public Vec3 LightPosition;
			public double FarPlane;
			private int loc_far_plane = -1;
			private int loc_light_position = -1;
			public RenderDepthShader(RendererBase r,string name,string vertName,string fragName,string geoName) :base(r,name,vertName,fragName,geoName) {
				loc_far_plane = gl.GetUniformLocation(this.program, "far_plane");
				loc_light_position = gl.GetUniformLocation(this.program, "light_position");
			}

			public override void Setup(WorldRenderer.RenderPassInfo rpi) {
				base.Setup(rpi);
				if (loc_far_plane != -1) {
					gl.Uniform1f(loc_far_plane, (float)FarPlane);
				}
				if (loc_light_position != -1) {
					gl.UniformVec3(loc_light_position, LightPosition);
				}
			}

			public override void Cleanup() {
				base.Cleanup();
			}
		}

		/// <summary>
		/// Sits between ShaderBase and every program here. It uploads the renderer's projection,
		/// view and model matrices and remembers the last value sent for each, so unchanged
		/// matrices aren't uploaded again.
		/// </summary>
		public class Shader : ShaderBase {
			private int loc_projection_matrix = -1;
			private int loc_view_matrix = -1;
			private int loc_model_matrix = -1;
			/// <summary>
			/// Null means nothing has been uploaded yet. The cache belongs to this shader object
			/// because uniform values are stored per GL program.
			/// </summary>
			private Mat4? lastProjectionMatrix = null;
			private Mat4? lastViewMatrix = null;
			private Mat4? lastModelMatix = null;
			public Shader(RendererBase r,string name,string vertName,string fragName,string geoName = null) : base(r,name,vertName,fragName,geoName) {
				loc_projection_matrix = gl.GetUniformLocation(this.program, "projection_matrix");
				loc_view_matrix = gl.GetUniformLocation(this.program, "view_matrix");
				loc_model_matrix = gl.GetUniformLocation(this.program, "model_matrix");
			}

			public override void UpdateMatrices() {
				base.UpdateMatrices();
				// Each matrix is compared with the last value sent. When, say, only the model
				// matrix changes between draws, only model_matrix is uploaded. The cache is
				// updated even when the location is -1.
				if (lastProjectionMatrix == null || lastProjectionMatrix.Value != this.Renderer.ProjectionMatrix) {
					if (loc_projection_matrix != -1) {
						gl.UniformMatrix(loc_projection_matrix, this.Renderer.ProjectionMatrix);
					}
					lastProjectionMatrix = this.Renderer.ProjectionMatrix;
				}
				if (lastViewMatrix == null || lastViewMatrix.Value != this.Renderer.ViewMatrix) {
					if (loc_view_matrix != -1) {
						gl.UniformMatrix(loc_view_matrix, this.Renderer.ViewMatrix);
					}
					lastViewMatrix = this.Renderer.ViewMatrix;
				}
				if (lastModelMatix == null || lastModelMatix.Value != this.Renderer.ModelMatrix) {
					if (loc_model_matrix != -1) {
						gl.UniformMatrix(loc_model_matrix, this.Renderer.ModelMatrix);
					}
					lastModelMatix = this.Renderer.ModelMatrix;
				}
			}
		}

		/// <summary>
		/// The emissive sampler reads texture unit 3. Tint is set per draw with SetTintColor, which
		/// sends only RGB.
		/// </summary>
		public class EmissiveShader : Shader {
			int loc_emissive = -1;
			int loc_tintColor = -1;
			public EmissiveShader(RendererBase r,string name,string vertName,string fragName):base(r,name,vertName,fragName) {
				loc_emissive = gl.GetUniformLocation(this.program, "emissive");
				loc_tintColor = gl.GetUniformLocation(this.program, "tintColor");
			}
			public override void Setup(WorldRenderer.RenderPassInfo rpi) {
				base.Setup(rpi);
				if (loc_emissive != -1) {
					gl.Uniform1i(loc_emissive, 3);
				}
			}
			public void SetTintColor(Color4 clr) {
				if (loc_tintColor != -1) {
					gl.Uniform3f(loc_tintColor, (float)(clr.r), (float)(clr.g), (float)(clr.b));
				}
			}
		}
		/// <summary>
		/// Setup adds nothing here; tint and base light reach the program only when callers use the
		/// two setters.
		/// </summary>
		public class BaseGeoShader : Shader {
			int loc_tintColor = -1;
			int loc_baseLight = -1;
			public BaseGeoShader(RendererBase r, string name, string vertName, string fragName) : base(r, name, vertName, fragName) {
				loc_tintColor = gl.GetUniformLocation(this.program, "tintColor");
				loc_baseLight = gl.GetUniformLocation(this.program, "baseLight");
			}
			public override void Setup(WorldRenderer.RenderPassInfo rpi) {
				base.Setup(rpi);
			}
			public void SetTintColor(Color4 clr) {
				if (loc_tintColor != -1) {
					gl.Uniform3f(loc_tintColor, (float)(clr.r), (float)(clr.g), (float)(clr.b));
				}
			}
			public void SetBaseLight(double baseLight) {
				if (loc_baseLight != -1) {
					// The scalar is repeated into all three channels: 0.4 becomes (0.4, 0.4, 0.4).
					gl.Uniform3f(loc_baseLight, (float)(baseLight), (float)(baseLight), (float)(baseLight));
				}
			}
		}
		/// <summary>
		/// ceiling_sky_offset is copied into the program only during Setup, so changes made
		/// afterwards wait for the next Setup.
		/// </summary>
		public class CeilingShader : Shader {
			int loc_ceiling_sky_offset = -1;
			public Vec3 ceiling_sky_offset = new Vec3();
			public CeilingShader(RendererBase r, string name, string vertName, string fragName) : base(r, name, vertName, fragName) {
				loc_ceiling_sky_offset = gl.GetUniformLocation(this.program, "ceiling_sky_offset");
			}
			public override void Setup(WorldRenderer.RenderPassInfo rpi) {
				base.Setup(rpi);
				if (loc_ceiling_sky_offset != -1) {
					gl.UniformVec3(loc_ceiling_sky_offset, ceiling_sky_offset);
				}
			}
		}
		/// <summary>
		/// screen_size and horizon_sky_offset are sent only in Setup, so assign them before it.
		/// </summary>
		public class HorizonShader : Shader {
			int loc_screen_size = -1;
			int loc_horizon_sky_offset = -1;
			public Vec2 screen_size = new Vec2();
			public Vec3 horizon_sky_offset = new Vec3();
			public HorizonShader(RendererBase r, string name, string vertName, string fragName) : base(r, name, vertName, fragName) {
				loc_screen_size = gl.GetUniformLocation(this.program, "screen_size");
				loc_horizon_sky_offset = gl.GetUniformLocation(this.program, "horizon_sky_offset");
			}
			public override void Setup(WorldRenderer.RenderPassInfo rpi) {
				base.Setup(rpi);
				if (loc_screen_size != -1) {
					gl.UniformVec2(loc_screen_size, screen_size);
				}
				if (loc_horizon_sky_offset != -1) {
					gl.UniformVec3(loc_horizon_sky_offset, horizon_sky_offset);
				}
			}
		}

		/// <summary>
		/// Cache record for uploaded GL textures. EmissiveID and BumpMapID are 0 when absent, and
		/// Width and Height are in source pixels before any upscale. origWidth and origHeight keep
		/// the size from the first upload under that key. Valid becomes false once the textures are
		/// deleted, so holders of a stale entry can tell.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		public class TextureEntry {
			public uint ID;
			public uint EmissiveID;
			public uint BumpMapID;
			public int Width;
			public int Height;
			public int origWidth;
			public int origHeight;
			public bool Valid = true;
		}
		/// <summary>
		/// Cache key for a material, colormap and cel. The hash uses case-sensitive string hashes
		/// while equality ignores case, so equal keys hash alike only when names are lower-cased
		/// first, as every caller here does.
		/// </summary>
		public class MATEntryIdentifier : HashCodeNode {
			public string MaterialName;
			public string ColormapName;
			public int Cel;
			public override int _GetHashCode() {
				int ih = MaterialName.GetHashCode();
				// A null or empty colormap adds nothing to the hash, matching _Equals, which
				// treats null and empty as the same. So the null-colormap key that
				// GetTexture(diffuse, emissive) looks up matches the String.Empty key that
				// GenerateTexture stores.
				if (!String.IsNullOrEmpty(ColormapName)) {
					ih += ColormapName.GetHashCode();
				}
				ih += Cel;
				return ih;
			}
			public override bool _Equals(HashCodeNode obj) {
				MATEntryIdentifier mat = obj as MATEntryIdentifier;
				if (mat == null) {
					return false;
				}
				if (Cel != mat.Cel) {
					return false;
				}
				// Either both colormaps are empty, or both are set and equal ignoring case; after
				// that, the material names must match ignoring case.
				if (String.IsNullOrEmpty(ColormapName) != String.IsNullOrEmpty(mat.ColormapName) ||
					(!String.IsNullOrEmpty(ColormapName) && !ColormapName.Equals(mat.ColormapName, StringComparison.InvariantCultureIgnoreCase)) ||
					!MaterialName.Equals(mat.MaterialName, StringComparison.InvariantCultureIgnoreCase)) {
					return false;
				}
				return true;
			}
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		public class MATTextureEntry : TextureEntry {
			public Material Material;
			public int Cel;

		}
		/// <summary>
		/// Cache key for one bitmap of a BM image. As with MATEntryIdentifier, the hash is
		/// case-sensitive while equality is not, so GetBMTexture lower-cases the name before
		/// building the key.
		/// </summary>
		public class BMEntryIdentifier : HashCodeNode {
			public string Name;
			public int Index;
			public override int _GetHashCode() {
				return Name.GetHashCode() + Index;
			}
			public override bool _Equals(HashCodeNode obj) {
				BMEntryIdentifier bm = obj as BMEntryIdentifier;
				if (bm == null) {return false;}
				if (Index != bm.Index || !Name.Equals(bm.Name, StringComparison.InvariantCultureIgnoreCase)) {
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Adds the BM image's offsets, copied from the image when the texture is created.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		public class BMTextureEntry : TextureEntry {
			public int XOffset;
			public int YOffset;
		}

		public Shader basegeo;
		public LightShader geolight;
		public Shader drawdepth;
		public ShadowShader shadow;
		public RenderDepthShaderView renderdepthview;
		public RenderDepthShaderGeo renderdepthgeo;
		public HDR hdr;
		public FullScreenShader bloom;
		public FullScreenShader simple;
		public Gauss gauss;
		public EmissiveShader emissive;
		public CeilingShader ceiling;
		public HorizonShader horizon;
		public L33tHax l33thax;
		public Particles particles;
		public RaycastResult HighlightRaycastResult;
		/// <summary>
		/// Chooses the depth program from WorldRenderer.ShadowsGeo on each access, so the choice
		/// follows that flag without recreating shaders.
		/// </summary>
		public RenderDepthShader renderdepth => WorldRenderer.ShadowsGeo ? (RenderDepthShader)renderdepthgeo : (RenderDepthShader)renderdepthview;

		/// <summary>
		/// DynamicTint and DynamicAdd fade toward black in Process.
		/// </summary>
		public Color4 DynamicTint = new Color4(0, 0, 0);
		public Color4 DynamicAdd = new Color4(0, 0, 0);
		public Color4 Filter = new Color4(1, 1, 1);
		public Color4 Tint = new Color4(1, 1, 1);
		public Color4 ColorAdd = new Color4(0, 0, 0);
		public double Brightness = 1;
		/// <summary>
		/// Each channel is 1 unless the filter channel lies in [0, 1), which turns it to 0. If that
		/// zeroes all three, the result falls back to white. Filter (0.5, 1, 2) gives (0, 1, 1);
		/// (0, 0.2, 0.9) gives (1, 1, 1). Alpha is always 1.
		/// </summary>
		public Color4 Filter_Final {
			get {
				var ret = new Color4(1, 1, 1, 1);
				if (Filter.r >= 0 && Filter.r < 1) {
					ret.r = 0;
				}
				if (Filter.g >= 0 && Filter.g < 1) {
					ret.g = 0;
				}
				if (Filter.b >= 0 && Filter.b < 1) {
					ret.b = 0;
				}
				if (ret.r == 0 && ret.g == 0 && ret.b == 0) {
					ret = new Color4(1, 1, 1, 1);
				}
				return ret;
			}
		}
		/// <summary>
		/// Each channel is divided by 290 and kept if the result lies in [0, 1), otherwise set to
		/// 1: 145 gives 0.5 and 0 stays 0, while 300 and -5 both become 1. Alpha is copied from
		/// ColorAdd unchanged.
		/// </summary>
		public Color4 ColorAdd_Final {
			get {
				var ret = ColorAdd;
				ret.r = (ret.r - 0) / 290;
				if (ret.r < 0 || ret.r >= 1) {
					ret.r = 1;
				}
				ret.g = (ret.g - 0) / 290;
				if (ret.g < 0 || ret.g >= 1) {
					ret.g = 1;
				}
				ret.b = (ret.b - 0) / 290;
				if (ret.b < 0 || ret.b >= 1) {
					ret.b = 1;
				}
				return ret;
			}
		}
		public void ColorEffect(Color4 filter, Color4 tint, Color4 colorAdd, double brightness) {
			Filter = filter;
			Tint = tint;
			ColorAdd = colorAdd;
			Brightness = brightness;
		}
		/// <summary>
		/// Resets Filter, ColorAdd and Brightness to their field defaults and sets Tint to (0, 0,
		/// 0); param is not read.
		/// </summary>
		public void FreeColorEffect(Flex param) {
			Filter = new Color4(1, 1, 1);
			Tint = new Color4(0, 0, 0);
			ColorAdd = new Color4(0, 0, 0);
			Brightness = 1;
		}
		public Color4 ApplyColorEffect(Color4 clr) {
			return clr;
		}

		/// <summary>
		/// Static cache shared by all Renderer instances, keyed by MATEntryIdentifier or
		/// BMEntryIdentifier. Entries are added after a successful upload and removed by
		/// DestroyTexture or DeleteAllTextures.
		/// </summary>
		public static Dictionary<HashCodeNode, TextureEntry> Textures = new Dictionary<HashCodeNode, TextureEntry>();
		/// <summary>
		/// The image caches ignore case in their keys, and the getters also lower-case names. A
		/// file that can't be found is not cached, so each later request looks it up again.
		/// </summary>
		public static Dictionary<string, BMImage> BMImages = new Dictionary<string, BMImage>(StringComparer.InvariantCultureIgnoreCase);
		public static Dictionary<string, UNI> UNIs = new Dictionary<string, UNI>(StringComparer.InvariantCultureIgnoreCase);
		public bool IRMode;

		public UNI GetUNI(string uniName,bool warnIfCantFind = true) {
			// Path.GetFileName drops any directory, so "a/b/Foo.uni" and "foo.uni" share one cache
			// entry.
			uniName = Path.GetFileName(uniName).ToLower();
			if (!UNIs.ContainsKey(uniName)) {
				Stream file = Resource.GetFile(uniName);
				if (file == null) {
					if (warnIfCantFind) {
						Log.Error("Could not find: " + uniName);
					}
					return null;
				}
				UNIs[uniName] = new UNI(uniName, file);
			}
			return UNIs[uniName];
		}
		/// <summary>
		/// Names starting with "fl" or "fo", in any case, take their palette from a fixed parent
		/// BM; other names have none.
		/// </summary>
		public BMImage GetParentBMImage(string bmName) {
			if (bmName.StartsWith("fl", StringComparison.InvariantCultureIgnoreCase)) {
				return GetBMImage("bkfieldlog.bm");
			}
			if (bmName.StartsWith("fo", StringComparison.InvariantCultureIgnoreCase)) {
				return GetBMImage("bkforce.bm");
			}
			return null;
		}
		/// <summary>
		/// The palette is used only when the image is first loaded; later calls for the same name
		/// return the cached image whatever palette they pass.
		/// </summary>
		public BMImage GetBMImage(string bmName, Colormap.RGB[] palette = null) {
			bmName = Path.GetFileName(bmName).ToLower();
			if (!BMImages.ContainsKey(bmName)) {
				Stream file = Resource.GetFile(bmName);
				if (file == null) {
					Log.Error("Could not find BM image: " + bmName);
					return null;
				}

				BMImages[bmName] = new BMImage(bmName, file, palette);
			}
			return BMImages[bmName];
		}
		public override void Process(double dt) {
			base.Process(dt);
			// Moves each dynamic color toward black by dt of the remaining difference: with dt
			// 0.1, a channel at 0.5 becomes 0.45. A dt of 1 reaches zero in one step, and a larger
			// dt passes it.
			DynamicTint += (new Color4(0, 0, 0) - DynamicTint) * 1 * dt;
			DynamicAdd += (new Color4(0, 0, 0) - DynamicAdd) * 1 * dt;


			// Null entries in the material table are skipped.
			foreach (var key in Resource.Materials.Keys) {
				Material m = Resource.Materials[key];
				if (m != null) {
					m.Process(dt);
				}
			}
			// Runs once per Process call, so queued buffer deletions happen on the frame loop
			// inside the GL context.
			GarbageCollect();
		}
		/// <summary>
		/// Guards gc_bufferids. Code that queues buffer IDs for deletion has to add them under this
		/// lock, because GarbageCollect empties the list while holding it.
		/// </summary>
		public CritSect gc_crit = new CritSect();
		public List<uint> gc_bufferids = new List<uint>();
		private unsafe void GarbageCollect() {
			using (gc_crit.Lock) {
				if (gc_bufferids.Count > 0) {
					using (Context) {
						foreach (var id in gc_bufferids) {
							// The foreach variable is read-only and C# won't take its address, so
							// it is copied to a local whose address is passed to DeleteBuffers.
							var d_id = id;
							gl.DeleteBuffers(1, (IntPtr)(&d_id));
						}
						// Cleared only after every ID has been deleted, all inside the lock, so no
						// ID queued in the meantime is lost.
						gc_bufferids.Clear();
					}
				}
			}
		}

		/// <summary>
		/// Checks the cache before validating the index, so a cached entry comes back without
		/// touching the image. The upload uses the possibly upscaled bitmap, while Width and Height
		/// record the original size.
		/// </summary>
		public unsafe BMTextureEntry GetBMTexture(BMImage bm, int index = 0) {
			BMEntryIdentifier ident = new BMEntryIdentifier();
			ident.Name = bm.Name.ToLower();
			ident.Index = index;
			if (Textures.ContainsKey(ident)) {
				return Textures[ident] as BMTextureEntry;
			}
			// Out-of-range indices and missing bitmaps return null without caching, so they are
			// retried on every call.
			if (index < 0 || index >= bm.Bitmaps.Count) {
				return null;
			}
			Bitmap bmp = bm.Bitmaps[index];
			if (bmp == null) {
				return null;
			}
			Bitmap origBmp = bmp;
			if (Program.MainForm.textureUpscale.Checked) {
				// Filter may return null, in which case the original bitmap is uploaded.
				bmp = xBR.Filter(bmp, 3) ?? bmp;
			}
			uint texID;
			gl.GenTextures(1, (IntPtr)(&texID));
			BindTexture(texID);
			// Anything that isn't 24bpp RGB is treated as 32-bit BGRA. The internal format is the
			// component count, 3 or 4.
			int depth = bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format24bppRgb ? 24 : 32;
			BitmapData data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, bmp.PixelFormat);
			gl.TexImage2D(gl.TEXTURE_2D, 0, depth / 8, bmp.Width, bmp.Height, 0, (uint)(depth == 24 ? gl.BGR : gl.BGRA), gl.UNSIGNED_BYTE, data.Scan0);
			bmp.UnlockBits(data);
			// The min filter comes from the two checkboxes: mipmaps with bilinear gives
			// LINEAR_MIPMAP_LINEAR, mipmaps alone NEAREST_MIPMAP_NEAREST, bilinear alone LINEAR,
			// and neither NEAREST.
			gl.TexParameteri(gl.TEXTURE_2D, gl.TEXTURE_MIN_FILTER, Program.MainForm.gpuMipmaps.Checked ?
				(Program.MainForm.bilinearFiltering.Checked ? (int)gl.LINEAR_MIPMAP_LINEAR : (int)gl.NEAREST_MIPMAP_NEAREST) :
				(Program.MainForm.bilinearFiltering.Checked ? (int)gl.LINEAR : (int)gl.NEAREST));
			gl.TexParameteri(gl.TEXTURE_2D, gl.TEXTURE_MAG_FILTER, Program.MainForm.bilinearFiltering.Checked ? (int)gl.LINEAR : (int)gl.NEAREST);
			// BM textures clamp at their edges, unlike the generic GenerateTexture below, which
			// repeats.
			gl.TexParameteri(gl.TEXTURE_2D, gl.TEXTURE_WRAP_S, (int)gl.CLAMP_TO_EDGE);
			gl.TexParameteri(gl.TEXTURE_2D, gl.TEXTURE_WRAP_T, (int)gl.CLAMP_TO_EDGE);
			// Mipmaps are generated after the base level is uploaded, since GenerateMipmap builds
			// them from that level.
			if (Program.MainForm.gpuMipmaps.Checked) {
				gl.Hint(gl.GENERATE_MIPMAP_HINT, gl.NICEST);
				gl.GenerateMipmap(gl.TEXTURE_2D);
			}
			BMTextureEntry entry = new BMTextureEntry();
			entry.ID = texID;
			entry.EmissiveID = 0;
			entry.BumpMapID = 0;
			entry.Width = origBmp.Width;
			entry.Height = origBmp.Height;
			entry.XOffset = bm.XOffset;
			entry.YOffset = bm.YOffset;
			entry.origWidth = entry.Width;
			entry.origHeight = entry.Height;
			Textures.Add(ident, entry);
			return entry;
		}
		public BMTextureEntry GetBMTexture(string bmName, int index = 0) {
			bmName = Path.GetFileName(bmName).ToLower();
			// The parent palette is resolved from the name prefix before loading, because
			// GetBMImage applies a palette only on first load.
			BMImage parent = GetParentBMImage(bmName);
			BMImage bm = GetBMImage(bmName, parent != null ? parent.Palette : null);
			if (bm == null) {
				return null;
			}
			return GetBMTexture(bm, index);
		}
		/// <summary>
		/// Builds the same lower-cased key as the generators, removes the entry, and deletes its
		/// diffuse texture along with any emissive or bump texture, then marks the entry invalid. A
		/// missing key is ignored.
		/// </summary>
		public void DestroyTexture(string materialName, string colormapName, int cel) {
			materialName = Path.GetFileName(materialName).ToLower();
			if (!String.IsNullOrEmpty(colormapName)) {
				colormapName = Path.GetFileName(colormapName).ToLower();
			}
			MATEntryIdentifier ident = new MATEntryIdentifier();
			ident.MaterialName = materialName;
			ident.ColormapName = colormapName;
			ident.Cel = cel;
			if (!Textures.ContainsKey(ident)) {
				return;
			}
			TextureEntry entry = Textures[ident];
			Textures.Remove(ident);
			DeleteTexture(entry.ID);
			if (entry.EmissiveID != 0) {
				DeleteTexture(entry.EmissiveID);
			}
			if (entry.BumpMapID != 0) {
				DeleteTexture(entry.BumpMapID);
			}
			entry.Valid = false;
		}
		/// <summary>
		/// Replaces any cached texture for the key. When requireExist is true and no entry exists,
		/// it returns null without uploading. The replacement keeps the previous entry's origWidth
		/// and origHeight, so a 64x64 texture regenerated at 128x128 still reports origWidth 64.
		/// </summary>
		public TextureEntry GenerateTexture(string materialName, string colormapName, int cel, bool requireExist, Material mat, int width, int height, int depth, int stride, IntPtr pBitmap, IntPtr pEmissive) {
			materialName = Path.GetFileName(materialName).ToLower();
			colormapName = Path.GetFileName(colormapName).ToLower();
			MATEntryIdentifier ident = new MATEntryIdentifier();
			ident.MaterialName = materialName;
			ident.ColormapName = colormapName;
			ident.Cel = cel;
			int prevWidth = -1;
			int prevHeight = -1;
			if (Textures.ContainsKey(ident)) {
				TextureEntry prev = Textures[ident];
				prevWidth = prev.origWidth;
				prevHeight = prev.origHeight;
				// The old entry is destroyed before the pixel pointer is checked, so a null
				// pointer for an existing key removes that entry and returns null.
				DestroyTexture(materialName, colormapName, cel);
			} else if (requireExist) {
				return null;
			}
			if (pBitmap == IntPtr.Zero) {
				return null;
			}
			uint texID = GenerateTexture(width, height, depth, stride, pBitmap);
			uint emissiveID = 0;
			if (pEmissive != IntPtr.Zero) {
				// The emissive data is uploaded with the same size, depth and stride as the
				// diffuse data.
				emissiveID = GenerateTexture(width, height, depth, stride, pEmissive);
			}
			MATTextureEntry entry = new MATTextureEntry();
			entry.Material = mat;
			entry.Cel = ident.Cel;
			entry.ID = texID;
			entry.EmissiveID = emissiveID;
			entry.BumpMapID = 0;
			entry.Width = width;
			entry.Height = height;
			entry.origWidth = prevWidth > 0 ? prevWidth : entry.Width;
			entry.origHeight = prevHeight > 0 ? prevHeight : entry.Height;
			Textures.Add(ident, entry);
			return entry;
		}
		/// <summary>
		/// Follows the same replacement rules as the raw-pointer overload. Upscaling applies to the
		/// diffuse and emissive bitmaps but not to the bump map, and Width and Height come from the
		/// bitmap before upscaling.
		/// </summary>
		public TextureEntry GenerateTexture(string materialName, string colormapName, int cel, bool requireExist, Material mat, Bitmap bmp, Bitmap emissive, Bitmap bumpmap, bool allowUpscale = true) {
			materialName = Path.GetFileName(materialName).ToLower();
			if (!String.IsNullOrEmpty(colormapName)) {
				colormapName = Path.GetFileName(colormapName).ToLower();
			}
			MATEntryIdentifier ident = new MATEntryIdentifier();
			ident.MaterialName = materialName;
			ident.ColormapName = colormapName;
			ident.Cel = cel;
			int prevWidth = -1;
			int prevHeight = -1;
			if (Textures.ContainsKey(ident)) {
				TextureEntry prev = Textures[ident];
				prevWidth = prev.origWidth;
				prevHeight = prev.origHeight;
				DestroyTexture(materialName, colormapName, cel);
			} else if (requireExist) {
				return null;
			}
			if (bmp == null) {
				return null;
			}
			Bitmap origBmp = bmp;
			if (allowUpscale && Program.MainForm.textureUpscale.Checked) {
				bmp = xBR.Filter(bmp, 3) ?? bmp;
				if (emissive != null) {
					emissive = xBR.Filter(emissive, 3) ?? emissive;
				}
			}
			uint texID = GenerateTexture(bmp);
			uint emissiveID = 0;
			if (emissive != null) {
				emissiveID = GenerateTexture(emissive);
			}
			uint bumpMapID = 0;
			if (bumpmap != null) {
				bumpMapID = GenerateTexture(bumpmap);
			}
			MATTextureEntry entry = new MATTextureEntry();
			entry.Material = mat;
			entry.Cel = ident.Cel;
			entry.ID = texID;
			entry.EmissiveID = emissiveID;
			entry.BumpMapID = bumpMapID;
			entry.Width = origBmp.Width;
			entry.Height = origBmp.Height;
			entry.origWidth = prevWidth > 0 ? prevWidth : entry.Width;
			entry.origHeight = prevHeight > 0 ? prevHeight : entry.Height;
			Textures.Add(ident, entry);
			return entry;
		}
		/// <summary>
		/// Reads a header struct from the stream, accepts only 32 bits per pixel, skips to the
		/// pixel data, and converts each BGRA pixel to RGBA, top row first, before uploading. A
		/// short read or a bad size returns 0 before any texture is created.
		/// </summary>
		private unsafe uint TextureFromBMP_ARGB(Stream bmpFile, bool mipmaps = true) {
			using (Context) {
				using (BinaryReader reader = new BinaryReader(bmpFile)) {
					int headerSize = Marshal.SizeOf(typeof(BITMAPHEADER));
					BITMAPHEADER* header = stackalloc BITMAPHEADER[1];
					byte[] headerBytes = reader.ReadBytes(headerSize);
					if (headerBytes.Length < headerSize) {
						return 0;
					}
					Marshal.Copy(headerBytes, 0, (IntPtr)header, headerSize);
					if (header->biBitCount != 32) {
						return 0;
					}
					int width = header->biWidth;
					int height;
					bool bottomUp;
					// A negative height marks rows stored top-down; a positive one means the last
					// row in the file is the top of the image.
					if (header->biHeight < 0) {
						height = -header->biHeight;
						bottomUp = false;
					} else {
						height = header->biHeight;
						bottomUp = true;
					}
					int rowStride;
					if (!BMPDimensionsFit(width, height, int.MaxValue, out rowStride)) {
						return 0;
					}
					// Bytes between the end of the header and the pixel data. When bfOffBits
					// doesn't lie past the header, nothing is skipped and pixels are read right
					// after it.
					long skip = (long)header->bfOffBits - headerSize;
					if (skip > int.MaxValue || (skip > 0 && reader.ReadBytes((int)skip).Length < skip)) {
						return 0;
					}
					byte[] pixels = reader.ReadBytes(rowStride * height);
					if ((long)pixels.Length < (long)rowStride * height) {
						return 0;
					}
					uint texID;
					fixed (byte* src = pixels) {
						gl.GenTextures(1, (IntPtr)(&texID));
						AllocatedTextureIDs.Add(texID);
						gl.BindTexture(gl.TEXTURE_2D, texID);
						IntPtr converted = Marshal.AllocHGlobal(width * height * 4);
						byte* dst = (byte*)converted.ToPointer();
						for (int y = 0; y < height; y++) {
							// With bottomUp and height 4, output row 0 reads file row 3, so the
							// texture starts with the image's top row.
							byte* row = src + rowStride * (bottomUp ? height - y - 1 : y);
							for (int x = 0; x < width; x++) {
								// Swaps bytes 0 and 2, turning BGRA order into RGBA; alpha stays
								// in place.
								dst[0] = row[2];
								dst[1] = row[1];
								dst[2] = row[0];
								dst[3] = row[3];
								dst += 4;
								row += 4;
							}
						}
						gl.TexParameteri(gl.TEXTURE_2D, gl.TEXTURE_MIN_FILTER, mipmaps ? (int)gl.LINEAR_MIPMAP_LINEAR : (int)gl.LINEAR);
						gl.TexParameteri(gl.TEXTURE_2D, gl.TEXTURE_MAG_FILTER, (int)gl.LINEAR);
						gl.TexParameteri(gl.TEXTURE_2D, gl.TEXTURE_WRAP_S, (int)gl.REPEAT);
						gl.TexParameteri(gl.TEXTURE_2D, gl.TEXTURE_WRAP_T, (int)gl.REPEAT);
						uint size = (uint)(width * height * 4);
						if (mipmaps) {
							// Records a size estimate with an extra third for the mipmap chain: a
							// 64x64 texture is 16384 bytes, recorded as 21844.
							TextureSizesMap.Add(texID, (uint)(size + size * 0.3333));
							gl.uBuild2DMipmaps(gl.TEXTURE_2D, 4, width, height, gl.RGBA, gl.UNSIGNED_BYTE, converted);
						} else {
							TextureSizesMap.Add(texID, size);
							gl.TexImage2D(gl.TEXTURE_2D, 0, 4, width, height, 0, gl.RGBA, gl.UNSIGNED_BYTE, converted);
						}
						Marshal.FreeHGlobal(converted);
					}
					return texID;
				}
			}
		}
		/// <summary>
		/// Rows are padded to a multiple of 4 bytes, which 32-bit pixels always meet: width 3 gives 12 bytes. Fails
		/// if the padded rows exceed the available bytes or the unpadded total exceeds
		/// int.MaxValue.
		/// </summary>
		private static bool BMPDimensionsFit(int width, int height, long available, out int rowStride) {
			// rowStride is 0 whenever the method returns false.
			rowStride = 0;
			if (width < 0 || height < 0) {
				return false;
			}
			// Example: width 10 and height 5 give a 40-byte stride and 200 bytes, so 199 available
			// bytes fail. Negative sizes fail before any multiplication.
			long stride = (long)width * 4;
			// Long arithmetic keeps the products from overflowing. The int.MaxValue limit ensures
			// that the callers' int expression width * height * 4, used for the converted buffer,
			// fits.
			if (stride * height > available || (long)width * height * 4 > int.MaxValue) {
				return false;
			}
			rowStride = (int)stride;
			return true;
		}
		/// <summary>
		/// Does the same conversion as the stream overload, but from an in-memory file. It checks
		/// that bfOffBits lies inside the array and that the pixel rows fit in the bytes after it.
		/// </summary>
		private unsafe uint TextureFromBMP_ARGB(byte[] bmpFileBytes, bool mipmaps = true) {
			using (Context) {
				if (bmpFileBytes == null || bmpFileBytes.Length < Marshal.SizeOf(typeof(BITMAPHEADER))) {
					return 0;
				}
				BITMAPHEADER* header = stackalloc BITMAPHEADER[1];
				Marshal.Copy(bmpFileBytes, 0, (IntPtr)header, Marshal.SizeOf(typeof(BITMAPHEADER)));
				if (header->biBitCount != 32) {
					return 0;
				}
				uint texID;
				fixed (byte* fileStart = bmpFileBytes) {
					int width = header->biWidth;
					int height;
					bool bottomUp;
					if (header->biHeight < 0) {
						height = -header->biHeight;
						bottomUp = false;
					} else {
						height = header->biHeight;
						bottomUp = true;
					}
					long pixelOffset = (long)header->bfOffBits;
					// An offset equal to the length leaves 0 available bytes, which
					// BMPDimensionsFit accepts only for an image with no pixels.
					if (pixelOffset < 0 || pixelOffset > bmpFileBytes.Length) {
						return 0;
					}
					int rowStride;
					if (!BMPDimensionsFit(width, height, bmpFileBytes.Length - pixelOffset, out rowStride)) {
						return 0;
					}
					gl.GenTextures(1, (IntPtr)(&texID));
					AllocatedTextureIDs.Add(texID);
					gl.BindTexture(gl.TEXTURE_2D, texID);
					byte* src = fileStart + header->bfOffBits;
					IntPtr converted = Marshal.AllocHGlobal(width * height * 4);
					byte* dst = (byte*)converted.ToPointer();
					for (int y = 0; y < height; y++) {
						byte* row = src + rowStride * (bottomUp ? height - y - 1 : y);
						for (int x = 0; x < width; x++) {
							dst[0] = row[2];
							dst[1] = row[1];
							dst[2] = row[0];
							dst[3] = row[3];
							dst += 4;
							row += 4;
						}
					}
					gl.TexParameteri(gl.TEXTURE_2D, gl.TEXTURE_MIN_FILTER, mipmaps ? (int)gl.LINEAR_MIPMAP_LINEAR : (int)gl.LINEAR);
					gl.TexParameteri(gl.TEXTURE_2D, gl.TEXTURE_MAG_FILTER, (int)gl.LINEAR);
					gl.TexParameteri(gl.TEXTURE_2D, gl.TEXTURE_WRAP_S, (int)gl.REPEAT);
					gl.TexParameteri(gl.TEXTURE_2D, gl.TEXTURE_WRAP_T, (int)gl.REPEAT);
					uint size = (uint)(width * height * 4);
					if (mipmaps) {
						TextureSizesMap.Add(texID, (uint)(size + size * 0.3333));
						gl.uBuild2DMipmaps(gl.TEXTURE_2D, 4, width, height, gl.RGBA, gl.UNSIGNED_BYTE, converted);
					} else {
						TextureSizesMap.Add(texID, size);
						gl.TexImage2D(gl.TEXTURE_2D, 0, 4, width, height, 0, gl.RGBA, gl.UNSIGNED_BYTE, converted);
					}
					Marshal.FreeHGlobal(converted);
				}
				return texID;
			}
		}
		/// <summary>
		/// Files with a .bmp extension go through ImageUtils.LoadBMP32. Others use
		/// Image.FromStream, and a result that isn't a Bitmap becomes null.
		/// </summary>
		public Bitmap LoadImage(string filename, Stream stream) {
			if (String.IsNullOrEmpty(filename) || stream == null) {
				return null;
			}
			if (Path.GetExtension(filename).Equals(".bmp", StringComparison.InvariantCultureIgnoreCase)) {
				return ImageUtils.LoadBMP32(stream);
			}
			return Image.FromStream(stream) as Bitmap;
		}
		/// <summary>
		/// Keyed only by the diffuse file name, with no colormap and cel 0, so the emissive file
		/// named in the first call is the one cached. A normal map built from the diffuse image
		/// becomes the bump texture.
		/// </summary>
		public TextureEntry GetTexture(string diffuseFilename, string emissiveFilename, bool allowUpscale = false) {
			if (String.IsNullOrEmpty(diffuseFilename)) {
				return null;
			}
			MATEntryIdentifier ident = new MATEntryIdentifier();
			ident.MaterialName = Path.GetFileName(diffuseFilename).ToLower();
			if (Textures.ContainsKey(ident)) {
				return Textures[ident];
			}
			Bitmap diffuse = LoadImage(diffuseFilename, Resource.GetFile(diffuseFilename));
			// A missing or unnamed emissive file yields null, and the texture is built without
			// one.
			Bitmap emissiveBmp = LoadImage(emissiveFilename, Resource.GetFile(emissiveFilename));
			if (diffuse == null) {
				return null;
			}
			Bitmap normalMap = ImageUtils.GenerateNormalMap(diffuse);
			return GenerateTexture(diffuseFilename, String.Empty, ident.Cel, false, null, diffuse, emissiveBmp, normalMap, allowUpscale);
		}
		/// <summary>
		/// Resolves the cel through the material unless finalCel is set or the material is missing.
		/// The cache is checked before the material is required, so a cached entry is returned even
		/// if the material lookup fails.
		/// </summary>
		public TextureEntry GetTexture(string materialName, string colormapName, int cel, bool finalCel = false, bool allowUpscale = true) {
			if (String.IsNullOrEmpty(materialName)) {
				return null;
			}
			materialName = Path.GetFileName(materialName).ToLower();
			Material mat = Resource.GetMaterial(materialName);
			if (!String.IsNullOrEmpty(colormapName)) {
				colormapName = Path.GetFileName(colormapName).ToLower();
			}
			MATEntryIdentifier ident = new MATEntryIdentifier();
			ident.MaterialName = materialName;
			ident.ColormapName = colormapName;
			ident.Cel = (finalCel || mat == null) ? cel : mat.GetFinalCel(cel);
			if (Textures.ContainsKey(ident)) {
				return Textures[ident];
			}
			if (mat == null) {
				return null;
			}
			Colormap cmp = Resource.GetColormap(colormapName);
			Bitmap bmp, emissiveBmp;
			// Generation uses the resolved cel, the same one stored in the key, so later lookups
			// for the same unresolved cel hit this entry after resolution.
			mat.GenerateBitmap(out bmp, out emissiveBmp, cmp, ident.Cel);
			if (bmp == null) {
				return null;
			}
			Bitmap normalMap = ImageUtils.GenerateNormalMap(bmp);
			return GenerateTexture(materialName, colormapName, ident.Cel, false, mat, bmp, emissiveBmp, normalMap, allowUpscale);
		}
		/// <summary>
		/// Returns a bare GL texture ID, or 0 if the data isn't a Bitmap. The result isn't recorded
		/// in Textures.
		/// </summary>
		public uint LoadImage(byte[] buf) {
			Bitmap bmp = Image.FromStream(new MemoryStream(buf)) as Bitmap;
			if (bmp == null) {
				return 0;
			}
			return GenerateTexture(bmp);
		}
		public uint GenerateTexture(Bitmap bmp) {
			int depth = bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format24bppRgb ? 24 : 32;
			BitmapData data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, bmp.PixelFormat);
			IntPtr pixels;
			// A negative stride means rows run upward in memory from Scan0, so the pointer moves
			// to the lowest-address row and the whole block is read forward: height 4 and stride
			// -32 give Scan0 - 96.
			if (data.Stride < 0) {
				pixels = (IntPtr)((long)data.Scan0 - (bmp.Height - 1) * -data.Stride);
			} else {
				pixels = data.Scan0;
			}
			// The bits stay locked until the upload has copied them.
			uint texID = GenerateTexture(bmp.Width, bmp.Height, depth, Math.Abs(data.Stride), pixels);
			bmp.UnlockBits(data);
			return texID;
		}
		public unsafe uint GenerateTexture(int width, int height, int depth, int stride, IntPtr pPixelData) {
			using (Context) {
				uint texID;
				gl.GenTextures(1, (IntPtr)(&texID));
				BindTexture(texID);
				// Checks that 24bpp rows are padded to 4 bytes: width 5 needs 15 bytes, rounded up
				// to 16. A mismatch only logs a warning, and the upload still happens.
				if (depth == 24 && (width * 3 + 3) / 4 * 4 != stride) {
					Log.Warning("stride might be bad for 24bpp, width " + width.ToString() + ", provided stride " + stride.ToString());
				}
				gl.TexImage2D(gl.TEXTURE_2D, 0, depth / 8, width, height, 0, (uint)(depth == 24 ? gl.BGR : gl.BGRA), gl.UNSIGNED_BYTE, pPixelData);
				gl.TexParameteri(gl.TEXTURE_2D, gl.TEXTURE_MIN_FILTER, Program.MainForm.gpuMipmaps.Checked ?
					(Program.MainForm.bilinearFiltering.Checked ? (int)gl.LINEAR_MIPMAP_LINEAR : (int)gl.NEAREST_MIPMAP_NEAREST) :
					(Program.MainForm.bilinearFiltering.Checked ? (int)gl.LINEAR : (int)gl.NEAREST));
				gl.TexParameteri(gl.TEXTURE_2D, gl.TEXTURE_MAG_FILTER, Program.MainForm.bilinearFiltering.Checked ? (int)gl.LINEAR : (int)gl.NEAREST);
				gl.TexParameteri(gl.TEXTURE_2D, gl.TEXTURE_WRAP_S, (int)gl.REPEAT);
				gl.TexParameteri(gl.TEXTURE_2D, gl.TEXTURE_WRAP_T, (int)gl.REPEAT);
				// Anisotropy uses the renderer's AnisotropicFilter when the box is checked, and 1
				// otherwise.
				gl.TexParameterf(gl.TEXTURE_2D, gl.TEXTURE_MAX_ANISOTROPY_EXT, Program.MainForm.anisotropicTextures.Checked ? AnisotropicFilter : 1f);
				if (Program.MainForm.gpuMipmaps.Checked) {
					gl.Hint(gl.GENERATE_MIPMAP_HINT, gl.NICEST);
					gl.GenerateMipmap(gl.TEXTURE_2D);
				}
				return texID;
			}
		}
		public unsafe void DeleteTexture(uint id) {
			using (Context) {
				gl.DeleteTextures(1, (IntPtr)(&id));
			}
		}
		/// <summary>
		/// Deletes every cached texture, with its emissive and bump companions, inside the GL
		/// context and marks each entry invalid, then empties the static cache.
		/// </summary>
		public unsafe void DeleteAllTextures() {
			using (Context) {
				foreach (TextureEntry entry in Textures.Values) {
					uint id = entry.ID;
					gl.DeleteTextures(1, (IntPtr)(&id));
					uint emissiveID = entry.EmissiveID;
					if (emissiveID != 0) {
						gl.DeleteTextures(1, (IntPtr)(&emissiveID));
					}
					uint bumpMapID = entry.BumpMapID;
					if (bumpMapID != 0) {
						gl.DeleteTextures(1, (IntPtr)(&bumpMapID));
					}
					entry.Valid = false;
				}
			}
			Textures.Clear();
		}

		/// <summary>
		/// The context must be current while shader programs are built and their uniforms looked
		/// up, so every shader is created inside it. The first frame is then cleared and swapped.
		/// </summary>
		public Renderer(Control ctrl) : base(ctrl.Handle,32,16,8,0,Program.MainForm.renderVSync.Checked) {
			using (Context) {
				// Labels the checkbox with the maximum anisotropy, truncated to an integer.
				Program.MainForm.anisotropicTextures.Text = "Anisotropic texture filtering (" + ((int)(AnisotropicFilter)).ToString() + "x)";


				basegeo = new BaseGeoShader(this,"basegeo","basegeo.vert","basegeo.frag");
				geolight = new LightShader(this,"geolight","geolight.vert","geolight.frag");
				drawdepth = new Shader(this,"drawdepth","hdr.vert","drawdepth.frag");
				shadow = new ShadowShader(this,"shadow","shadow.vert","shadow.frag");
				renderdepthview = new RenderDepthShaderView(this,"renderdepthview","renderdepthview.vert","renderdepth.frag");
				renderdepthgeo = new RenderDepthShaderGeo(this,"renderdepthgeo","renderdepthgeo.vert","renderdepth.frag","renderdepth.geo");
				hdr = new HDR(this,"hdr","hdr.vert","hdr.frag");
				bloom = new FullScreenShader(this,"bloom","hdr.vert","bloom.frag");
				simple = new FullScreenShader(this,"bloom","hdr.vert","simple.frag");
				gauss = new Gauss(this,"gauss","hdr.vert","gauss.frag");
				emissive = new EmissiveShader(this,"emissive","emissive.vert","emissive.frag");
				ceiling = new CeilingShader(this,"ceiling","ceiling.vert","ceiling.frag");
				// horizon reuses basegeo's vertex shader with its own fragment shader.
				horizon = new HorizonShader(this,"horizon","basegeo.vert","horizon.frag");
				l33thax = new L33tHax(this,"l33thax","l33thax.vert","l33thax.frag");
				particles = new Particles(this,"particles","particles.vert","particles.frag");
				gl.Clear(gl.COLOR_BUFFER_BIT);
				gl.SwapBuffers(hDC);
			}
		}

		protected override uint LoadTexture(string filename) {
			return 0;
		}

		/// <summary>
		/// Textures are freed first. Each shader is then cleaned up and nulled, so a second Dispose
		/// skips it. The image cache is cleared only when disposing from code, and queued buffers
		/// are deleted last, before the base class disposes.
		/// </summary>
		protected override void Dispose(bool disposing) {
			DeleteAllTextures();
			if (geolight != null) {
				geolight.Cleanup();
				geolight = null;
			}
			if (basegeo != null) {
				basegeo.Cleanup();
				basegeo = null;
			}
			if (emissive != null) {
				emissive.Cleanup();
				emissive = null;
			}
			if (ceiling != null) {
				ceiling.Cleanup();
				ceiling = null;
			}
			if (horizon != null) {
				horizon.Cleanup();
				horizon = null;
			}
			if (l33thax != null) {
				l33thax.Cleanup();
				l33thax = null;
			}
			if (particles != null) {
				particles.Cleanup();
				particles = null;
			}
			if (drawdepth != null) {
				drawdepth.Cleanup();
				drawdepth = null;
			}
			if (shadow != null) {
				shadow.Cleanup();
				shadow = null;
			}
			if (renderdepthgeo != null) {
				renderdepthgeo.Cleanup();
				renderdepthgeo = null;
			}
			if (renderdepthview != null) {
				renderdepthview.Cleanup();
				renderdepthview = null;
			}
			if (hdr != null) {
				hdr.Cleanup();
				hdr = null;
			}
			if (bloom != null) {
				bloom.Cleanup();
				bloom = null;
			}
			if (simple != null) {
				simple.Cleanup();
				simple = null;
			}
			if (gauss != null) {
				gauss.Cleanup();
				gauss = null;
			}
			if (disposing) {
				BMImages.Clear();
			}
			GarbageCollect();
			base.Dispose(disposing);
		}
	}
}
