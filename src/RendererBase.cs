/*
 * Wraps a Win32 window in an OpenGL context and gives higher layers one place to draw through. The
 * constructor gets the window's device context, chooses and sets a pixel format, and creates a
 * legacy context. It then tries to replace that context with a 3.1 one and sets fixed-function
 * defaults. Most GL state (shader, texture enable, framebuffer, matrices, viewport, blend,
 * stencil) is held in push/pop stacks that call GL only when the effective value changes. The
 * Context property makes this renderer's context current for a using block and restores the
 * previous one afterwards. Textures made here are tracked by id and size so DestroyTexture and the
 * size counters agree.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace Valvilio
{
	public abstract class RendererBase : IDisposable
	{
		/// <summary>
		/// Standard OpenGL enumerant values, passed as plain uints to the gl wrapper's entry
		/// points.
		/// </summary>
		const uint GL_POINTS = 0x0000;
		const uint GL_LINES = 0x0001;
		const uint GL_LINE_LOOP = 0x0002;
		const uint GL_TRIANGLES = 0x0004;
		const uint GL_TRIANGLE_FAN = 0x0006;
		const uint GL_QUADS = 0x0007;
		const uint GL_POLYGON = 0x0009;
		const uint GL_NONE = 0;
		const uint GL_ONE = 1;
		const uint GL_ONE_MINUS_SRC_COLOR = 0x0301;
		const uint GL_SRC_ALPHA = 0x0302;
		const uint GL_ONE_MINUS_SRC_ALPHA = 0x0303;
		const uint GL_DST_COLOR = 0x0306;
		const uint GL_EQUAL = 0x0202;
		const uint GL_LEQUAL = 0x0203;
		const uint GL_GREATER = 0x0204;
		const uint GL_ALWAYS = 0x0207;
		const uint GL_BACK = 0x0405;
		const uint GL_FRONT_AND_BACK = 0x0408;
		const uint GL_CW = 0x0900;
		const uint GL_LINE_SMOOTH = 0x0B20;
		const uint GL_LINE_WIDTH = 0x0B21;
		const uint GL_LINE_STIPPLE = 0x0B24;
		const uint GL_POLYGON_SMOOTH = 0x0B41;
		const uint GL_CULL_FACE = 0x0B44;
		const uint GL_LIGHTING = 0x0B50;
		const uint GL_COLOR_MATERIAL = 0x0B57;
		const uint GL_DEPTH_TEST = 0x0B71;
		const uint GL_STENCIL_TEST = 0x0B90;
		const uint GL_NORMALIZE = 0x0BA1;
		const uint GL_ALPHA_TEST = 0x0BC0;
		const uint GL_BLEND = 0x0BE2;
		const uint GL_PERSPECTIVE_CORRECTION_HINT = 0x0C50;
		const uint GL_LINE_SMOOTH_HINT = 0x0C52;
		const uint GL_UNPACK_ALIGNMENT = 0x0CF5;
		const uint GL_TEXTURE_2D = 0x0DE1;
		const uint GL_NICEST = 0x1102;
		const uint GL_DIFFUSE = 0x1201;
		const uint GL_UNSIGNED_BYTE = 0x1401;
		const uint GL_FLOAT = 0x1406;
		const uint GL_AMBIENT_AND_DIFFUSE = 0x1602;
		const uint GL_MODELVIEW = 0x1700;
		const uint GL_PROJECTION = 0x1701;
		const uint GL_DEPTH_COMPONENT = 0x1902;
		const uint GL_RGBA = 0x1908;
		const uint GL_LINE = 0x1B01;
		const uint GL_FILL = 0x1B02;
		const uint GL_SMOOTH = 0x1D01;
		const uint GL_KEEP = 0x1E00;
		const uint GL_INCR = 0x1E02;
		const uint GL_DECR = 0x1E03;
		const uint GL_VENDOR = 0x1F00;
		const uint GL_VERSION = 0x1F02;
		const uint GL_MODULATE = 0x2100;
		const uint GL_TEXTURE_ENV_MODE = 0x2200;
		const uint GL_TEXTURE_ENV = 0x2300;
		const uint GL_NEAREST = 0x2600;
		const uint GL_LINEAR = 0x2601;
		const uint GL_LINEAR_MIPMAP_LINEAR = 0x2703;
		const uint GL_TEXTURE_MAG_FILTER = 0x2800;
		const uint GL_TEXTURE_MIN_FILTER = 0x2801;
		const uint GL_TEXTURE_WRAP_S = 0x2802;
		const uint GL_TEXTURE_WRAP_T = 0x2803;
		const uint GL_REPEAT = 0x2901;
		const uint GL_DEPTH_BUFFER_BIT = 0x0100;
		const uint GL_COLOR_BUFFER_BIT = 0x4000;
		const uint GL_RGB8 = 0x8051;
		const uint GL_TEXTURE_WRAP_R = 0x8072;
		const uint GL_MULTISAMPLE = 0x809D;
		const uint GL_BGRA = 0x80E1;
		const uint GL_CLAMP_TO_EDGE = 0x812F;
		const uint GL_TEXTURE_MAX_LEVEL = 0x813D;
		const uint GL_DEPTH_STENCIL_ATTACHMENT = 0x821A;
		const uint GL_MAJOR_VERSION = 0x821B;
		const uint GL_MINOR_VERSION = 0x821C;
		const uint GL_DEPTH_STENCIL = 0x84F9;
		const uint GL_UNSIGNED_INT_24_8 = 0x84FA;
		const uint GL_DEPTH24_STENCIL8 = 0x88F0;
		const uint GL_MAX_TEXTURE_MAX_ANISOTROPY = 0x84FF;
		const uint GL_TEXTURE_CUBE_MAP = 0x8513;
		const uint GL_TEXTURE_CUBE_MAP_POSITIVE_X = 0x8515;
		const uint GL_RGBA32F = 0x8814;
		const uint GL_TEXTURE_COMPARE_MODE = 0x884C;
		const uint GL_TEXTURE_COMPARE_FUNC = 0x884D;
		const uint GL_COMPARE_REF_TO_TEXTURE = 0x884E;
		const uint GL_ARRAY_BUFFER = 0x8892;
		const uint GL_STATIC_DRAW = 0x88E4;
		const uint GL_FRAGMENT_SHADER = 0x8B30;
		const uint GL_VERTEX_SHADER = 0x8B31;
		const uint GL_SHADING_LANGUAGE_VERSION = 0x8B8C;
		const uint GL_READ_FRAMEBUFFER = 0x8CA8;
		const uint GL_DRAW_FRAMEBUFFER = 0x8CA9;
		const uint GL_COLOR_ATTACHMENT0 = 0x8CE0;
		const uint GL_DEPTH_ATTACHMENT = 0x8D00;
		const uint GL_FRAMEBUFFER = 0x8D40;
		const uint GL_RENDERBUFFER = 0x8D41;
		const uint GL_GEOMETRY_SHADER = 0x8DD9;
		const uint GL_TEXTURE_2D_MULTISAMPLE = 0x9100;
		const uint GL_ALL_ATTRIB_BITS = 0x000FFFFF;

		/// <summary>
		/// Attribute names for the zero-terminated key/value list given to
		/// wglCreateContextAttribsARB in the constructor.
		/// </summary>
		const int WGL_CONTEXT_MAJOR_VERSION_ARB = 0x2091;
		const int WGL_CONTEXT_MINOR_VERSION_ARB = 0x2092;
		const int WGL_CONTEXT_FLAGS_ARB = 0x2094;

		/// <summary>
		/// Set once in the constructor from the GL_VENDOR string; it stays Unknown when the vendor
		/// string is empty or matches none of the checked prefixes.
		/// </summary>
		public enum CardManufacturerType
		{
			Unknown,
			NVIDIA,
			AMD,
			Intel
		}

		public CardManufacturerType CardManufacturer = CardManufacturerType.Unknown;

		public Camera CurrentCamera;
		public bool AlphaOnlyStencil;

		/// <summary>
		/// Of these counters, only NumTexturedQuads is incremented in this class, once by DrawText
		/// and by each DrawImage variant per quad drawn.
		/// </summary>
		public int LastNumSolidQuads;
		public int LastNumTexturedQuads;
		public int NumSolidQuads;
		public int NumTexturedQuads;
		public double TimeSinceLastRender;
		public double LastRenderTime;
		
		/// <summary>
		/// The top entry is the active shader; a null entry is allowed and means the fixed-function
		/// path, which UpdateMatrices and UpdateTextureEnable fall back to.
		/// </summary>
		Stack<ShaderBase> ShaderStack = new Stack<ShaderBase>();
		public ShaderBase CurrentShader
		{
			get
			{
				if (ShaderStack.Count == 0)
					return null;
				else
					return ShaderStack.Peek();
			}
		}

		/// <summary>
		/// Switches GL state only when the shader really changes: pushing the shader that is
		/// already on top neither finishes nor re-runs Setup on it, so nested pushes of one shader
		/// cost nothing.
		/// </summary>
		public void PushShader(ShaderBase shader, WorldRenderer.RenderPassInfo rpi)
		{
			var oldShader = CurrentShader;
			// The outgoing shader is finished before the new one is pushed, so its program is
			// unbound before Setup binds the next program.
			if (oldShader != null && oldShader != shader)
				oldShader.Finish();

			ShaderStack.Push(shader);

			if (shader != null && shader != oldShader)
				shader.Setup(rpi);
		}

		/// <summary>
		/// Stack.Pop throws InvalidOperationException on an empty stack, so every PopShader needs a
		/// matching PushShader. After the pop, the shader now on top has Setup run again, even when
		/// it is the same one that was just popped.
		/// </summary>
		public void PopShader(WorldRenderer.RenderPassInfo rpi)
		{
			var oldShader = CurrentShader;
			ShaderStack.Pop();

			// CurrentShader is read after the pop here, so this compares the popped shader with
			// the one below it.
			if (oldShader != null && oldShader != CurrentShader)
				oldShader.Finish();

			if (CurrentShader != null)
				CurrentShader.Setup(rpi);
		}

		/// <summary>
		/// Builds two triangles covering rc in a planar buffer: all positions first, then all
		/// normals, UVs, colours, tangents and bitangents, each as a whole stream. The result is
		/// uploaded into a new GL array buffer whose id goes to bufferID. For 6 vertices and 20
		/// floats per vertex, the buffer is 6 × 4 × 20 = 480 bytes.
		/// </summary>
		unsafe void GetFullscreenQuad(Box2 rc, out uint bufferID)
        {
			int numVerts = 2 * 3;

			int posBufSizeBytes = numVerts * 4 * 3;
			int normBufSizeBytes = numVerts * 4 * 3;
			int uvBufSizeBytes = numVerts * 4 * 4;
			int colBufSizeBytes = numVerts * 4 * 4;
			int tanBufSizeBytes = numVerts * 4 * 3;
			int biTanBufSizeBytes = numVerts * 4 * 3;

			int totalBytesRequired = posBufSizeBytes + normBufSizeBytes + uvBufSizeBytes + colBufSizeBytes + tanBufSizeBytes + biTanBufSizeBytes;

			IntPtr bufIp = Marshal.AllocHGlobal(totalBytesRequired);

			float* posStreamStart = (float*)bufIp;
			// Each stream starts where the previous one ends, counted in floats: normals at 18,
			// UVs at 36, colours at 60, tangents at 84, bitangents at 102. The buffer ends at 120
			// floats, which is 480 bytes.
			float* normStreamStart = posStreamStart + (numVerts * 3);
			float* uvStreamStart = normStreamStart + (numVerts * 3);
			float* colStreamStart = uvStreamStart + (numVerts * 4);
			float* tanStreamStart = colStreamStart + (numVerts * 4);
			float* biTanStreamStart = tanStreamStart + (numVerts * 3);

			float* posWrite = posStreamStart;
			float* normWrite = normStreamStart;
			float* uvWrite = uvStreamStart;
			float* colWrite = colStreamStart;
			float* tanWrite = tanStreamStart;
			float* biTanWrite = biTanStreamStart;


			Vec3 tan = Vec3.Zero;
			Vec3 biTan = Vec3.Zero;
			// A flat quad in the XY plane gets tangent +X, bitangent +Y and normal +Z for every
			// vertex.
			tan = Vec3.PosX;
			biTan = Vec3.PosY;

			// Corners run top-left, top-right, bottom-right, bottom-left. The UVs are paired by
			// index, so the rectangle's Top edge gets v = 1 and its Bottom edge v = 0.
			Vec3[] verts = { new Vec3(rc.Left, rc.Top, 0), new Vec3(rc.Right, rc.Top, 0), new Vec3(rc.Right, rc.Bottom, 0), new Vec3(rc.Left, rc.Bottom, 0) };
			Vec2[] uvs = { new Vec2(0, 1), new Vec2(1, 1), new Vec2(1, 0), new Vec2(0, 0) };
			Vec3 normal = Vec3.PosZ;
			for (int quad = 0; quad < 2; quad++)
			{
				for (int vert = 0; vert < 3; vert++)
				{
					// Fan-style indexing: the first vertex of each triangle is always corner 0,
					// and the others are quad+vert. Triangle 0 therefore uses corners 0,1,2 and
					// triangle 1 uses corners 0,2,3.
					Vec3 pos1 = verts[vert == 0 ? 0 : quad + vert];

					*(posWrite + 0) = (float)pos1.x;
					*(posWrite + 1) = (float)pos1.y;
					*(posWrite + 2) = (float)pos1.z;

					*(normWrite + 0) = (float)normal.x;
					*(normWrite + 1) = (float)normal.y;
					*(normWrite + 2) = (float)normal.z;

					var uv = uvs[vert == 0 ? 0 : quad + vert];

					*(uvWrite + 0) = (float)(uv.x);
					*(uvWrite + 1) = (float)(uv.y);
					*(uvWrite + 2) = (float)0;
					*(uvWrite + 3) = (float)1;

					var col = Color4.white();

					*(colWrite + 0) = (float)col.r;
					*(colWrite + 1) = (float)col.g;
					*(colWrite + 2) = (float)col.b;
					*(colWrite + 3) = (float)col.a;

					*(tanWrite + 0) = (float)tan.x;
					*(tanWrite + 1) = (float)tan.y;
					*(tanWrite + 2) = (float)tan.z;

					*(biTanWrite + 0) = (float)biTan.x;
					*(biTanWrite + 1) = (float)biTan.y;
					*(biTanWrite + 2) = (float)biTan.z;

					posWrite += 3;
					normWrite += 3;
					uvWrite += 4;
					colWrite += 4;
					tanWrite += 3;
					biTanWrite += 3;
				}
			}

			// The bitangent write pointer ends where the whole block ends, so its byte distance
			// from the start must equal the allocated size (480). A mismatch means the stream
			// sizes and the loop writes have drifted apart.
			if ((int)((byte*)biTanWrite - (byte*)posStreamStart) != totalBytesRequired)
				Log.Warning("Imbalance of vertex buffer size and populated data");

			// Makes this renderer's context current so the buffer is created in it; the previous
			// context is restored when the block ends.
			using (Context)
			{
				uint buf;
				gl.GenBuffers(1, new IntPtr(&buf), "RendererFullscreenQuad");
				bufferID = buf;
				gl.BindBuffer(GL_ARRAY_BUFFER, bufferID);
				// glBufferData copies the client memory into the GL buffer, which is why the
				// unmanaged block can be freed straight after the upload.
				gl.BufferData(GL_ARRAY_BUFFER, totalBytesRequired, bufIp, GL_STATIC_DRAW);
				gl.BindBuffer(GL_ARRAY_BUFFER, 0);
			}

			Marshal.FreeHGlobal(bufIp);
		}

		/// <summary>
		/// Saves the viewport and sizes it to rc, then binds texid and pushes the shader with a
		/// default RenderPassInfo. It draws three vertices and then restores the shader and
		/// viewport. No vertex buffer or attribute setup happens here, so the three vertices come
		/// from the shader or from whatever attribute state is already bound.
		/// </summary>
		public void DrawThreeVertices(Renderer.FullScreenShader shader, uint texid, Box2 rc)
		{
			var rpi = new WorldRenderer.RenderPassInfo();

			PushViewport();
            // The Viewport setter passes only rc's width and height to GL, with the origin at 0,0,
            // so rc's position has no effect here.
            Viewport = rc;

            BindTexture(texid);
			PushShader(shader, rpi);
			gl.DrawArrays(GL_TRIANGLES, 0, 3);
			PopShader(rpi);

            PopViewport();
		}

		/// <summary>
		/// Forwards to DrawThreeVertices with the same arguments.
		/// </summary>
		public void DrawFullscreen(Renderer.FullScreenShader shader, uint texid, Box2 rc)
        {
			DrawThreeVertices(shader, texid, rc);            
		}
		
		/// <summary>
		/// An empty stack reads as disabled.
		/// </summary>
		Stack<bool> TextureEnableStack = new Stack<bool>();
		public bool TextureEnabled
		{
			get
			{
				if (TextureEnableStack.Count == 0)
					return false;
				else
					return TextureEnableStack.Peek();
			}
		}

		/// <summary>
		/// Keeps the shader's own texture flag and the fixed-function GL_TEXTURE_2D enable in step,
		/// so both drawing paths see the same setting.
		/// </summary>
		private void UpdateTextureEnable()
		{
			if (CurrentShader != null)
				CurrentShader.UpdateTextureEnable(TextureEnabled);

			if (TextureEnabled)
				gl.Enable(GL_TEXTURE_2D);
			else
				gl.Disable(GL_TEXTURE_2D);
		}

		public void PushTextureEnable(bool enable)
		{
			TextureEnableStack.Push(enable);
			UpdateTextureEnable();
		}

		/// <summary>
		/// Like the other stacks here, popping an empty stack throws, so each pop needs a matching
		/// push.
		/// </summary>
		public void PopTextureEnable()
		{
			TextureEnableStack.Pop();
			UpdateTextureEnable();
		}


		/// <summary>
		/// Options for NormalFBO's resolve blit. resolveOverride replaces ResolveFBO as the draw
		/// target, and 0 means the default framebuffer. depthBuffer also copies depth and forces
		/// nearest filtering. The blitDest sizes default to the source size, and nearestNeighbor
		/// forces nearest filtering for colour. DepthFBO ignores all of them.
		/// </summary>
		public class FinishFBOStruct
        {
			public uint? resolveOverride;
			public bool depthBuffer;
			public int? blitDestWidth;
			public int? blitDestHeight;
			public bool nearestNeighbor;
        }

		/// <summary>
		/// A null entry stands for the default framebuffer; the top entry is the framebuffer being
		/// drawn to.
		/// </summary>
		Stack<FBOBase> FBOStack = new Stack<FBOBase>();
		public FBOBase CurrentFBO
		{
			get
			{
				if (FBOStack.Count == 0)
					return null;
				else
					return FBOStack.Peek();
			}
		}

		/// <summary>
		/// Public Setup, Cleanup, Begin and Finish hold the shared guards and call the protected
		/// hooks that subclasses override. When gl.SupportsMSAA is false, all four return at once,
		/// for DepthFBO as well as NormalFBO.
		/// </summary>
		public class FBOBase
		{
			public bool Initialized = false;
			public int Width = 0, Height = 0;

			protected int Samples = 0;
			protected uint RenderFBO = 0, ResolveFBO = 0;

			protected FBOBase() { }

			protected virtual void _Setup(RendererBase r, int width, int height, int samples) { }
			protected virtual void _Cleanup(RendererBase r) { }

			/// <summary>
			/// A sample count below 1 tears down any existing resources and leaves the FBO
			/// uninitialised. The same size and sample count keeps what exists; anything else
			/// cleans up and rebuilds. For example, Setup(r, 1920, 1080, 4) twice returns early the
			/// second time, while a later Setup(r, 1280, 720, 4) runs Cleanup and then _Setup.
			/// </summary>
			public void Setup(RendererBase r, int width, int height, int samples)
			{
				if (!gl.SupportsMSAA)
					return;

				if (samples < 1)
				{
					if (Initialized)
						Cleanup(r);
					return;
				}

				if (Initialized)
					if (width == Width && height == Height && samples == Samples)
						return;

				Cleanup(r);

				Width = width;
				Height = height;
				Samples = samples;
				// Initialized is set before _Setup runs, so a later Cleanup always calls _Cleanup
				// for this allocation.
				Initialized = true;
				_Setup(r, width, height, samples);
			}

			/// <summary>
			/// Clearing Initialized before _Cleanup makes a second Cleanup return early instead of
			/// deleting the ids again.
			/// </summary>
			public void Cleanup(RendererBase r)
			{
				if (!gl.SupportsMSAA)
					return;

				if (!Initialized)
					return;
				Initialized = false;
				_Cleanup(r);
			}

			protected virtual void _Begin() { }
			/// <summary>
			/// Begin and Finish do nothing until Setup has succeeded with at least one sample.
			/// </summary>
			public void Begin()
			{
				if (!gl.SupportsMSAA)
					return;

				if (!Initialized)
					return;
				_Begin();
			}

			protected virtual void _Finish(FinishFBOStruct ffs) { }
			public void Finish(FinishFBOStruct ffs)
			{
				if (!gl.SupportsMSAA)
					return;

				if (!Initialized)
					return;
				_Finish(ffs);
			}
		}

		/// <summary>
		/// Renders into a multisampled framebuffer with an RGBA32F colour renderbuffer and a
		/// depth24/stencil8 renderbuffer. On Finish it blits into a single-sample resolve
		/// framebuffer whose colour and depth textures can then be sampled. ResolveTexFloat chooses
		/// RGBA32F/float or RGB8/unsigned-byte for the resolve colour texture.
		/// </summary>
		public class NormalFBO : FBOBase
		{
			bool ResolveTexFloat;
			uint RenderColorRBO = 0, RenderDepthStencilRBO = 0;

			public uint ResolveTexture = 0, ResolveDepthStencil = 0;

			public NormalFBO(bool _ResolveTexFloat = true)
			{
				ResolveTexFloat = _ResolveTexFloat;
			}

			protected override unsafe void _Setup(RendererBase r, int width, int height, int samples)
			{
				base._Setup(r, width, height, samples);

				// A single stack local receives each generated id in turn; its address is handed
				// to the Gen* call and the value is copied out at once.
				uint x;

				gl.GenRenderbuffers(1, new IntPtr(&x));
				RenderColorRBO = x;
				gl.BindRenderbuffer(GL_RENDERBUFFER, RenderColorRBO);
				// The multisampled renderbuffers take the sample count given to Setup; the resolve
				// textures below are single-sample.
				gl.RenderbufferStorageMultisample(GL_RENDERBUFFER, samples, GL_RGBA32F, width, height);
				
				gl.GenRenderbuffers(1, new IntPtr(&x));
				RenderDepthStencilRBO = x;
				gl.BindRenderbuffer(GL_RENDERBUFFER, RenderDepthStencilRBO);
				gl.RenderbufferStorageMultisample(GL_RENDERBUFFER, samples, GL_DEPTH24_STENCIL8, width, height);

				gl.GenFramebuffers(1, new IntPtr(&x));
				RenderFBO = x;
				gl.BindFramebuffer(GL_FRAMEBUFFER, RenderFBO);
				gl.FramebufferRenderbuffer(GL_FRAMEBUFFER, GL_COLOR_ATTACHMENT0, GL_RENDERBUFFER, RenderColorRBO);
				gl.FramebufferRenderbuffer(GL_FRAMEBUFFER, GL_DEPTH_STENCIL_ATTACHMENT, GL_RENDERBUFFER, RenderDepthStencilRBO);


				gl.GenFramebuffers(1, new IntPtr(&x));
				ResolveFBO = x;
				// The resolve framebuffer stays bound while its two textures are created, so the
				// FramebufferTexture2D calls attach to it.
				gl.BindFramebuffer(GL_FRAMEBUFFER, ResolveFBO);


				gl.GenTextures(1, new IntPtr(&x));
				ResolveDepthStencil = x;
				// Binding through the renderer keeps its cached BoundTexture in step with GL.
				r.BindTexture(ResolveDepthStencil);
				// A zero data pointer only allocates storage; the blit fills the texture later.
				gl.TexImage2D(GL_TEXTURE_2D, 0, (int)GL_DEPTH24_STENCIL8, width, height, 0, GL_DEPTH_STENCIL, GL_UNSIGNED_INT_24_8, IntPtr.Zero);
				gl.TexParameteri(GL_TEXTURE_2D, GL_TEXTURE_MIN_FILTER, (int)GL_NEAREST);
				gl.TexParameteri(GL_TEXTURE_2D, GL_TEXTURE_MAG_FILTER, (int)GL_NEAREST);
				gl.TexParameteri(GL_TEXTURE_2D, GL_TEXTURE_WRAP_S, (int)GL_REPEAT);
				gl.TexParameteri(GL_TEXTURE_2D, GL_TEXTURE_WRAP_T, (int)GL_REPEAT);
				gl.FramebufferTexture2D(GL_FRAMEBUFFER, GL_DEPTH_ATTACHMENT, GL_TEXTURE_2D, ResolveDepthStencil, 0);


				gl.GenTextures(1, new IntPtr(&x));
				ResolveTexture = x;
				r.BindTexture(ResolveTexture);
				gl.TexParameteri(GL_TEXTURE_2D, GL_TEXTURE_MIN_FILTER, (int)GL_NEAREST);
				// With a single mip level and a non-mipmap minification filter, the texture is
				// complete without mipmaps and can be sampled directly.
				gl.TexParameteri(GL_TEXTURE_2D, GL_TEXTURE_MAX_LEVEL, 0);
				gl.TexImage2D(GL_TEXTURE_2D, 0, ResolveTexFloat ? (int)GL_RGBA32F : (int)GL_RGB8, width, height, 0, GL_RGBA, ResolveTexFloat ? GL_FLOAT : GL_UNSIGNED_BYTE, IntPtr.Zero);
				gl.FramebufferTexture2D(GL_FRAMEBUFFER, GL_COLOR_ATTACHMENT0, GL_TEXTURE_2D, ResolveTexture, 0);


				gl.CheckFramebufferStatus(GL_FRAMEBUFFER);

				// Setup leaves the default framebuffer bound, so the next draws don't land in this
				// FBO until Begin.
				gl.BindFramebuffer(GL_FRAMEBUFFER, 0);
			}

			protected override unsafe void _Cleanup(RendererBase r)
			{
				base._Cleanup(r);

				// Multisampling is switched off and all bindings cleared first, so a cleanup that
				// happens between Begin and Finish doesn't leave GL pointing at deleted objects.
				gl.Disable(GL_MULTISAMPLE);
				gl.BindFramebuffer(GL_FRAMEBUFFER, 0);
				gl.BindTexture(GL_TEXTURE_2D_MULTISAMPLE, 0);
				// Resetting through the renderer also updates its BoundTexture cache, which a
				// plain gl.BindTexture call would leave stale.
				r.BindTexture(0);

				uint x;

				x = RenderFBO;
				gl.DeleteFramebuffers(1, new IntPtr(&x));

				x = RenderColorRBO;
				gl.DeleteRenderbuffers(1, new IntPtr(&x));

				x = RenderDepthStencilRBO;
				gl.DeleteRenderbuffers(1, new IntPtr(&x));


				x = ResolveFBO;
				gl.DeleteFramebuffers(1, new IntPtr(&x));

				x = ResolveTexture;
				gl.DeleteTextures(1, new IntPtr(&x));

				x = ResolveDepthStencil;
				gl.DeleteTextures(1, new IntPtr(&x));
			}

			/// <summary>
			/// From here until Finish, every draw goes into the multisampled render framebuffer.
			/// </summary>
			protected override void _Begin()
			{
				base._Begin();

				gl.Enable(GL_MULTISAMPLE);
				gl.BindFramebuffer(GL_FRAMEBUFFER, RenderFBO);
			}

			/// <summary>
			/// Unbinds and stops multisampling, then blits the render framebuffer into ResolveFBO
			/// or ffs.resolveOverride. With default options, only colour is copied, at Width×Height
			/// with linear filtering. With depthBuffer set, depth is copied as well, and the filter
			/// becomes GL_NEAREST, which GL requires for depth blits. Afterwards every framebuffer
			/// target is reset to 0.
			/// </summary>
			protected override void _Finish(FinishFBOStruct ffs)
			{
				base._Finish(ffs);

				gl.BindFramebuffer(GL_FRAMEBUFFER, 0);
				gl.Disable(GL_MULTISAMPLE);

				gl.BindFramebuffer(GL_READ_FRAMEBUFFER, RenderFBO);
				gl.BindFramebuffer(GL_DRAW_FRAMEBUFFER, ffs.resolveOverride ?? ResolveFBO);

				gl.BlitFramebuffer(0, 0, Width, Height, 0, 0, ffs.blitDestWidth ?? Width, ffs.blitDestHeight ?? Height, ffs.depthBuffer ? GL_COLOR_BUFFER_BIT | GL_DEPTH_BUFFER_BIT : GL_COLOR_BUFFER_BIT, ffs.depthBuffer || ffs.nearestNeighbor ? GL_NEAREST : GL_LINEAR);
				gl.BindFramebuffer(GL_READ_FRAMEBUFFER, 0);
				gl.BindFramebuffer(GL_DRAW_FRAMEBUFFER, 0);

				gl.BindFramebuffer(GL_FRAMEBUFFER, 0);
			}
		}

		/// <summary>
		/// Holds a six-face depth cube map for shadow rendering. In single-pass mode Begin attaches
		/// the whole cube; otherwise it attaches the one face chosen by View, where View 0 to 5
		/// gives +X, −X, +Y, −Y, +Z, −Z in GL's face order.
		/// </summary>
		public class DepthFBO : FBOBase
		{
			public uint DepthCubeMap = 0;
			public int View = 0;

			/// <summary>
			/// Reads the static WorldRenderer.ShadowsGeo setting each time it is used.
			/// </summary>
			public bool SinglePass
            {
				get
                {
					return WorldRenderer.ShadowsGeo;
                }
            }
			
			/// <summary>
			/// Creates an empty framebuffer and a depth-only cube texture; samples only passes the
			/// base-class gate and no multisampled storage is made. The framebuffer gets its depth
			/// attachment in Begin, not here.
			/// </summary>
			protected override unsafe void _Setup(RendererBase r, int width, int height, int samples)
			{
				base._Setup(r, width, height, samples);

				uint x;
				gl.GenFramebuffers(1, new IntPtr(&x));
				RenderFBO = x;

				gl.GenTextures(1, new IntPtr(&x));
				DepthCubeMap = x;
				gl.BindTexture(GL_TEXTURE_CUBE_MAP, DepthCubeMap);
				// Each of the six faces gets width×height float depth storage with no initial
				// data.
				for (int i = 0; i < 6; ++i)
					gl.TexImage2D(GL_TEXTURE_CUBE_MAP_POSITIVE_X + (uint)i, 0, (int)GL_DEPTH_COMPONENT, width, height, 0, GL_DEPTH_COMPONENT, GL_FLOAT, IntPtr.Zero);

				gl.TexParameterf(GL_TEXTURE_CUBE_MAP, GL_TEXTURE_MIN_FILTER, GL_LINEAR);
				gl.TexParameterf(GL_TEXTURE_CUBE_MAP, GL_TEXTURE_MAG_FILTER, GL_LINEAR);
				gl.TexParameterf(GL_TEXTURE_CUBE_MAP, GL_TEXTURE_WRAP_S, GL_CLAMP_TO_EDGE);
				gl.TexParameterf(GL_TEXTURE_CUBE_MAP, GL_TEXTURE_WRAP_T, GL_CLAMP_TO_EDGE);
				gl.TexParameterf(GL_TEXTURE_CUBE_MAP, GL_TEXTURE_WRAP_R, GL_CLAMP_TO_EDGE);
				// Compare mode makes shadow samplers return a depth comparison result, passing
				// where the reference is less than or equal to the stored depth.
				gl.TexParameterf(GL_TEXTURE_CUBE_MAP, GL_TEXTURE_COMPARE_MODE, GL_COMPARE_REF_TO_TEXTURE);
				gl.TexParameterf(GL_TEXTURE_CUBE_MAP, GL_TEXTURE_COMPARE_FUNC, GL_LEQUAL);

				gl.BindFramebuffer(GL_FRAMEBUFFER, 0);
			}

			protected override unsafe void _Cleanup(RendererBase r)
			{
				base._Cleanup(r);

				uint x;

				x = RenderFBO;
				gl.DeleteFramebuffers(1, new IntPtr(&x));

				x = DepthCubeMap;
				gl.DeleteTextures(1, new IntPtr(&x));
			}

			/// <summary>
			/// With no colour attachment, the draw and read buffers are set to none; for a
			/// depth-only framebuffer this is what GL 3.x needs for completeness.
			/// </summary>
			protected override void _Begin()
			{
				base._Begin();

				gl.BindFramebuffer(GL_FRAMEBUFFER, RenderFBO);
				gl.DrawBuffer(GL_NONE);
				gl.ReadBuffer(GL_NONE);

				// A layered attachment lets a geometry shader pick the cube face per primitive in
				// one pass; otherwise the caller sets View and renders each face in its own
				// Begin/Finish pair.
				if (SinglePass)
					gl.FramebufferTexture(GL_FRAMEBUFFER, GL_DEPTH_ATTACHMENT, DepthCubeMap, 0);
				else
					gl.FramebufferTexture2D(GL_FRAMEBUFFER, GL_DEPTH_ATTACHMENT, GL_TEXTURE_CUBE_MAP_POSITIVE_X + (uint)View, DepthCubeMap, 0);
			}

			/// <summary>
			/// Restores the back buffer as the draw and read target, because Begin set both to
			/// none; ffs is ignored.
			/// </summary>
			protected override void _Finish(FinishFBOStruct ffs)
			{
				base._Finish(ffs);

				gl.DrawBuffer(GL_BACK);
				gl.ReadBuffer(GL_BACK);
				gl.BindFramebuffer(GL_FRAMEBUFFER, 0);
			}
		}

		/// <summary>
		/// Sets up (and possibly resizes) the new FBO first, then finishes the previous top with
		/// default options so it resolves, and then begins the new one. Pushing the FBO that is
		/// already on top neither finishes nor restarts it.
		/// </summary>
		public void PushFBO(FBOBase fbo, RendererBase r, int width, int height, int samples)
		{
			if (fbo != null)
				fbo.Setup(r, width, height, samples);

			var oldFBO = CurrentFBO;
			if (oldFBO != null && oldFBO != fbo)
				oldFBO.Finish(new FinishFBOStruct());

			FBOStack.Push(fbo);

			if (fbo != null && fbo != oldFBO)
				fbo.Begin();
		}

		/// <summary>
		/// Finishes the popped FBO with ffs, or with default options when ffs is null, then begins
		/// the FBO now on top if it is initialised. Because Finish unbinds, a pop back to a null
		/// entry leaves the default framebuffer bound. An empty stack throws.
		/// </summary>
		public void PopFBO(FinishFBOStruct ffs = null)
		{
			var oldFBO = CurrentFBO;
			FBOStack.Pop();

			if (oldFBO != null && oldFBO != CurrentFBO)
				oldFBO.Finish(ffs ?? new FinishFBOStruct());

			if (CurrentFBO != null && CurrentFBO.Initialized)
				CurrentFBO.Begin();
		}

		/// <summary>
		/// Overwritten in the constructor with the driver's maximum anisotropy; it is 1 until then.
		/// </summary>
		public float AnisotropicFilter = 1;

        /// <summary>
        /// The renderer owns these framebuffers and cleans them up in Dispose. Each allocates GL
        /// objects only when Setup is called with a sample count of 1 or more.
        /// </summary>
        public NormalFBO fbo = new NormalFBO();

		public NormalFBO worldfbo = new NormalFBO();

        public NormalFBO emissivefbo = new NormalFBO();
		public NormalFBO bloomscratch = new NormalFBO();
		public NormalFBO bloomscratch2 = new NormalFBO();

		public DepthFBO shadowdepthfbo = new DepthFBO();


		/// <summary>
		/// Created at the end of the constructor, after LoadTextures, and set to null in Dispose.
		/// </summary>
		TextureManager _TexMan;
		public TextureManager TexMan { get { return _TexMan; } }

		public virtual void LoadTextures() { }

		protected abstract uint LoadTexture(string filename);

		/// <summary>
		/// Each matrix has a current value plus a save stack. Push only saves a copy and doesn't
		/// touch GL; Pop, Mult and Identity all call UpdateMatrices.
		/// </summary>
		public Mat4 ProjectionMatrix = Mat4.Identity;
		public Stack<Mat4> ProjectionMatrixStack = new Stack<Mat4>();

		public Mat4 ModelMatrix = Mat4.Identity;
		public Stack<Mat4> ModelMatrixStack = new Stack<Mat4>();

		public Mat4 ViewMatrix = Mat4.Identity;
		public Stack<Mat4> ViewMatrixStack = new Stack<Mat4>();

		/// <summary>
		/// With a shader bound, the shader reads the matrices itself. Otherwise the fixed-function
		/// stacks are loaded: projection as is, and ModelMatrix * ViewMatrix as the modelview
		/// matrix.
		/// </summary>
		private void UpdateMatrices()
		{
			if (CurrentShader != null)
				CurrentShader.UpdateMatrices();
			else
			{
				gl.MatrixMode(GL_PROJECTION);
				gl.LoadMatrixd((double[])ProjectionMatrix);

				gl.MatrixMode(GL_MODELVIEW);
				gl.LoadMatrixd((double[])(ModelMatrix * ViewMatrix));
			}
		}

		public void PushModelMatrix()
		{
			ModelMatrixStack.Push(ModelMatrix);
		}

		public void PopModelMatrix()
		{
			ModelMatrix = ModelMatrixStack.Pop();
			UpdateMatrices();
		}

		/// <summary>
		/// The new matrix goes on the left: MultModelMatrix(A) then MultModelMatrix(B) on M gives B
		/// * A * M. The other Mult methods follow the same rule.
		/// </summary>
		public void MultModelMatrix(Mat4 m)
		{
			ModelMatrix = m * ModelMatrix;
			UpdateMatrices();
		}

		public void IdentityModelMatrix()
		{
			ModelMatrix = Mat4.Identity;
			UpdateMatrices();
		}

		public void PushViewMatrix()
		{
			ViewMatrixStack.Push(ViewMatrix);
		}

		public void PopViewMatrix()
		{
			ViewMatrix = ViewMatrixStack.Pop();
			UpdateMatrices();
		}

		public void MultViewMatrix(Mat4 m)
		{
			ViewMatrix = m * ViewMatrix;
			UpdateMatrices();
		}

		public void IdentityViewMatrix()
		{
			ViewMatrix = Mat4.Identity;
			UpdateMatrices();
		}

		/// <summary>
		/// Viewport is cached so a set to the same box issues no GL call. Only width and height
		/// reach GL, truncated to int, with the origin fixed at 0,0. For example, a box at (100,50)
		/// of size 640.9×480 becomes gl.Viewport(0, 0, 640, 480).
		/// </summary>
		Stack<Box2> ViewportStack = new Stack<Box2>();
		Box2 _Viewport = Box2.Empty;
		public Box2 Viewport
		{
			get
			{
				return _Viewport;
			}
			set
			{
				if (_Viewport == value)
					return;
				_Viewport = value;
				gl.Viewport(0, 0, (int)value.Width, (int)value.Height);

			}
		}

		public void SetViewport(int width, int height)
		{
			Viewport = new Box2(0, 0, width, height);
		}

		public void PushViewport()
		{
			ViewportStack.Push(Viewport);
		}

		/// <summary>
		/// Restores through the setter, so GL is called only if the saved box differs from the
		/// current one.
		/// </summary>
		public void PopViewport()
		{
			Viewport = ViewportStack.Pop();
		}

		public void PushProjectionMatrix()
		{
			ProjectionMatrixStack.Push(ProjectionMatrix);
		}

		public void PopProjectionMatrix()
		{
			ProjectionMatrix = ProjectionMatrixStack.Pop();
			UpdateMatrices();
		}

		public void MultProjectionMatrix(Mat4 m)
		{
			ProjectionMatrix = m * ProjectionMatrix;
			UpdateMatrices();
		}

		public void IdentityProjectionMatrix()
		{
			ProjectionMatrix = Mat4.Identity;
			UpdateMatrices();
		}


		/// <summary>
		/// Maps texture id to an estimated byte size. GetStringTexture and TextureFromBMP_ARGB add
		/// entries, and DestroyTexture removes them; NumTextures and TotalTextureBytes are derived
		/// from it.
		/// </summary>
		public Dictionary<uint, uint> TextureSizesMap = new Dictionary<uint, uint>();
		public int NumTextures
		{
			get { return TextureSizesMap.Count; }
		}

		/// <summary>
		/// Sums in uint; in an unchecked context, totals above 4 GiB wrap around.
		/// </summary>
		public uint TotalTextureBytes
		{
			get
			{
				uint out_ = 0;
				foreach (var kv in TextureSizesMap)
					out_ += kv.Value;
				return out_;
			}
		}

		/// <summary>
		/// The base version only deletes the queued string textures; Dispose calls it with the
		/// context current.
		/// </summary>
		public virtual void DestroyTextures()
		{
			CleanupPreviousStringTextures();
		}

		/// <summary>
		/// Each read creates a new RenderContext that pushes this renderer's handles onto the
		/// shared stack, so it has to be disposed, normally by a using block, to pop them again.
		/// </summary>
		public IDisposable Context
		{
			get { return new RenderContext(_hDC, _hGLRC); }
		}

		/// <summary>
		/// Keeps a static stack of (device context, GL context) pairs shared by every renderer,
		/// seeded with a zero/zero entry. The constructor makes the new pair current only when it
		/// differs from the current top; Dispose pops and makes the previous pair current only when
		/// it differs. Nested usings for one renderer therefore call wMakeCurrent once.
		/// </summary>
		class RenderContext : IDisposable
		{
			/// <summary>
			/// The flag is per instance, so the message is logged at most once per RenderContext.
			/// </summary>
			private bool HadSuperBadCrash = false;
			void SuperBadCrash()
            {
				if (HadSuperBadCrash)
					return;
				HadSuperBadCrash = true;

				Log.Error("NOT GOOD!  HadSuperBadCrash");
			}

			class GLRCEntry : IEquatable<GLRCEntry>
			{
				public readonly IntPtr hDC;
				public readonly IntPtr hGLRC;

				public GLRCEntry(IntPtr _hDC, IntPtr _hGLRC)
				{
					hDC = _hDC;
					hGLRC = _hGLRC;
				}

				public bool Equals(GLRCEntry o)
				{
					return hDC == o.hDC && hGLRC == o.hGLRC;
				}

				public void MakeCurrent()
				{
					gl.wMakeCurrent(hDC, hGLRC);
				}
			}

			/// <summary>
			/// The first thread to build a RenderContext is recorded. A construction on any other
			/// thread adds one to the static bad counter and otherwise goes ahead as normal.
			/// </summary>
			public RenderContext(IntPtr hDC, IntPtr hGLRC)
			{
				if (threadid == -1)
					threadid = System.Threading.Thread.CurrentThread.ManagedThreadId;
				if (threadid != System.Threading.Thread.CurrentThread.ManagedThreadId)
					bad++;


				GLRCEntry entry = new GLRCEntry(hDC, hGLRC);

				// The seed entry keeps the stack non-empty in normal use. If it is empty anyway,
				// nothing is pushed, and the matching Dispose will find the stack empty too.
				if (GLRCStack.Count <= 0)
                {
					SuperBadCrash();
					return;
                }
				var oldEntry = GLRCStack.Peek();

				if (oldEntry == null)
					Log.Error("REALLY BAD DUDE");
				if (!oldEntry.Equals(entry))
					entry.MakeCurrent();

				if (entry == null)
					Log.Error("SERIOUSLY BAD DUDE");

				GLRCStack.Push(entry);
			}

			/// <summary>
			/// Pops this block's entry. If only the seed remains below it, the seed's pair is made
			/// current when it differs, which for a zero entry means no context. Example: with
			/// [seed, B, A] on the stack, disposing A leaves B on top and makes B current.
			/// </summary>
			public void Dispose()
			{
				if (GLRCStack.Count <= 0)
				{
					SuperBadCrash();
					return;
				}
				GLRCEntry entry = GLRCStack.Pop();

				// Reached only if the seed entry itself was popped; nothing is made current in
				// that case.
				if (GLRCStack.Count <= 0)
				{
					Log.Error("UHOH;  we're supposed to have somethin left on the GL stack");
					return;
				}
				var oldEntry = GLRCStack.Peek();
				if (!oldEntry.Equals(entry))
					oldEntry.MakeCurrent();
			}

			/// <summary>
			/// Static, so nesting is tracked across all renderer instances, not per renderer.
			/// </summary>
			private static Stack<GLRCEntry> GLRCStack = new Stack<GLRCEntry>(new GLRCEntry[] { new GLRCEntry(IntPtr.Zero, IntPtr.Zero) });
			private static int threadid = -1;
		}

		/// <summary>
		/// Both handles are set by the constructor and set back to zero by Dispose, which Dispose
		/// uses to know what is left to release.
		/// </summary>
		private IntPtr _hDC = IntPtr.Zero;
		public IntPtr hDC { get { return _hDC; } }

		private IntPtr _hGLRC = IntPtr.Zero;
		public IntPtr hGLRC { get { return _hGLRC; } }

		/// <summary>
		/// A subset of one PIXELFORMATDESCRIPTOR, with iPixelFormat being the 1-based Win32 format
		/// index it was read from.
		/// </summary>
		public class PixelFormat
		{
			public readonly int iPixelFormat;
			public readonly bool DoubleBuffered;

			public readonly int ColorBits;
			public readonly int DepthBits;
			public readonly int StencilBits;
			public readonly int AccumBits;
			
			public PixelFormat(int _iPixelFormat, bool _DoubleBuffered, int _ColorBits, int _DepthBits, int _StencilBits, int _AccumBits)
			{
				iPixelFormat = _iPixelFormat;
				DoubleBuffered = _DoubleBuffered;
				ColorBits = _ColorBits;
				DepthBits = _DepthBits;
				StencilBits = _StencilBits;
				AccumBits = _AccumBits;
			}
		}

		public class UnsupportedPixelFormatException : Exception
		{
			public UnsupportedPixelFormatException() : base() { }
			/// <summary>
			/// Appends the requested bit depths to the message, e.g. "No GL context (ColorBits:32
			/// DepthBits:24 StencilBits:8 AccumBits:0)".
			/// </summary>
			public UnsupportedPixelFormatException(string message, int colorBits, int depthBits, int stencilBits, int accumBits) : base(message + " (ColorBits:" + colorBits + " DepthBits:" + depthBits + " StencilBits:" + stencilBits + " AccumBits:" + accumBits + ")") { }
		}

		/// <summary>
		/// Lists the pixel formats of the control's window that are main-plane, RGBA, draw to a
		/// window and support OpenGL. DescribePixelFormat returns the highest format index, so its
		/// first result becomes the loop bound. If it fails (returns 0 or less), the loop stops and
		/// whatever was collected is returned.
		/// </summary>
		public static PixelFormat[] GetSupportedPixelFormats(Control Control)
		{
			List<PixelFormat> out_ = new List<PixelFormat>();
			IntPtr hDC = gl.GetDC(Control.Handle);
			gl.PFDFlags requiredFlags = gl.PFDFlags.DrawToWindow | gl.PFDFlags.SupportOpenGL;
			// max starts at int.MaxValue only until the first DescribePixelFormat call replaces it
			// with the real count.
			for (int max = int.MaxValue, iPixelFormat = 1; iPixelFormat <= max; iPixelFormat++)
			{
				gl.PIXELFORMATDESCRIPTOR PixelFormatDescriptor = new gl.PIXELFORMATDESCRIPTOR();
				max = gl.DescribePixelFormat(
					hDC,
					iPixelFormat,
					(uint)Marshal.SizeOf(PixelFormatDescriptor),
					ref PixelFormatDescriptor
				);
				if(max <= 0)
					break;

				if (PixelFormatDescriptor.iLayerType != gl.PFDLayerType.MainPlane)
					continue;
				if (PixelFormatDescriptor.iPixelType != gl.PFDPixelType.RGBA)
					continue;
				if ((PixelFormatDescriptor.dwFlags & requiredFlags) != requiredFlags)
					continue;
				out_.Add(new PixelFormat(
					iPixelFormat,
					(PixelFormatDescriptor.dwFlags & gl.PFDFlags.DoubleBuffer) != 0,
					PixelFormatDescriptor.cColorBits,
					PixelFormatDescriptor.cDepthBits,
					PixelFormatDescriptor.cStencilBits,
					PixelFormatDescriptor.cAccumBits
				));
			}
			gl.ReleaseDC(Control.Handle, hDC);
			return out_.ToArray();
		}

		/// <summary>
		/// Counts RenderContext constructions that ran on a thread other than the first one
		/// recorded.
		/// </summary>
		public static volatile int bad = 0;

		public readonly IntPtr hWnd;

		public readonly int ColorBits, DepthBits, StencilBits, AccumBits;

		/// <summary>
		/// Throws InvalidOperationException for a missing or dead window or when no device context
		/// is available. Throws UnsupportedPixelFormatException when no format matches or no
		/// context can be created. Anything made after the DC is acquired is released only through
		/// Dispose.
		/// </summary>
		public RendererBase(IntPtr _hWnd, int _ColorBits, int _DepthBits, int _StencilBits, int _AccumBits, bool vsync)
		{
			hWnd = _hWnd;
			ColorBits = _ColorBits;
			DepthBits = _DepthBits;
			StencilBits = _StencilBits;
			AccumBits = _AccumBits;

			if (hWnd == IntPtr.Zero || gl.IsWindow(hWnd) == 0)
				throw new InvalidOperationException("HWND is invalid");

			_hDC = gl.GetDC(hWnd);
			if (_hDC == IntPtr.Zero)
				throw new InvalidOperationException("Cannot get HDC");

			gl.PIXELFORMATDESCRIPTOR Pfd = new gl.PIXELFORMATDESCRIPTOR();
			// Win32 expects nSize and nVersion to describe the descriptor structure before it is
			// used in format calls.
			Pfd.nSize = (ushort)Marshal.SizeOf(Pfd);
			Pfd.nVersion = 1;
			Pfd.dwFlags |= gl.PFDFlags.DrawToWindow;
			Pfd.dwFlags |= gl.PFDFlags.SupportOpenGL;
			// With no depth bits requested, DepthDontCare lets ChoosePixelFormat return formats
			// with or without a depth buffer.
			if (DepthBits == 0)
				Pfd.dwFlags |= gl.PFDFlags.DepthDontCare;
			Pfd.dwFlags |= gl.PFDFlags.DoubleBuffer;
			Pfd.iPixelType = gl.PFDPixelType.RGBA;
			Pfd.cColorBits = (byte)ColorBits;
			// Per-channel sizes and shifts stay zero; only the total colour, accumulation, depth
			// and stencil bit counts are requested.
			Pfd.cRedBits = 0;
			Pfd.cRedShift = 0;
			Pfd.cGreenBits = 0;
			Pfd.cGreenShift = 0;
			Pfd.cBlueBits = 0;
			Pfd.cBlueShift = 0;
			Pfd.cAlphaBits = 0;
			Pfd.cAlphaShift = 0;
			Pfd.cAccumBits = (byte)AccumBits;
			Pfd.cAccumRedBits = 0;
			Pfd.cAccumGreenBits = 0;
			Pfd.cAccumBlueBits = 0;
			Pfd.cAccumAlphaBits = 0;
			Pfd.cDepthBits = (byte)DepthBits;
			Pfd.cStencilBits = (byte)StencilBits;
			Pfd.cAuxBuffers = 0;
			Pfd.iLayerType = gl.PFDLayerType.MainPlane;
			Pfd.bReserved = 0;
			Pfd.dwLayerMask = 0;
			Pfd.dwVisibleMask = 0;
			Pfd.dwDamageMask = 0;

			// A null context makes no GL context current on this thread before the format is
			// chosen and set.
			gl.wMakeCurrent(_hDC, IntPtr.Zero);
			int idx = gl.ChoosePixelFormat(_hDC, ref Pfd);
			if (idx == 0)
				throw new UnsupportedPixelFormatException("No pixel format index", ColorBits, DepthBits, StencilBits, AccumBits);

			// DepthDontCare is removed before the descriptor is passed to SetPixelFormat.
			Pfd.dwFlags &= ~gl.PFDFlags.DepthDontCare;
			gl.SetPixelFormat(_hDC, idx, ref Pfd);
			// Context creation is tried a second time, after setting the pixel format again,
			// before giving up.
			_hGLRC = gl.wCreateContext(_hDC);
            if (_hGLRC == IntPtr.Zero)
            {
                gl.SetPixelFormat(_hDC, idx, ref Pfd);
                _hGLRC = gl.wCreateContext(_hDC);
            }
            if (_hGLRC == IntPtr.Zero)
				throw new UnsupportedPixelFormatException("No GL context", ColorBits, DepthBits, StencilBits, AccumBits);

			// Promote OpenGL context to OpenGL 3.1
			IntPtr new_hGLRC = IntPtr.Zero;
			// wglCreateContextAttribsARB is an extension entry point and needs a current context
			// to be loaded, so the legacy context is made current for InitExtensions and the call.
			// The attribute list asks for version 3.1 with no flags and ends with a 0 terminator.
			using (Context)
			{
				gl.InitExtensions();

				unsafe
				{
					int* attrBase = stackalloc int[] {
						WGL_CONTEXT_MAJOR_VERSION_ARB, 3,
						WGL_CONTEXT_MINOR_VERSION_ARB, 1,
						WGL_CONTEXT_FLAGS_ARB, 0,
						0,
					};

					new_hGLRC = gl.wglCreateContextAttribsARB(_hDC, IntPtr.Zero, new IntPtr(attrBase));
				}
			}

			// On failure the legacy context is kept and only a warning is logged; on success the
			// legacy context is deleted and the new one takes its place.
			if (new_hGLRC == IntPtr.Zero)
				Log.Warning("Could not create OpenGL 3.1 context. stuff might not work");
			else
			{
				gl.wDeleteContext(_hGLRC);
				_hGLRC = new_hGLRC;
			}


			// Context reads _hGLRC each time, so this block runs in the newer context when one was
			// created.
			using (Context)
			{
				string version = gl.GetString(GL_VERSION);
				string glslversion = gl.GetString(GL_SHADING_LANGUAGE_VERSION);

				unsafe
				{
					int major;
					gl.GetIntegerv(GL_MAJOR_VERSION, new IntPtr(&major));
					int minor;
					gl.GetIntegerv(GL_MINOR_VERSION, new IntPtr(&minor));
				}

				// Prefix matching ignores case, so "NVIDIA Corporation" gives NVIDIA, an "ATI"
				// prefix gives AMD and an "Intel" prefix gives Intel.
				string vendor = gl.GetString(GL_VENDOR);
				if (!string.IsNullOrEmpty(vendor))
				{
					bool isAMD = vendor.StartsWith("ATI", StringComparison.InvariantCultureIgnoreCase);
					bool isNV = vendor.StartsWith("NVIDIA", StringComparison.InvariantCultureIgnoreCase);
					bool isINTEL = vendor.StartsWith("Intel", StringComparison.InvariantCultureIgnoreCase);

					if (isAMD)
						CardManufacturer = CardManufacturerType.AMD;
					else if (isNV)
						CardManufacturer = CardManufacturerType.NVIDIA;
					else if (isINTEL)
						CardManufacturer = CardManufacturerType.Intel;
				}



				// A swap interval of 1 waits for vertical blank on each buffer swap; 0 doesn't
				// wait.
				gl.wglSwapIntervalEXT(vsync ? 1 : 0);

				gl.ClearColor(0, 0, 0, 1);
				gl.ClearDepth(1.0d);

				// Uploaded pixel rows are expected to start on 4-byte boundaries; rows of 32-bit
				// pixels always meet this.
				gl.PixelStorei(GL_UNPACK_ALIGNMENT, 4);

				// Faces wound clockwise count as front faces, and back faces are culled.
				gl.Enable(GL_CULL_FACE);
				gl.CullFace(GL_BACK);
				gl.FrontFace(GL_CW);

				// Other initialization stuff
				gl.Hint(GL_PERSPECTIVE_CORRECTION_HINT, GL_NICEST);
				gl.ShadeModel(GL_SMOOTH);
				// Defaults for fixed-function drawing: standard alpha blending, alpha test that
				// drops fully transparent fragments, vertex colour feeding the diffuse material,
				// depth test with less-or-equal, and textures modulated by the vertex colour.
				gl.Enable(GL_BLEND);
				gl.BlendFunc(GL_SRC_ALPHA, GL_ONE_MINUS_SRC_ALPHA);
				gl.Enable(GL_COLOR_MATERIAL);
				gl.ColorMaterial(GL_FRONT_AND_BACK, GL_DIFFUSE);
				gl.Enable(GL_ALPHA_TEST);
				gl.AlphaFunc(GL_GREATER, 0);
				gl.Disable(GL_LIGHTING);
				gl.Enable(GL_DEPTH_TEST);
				gl.Enable(GL_TEXTURE_2D);
				gl.TexEnvf(GL_TEXTURE_ENV, GL_TEXTURE_ENV_MODE, GL_MODULATE);
				gl.DepthFunc(GL_LEQUAL);
				gl.Disable(GL_NORMALIZE);

				unsafe
				{
					float maxanisio;
					// Saves the driver's maximum anisotropy for texture setup elsewhere.
					gl.GetFloatv(GL_MAX_TEXTURE_MAX_ANISOTROPY, new IntPtr(&maxanisio));
					AnisotropicFilter = maxanisio;
				}

				// Eye framebuffers exist only in VR modes and use 8-bit resolve textures instead
				// of float ones.
				if (Program.VR || Program.FakeVR)
                {
					leftfbo = new NormalFBO(false);
					rightfbo = new NormalFBO(false);
				}

				gl.Enable(GL_LINE_SMOOTH);
				gl.Disable(GL_POLYGON_SMOOTH);
				gl.Hint(GL_LINE_SMOOTH_HINT, GL_NICEST);
				
				// Overrides run with the context current but before _TexMan is created, so TexMan
				// is still null inside LoadTextures.
				LoadTextures();
			}

			_TexMan = new TextureManager(this);
		}

		/// <summary>
		/// Only ids in this list can be deleted by DestroyTexture; every texture created in this
		/// class is added here.
		/// </summary>
		public List<uint> AllocatedTextureIDs = new List<uint>();

		/// <summary>
		/// Pairs a text descriptor with the DPI it was rendered at, with value equality and hashing
		/// over both parts. GetStringTexture uses it only to carry those two values into
		/// TextGenerator.RenderString.
		/// </summary>
		class TextDescriptorComplete : IEquatable<TextDescriptorComplete>
		{
			public TextDescriptor Text;
			public Vec2 Dpi;

			public TextDescriptorComplete(TextDescriptor _Text, Vec2 _Dpi)
			{
				Text = _Text;
				Dpi = _Dpi;
			}

			public override int GetHashCode()
			{
				return Text.GetHashCode() + Dpi.GetHashCode();
			}

			public bool Equals(TextDescriptorComplete o)
			{
				if (o == null)
					return false;

				if (!Text.Equals(o.Text) || Dpi != o.Dpi)
					return false;
				return true;
			}

			public override bool Equals(object obj)
			{
				return Equals(obj as TextDescriptorComplete);
			}
		}

		/// <summary>
		/// SizeMM is the size of the text bounds in millimetres at the renderer's DPI. TexCoords is
		/// the text bounds as a 0–1 fraction of the bitmap, because the bitmap can be larger than
		/// the text.
		/// </summary>
		public class RenderedStringTexture
		{
			public uint Texture = 0;
			public int TextureWidthPix = 0;
			public int TextureHeightPix = 0;
			public Vec2 SizeMM;
			public Box2 TexCoords;
		}

		/// <summary>
		/// Renders the text to a bitmap and uploads it as a new texture on every call, with no
		/// lookup of earlier results. Returns null when rendering fails or no texture id can be
		/// generated. The caller owns the returned texture: DrawText queues it for deletion, while
		/// GetMaximumIndex and DrawTextBlock delete theirs at once.
		/// </summary>
		public unsafe RenderedStringTexture GetStringTexture(TextDescriptor td)
		{
			RenderedStringTexture out_ = null;
			TextDescriptorComplete tdc = new TextDescriptorComplete(td, Dpi);
			TextGenerator.RenderedString RS = TextGenerator.RenderString(tdc.Text, tdc.Dpi);
			if (RS != null)
			{
				uint Texture = 0;
				int TextureWidthPix = RS.BMP.Width;
				int TextureHeightPix = RS.BMP.Height;
				// 32bpp ARGB pixels sit in memory as B,G,R,A bytes, which is why the upload below
				// uses GL_BGRA.
				System.Drawing.Imaging.BitmapData bmpdata = RS.BMP.LockBits(new Rectangle(0, 0, TextureWidthPix, TextureHeightPix),
						System.Drawing.Imaging.ImageLockMode.ReadOnly,
						System.Drawing.Imaging.PixelFormat.Format32bppArgb);

				using (Context)
				{
					uint x;
					gl.GenTextures(1, new IntPtr(&x));
					Texture = x;
					if (Texture == 0)
					{
						Log.Warning("GetStringTexture can't allocate tex?");

						gl.ReportError();

						RS.BMP.UnlockBits(bmpdata);
						return null;
					}

					AllocatedTextureIDs.Add(Texture);
					BindTexture(Texture);
					gl.TexParameteri(GL_TEXTURE_2D, GL_TEXTURE_MIN_FILTER, (int)GL_LINEAR);
					gl.TexParameteri(GL_TEXTURE_2D, GL_TEXTURE_MAG_FILTER, (int)GL_LINEAR);
					gl.TexParameteri(GL_TEXTURE_2D, GL_TEXTURE_WRAP_S, (int)GL_REPEAT);
					gl.TexParameteri(GL_TEXTURE_2D, GL_TEXTURE_WRAP_T, (int)GL_REPEAT);

					// Internal format 4 is the legacy four-component form; the locked bitmap rows
					// go straight from Scan0.
					gl.TexImage2D(
					GL_TEXTURE_2D,          // 2D texture
					0,                         // mipmap level
					4,                 // internalformat 
					TextureWidthPix,
					TextureHeightPix,
					0,                         // border
					GL_BGRA,                         // format
					GL_UNSIGNED_BYTE,         // type
					bmpdata.Scan0);

					// Dictionary.Add throws if the id is already present; that exception is
					// swallowed so the existing entry is kept. A 200×40 bitmap is recorded as
					// 32000 bytes.
					try
					{
						TextureSizesMap.Add(Texture, (uint)(TextureWidthPix * TextureHeightPix * 4));
					}
					catch (Exception)
					{

					}
					BindTexture(0);
				}

				RS.BMP.UnlockBits(bmpdata);

				out_ = new RenderedStringTexture();

				// TexCoords divides the text bounds by the bitmap size; bounds (2,3)–(198,37) on a
				// 200×40 bitmap become (0.01,0.075)–(0.99,0.925).
				Vec2 texSize = new Vec2(RS.BMP.Width, RS.BMP.Height);
				out_.Texture = Texture;
				out_.TextureWidthPix = RS.BMP.Width;
				out_.TextureHeightPix = RS.BMP.Height;
				out_.SizeMM = RS.TextBounds.Size.PixToMM(Dpi);
				out_.TexCoords = RS.TextBounds.DivComps(texSize);

				RS.BMP.Dispose();
			}

			return out_;
		}


		/// <summary>
		/// Uses the descriptor's own alignment horizontally and centres vertically.
		/// </summary>
		public void DrawText(TextDescriptor td, Box2 rc, Color4 clr)
		{
			DrawText(td, rc, td.Alignment, System.Drawing.StringAlignment.Center, clr);
		}

		/// <summary>
		/// Textures drawn by DrawText wait here until CleanupPreviousStringTextures, which
		/// DestroyTextures also calls, deletes them. Until then they keep adding to
		/// TextureSizesMap.
		/// </summary>
		List<RenderedStringTexture> StringsToCleanup = new List<RenderedStringTexture>();

		public void CleanupPreviousStringTextures()
        {
			foreach(var s in StringsToCleanup)
            {
				DestroyTexture(s.Texture);
            }
			StringsToCleanup.Clear();
        }

		/// <summary>
		/// Renders td to a fresh texture, fits its millimetre size into rc with the given
		/// alignment, and draws it as one immediate-mode quad through the current transform. The
		/// texture is queued for later deletion instead of being deleted here. Returns without
		/// drawing when rc has no area or rendering fails.
		/// </summary>
		public void DrawText(TextDescriptor td, Box2 rc, StringAlignment hAlign, StringAlignment vAlign, Color4 clr)
		{
			if (!rc.HasArea)
				return;

			TextDescriptor td2 = td;

			var cachedTex = GetStringTexture(td2);
            if (cachedTex == null)
            {
				return;
			}

			rc = TextGenerator.BuildRenderRectMM(rc, cachedTex.SizeMM, hAlign, vAlign);

			BindTexture(cachedTex.Texture);
			// The colour goes through GetPresentationColor, so saturation and inversion settings
			// apply to text.
			gl.Color(GetPresentationColor(clr));
			gl.Begin(GL_QUADS);
			gl.TexCoord2d(cachedTex.TexCoords.Left, cachedTex.TexCoords.Top);
			gl.Vertex2d(rc.Left, rc.Top);
			gl.TexCoord2d(cachedTex.TexCoords.Right, cachedTex.TexCoords.Top);
			gl.Vertex2d(rc.Right, rc.Top);
			gl.TexCoord2d(cachedTex.TexCoords.Right, cachedTex.TexCoords.Bottom);
			gl.Vertex2d(rc.Right, rc.Bottom);
			gl.TexCoord2d(cachedTex.TexCoords.Left, cachedTex.TexCoords.Bottom);
			gl.Vertex2d(rc.Left, rc.Bottom);
			gl.End();

			NumTexturedQuads++;

			StringsToCleanup.Add(cachedTex);
		}

		/// <summary>
		/// Returns the exclusive end index of the next line that starts at startIndex. A line ends
		/// just after a newline, which is included, or just before the first character that makes
		/// the rendered prefix wider than rc. Example: for "ab\ncd" from 0, "a" and "ab" are
		/// measured, then the newline at index 2 gives 3. If "abc" fits but "abcd" doesn't, the
		/// result is 3.
		/// </summary>
		public int GetMaximumIndex(int startIndex, TextDescriptor td, Box2 rc, Vec2 SizeMM, StringAlignment hAlign, StringAlignment vAlign)
		{
			// An empty remainder, when startIndex equals the length, returns 0; a startIndex past
			// the end makes Substring throw.
			if (td.Text.Substring(startIndex).Length == 0)
				return 0;

			if(startIndex > (td.Text.Length - 1))
            {
				return td.Text.Length - 1;
            }

			// A line that starts with a newline is just that one character.
			if ((startIndex + 1) <= (td.Text.Length) && (td.Text.Substring(startIndex, 1)).CompareTo("\n") == 0)
				return startIndex + 1;

			int currentIndex = startIndex;
			while (currentIndex < td.Text.Length)
			{
				currentIndex++;
				if ((td.Text.Substring(currentIndex - 1, 1)).CompareTo("\n") == 0)
					return currentIndex;

				string subStr = td.Text.Substring(startIndex, currentIndex - startIndex);

				// Each longer prefix is rendered with the same font and style only to measure it;
				// the texture is deleted straight after.
				var rstFinder = GetStringTexture(new TextDescriptor(subStr, td.Font, td.Style, td.Alignment, td.CharacterHeightMM, td.DropShadowMM, td.Keep));
                if(rstFinder == null)
                {
					return td.Text.Length - 1;
                }

				Box2 newText = TextGenerator.BuildRenderRectMM(rc, rstFinder.SizeMM, hAlign, vAlign);
				DestroyTexture(rstFinder.Texture);

				if (newText.Width > rc.Width)
				{
					// Max keeps at least one character per line, so a single character wider than
					// rc still makes progress.
					return Math.Max(currentIndex - 1, startIndex + 1);
				}
			}

			// The whole remainder fitted, so the line runs to the end of the text.
			return currentIndex;
		}
		
		/// <summary>
		/// Renders the full text once and returns if that fails; that texture is deleted at once.
		/// It then draws line after line with GetMaximumIndex and DrawText. Line n is placed at
		/// rc.Top + n × spacing with its height reduced by the same amount; with spacing 5, the
		/// third line starts 10 below rc.Top.
		/// </summary>
		public void DrawTextBlock(TextDescriptor td, Box2 rc, double spacing, StringAlignment hAlign, StringAlignment vAlign, Color4 clr)
		{
			if (!rc.HasArea)
				return;

			var cachedTex = GetStringTexture(td);
			if (cachedTex == null)
			{
				return;
			}
			DestroyTexture(cachedTex.Texture);

			int startIndex = 0;
			int endIndex = 0;
            int count = 0;
            while (startIndex < td.Text.Length)
            {
				Box2 textPos = Box2.At(new Vec2(rc.Left, rc.Top + (count * spacing)), new Vec2(rc.Width, rc.Height - (count * spacing)));
                endIndex = GetMaximumIndex(startIndex, td, rc, cachedTex.SizeMM, hAlign, vAlign);
                // The drawn substring includes any trailing newline that ended the line.
                DrawText(new TextDescriptor(td.Text.Substring(startIndex, endIndex - startIndex), td.Font, td.Style, td.Alignment, td.CharacterHeightMM, td.DropShadowMM, td.Keep), textPos, hAlign, vAlign, clr);
                startIndex = endIndex;
                count++;
            }
		}

		/// <summary>
		/// Starts at 96×96 and is replaced by SetupViewport.
		/// </summary>
		Vec2 _Dpi = new Vec2(96, 96);
		public Vec2 Dpi
		{
			get
			{
				// A NaN axis falls back to 96, and the fallback is written back into _Dpi so later
				// reads see it.
				if (double.IsNaN(_Dpi.x))
					_Dpi.x = 96;
				if (double.IsNaN(_Dpi.y))
					_Dpi.y = 96;

				return _Dpi;
			}
		}

		/// <summary>
		/// 1 leaves colours unchanged; values below 1 blend them toward gray in
		/// GetPresentationColor.
		/// </summary>
		public double ColorSaturation = 1;

		/// <summary>
		/// Debug draws, FillPolygon(Poly3) and FillRectangleGradient pass colours straight to
		/// gl.Color, so these adjustments don't reach them.
		/// </summary>
		public Color4 GetPresentationColor(Color4 clr)
		{
			if (ColorSaturation < 1)
			{
				// Gray is a weighted sum of the channels, clamped at 1; pure red gives 0.21. The
				// colour is then interpolated between that gray and the original by
				// ColorSaturation, keeping the original alpha.
				double gray = clr.r * 0.21 + clr.g * 0.71 + clr.b * 0.07;
				if (gray > 1)
					gray = 1;
				clr = MathLib.InterpolateLinear(new Color4(gray, gray, gray), clr, ColorSaturation).alphad(clr.a);
			}

			// Inversion runs after desaturation and leaves alpha unchanged.
			if(ColorInvert)
            {
				clr.r = 1 - clr.r;
				clr.g = 1 - clr.g;
				clr.b = 1 - clr.b;
            }

			return clr;
		}

		public NormalFBO leftfbo, rightfbo;
		public bool ColorInvert = false;
		/// <summary>
		/// DPI is pixels per millimetre times 25.4 millimetres per inch; 1920 pixels across 508 mm
		/// gives 96.
		/// </summary>
		public virtual void SetupViewport(System.Drawing.Rectangle windowClient, Box2 displayRCMM)
		{
			_Dpi = new Vec2(windowClient.Size).DivComps(displayRCMM.Size) * 25.4;
		}

		public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
		~RendererBase() { Dispose(false); }
		public virtual void Process(double dt) { }

		private bool _Disposed = false;
		public bool Disposed { get { return _Disposed; } }
		/// <summary>
		/// Runs once. On an explicit Dispose it first destroys the texture manager's textures.
		/// Then, if both handles exist, it cleans up every FBO and the remaining textures with the
		/// context current. It then deletes the context and releases the DC if the window still
		/// exists. From the finalizer, with disposing false, the GL cleanup still runs, on the
		/// finalizer thread.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (_Disposed)
				return;

			if (disposing)
			{
				if (_TexMan != null)
				{
					_TexMan.DestroyAllTextures();
					_TexMan = null;
				}
			}

			if (_hDC != IntPtr.Zero && _hGLRC != IntPtr.Zero)
			{
				using (Context)
				{
					if (shadowdepthfbo != null)
						shadowdepthfbo.Cleanup(this);
					if (emissivefbo != null)
						emissivefbo.Cleanup(this);
					if (bloomscratch != null)
						bloomscratch.Cleanup(this);
					if(bloomscratch2 != null)
						bloomscratch2.Cleanup(this);
					if (leftfbo != null)
						leftfbo.Cleanup(this);
					if(rightfbo != null)
						rightfbo.Cleanup(this);
					// fbo and worldfbo are created by field initialisers, so they are cleaned
					// without a null check.
					worldfbo.Cleanup(this);
					fbo.Cleanup(this);

					DestroyTextures();
				}
			}

			// Under the gl wrapper's lock, it reports how many buffer ids are still recorded in
			// gl.bufferIDs when the renderer goes away.
			using (gl.bufferIDsCrit.Lock)
			{
				if (gl.bufferIDs.Count > 0)
					Log.Warning($"THERE ARE {gl.bufferIDs.Count} BUFFER IDS LEAKED");
			}
			
			if (_hGLRC != IntPtr.Zero)
			{
				gl.wDeleteContext(_hGLRC);
				_hGLRC = IntPtr.Zero;
			}

			if (_hDC != IntPtr.Zero)
			{
				// The DC is released only while the window still exists; the handle is cleared
				// either way.
				if (hWnd != IntPtr.Zero && gl.IsWindow(hWnd) != 0)
					gl.ReleaseDC(hWnd, _hDC);
				_hDC = IntPtr.Zero;
			}

			_Disposed = true;
		}

		/// <summary>
		/// An empty stack means the constructor's default blend (source alpha, one minus source
		/// alpha) is in effect.
		/// </summary>
		Stack<Blend> BlendModeStack = new Stack<Blend>();
		private void ApplyBlend(Blend b)
		{
			switch (b)
			{
				case Blend.Normal: gl.BlendFunc(GL_SRC_ALPHA, GL_ONE_MINUS_SRC_ALPHA); break;
				case Blend.Screen: gl.BlendFunc(GL_SRC_ALPHA, GL_ONE_MINUS_SRC_COLOR); break;
				case Blend.Multiply: gl.BlendFunc(GL_DST_COLOR, GL_ONE_MINUS_SRC_ALPHA); break;
				case Blend.Lighten: gl.BlendFunc(GL_SRC_ALPHA, GL_ONE); break;
			}
		}
		public void PushBlend(Blend b)
		{
			// The blend function is set only when it differs from the mode already on top; the
			// push always happens, so pops stay balanced.
			if (BlendModeStack.Count == 0 || BlendModeStack.Peek() != b) ApplyBlend(b);
			BlendModeStack.Push(b);
		}

		/// <summary>
		/// Re-applies the mode below only when it differs from the one popped. When the pop empties
		/// the stack, nothing is re-applied and the popped mode stays active in GL.
		/// </summary>
		public void PopBlend()
		{
			var old = BlendModeStack.Pop();
			if (BlendModeStack.Count != 0 && BlendModeStack.Peek() != old) ApplyBlend(BlendModeStack.Peek());
		}

		/// <summary>
		/// StencilCur is the stencil value that marks "inside" the current mask nesting. Each Set
		/// mode raises it by one after applying, and each Clear mode lowers it by one.
		/// </summary>
		Stack<Stencil> StencilModeStack = new Stack<Stencil>();
		int StencilCur = 0;

		/// <summary>
		/// Write modes (Set/Clear) turn colour writes off and increment or decrement the stencil
		/// where a fragment passes the depth test, comparing against StencilCur before the change.
		/// Draw modes keep the stencil and write colour. Example from StencilCur 0: SetNonzeroAlpha
		/// writes 1 where the stencil was 0 and raises StencilCur to 1; DrawIfSet then draws where
		/// it equals 1, and DrawIfClear where it equals 0.
		/// </summary>
		private void ApplyStencil(Stencil s)
		{
			if (s == Stencil.Off)
				gl.Disable(GL_STENCIL_TEST);

			// Checked before the caller pushes s, so this looks at the previous top; the test is
			// enabled whenever that stack was empty or its top was Off.
			if (StencilModeStack.Count == 0 || StencilModeStack.Peek() == Stencil.Off)
				gl.Enable(GL_STENCIL_TEST);

			if (s == Stencil.Off || s == Stencil.DrawIfSet || s == Stencil.DrawIfClear)
			{
				gl.StencilOp(GL_KEEP, GL_KEEP, GL_KEEP);
				gl.ColorMask(1, 1, 1, 1);
			}
			else
			{
				if (s == Stencil.SetNonzeroAlpha || s == Stencil.SetZeroAlpha)
					gl.StencilOp(GL_KEEP, GL_KEEP, GL_INCR);
				else
					gl.StencilOp(GL_KEEP, GL_KEEP, GL_DECR);
				gl.ColorMask(0, 0, 0, 0);
			}

			if (s == Stencil.Off)
				gl.StencilFunc(GL_ALWAYS, 0, 0xff);
			else if (s == Stencil.DrawIfClear)
				gl.StencilFunc(GL_EQUAL, StencilCur - 1, 0xff);
			else
				gl.StencilFunc(GL_EQUAL, StencilCur, 0xff);


			// The zero-alpha modes pass only fully transparent fragments, so the mask covers the
			// clear pixels; the other modes pass any alpha above 0. The GL_ALPHA_TEST enable is
			// changed only when AlphaOnlyStencil is set: on for zero-alpha modes, off for the
			// rest.
			if (s != Stencil.ClearZeroAlpha && s != Stencil.SetZeroAlpha)
			{
				if (AlphaOnlyStencil)
					gl.Disable(GL_ALPHA_TEST);
				gl.AlphaFunc(GL_GREATER, 0);
			}
			else
			{
				gl.AlphaFunc(GL_EQUAL, 0);
				if (AlphaOnlyStencil)
					gl.Enable(GL_ALPHA_TEST);
			}

			if (s == Stencil.SetZeroAlpha || s == Stencil.SetNonzeroAlpha )
				StencilCur++;
			else if( s == Stencil.ClearZeroAlpha || s == Stencil.ClearNonzeroAlpha)
				StencilCur--;
		}
		/// <summary>
		/// Applies first and pushes second, so ApplyStencil sees the stack as it was before this
		/// mode.
		/// </summary>
		public void PushStencil(Stencil b)
		{
			ApplyStencil(b);
			StencilModeStack.Push(b);
		}

		/// <summary>
		/// After popping, re-applies the mode now on top with Set and Clear swapped. Example:
		/// Push(SetNonzeroAlpha), Push(DrawIfSet), Pop applies ClearNonzeroAlpha at StencilCur 1
		/// and lowers it to 0. Redrawing the mask shape then decrements the stencil back. When the
		/// pop empties the stack, nothing is re-applied.
		/// </summary>
		public void PopStencil()
		{
			var old = StencilModeStack.Pop();
			if (StencilModeStack.Count > 0)
			{
				old = StencilModeStack.Peek();
				switch (old)
				{
					case Stencil.SetZeroAlpha: old = Stencil.ClearZeroAlpha; break;
					case Stencil.SetNonzeroAlpha: old = Stencil.ClearNonzeroAlpha; break;
					case Stencil.ClearZeroAlpha: old = Stencil.SetZeroAlpha; break;
					case Stencil.ClearNonzeroAlpha: old = Stencil.SetNonzeroAlpha; break;
				}
				ApplyStencil(old);
			}
		}

		public enum Blend
		{
			Normal,
			Screen,
			Multiply,
			Lighten
		};
		public enum Stencil
		{
			Off,
			DrawIfSet,
			DrawIfClear,
			SetZeroAlpha,
			SetNonzeroAlpha,
			ClearZeroAlpha,
			ClearNonzeroAlpha
		};


		/// <summary>
		/// uint.MaxValue means the binding is unknown, so the next BindTexture always reaches GL.
		/// Only the GL_TEXTURE_2D binding made through this method is tracked.
		/// </summary>
		uint BoundTexture = uint.MaxValue;
		public void BindTexture(uint texid)
		{
			if (texid == BoundTexture)
				return;
			BoundTexture = texid;
			gl.BindTexture(GL_TEXTURE_2D, texid);
		}

		/// <summary>
		/// Uses the legacy matrix stack: it moves to the rectangle's upper-left corner and rotates
		/// about the rectangle's centre by angle, given in radians and converted to degrees for
		/// gl.Rotated. The quad is then drawn at the origin with rc's size.
		/// </summary>
		public void DrawImage(uint texid, Box2 rc, double angle, Color4 clr)
		{
			gl.PushMatrix();
			gl.Translated(rc.UL.x, rc.UL.y, 0);
			gl.Translated(rc.Width / 2, rc.Height / 2, 0);
			gl.Rotated(angle * 180 / System.Math.PI, 0, 0, 1);
			gl.Translated(-rc.Width / 2, -rc.Height / 2, 0);


			BindTexture(texid);
			gl.Color(GetPresentationColor(clr));
			Box2 box = Box2.At(Vec2.Zero, rc.Size);

			gl.Begin(GL_QUADS);
			// Texture coordinates are inset by 0.01 from each edge, so with GL_REPEAT and linear
			// filtering the samples along the quad border draw less from the opposite edge of the
			// texture.
			gl.TexCoord2d(0.01, 0.01);
			gl.Vertex2d(box.Left, box.Top);
			gl.TexCoord2d(0.99, 0.01);
			gl.Vertex2d(box.Right, box.Top);
			gl.TexCoord2d(0.99, 0.99);
			gl.Vertex2d(box.Right, box.Bottom);
			gl.TexCoord2d(0.01, 0.99);
			gl.Vertex2d(box.Left, box.Bottom);
			gl.End();


			NumTexturedQuads++;
			gl.PopMatrix();
		}

		public void DrawImage(uint texid, Box2 rc)
		{
			DrawImage(texid, rc, Color4.white());
		}

		public void DrawImage(uint texid, Box2 rc, Color4 clr)
		{
			BindTexture(texid);
			gl.Color(GetPresentationColor(clr));
			gl.Begin(GL_QUADS);
			gl.TexCoord2d(0.01, 0.01);
			gl.Vertex2d(rc.Left, rc.Top);
			gl.TexCoord2d(0.99, 0.01);
			gl.Vertex2d(rc.Right, rc.Top);
			gl.TexCoord2d(0.99, 0.99);
			gl.Vertex2d(rc.Right, rc.Bottom);
			gl.TexCoord2d(0.01, 0.99);
			gl.Vertex2d(rc.Left, rc.Bottom);
			gl.End();
			NumTexturedQuads++;
		}

		/// <summary>
		/// Same as the plain DrawImage but with the v coordinates swapped, so the image appears
		/// upside down.
		/// </summary>
		public void DrawImageFlipped(uint texid, Box2 rc, Color4 clr)
		{
			BindTexture(texid);
			gl.Color(GetPresentationColor(clr));
			gl.Begin(GL_QUADS);
			gl.TexCoord2d(0.01, 0.99);
			gl.Vertex2d(rc.Left, rc.Top);
			gl.TexCoord2d(0.99, 0.99);
			gl.Vertex2d(rc.Right, rc.Top);
			gl.TexCoord2d(0.99, 0.01);
			gl.Vertex2d(rc.Right, rc.Bottom);
			gl.TexCoord2d(0.01, 0.01);
			gl.Vertex2d(rc.Left, rc.Bottom);
			gl.End();
			NumTexturedQuads++;
		}

		/// <summary>
		/// texrc gives the exact texture coordinates of the corners, with no inset.
		/// </summary>
		public void DrawImage(uint texid, Box2 rc, Color4 clr, Box2 texrc)
		{
			BindTexture(texid);
			gl.Color(GetPresentationColor(clr));
			gl.Begin(GL_QUADS);
			gl.TexCoord2d(texrc.Left, texrc.Top);
			gl.Vertex2d(rc.Left, rc.Top);
			gl.TexCoord2d(texrc.Right, texrc.Top);
			gl.Vertex2d(rc.Right, rc.Top);
			gl.TexCoord2d(texrc.Right, texrc.Bottom);
			gl.Vertex2d(rc.Right, rc.Bottom);
			gl.TexCoord2d(texrc.Left, texrc.Bottom);
			gl.Vertex2d(rc.Left, rc.Bottom);
			gl.End();
			NumTexturedQuads++;
		}

		/// <summary>
		/// Same as the plain DrawImage but with the u coordinates swapped, so the image appears
		/// mirrored left to right.
		/// </summary>
		public void DrawImageReversed(uint texid, Box2 rc, Color4 clr)
		{
			BindTexture(texid);
			gl.Color(GetPresentationColor(clr));
			gl.Begin(GL_QUADS);
			gl.TexCoord2d(0.99, 0.01);
			gl.Vertex2d(rc.Left, rc.Top);
			gl.TexCoord2d(0.01, 0.01);
			gl.Vertex2d(rc.Right, rc.Top);
			gl.TexCoord2d(0.01, 0.99);
			gl.Vertex2d(rc.Right, rc.Bottom);
			gl.TexCoord2d(0.99, 0.99);
			gl.Vertex2d(rc.Left, rc.Bottom);
			gl.End();
			NumTexturedQuads++;
		}

		/// <summary>
		/// Vertex colours are clr1 on the top edge and clr2 on the bottom edge, interpolated
		/// between them.
		/// </summary>
		public void DrawImageGradient(uint texid, Box2 rc, Color4 clr1, Color4 clr2)
		{
			BindTexture(texid);
			gl.Color(GetPresentationColor(clr1));
			gl.Begin(GL_QUADS);
			gl.TexCoord2d(0.01, 0.01);
			gl.Vertex2d(rc.Left, rc.Top);
			gl.TexCoord2d(0.99, 0.01);
			gl.Vertex2d(rc.Right, rc.Top);
			gl.Color(GetPresentationColor(clr2));
			gl.TexCoord2d(0.99, 0.99);
			gl.Vertex2d(rc.Right, rc.Bottom);
			gl.TexCoord2d(0.01, 0.99);
			gl.Vertex2d(rc.Left, rc.Bottom);
			gl.End();
			NumTexturedQuads++;
		}

		/// <summary>
		/// Counted up by DebugDrawPolygon; once it reaches leethaxframes, every further
		/// DebugDrawPolygon call returns without drawing. Nothing in this class resets it.
		/// </summary>
		public static ulong leethax = 0;
		public static ulong leethaxframes = 999999999;

		/// <summary>
		/// Returns the width that was set before, so callers can restore it afterwards.
		/// </summary>
		public float SetLineWidth(float width)
		{
			float oldwidth = 0;

			unsafe
			{
				gl.GetFloatv(GL_LINE_WIDTH, new IntPtr(&oldwidth));
			}

			gl.LineWidth(width);

			return oldwidth;
		}

		/// <summary>
		/// Each side is divided into 7 equal parts, and GL_LINES pairs the vertices so parts 1, 3,
		/// 5 and 7 of every side are drawn. That makes 32 vertices and 16 segments in total.
		/// Texturing is switched off for the draw and switched back on afterwards, whatever its
		/// state was before.
		/// </summary>
		public void DrawDottedRectangle(Box2 rc, Color4 clr)
		{
			gl.Disable(GL_TEXTURE_2D);
			gl.Color(GetPresentationColor(clr));
			gl.Enable(GL_LINE_STIPPLE);

			gl.Begin(GL_LINES);
			double xDist = rc.Width / 7;
			double yDist = rc.Height / 7;

			gl.Vertex2d(rc.Left, rc.Top);
			gl.Vertex2d(rc.Left + xDist, rc.Top);
			gl.Vertex2d(rc.Left + xDist * 2, rc.Top);
			gl.Vertex2d(rc.Left + xDist * 3, rc.Top);
			gl.Vertex2d(rc.Left + xDist * 4, rc.Top);
			gl.Vertex2d(rc.Left + xDist * 5, rc.Top);
			gl.Vertex2d(rc.Left + xDist * 6, rc.Top);

			gl.Vertex2d(rc.Right, rc.Top);
			gl.Vertex2d(rc.Right, rc.Top);
			gl.Vertex2d(rc.Right, rc.Top + yDist);
			gl.Vertex2d(rc.Right, rc.Top + yDist * 2);
			gl.Vertex2d(rc.Right, rc.Top + yDist * 3);
			gl.Vertex2d(rc.Right, rc.Top + yDist * 4);
			gl.Vertex2d(rc.Right, rc.Top + yDist * 5);
			gl.Vertex2d(rc.Right, rc.Top + yDist * 6);

			gl.Vertex2d(rc.Right, rc.Bottom);
			gl.Vertex2d(rc.Right, rc.Bottom);
			gl.Vertex2d(rc.Right - xDist, rc.Bottom);
			gl.Vertex2d(rc.Right - xDist * 2, rc.Bottom);
			gl.Vertex2d(rc.Right - xDist * 3, rc.Bottom);
			gl.Vertex2d(rc.Right - xDist * 4, rc.Bottom);
			gl.Vertex2d(rc.Right - xDist * 5, rc.Bottom);
			gl.Vertex2d(rc.Right - xDist * 6, rc.Bottom);

			gl.Vertex2d(rc.Left, rc.Bottom);
			gl.Vertex2d(rc.Left, rc.Bottom);
			gl.Vertex2d(rc.Left, rc.Bottom - yDist);
			gl.Vertex2d(rc.Left, rc.Bottom - yDist * 2);
			gl.Vertex2d(rc.Left, rc.Bottom - yDist * 3);
			gl.Vertex2d(rc.Left, rc.Bottom - yDist * 4);
			gl.Vertex2d(rc.Left, rc.Bottom - yDist * 5);
			gl.Vertex2d(rc.Left, rc.Bottom - yDist * 6);
			gl.Vertex2d(rc.Left, rc.Top);
			gl.End();
			gl.Disable(GL_LINE_STIPPLE);
			gl.Enable(GL_TEXTURE_2D);
		}

		/// <summary>
		/// Like the other untextured shape draws, it disables GL_TEXTURE_2D and then re-enables it
		/// unconditionally.
		/// </summary>
		public void DrawRectangle(Box2 rc, Color4 clr)
		{
			gl.Disable(GL_TEXTURE_2D);
			gl.Color(GetPresentationColor(clr));
			gl.Begin(GL_LINE_LOOP);
			gl.Vertex2d(rc.Left, rc.Top);
			gl.Vertex2d(rc.Right, rc.Top);
			gl.Vertex2d(rc.Right, rc.Bottom);
			gl.Vertex2d(rc.Left, rc.Bottom);
			gl.End();
			gl.Enable(GL_TEXTURE_2D);
		}

		public void DrawPoint(Vec2 v, Color4 clr)
		{
			gl.Disable(GL_TEXTURE_2D);
			gl.Color(GetPresentationColor(clr));
			gl.Begin(GL_POINTS);
			gl.Vertex2d(v.x, v.y);
			gl.End();
			gl.Enable(GL_TEXTURE_2D);
		}

		/// <summary>
		/// Produces 36 points at 10-degree steps from 0 to 350 degrees, each offset from c by new
		/// Vec2 of that angle in radians, scaled by rad.
		/// </summary>
		public static Poly2 GenerateCirclePoly(Vec2 c, double rad)
		{
			Poly2 ply2 = new Poly2();
			for (double i = 0; i < 360; i = i + 10)
				ply2.Add(c + new Vec2(MathLib.ToRad(i)) * rad);
			return ply2;
		}

		public void FillCircle(Vec2 c, double rad, Color4 clr)
		{
			FillPolygon(GenerateCirclePoly(c, rad), clr);
		}

		public void DrawCircle(Vec2 c, double rad, Color4 clr)
		{
			DrawPolygon(GenerateCirclePoly(c, rad), clr);
		}

		public void DrawPolygon(Poly2 poly, Color4 clr)
		{
			gl.Disable(GL_TEXTURE_2D);
			gl.Color(GetPresentationColor(clr));
			gl.Begin(GL_LINE_LOOP);
			foreach (Vec2 v in poly)
				gl.Vertex2d(v.x, v.y);
			gl.End();
			gl.Enable(GL_TEXTURE_2D);
		}

		public void DrawLine(Vec2 a, Vec2 b, Color4 clr)
		{
			gl.Disable(GL_TEXTURE_2D);
			gl.Color(GetPresentationColor(clr));
			gl.Begin(GL_LINES);
			gl.Vertex2d(a.x, a.y);
			gl.Vertex2d(b.x, b.y);
			gl.End();
			gl.Enable(GL_TEXTURE_2D);
		}

		public void DrawLine(Vec3 a, Vec3 b, Color4 clr)
		{
			gl.Disable(GL_TEXTURE_2D);
			gl.Color(GetPresentationColor(clr));
			gl.Begin(GL_LINES);
			gl.Vertex3d(a.x, a.y, a.z);
			gl.Vertex3d(b.x, b.y, b.z);
			gl.End();
			gl.Enable(GL_TEXTURE_2D);
		}

		/// <summary>
		/// Nesting depth of debug drawing. Only the outermost BeginDebugDraw saves all attributes
		/// and sets debug state, and only the matching outermost EndDebugDraw restores them. That
		/// lets DebugDrawBox call DebugDrawLine twelve times under a single push.
		/// </summary>
		int DebugDrawIndex = 0;
		public void BeginDebugDraw()
		{
			if (DebugDrawIndex == 0)
			{
				gl.PushAttrib(GL_ALL_ATTRIB_BITS);
				
				gl.Disable(GL_LIGHTING);
				gl.Disable(GL_TEXTURE_2D);
				gl.Disable(GL_CULL_FACE);

				gl.Disable(GL_DEPTH_TEST);
				gl.BlendFunc(GL_SRC_ALPHA, GL_ONE_MINUS_SRC_ALPHA);
				gl.ColorMaterial(GL_FRONT_AND_BACK, GL_AMBIENT_AND_DIFFUSE);
			}
			DebugDrawIndex++;
		}

		public void EndDebugDraw()
		{
			DebugDrawIndex--;
			if (DebugDrawIndex == 0)
				gl.PopAttrib();
		}
		
		/// <summary>
		/// clr supplies one colour per vertex and must have at least poly.Count entries.
		/// </summary>
		public void FillPolygonClrs(Poly3 poly, Color4[] clr)
		{
			BeginDebugDraw();
			// Depth testing is turned back on inside the debug section; the PopAttrib in
			// EndDebugDraw undoes it.
			gl.Enable(GL_DEPTH_TEST);
			gl.Begin(GL_POLYGON);
			for (int i = 0; i < poly.Count; i++)
			{
				gl.Color(clr[i]);
				gl.Vertex(poly[i]);
			}
			gl.End();
			EndDebugDraw();
		}

		public void FillPolygon(Poly3 poly, Color4 clr)
		{
			BeginDebugDraw();
			gl.Enable(GL_DEPTH_TEST);
			gl.Color(clr);
			gl.Begin(GL_POLYGON);
			foreach (Vec3 v in poly)
				gl.Vertex(v);
			gl.End();
			EndDebugDraw();
		}

		public void DebugFillPolygon(Poly3 poly, Color4 clr)
		{
			BeginDebugDraw();
			gl.Color(clr);
			gl.Begin(GL_POLYGON);
			foreach (Vec3 v in poly)
				gl.Vertex(v);
			gl.End();
			EndDebugDraw();
		}

		public void DebugDrawPolygon(Poly3 poly, Color4 clr)
		{
			leethax++;
			if (leethax >= leethaxframes)
				return;

			BeginDebugDraw();
			gl.Color(clr);
			gl.Begin(GL_LINE_LOOP);
			foreach (Vec3 v in poly)
				gl.Vertex(v);
			gl.End();
			EndDebugDraw();
		}

		public void DebugDrawBox(Box3 rc, Color4 clr)
		{
			BeginDebugDraw();
			DebugDrawLine(rc.ULB, rc.URB, clr);
			DebugDrawLine(rc.LLB, rc.LRB, clr);
			DebugDrawLine(rc.ULB, rc.LLB, clr);
			DebugDrawLine(rc.URB, rc.LRB, clr);

			DebugDrawLine(rc.ULF, rc.URF, clr);
			DebugDrawLine(rc.LLF, rc.LRF, clr);
			DebugDrawLine(rc.ULF, rc.LLF, clr);
			DebugDrawLine(rc.URF, rc.LRF, clr);

			DebugDrawLine(rc.ULB, rc.ULF, clr);
			DebugDrawLine(rc.URB, rc.URF, clr);
			DebugDrawLine(rc.LLB, rc.LLF, clr);
			DebugDrawLine(rc.LRB, rc.LRF, clr);
			EndDebugDraw();
		}

		public void DebugDrawLine(Vec3 a, Vec3 b, Color4 clr)
		{
			BeginDebugDraw();
			gl.Color(clr);
			gl.Begin(GL_LINES);
			gl.Vertex(a);
			gl.Vertex(b);
			gl.End();
			EndDebugDraw();
		}

		public void DebugDrawLine(Vec3 a, Vec3 b, Color4 clrA, Color4 clrB)
		{
			BeginDebugDraw();
			gl.Begin(GL_LINES);
			gl.Color(clrA);
			gl.Vertex(a);
			gl.Color(clrB);
			gl.Vertex(b);
			gl.End();
			EndDebugDraw();
		}

		/// <summary>
		/// Draws the capsule as wireframe by switching polygon mode to lines for the cylinder and
		/// both end spheres, then restoring fill mode.
		/// </summary>
		public void DebugDrawCapsule(Cap3 c, Color4 clr)
		{
			BeginDebugDraw();
			gl.Enable(GL_DEPTH_TEST);
			gl.PolygonMode(GL_FRONT_AND_BACK, GL_LINE);
			DebugDrawCylinder(c.Start, c.End, c.Radius, clr);
			DebugDrawSphere(c.Start, c.Radius, clr);
			DebugDrawSphere(c.End, c.Radius, clr);
			gl.PolygonMode(GL_FRONT_AND_BACK, GL_FILL);
			gl.Disable(GL_DEPTH_TEST);
			EndDebugDraw();
		}

		public void DebugDrawCylinder(Vec3 start, Vec3 end, double rad, Color4 clr)
		{
			DebugDrawCylinder(start, end, rad, rad, clr);
		}

		/// <summary>
		/// gluCylinder builds along +Z from the origin. The LookTo and translation matrix places
		/// that axis from start toward end, and the length is the distance between them. Each
		/// cylinder uses 10 slices and 10 stacks.
		/// </summary>
		public void DebugDrawCylinder(Vec3 start, Vec3 end, double startrad, double endrad, Color4 clr)
		{
			BeginDebugDraw();
			gl.GLUquadric quadObj = gl.uNewQuadric();

			gl.PushMatrix();

			Vec3 eye = Vec3.Zero;
			Vec3 center = (end - start).Unit;
			Vec3 up = ((end - start).Unit ^ Vec3.PosZ).Unit;

			gl.MultMatrix(Mat4.LookTo(eye, center, up) * Mat4.Translation(start));
			gl.Color(clr);
			gl.uCylinder(quadObj, startrad, endrad, (end - start).Magnitude, 10, 10);

			gl.PopMatrix();
			gl.uDeleteQuadric(quadObj);
			EndDebugDraw();
		}

		public void DebugDrawSphere(Vec3 pt, double rad, Color4 clr)
		{
			BeginDebugDraw();
			DrawSphere(pt, rad, clr);
			EndDebugDraw();
		}

		/// <summary>
		/// Unlike DebugDrawSphere, no debug state is set up; the sphere uses the current GL state,
		/// with 10 slices and 10 stacks around pt.
		/// </summary>
		public void DrawSphere(Vec3 pt, double rad, Color4 clr)
		{
			var quadObj = gl.uNewQuadric();

			gl.PushMatrix();
			gl.Translate(pt);
			gl.Color(clr);
			gl.uSphere(quadObj, rad, 10, 10);
			gl.PopMatrix();
			gl.uDeleteQuadric(quadObj);
		}

		/// <summary>
		/// The colour runs from left to right: both left corners use left and both right corners
		/// use right. The colours skip GetPresentationColor.
		/// </summary>
		public void FillRectangleGradient(Box2 rc, Color4 left, Color4 right)
		{
			gl.Disable(GL_TEXTURE_2D);
			gl.Color(left);
			gl.Begin(GL_QUADS);
			gl.Vertex2d(rc.Left, rc.Top);
			gl.Color(right);
			gl.Vertex2d(rc.Right, rc.Top);
			gl.Vertex2d(rc.Right, rc.Bottom);
			gl.Color(left);
			gl.Vertex2d(rc.Left, rc.Bottom);
			gl.End();
			gl.Enable(GL_TEXTURE_2D);
		}

		public void FillRectangle(Box2 rc, Color4 clr)
		{
			gl.Disable(GL_TEXTURE_2D);
			gl.Color(GetPresentationColor(clr));
			gl.Begin(GL_QUADS);
			gl.Vertex2d(rc.Left, rc.Top);
			gl.Vertex2d(rc.Right, rc.Top);
			gl.Vertex2d(rc.Right, rc.Bottom);
			gl.Vertex2d(rc.Left, rc.Bottom);
			gl.End();
			gl.Enable(GL_TEXTURE_2D);
		}

		/// <summary>
		/// A triangle fan from the first vertex fills convex polygons correctly; concave ones may
		/// not fill as expected.
		/// </summary>
		public void FillPolygon(Poly2 poly, Color4 clr)
		{
			gl.Disable(GL_TEXTURE_2D);
			gl.Color(GetPresentationColor(clr));
			gl.Begin(GL_TRIANGLE_FAN);
			foreach (Vec2 v in poly)
				gl.Vertex2d(v.x, v.y);
			gl.End();
			gl.Enable(GL_TEXTURE_2D);
		}


		/// <summary>
		/// The 14-byte BMP file header and the 40-byte info header laid out as one struct. Pack 2
		/// keeps it at 54 bytes, so bfSize sits at offset 2 just as it does in the file.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 2)]
		public struct BITMAPHEADER
		{
			public ushort bfType;
			public uint bfSize;
			public ushort bfReserved1;
			public ushort bfReserved2;
			public uint bfOffBits; //size of header
			public uint biSize; //size of header again
			public int biWidth;
			public int biHeight;
			public ushort biPlanes;
			public ushort biBitCount;
			public uint biCompression;
			public uint biSizeImage;
			public int biXPelsPerMeter;
			public int biYPelsPerMeter;
			public uint biClrUsed;
			public uint biClrImportant;
		};

		/// <summary>
		/// Public entry point; textures from it have no mipmaps.
		/// </summary>
		public uint TextureFromBMP_ARGB(byte[] bmpFileBytes)
		{
			return TextureFromBMP_ARGB(bmpFileBytes, false);
		}

		/// <summary>
		/// Returns 0 for null or too-short input, non-32-bit images, negative width, a pixel offset
		/// past the end, or pixel rows that don't fit in the bytes after the offset. Otherwise it
		/// returns a new tracked RGBA texture id.
		/// </summary>
		private unsafe uint TextureFromBMP_ARGB(byte[] bmpFileBytes, bool mipmaps)
		{
			if (bmpFileBytes == null)
				return 0;

			BITMAPHEADER* hdr = stackalloc BITMAPHEADER[] { new BITMAPHEADER() };

			if (bmpFileBytes.Length < Marshal.SizeOf(typeof(BITMAPHEADER)))
				return 0;

			Marshal.Copy(bmpFileBytes, 0, new IntPtr(hdr), Marshal.SizeOf(typeof(BITMAPHEADER)));

			if (hdr->biBitCount != 32)
				return 0;

			long widthPix = hdr->biWidth;
			long heightPix = Math.Abs((long)hdr->biHeight);
			// Rows are rounded up to a multiple of 4 bytes; at 32 bits that is exactly width × 4,
			// so a width of 100 gives 400 bytes. A 100×50 image at offset 54 therefore needs at
			// least 54 + 20000 bytes.
			long rowBytes = ((widthPix * 32 + 31) & ~31L) >> 3;
			if (widthPix < 0 || hdr->bfOffBits > bmpFileBytes.Length)
				return 0;
			if (heightPix != 0 && rowBytes > (bmpFileBytes.Length - hdr->bfOffBits) / heightPix)
				return 0;

			uint ret;

			fixed (byte* pinnedBMP = bmpFileBytes) // pin contents of bmp[]
			{
				var w = hdr->biWidth;
				int h;
				bool flip;
				// A positive biHeight means rows are stored bottom-up, so they are read in
				// reverse; a negative height means top-down and is read as is.
				if (hdr->biHeight < 0) { h = -hdr->biHeight; flip = false; }
				else { h = hdr->biHeight; flip = true; }

				gl.GenTextures(1, new IntPtr(&ret));
				AllocatedTextureIDs.Add(ret);

				BindTexture(ret);

				byte* pBitmapData = pinnedBMP + hdr->bfOffBits;
				int stride = (int)rowBytes; // rows are padded to 4-byte boundaries
				// Unmanaged staging buffer for the reordered pixels, freed after the upload.
				IntPtr memblock = Marshal.AllocHGlobal(w * h * 4);
				byte* pOut = (byte*)memblock;
				for (int row = 0; row < h; ++row)
				{
					// With flip set, output row r comes from source row h − 1 − r.
					byte* pRow = pBitmapData + stride * (flip ? (h - row - 1) : row);
					// Each pixel's bytes are written in R,G,B,A order to match the GL_RGBA upload
					// format.
					for (int pixel = 0; pixel < w; ++pixel)
					{
						// Bitmap is stored BGRA
						*(pOut++) = pRow[2];
						*(pOut++) = pRow[1];
						*(pOut++) = pRow[0];
						*(pOut++) = pRow[3];
						pRow += 4;
					}
				}

				gl.TexParameteri(GL_TEXTURE_2D, GL_TEXTURE_MIN_FILTER, (int)(mipmaps ? GL_LINEAR_MIPMAP_LINEAR : GL_LINEAR));
				gl.TexParameteri(GL_TEXTURE_2D, GL_TEXTURE_MAG_FILTER, (int)GL_LINEAR);
				gl.TexParameteri(GL_TEXTURE_2D, GL_TEXTURE_WRAP_S, (int)GL_REPEAT);
				gl.TexParameteri(GL_TEXTURE_2D, GL_TEXTURE_WRAP_T, (int)GL_REPEAT);

				int size = w * h * 4;
				if (mipmaps)
				{
					// The mipmap chain is estimated as one third extra: 256×256 is 262144 bytes
					// plus 87372, recorded as 349516.
					TextureSizesMap.Add(ret, (uint)(size + size * 0.3333));
					// gluBuild2DMipmaps uploads the base level and generates every smaller level
					// from it.
					gl.uBuild2DMipmaps(GL_TEXTURE_2D, 4, w, h, GL_RGBA, GL_UNSIGNED_BYTE, memblock);
				}
				else
				{
					TextureSizesMap.Add(ret, (uint)(double)(size));
					gl.TexImage2D(GL_TEXTURE_2D, 0, 4, w, h, 0,
								  GL_RGBA, GL_UNSIGNED_BYTE, memblock);
				}

				Marshal.FreeHGlobal(memblock);
			}

			return ret;
		}

		/// <summary>
		/// Ignores ids that were not created through this class or were already destroyed. It
		/// clears the bind cache if the id was bound, then deletes the texture with this renderer's
		/// context current.
		/// </summary>
		public unsafe void DestroyTexture(uint texID)
		{
			if (!AllocatedTextureIDs.Contains(texID))
				return;
			TextureSizesMap.Remove(texID);
			if (BoundTexture == texID)
				BoundTexture = uint.MaxValue;
			using (Context)
			{
				gl.DeleteTextures(1, new IntPtr(&texID));
			}
			AllocatedTextureIDs.Remove(texID);
		}


        /// <summary>
        /// Compiles a vertex shader, a fragment shader and an optional geometry shader from
        /// Shaders.Get sources and links them into one program. PushShader and PopShader call Setup
        /// and Finish to bind and unbind it. The base vertex layout is four planar float streams on
        /// attributes 0 to 3.
        /// </summary>
        public class ShaderBase
        {
            public readonly RendererBase Renderer;
            public readonly string Name;

            uint vertShader;
            uint fragShader;
            uint geoShader;
			protected uint program;

			public ShaderBase(RendererBase r, string name, string vertName, string fragName, string geoName = null)
            {
                Renderer = r;
                Name = name;

                string vertText = Shaders.Get(vertName);
                string fragText = Shaders.Get(fragName);
                // An empty geometry name or empty geometry source means no geometry stage is
                // attached.
                string geoText = string.IsNullOrEmpty(geoName) ? string.Empty : Shaders.Get(geoName);

				vertShader = gl.CreateShader(GL_VERTEX_SHADER, vertText);
				fragShader = gl.CreateShader(GL_FRAGMENT_SHADER, fragText);
				geoShader = string.IsNullOrEmpty(geoText) ? 0 : gl.CreateShader(GL_GEOMETRY_SHADER, geoText);

				List<uint> progs = new List<uint>();
				progs.Add(vertShader);
				progs.Add(fragShader);
				if (geoShader != 0)
					progs.Add(geoShader);
				program = gl.CreateProgram(progs.ToArray());
			}

            /// <summary>
            /// Four bytes per float, 14 floats per vertex (3 + 3 + 4 + 4); 6 vertices need 336
            /// bytes.
            /// </summary>
            public virtual int ExpectedVertexBufferBytes(int numverts)
            {
				return numverts *4* (3 + 3 + 4 + 4);
			}

			/// <summary>
			/// Running totals across all shaders: the number of setups, the time spent, and the
			/// name of every caller, which grows by one entry per call.
			/// </summary>
			public static int setupVBO = 0;
			public static double setupVBOtime = 0;
			public static List<string> setupVBOWho = new List<string>();

            /// <summary>
            /// Starts the offset at 0 and warns if the attributes consumed a different byte count
            /// than ExpectedVertexBufferBytes. A subclass can override either method to add
            /// streams, as long as both agree.
            /// </summary>
            public virtual void SetupVertexBuffer(string who, uint bufid, int numverts)
            {
				int offset = 0;
				SetupVertexBuffer(who, bufid, numverts, ref offset);

				if(offset != ExpectedVertexBufferBytes(numverts))
					Log.Warning("Imbalance of vertex buffer size and attrib offsets");
			}

			/// <summary>
			/// Each attribute points at the start of its whole stream, with stride 0 (tightly
			/// packed) and no normalisation. For 6 vertices, the offsets are 0, 72, 144 and 240,
			/// ending at 336. These match the first four streams of GetFullscreenQuad; its tangent
			/// and bitangent streams aren't mapped here.
			/// </summary>
			public virtual void SetupVertexBuffer(string who, uint bufid, int numverts, ref int offset)
			{
				setupVBO++;
				setupVBOWho.Add(who);
				PerfTimer sw = new PerfTimer();
				sw.Start();

				gl.BindBuffer(GL_ARRAY_BUFFER, bufid);

				gl.VertexAttribPointer(0, 3, GL_FLOAT, 0, 0, new IntPtr(offset));
				gl.EnableVertexAttribArray(0);
				offset += numverts * 4 * 3; //vec3

				gl.VertexAttribPointer(1, 3, GL_FLOAT, 0, 0, new IntPtr(offset));
				gl.EnableVertexAttribArray(1);
				offset += numverts * 4 * 3; //vec3

				gl.VertexAttribPointer(2, 4, GL_FLOAT, 0, 0, new IntPtr(offset));
				gl.EnableVertexAttribArray(2);
				offset += numverts * 4 * 4; //vec4

				gl.VertexAttribPointer(3, 4, GL_FLOAT, 0, 0, new IntPtr(offset));
				gl.EnableVertexAttribArray(3);
				offset += numverts * 4 * 4; //vec4

				sw.Stop();
				setupVBOtime += sw.Duration;
			}

			/// <summary>
			/// Disables the four arrays the base setup enabled and unbinds the array buffer.
			/// </summary>
			public virtual void FinishVertexBuffer()
            {
				PerfTimer sw = new PerfTimer();
				sw.Start();

				gl.DisableVertexAttribArray((uint)3);
				gl.DisableVertexAttribArray((uint)2);
				gl.DisableVertexAttribArray((uint)1);
				gl.DisableVertexAttribArray((uint)0);

				gl.BindBuffer(GL_ARRAY_BUFFER, 0);

				sw.Stop();
				setupVBOtime += sw.Duration;
			}

			public virtual void UpdateMatrices()
			{
				//nothing
			}

			public virtual void UpdateTextureEnable(bool enable)
			{
				//nothing
			}

			/// <summary>
			/// After binding the program, it pushes the renderer's current matrices and the pass's
			/// texture flag into it.
			/// </summary>
			public virtual void Setup(WorldRenderer.RenderPassInfo rpi)
			{
				gl.UseProgram(program);
				UpdateMatrices();
				UpdateTextureEnable(rpi.Textures);
			}

			public virtual void Finish()
			{
				gl.UseProgram(0);
			}

			/// <summary>
			/// Deletes the program and shaders with the owning renderer's context current, setting
			/// each id to 0 so a repeated call deletes nothing.
			/// </summary>
			public virtual void Cleanup()
			{
				using(Renderer.Context)
				{
					if (program != 0)
					{
						gl.DeleteProgram(program);
						program = 0;
					}

					if(fragShader != 0)
					{
						gl.DeleteShader(fragShader);
						fragShader = 0;
					}

					if(vertShader != 0)
					{
						gl.DeleteShader(vertShader);
						vertShader = 0;
					}

					if (geoShader != 0)
					{
						gl.DeleteShader(geoShader);
						geoShader = 0;
					}
				}
			}
		}
	}
}
