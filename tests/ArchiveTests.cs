using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Valvilio.NED;
using Xunit;

namespace Valvilio.Tests
{
	public class ArchiveTests
	{
		static byte[] ReadAll(Stream s)
		{
			using (s)
			using (MemoryStream ms = new MemoryStream())
			{
				s.CopyTo(ms);
				return ms.ToArray();
			}
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void EditorWritesGobThatGameAndEditorReadBack(bool newForm)
		{
			string dir = TestData.NewTempDir();
			string oldProject = GlobalVars.ProjectDir;
			try
			{
				GlobalVars.ProjectDir = dir;
				byte[] wall = TestData.ColorMat(7), cmp = TestData.Cmp();
				string wallPath = TestData.WriteFile(dir, @"mat\wall.mat", wall);
				string cmpPath = TestData.WriteFile(dir, @"misc\cmp\dflt.cmp", cmp);
				string gobPath = Path.Combine(dir, "test.gob");
				// The editor adds files to an existing container, so start from an empty one.
				using (ContainerCreator c = newForm ? new GOB2Creator(gobPath) : new GOBCreator(gobPath))
				{
				}
				// The old form keeps file names only; the new one the path below the project folder.
				string wallName = newForm ? @"mat\wall.mat" : "wall.mat";
				string cmpName = newForm ? @"misc\cmp\dflt.cmp" : "dflt.cmp";
				using (ContainerFile cf = FileOperations.OpenContainer(gobPath))
				{
					Assert.IsType(newForm ? typeof(GOB2Directory) : typeof(GOBDirectory), cf);
					Assert.Empty(cf.Files);
					cf.AddFiles(new List<string> { wallPath, cmpPath });
					Assert.Equal(new[] { cmpName, wallName }.OrderBy(k => k), cf.Files.Keys.OrderBy(k => k));
					Assert.Equal(wall.Length, cf.Files[wallName].size);
					Assert.Equal(newForm, cf.Dirs.Contains(@"misc\cmp"));
					using (BaseFile f = cf.OpenFile(cmpName, 0))
						Assert.Equal(cmp, f.Read(f.Length));
				}
				using (GOB gob = new GOB(false, gobPath))
				{
					Assert.Equal(newForm, gob.IsNewForm);
					Assert.Equal(new[] { wallName, cmpName }, gob.ToArray());
					Assert.Equal(wall, ReadAll(gob[wallName.ToUpperInvariant()]));
					Assert.Equal(cmp, ReadAll(gob[gob.FindFile("DFLT.CMP")]));
					Assert.Null(gob["none.mat"]);
				}
			}
			finally
			{
				GlobalVars.ProjectDir = oldProject;
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void MatAndCmpBecomeBitmapsOfThePaletteColours()
		{
			// Only full light (level 63) shows the palette; index 5 keeps its colour in darkness too,
			// so it glows.
			Colormap cmp = new Colormap("test.cmp", new MemoryStream(TestData.Cmp(light: (l, i) => l == 63 || i == 5 ? (byte)i : (byte)0)));
			byte[] cel0 = { 1, 1, 1, 1, 1, 1, 1, 1 }, cel1 = { 0, 9, 200, 5, 255, 3, 4, 6 };
			// Two mipmap levels: the second cel is read right only if the first one's mipmap is skipped.
			Material mat = new Material("wall.mat", new MemoryStream(TestData.Mat(4, 2, true, 2, cel0, cel1)), false);
			Assert.Equal(2, mat.NumCels);
			mat.GenerateBitmap(out Bitmap bmp, out Bitmap glow, cmp, 1);
			using (bmp)
			using (glow)
			{
				Assert.Equal(new Size(4, 2), bmp.Size);
				for (int i = 0; i < cel1.Length; i++)
				{
					// A transparent texture shows index 0 as fully transparent.
					int expected = cel1[i] == 0 ? 0 : TestData.PaletteColor(cel1[i]).ToArgb();
					Assert.Equal(expected, bmp.GetPixel(i % 4, i / 4).ToArgb());
					Assert.Equal(cel1[i] == 5 ? TestData.PaletteColor(5).ToArgb() : 0, glow.GetPixel(i % 4, i / 4).ToArgb());
				}
			}

			Material solid = new Material("solid.mat", new MemoryStream(TestData.ColorMat(7, 200)), false);
			solid.GenerateBitmap(out bmp, out glow, cmp, 1);
			using (bmp)
			{
				Assert.Null(glow);
				Assert.Equal(TestData.PaletteColor(200).ToArgb(), bmp.GetPixel(3, 3).ToArgb());
			}
			Assert.Equal(new Color4(7 / 255.0, (255 - 7) / 255.0, 21 / 255.0), solid.GetSolidColor(cmp, 0));
		}

		/// <summary>
		/// Images imported by the material picker as 16-bit MATs read back with their colours:
		/// packed 5-6-5 when all is opaque, 1-5-5-5 when a pixel is transparent, which stays so.
		/// </summary>
		[Fact]
		public void ImportedImagesReadBackAsSixteenBitMats()
		{
			string path = Path.Combine(Path.GetTempPath(), "valvilio-test-" + System.Guid.NewGuid().ToString("N") + ".mat");
			try
			{
				foreach (Color corner in new[] { Color.Blue, Color.FromArgb(0) })
				{
					Color[] colours = { Color.Red, Color.Lime, Color.White, corner };
					using (Bitmap image = new Bitmap(2, 2))
					{
						for (int i = 0; i < 4; i++)
							image.SetPixel(i % 2, i / 2, colours[i]);
						ResPicker.DOMAGICIMPORTBMPSHIT(new[] { image }, path, true);
					}
					Material mat = new Material("image.mat", new MemoryStream(File.ReadAllBytes(path)), false);
					mat.GenerateBitmap(out Bitmap bmp, out Bitmap glow, null);
					using (bmp)
						Assert.Equal(colours.Select(c => c.ToArgb()), Enumerable.Range(0, 4).Select(i => bmp.GetPixel(i % 2, i / 2).ToArgb()));
				}
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void ResourceFindsFilesInGobsAndLooseFilesInItsDirectories()
		{
			string dir = TestData.NewTempDir();
			Resource.Cleanup(true, true, true, "test");
			try
			{
				byte[] wall = TestData.ColorMat(7), levelWall = TestData.ColorMat(9);
				byte[] gobCmp = TestData.Cmp(), looseCmp = TestData.Cmp(new[] { Color.Red });
				TestData.WriteGob(Path.Combine(dir, "res2.gob"), true, (@"mat\wall.mat", wall), (@"misc\dflt.cmp", gobCmp));
				TestData.WriteFile(dir, "dflt.cmp", looseCmp);
				string levelGob = Path.Combine(dir, "level.gob");
				TestData.WriteGob(levelGob, false, ("wall.mat", levelWall));

				Resource.AddDirectory(dir);
				GOB core = Resource.AddGOB("RES2.GOB", false, "test");
				Assert.NotNull(core);
				GOB source;
				Assert.Equal(wall, ReadAll(Resource.GetFile(@"mat\wall.mat", out source)));
				Assert.Same(core, source);
				// A loose file in a registered folder wins over the archives.
				Assert.Equal(looseCmp, ReadAll(Resource.GetFile(@"misc\dflt.cmp", out source)));
				Assert.Null(source);
				Assert.Null(Resource.GetFile(@"mat\none.mat"));

				// An archive added later (the level's) overrides the earlier ones.
				GOB level = Resource.AddGOB(levelGob, true, "test");
				Assert.Equal(levelWall, ReadAll(Resource.GetFile(@"mat\wall.mat", out source)));
				Assert.Same(level, source);

				// The typed lookups cache by lower-case file name.
				Material m = Resource.GetMaterial(@"MAT\Wall.mat");
				Assert.Same(m, Resource.GetMaterial("wall.mat"));
				Assert.Equal(9, m.Cels[0].ColorIndex);
				Assert.Equal(255, Resource.GetColormap(@"misc\dflt.cmp").Palette[0].R);
			}
			finally
			{
				Resource.Cleanup(true, true, true, "test");
				Directory.Delete(dir, true);
			}
		}
	}
}
