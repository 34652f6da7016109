using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Valvilio.Tests
{
	/// <summary>
	/// The platform layer under Mono: GL contexts through gl.cs and the native stand-ins, the
	/// shaders and images packed into assets.gob, and the message pump.
	/// </summary>
	public class PlatformTests
	{
		class ProbeRenderer : RendererBase
		{
			public ProbeRenderer(Control c) : base(c.Handle, 32, 16, 8, 0, false) { }
			protected override uint LoadTexture(string filename) { return 0; }
		}

		class ProbeShader : RendererBase.ShaderBase
		{
			public ProbeShader(RendererBase r, string vert, string frag, string geo)
				: base(r, vert, vert, frag, geo) { }
			public uint Program { get { return program; } }
		}

		static void OpenAssets()
		{
			if (Program.valvilioAssetsGOB == null)
				Program.valvilioAssetsGOB = new GOB(true, Program.AssetsGOBPath);
		}

		[Fact]
		public void GLContextClearsToColourAndReadsItBack()
		{
			using (Form form = new Form { ClientSize = new System.Drawing.Size(64, 64), ShowInTaskbar = false })
			using (ProbeRenderer r = new ProbeRenderer(form))
			{
				using (r.Context)
				{
					Assert.True(gl.SupportsShaders);
					gl.Viewport(0, 0, 64, 64);
					gl.ClearColor(0.25f, 0.5f, 0.75f, 1.0f);
					gl.Clear(gl.COLOR_BUFFER_BIT);
					byte[] px = new byte[4];
					unsafe
					{
						fixed (byte* p = px)
							gl.ReadPixels(10, 10, 1, 1, gl.RGBA, gl.UNSIGNED_BYTE, (IntPtr)p);
					}
					Assert.InRange(px[0], 63, 65);
					Assert.InRange(px[1], 127, 129);
					Assert.InRange(px[2], 190, 192);
					Assert.Equal(0u, gl.GetError());
				}
			}
		}

		/// <summary>
		/// Every program the game renderer builds (Renderer.cs) compiles and links from the
		/// shaders in assets.gob. A compile error would open a modal message box; a timer closes
		/// it and the test records it.
		/// </summary>
		[Fact]
		public void RendererShadersFromAssetsCompileAndLink()
		{
			OpenAssets();
			string[][] programs =
			{
				new[] { "basegeo.vert", "basegeo.frag" }, new[] { "geolight.vert", "geolight.frag" },
				new[] { "hdr.vert", "drawdepth.frag" }, new[] { "shadow.vert", "shadow.frag" },
				new[] { "renderdepthview.vert", "renderdepth.frag" },
				new[] { "renderdepthgeo.vert", "renderdepth.frag", "renderdepth.geo" },
				new[] { "hdr.vert", "hdr.frag" }, new[] { "hdr.vert", "bloom.frag" }, new[] { "hdr.vert", "simple.frag" },
				new[] { "hdr.vert", "gauss.frag" }, new[] { "emissive.vert", "emissive.frag" },
				new[] { "ceiling.vert", "ceiling.frag" }, new[] { "basegeo.vert", "horizon.frag" },
				new[] { "l33thax.vert", "l33thax.frag" }, new[] { "particles.vert", "particles.frag" },
			};
			List<string> boxes = new List<string>();
			using (Timer closer = new Timer { Interval = 50 })
			using (Form form = new Form { ClientSize = new System.Drawing.Size(32, 32), ShowInTaskbar = false })
			using (ProbeRenderer r = new ProbeRenderer(form))
			{
				closer.Tick += delegate
				{
					foreach (Form f in new List<Form>(System.Linq.Enumerable.Cast<Form>(Application.OpenForms)))
						if (f.GetType().Name == "MessageBoxForm")
						{
							boxes.Add(f.Text);
							f.Close();
						}
				};
				closer.Start();
				foreach (string[] p in programs)
				{
					using (r.Context)
					{
						ProbeShader s = new ProbeShader(r, p[0], p[1], p.Length > 2 ? p[2] : null);
						Assert.True(s.Program != 0, string.Join("+", p) + " did not link");
					}
				}
			}
			Assert.Empty(boxes);
		}

		/// <summary>
		/// The program's own files come from assets.gob through Resource.GetFile: the materials
		/// database that every level load reads, and the images the splash screen, the game
		/// renderer and the editor load, each of which must decode.
		/// </summary>
		[Fact]
		public void ResourceGetFileReadsAssetsFromTheGob()
		{
			OpenAssets();
			Assert.True(File.Exists(Program.AssetsGOBPath));
			using (Stream db = Resource.GetFile("materials.db"))
			{
				Assert.NotNull(db);
				NED.MaterialAttributeEditor.MaterialDB materials = new NED.MaterialAttributeEditor.MaterialDB();
				materials.Load(db);
				Assert.Equal("default", materials.Classes[0].Name);
			}
			List<string> images = new List<string> { "forcepenis.png", "youtube.png", "snowflake.png" };
			foreach (string prefix in new[] { "splash_", "xsplash_" })
			{
				foreach (string part in new[] { "top", "left", "right", "bottom" })
					images.Add(prefix + part + ".jpg");
				foreach (string state in new[] { "normal", "disabled", "highlight", "selected" })
					foreach (string button in new[] { "valvilio", "ned", "exit" })
						images.Add(prefix + state + "_" + button + ".jpg");
			}
			foreach (string bn in new[] { "BNSC", "BNSF", "BNED", "BNVX", "BNTH", "BNFR", "BNLT", "BNEX" })
				images.Add(bn + ".bmp");
			foreach (string name in images)
				using (System.Drawing.Bitmap bmp = Program.LoadAssetImage(name))
					Assert.True(bmp.Width > 0, name);
			Assert.Null(Resource.GetFile("no such asset.png"));
		}

		/// <summary>
		/// A 32-bit bitmap of odd width has rows of width × 4 bytes with no extra padding; every
		/// pixel lands in its place (file row 0 is the bottom row).
		/// </summary>
		[Fact]
		public void OddWidth32BitBitmapLoadsEveryPixelInPlace()
		{
			byte[] f = new byte[54 + 3 * 2 * 4];
			f[0] = (byte)'B';
			f[1] = (byte)'M';
			BitConverter.GetBytes(f.Length).CopyTo(f, 2);
			BitConverter.GetBytes(54).CopyTo(f, 10);
			BitConverter.GetBytes(40).CopyTo(f, 14);
			BitConverter.GetBytes(3).CopyTo(f, 18);
			BitConverter.GetBytes(2).CopyTo(f, 22);
			BitConverter.GetBytes((short)1).CopyTo(f, 26);
			BitConverter.GetBytes((short)32).CopyTo(f, 28);
			for (int i = 0; i < 6; i++)
			{
				f[54 + i * 4] = (byte)(i * 40);
				f[54 + i * 4 + 3] = 255;
			}
			using (System.Drawing.Bitmap bmp = ImageUtils.LoadBMP32(new MemoryStream(f)))
			{
				Assert.NotNull(bmp);
				for (int i = 0; i < 6; i++)
					Assert.Equal(i * 40, bmp.GetPixel(i % 3, 1 - i / 3).B);
			}
		}

		/// <summary>
		/// On Mono the game loop's message pump runs the Windows Forms queue instead of the Win32
		/// one, and returns.
		/// </summary>
		[Fact]
		public void MessagePumpDispatchesQueuedWorkAndReturns()
		{
			using (Form form = new Form { ShowInTaskbar = false })
			{
				IntPtr handle = form.Handle;
				bool ran = false;
				form.BeginInvoke(new Action(() => ran = true));
				Program.ProcessAllMessages(0, 0x1FF);
				Program.ProcessAllMessages(0x20F, 0xFFFF);
				Assert.True(ran);
			}
		}
	}
}
