/*
 * Exports the loaded level to a folder as a Wavefront OBJ mesh with an MTL material library, one
 * TGA texture per material, and a Blender Python script that imports the mesh and adds a camera
 * and lights. Level surfaces are fed first, then visible things, into one ExportOBJBuilder whose
 * matrix stack applies the export scale and rotation before each thing's own matrix. The builder's
 * unique vertex, texture-coordinate and normal lists and its polygon entries are then written out
 * in that order. A few small debug handlers follow: running COG text, cloning the world for
 * simulation, and transforming the local player into another template.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Valvilio.GUI;
using Valvilio.NED;

namespace Valvilio
{
	public partial class ValvilioMain : BaseForm
	{

		/// <summary>
		/// Runs only with a level loaded, and stops without writing anything if either the options
		/// dialog or the save dialog is cancelled.
		/// </summary>
		private unsafe void generateOBJ_Click(object sender, EventArgs e)
		{
			if (Game.Level == null)
			{
				return;
			}
			ExportOBJOptions exportOBJOptions = new ExportOBJOptions();
			if (exportOBJOptions.ShowDialog() != DialogResult.OK)
			{
				return;
			}
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.Filter = "Project File|*.*";
			saveFileDialog.Title = "Save project";
			if (saveFileDialog.ShowDialog() != DialogResult.OK)
			{
				return;
			}
			string directoryName = Path.GetDirectoryName(saveFileDialog.FileName);
			string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(saveFileDialog.FileName);
			// The chosen file name becomes a folder name: picking C:\out\map.x exports into
			// C:\out\map, and the three files inside are named map.obj, map.mtl and map.py.
			string exportFolder = Path.Combine(directoryName, fileNameWithoutExtension);
			// The folder is cleared and recreated only when the path is rooted (a drive letter on
			// Windows). Any existing folder there is removed together with everything in it.
			if (!string.IsNullOrEmpty(exportFolder) && Path.IsPathRooted(exportFolder))
			{
				try
				{
					if (Directory.Exists(exportFolder))
					{
						Directory.Delete(exportFolder, true);
					}
				}
				catch
				{
				}
				Directory.CreateDirectory(exportFolder);
			}
			string objFileName = fileNameWithoutExtension + ".obj";
			string mtlFileName = fileNameWithoutExtension + ".mtl";
			string scriptFileName = fileNameWithoutExtension + ".py";
			JKL level = Game.Level;
			ValvilioMain.ExportOBJBuilder exportOBJBuilder = new ValvilioMain.ExportOBJBuilder();
			ProgressPopup progressPopup = new ProgressPopup("(1/3) Collecting level geometry...", Game.Level.Surfaces.Count);
			// The outer push holds the export transform and is popped once all things are added.
			// Each thing pushes and pops its own matrix on top of it, so every thing gets both its
			// own placement and the global scale and rotation.
			exportOBJBuilder.PushMatrix();
			// The product is built as scaling, then rotation about X, Y and Z in that order;
			// changing the order changes the result for any non-uniform rotation.
			Mat4 exportTransform = Mat4.Scaling(ExportOBJOptions.ScaleVal) * Mat4.RotationX(MathLib.ToRad(ExportOBJOptions.RotX)) * Mat4.RotationY(MathLib.ToRad(ExportOBJOptions.RotY)) * Mat4.RotationZ(MathLib.ToRad(ExportOBJOptions.RotZ));
			exportOBJBuilder.MultMatrix(exportTransform);
			bool singleSidedAdjoins = ExportOBJOptions.SingleSidedAdjoins;
			using (List<Surface>.Enumerator surfaceEnumerator = Game.Level.Surfaces.GetEnumerator())
			{
				while (surfaceEnumerator.MoveNext())
				{
					Surface surface = surfaceEnumerator.Current;
					progressPopup.ProgressTick();
					// Surfaces with GeoMode zero, or flagged as horizon or ceiling, are left out
					// of the mesh.
					if ((int)surface.GeoMode != 0 && (surface.Flags & (Surface.Flag.Horizon | Surface.Flag.Ceiling)) == 0)
					{
						// With single-sided adjoins on, only one side of each adjoin pair is kept.
						// The scan finds any surface whose adjoin equals this one's mirror; if
						// that surface has a lower ID, this one is dropped. For surfaces 10 and 25
						// that mirror each other, 10 is kept and 25 skipped. Each adjoined surface
						// is checked against the whole list.
						if (singleSidedAdjoins && surface.AdjoinId >= 0 && surface.AdjoinId < level.Adjoins.Count)
						{
							Adjoin adjoin = level.Adjoins[surface.AdjoinId];
							bool keepSurface = true;
							using (List<Surface>.Enumerator otherSurfaceEnumerator = level.Surfaces.GetEnumerator())
							{
								while (otherSurfaceEnumerator.MoveNext())
								{
									Surface otherSurface = otherSurfaceEnumerator.Current;
									if (otherSurface.AdjoinId == adjoin.MirrorAdjoinId && surface.ID > otherSurface.ID)
									{
										keepSurface = false;
										break;
									}
								}
							}
							if (!keepSurface)
							{
								continue;
							}
						}
						List<Vec3> polyVertices = new List<Vec3>();
						List<Vec3> polyNormals = new List<Vec3>();
						List<Vec2> polyTexVertices = new List<Vec2>();
						foreach (Surface.Vertex vertex in surface.Vertices)
						{
							polyVertices.Add(Game.Level.Vertices[vertex.VertexId]);
							polyNormals.Add(surface.Normal);
							// A surface vertex without texture coordinates gets Vec2.Infinity, so
							// the three lists stay the same length and index-aligned.
							if (vertex.TexVertexId == -1)
							{
								polyTexVertices.Add(Vec2.Infinity);
							}
							else
							{
								polyTexVertices.Add(Game.Level.TextureVertices[vertex.TexVertexId]);
							}
						}
						// Faces flagged transparent are exported at half opacity; this value
						// becomes the material's d entry in the MTL.
						double faceAlpha = (surface.FaceFlags & Surface.FaceFlag.Transparent) != 0 ? 0.5 : 1.0;
						// Level polygons go under object LEVEL with one group per sector, for
						// example Sector12. Material, colormap and cel are passed along, so the
						// same texture under a different colormap or cel can become a separate
						// material entry.
						exportOBJBuilder.AddPolygon(polyVertices, polyNormals, polyTexVertices, true, "LEVEL", string.Format("Sector{0}", surface.Sector.ID), surface.MaterialName, surface.Sector.ColormapName, surface.Cel, faceAlpha);
					}
				}
			}
			progressPopup.Dispose();
			progressPopup = new ProgressPopup("(2/3) Collecting thing geometry...", Game.Level.Things.Length);
			Thing[] things = Game.Level.Things;
			foreach (Thing thing in things)
			{
				progressPopup.ProgressTick();
				// Things without geometry, marked invisible or disabled are skipped, as are things
				// lacking a model, model state or dummy node.
				if ((int)thing.Geo != 0 && (thing.Flags & Thing.Flag.Invisible) == 0 && !thing.Disabled)
				{
					Model model = thing.Model;
					ModelState modelState = thing.ModelState;
					if (model != null && modelState != null)
					{
						Model.Node dummyNode = model.DummyNode;
						if (dummyNode != null)
						{
							exportOBJBuilder.PushMatrix();
							exportOBJBuilder.MultMatrix(thing.ThingMat(false));
							// The object name joins thing name and ID, so two things named torch
							// with IDs 3 and 7 export as torch3 and torch7.
							model.ExportNode(exportOBJBuilder, string.Format("{0}{1}", thing.Name, thing.ID), thing.Alpha, thing.ColormapName, dummyNode, modelState);
							exportOBJBuilder.PopMatrix();
						}
					}
				}
			}
			exportOBJBuilder.PopMatrix();
			progressPopup.Dispose();
			progressPopup = new ProgressPopup("(3/3) Exporting data...", exportOBJBuilder.Materials.Count);
			bool combineLevelAndThings = ExportOBJOptions.CombineLevelAndThings;
			try
			{
				using (StreamWriter mtlWriter = File.CreateText(Path.Combine(exportFolder, mtlFileName)))
				{
					mtlWriter.WriteLine(string.Format("# Generated from Valvilio {0}.{1} on {2} from {3}", 3, 0, DateTime.Now, Game.Level.Name));
					Colormap colormap = null;
					using (List<ValvilioMain.ExportOBJBuilder.MaterialEntry>.Enumerator materialEnumerator = exportOBJBuilder.Materials.GetEnumerator())
					{
						while (materialEnumerator.MoveNext())
						{
							ValvilioMain.ExportOBJBuilder.MaterialEntry materialEntry = materialEnumerator.Current;
							progressPopup.ProgressTick();
							// The colormap is looked up again only when the name differs from the
							// previous entry, case-insensitively; consecutive entries sharing a
							// colormap reuse the one already loaded.
							if (colormap == null || !colormap.Name.Equals(materialEntry.ColormapName, StringComparison.InvariantCultureIgnoreCase))
							{
								colormap = Resource.GetColormap(materialEntry.ColormapName);
							}
							Material material = Resource.GetMaterial(materialEntry.MaterialName);
							if (material != null)
							{
								material.GenerateBitmap(out var bitmap, out var _, colormap, materialEntry.CelIndex);
								if (bitmap != null)
								{
									if (Program.MainForm.textureUpscale.Checked)
									{
										// The optional xBR upscale enlarges by a factor of 3 and
										// keeps the original bitmap when the filter returns null.
										bitmap = (xBR.Filter(bitmap, 3) ?? bitmap);
									}
									string tgaFileName = materialEntry.MTLName + ".tga";
									ZipUtil_File tgaFile = new ZipUtil_File(Path.Combine(exportFolder, tgaFileName), ZipUtil_File.Mode.Create);
									int width = bitmap.Width;
									int height = bitmap.Height;
									// This writes the 18-byte TGA header: image type 2
									// (uncompressed true-colour), no colour map, origin zero, then
									// width and height as little-endian 16-bit values, 32 bits per
									// pixel and a descriptor of 0 (bottom-left origin).
									tgaFile.WriteByte(0);
									tgaFile.WriteByte(0);
									tgaFile.WriteByte(2);
									tgaFile.WriteByte(0);
									tgaFile.WriteByte(0);
									tgaFile.WriteByte(0);
									tgaFile.WriteByte(0);
									tgaFile.WriteByte(0);
									tgaFile.WriteByte(0);
									tgaFile.WriteByte(0);
									tgaFile.WriteByte(0);
									tgaFile.WriteByte(0);
									// A width of 300 is written as bytes 44 and 1. Sizes above
									// 65535 lose their high bits.
									tgaFile.WriteByte((byte)(width & 0xFF));
									tgaFile.WriteByte((byte)((width & 0xFF00) / 256));
									tgaFile.WriteByte((byte)(height & 0xFF));
									tgaFile.WriteByte((byte)((height & 0xFF00) / 256));
									tgaFile.WriteByte(32);
									tgaFile.WriteByte(0);
									// The bitmap is locked as 32bppArgb, whose byte order in
									// memory is blue, green, red, alpha, the order TGA expects, so
									// pixels are copied as whole ints without swapping channels.
									BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
									byte[] tgaPixels = new byte[width * height * 4];
									fixed (byte* pinnedPixels = tgaPixels)
									{
										int* destPixel = (int*)pinnedPixels;
										for (int j = 0; j < height; j++)
										{
											// Rows are read from the bottom of the bitmap up (row
											// height-1 first), because the header declares a
											// bottom-left origin.
											int* srcPixel = (int*)(void*)(bitmapData.Scan0 + bitmapData.Stride * (height - j - 1));
											for (int k = 0; k < width; k++)
											{
												*(destPixel++) = *(srcPixel++);
											}
										}
									}
									bitmap.UnlockBits(bitmapData);
									tgaFile.WriteBuffer(tgaPixels);
									tgaFile.Close();
									// Only materials whose bitmap could be generated get an MTL
									// entry, with opacity and the diffuse texture file name.
									mtlWriter.WriteLine("newmtl " + materialEntry.MTLName);
									mtlWriter.WriteLine(string.Format("\td {0}", materialEntry.Alpha));
									mtlWriter.WriteLine("\tmap_Kd " + tgaFileName);
									mtlWriter.WriteLine();
								}
							}
						}
					}
				}
				using (StreamWriter objWriter = File.CreateText(Path.Combine(exportFolder, objFileName)))
				{
					objWriter.WriteLine(string.Format("# Generated from Valvilio {0}.{1} on {2} from {3}", 3, 0, DateTime.Now, Game.Level.Name));
					// Coordinates are written with six decimals.
					int decimals = 6;
					objWriter.WriteLine("mtllib " + mtlFileName);
					// OBJ indices refer to these lists by position, so vertices, texture
					// coordinates and normals are each written once, in builder order, before any
					// face.
					foreach (Vec3 uniqueVertex in exportOBJBuilder.UniqueVertices)
					{
						objWriter.WriteLine("v " + Utils.ostr(uniqueVertex.x, decimals) + " " + Utils.ostr(uniqueVertex.y, decimals) + " " + Utils.ostr(uniqueVertex.z, decimals));
					}
					foreach (Vec2 uniqueTexVertex in exportOBJBuilder.UniqueTexVertices)
					{
						objWriter.WriteLine("vt " + Utils.ostr(uniqueTexVertex.x, decimals) + " " + Utils.ostr(uniqueTexVertex.y, decimals));
					}
					foreach (Vec3 uniqueNormal in exportOBJBuilder.UniqueNormals)
					{
						objWriter.WriteLine("vn " + Utils.ostr(uniqueNormal.x, decimals) + " " + Utils.ostr(uniqueNormal.y, decimals) + " " + Utils.ostr(uniqueNormal.z, decimals));
					}
					// In combined mode one object named Everything is written and the per-object
					// and per-group lines are suppressed, so all faces end up in a single object
					// split only by usemtl.
					if (combineLevelAndThings)
					{
						objWriter.WriteLine("o Everything");
					}
					foreach (string objectName in exportOBJBuilder.PolyEntries.ObjectNames)
					{
						ValvilioMain.ExportOBJBuilder.PolyEntryList objectEntries = exportOBJBuilder.PolyEntries.ExtractObject(objectName);
						if (!combineLevelAndThings)
						{
							objWriter.WriteLine("o " + objectName);
						}
						foreach (string groupName in objectEntries.GroupNames)
						{
							ValvilioMain.ExportOBJBuilder.PolyEntryList groupEntries = objectEntries.ExtractGroup(groupName);
							if (!combineLevelAndThings)
							{
								objWriter.WriteLine("g " + groupName);
							}
							foreach (string mtlName in groupEntries.MTLNames)
							{
								objWriter.WriteLine("usemtl " + mtlName);
								foreach (ValvilioMain.ExportOBJBuilder.PolyEntry polyEntry in groupEntries.ExtractMTL(mtlName))
								{
									string faceLine = "f ";
									for (int j = 0; j < polyEntry.PolyVerts.Length; j++)
									{
										int vertexIndex = polyEntry.PolyVerts[j];
										int texVertexIndex = polyEntry.PolyTex[j];
										int normalIndex = polyEntry.PolyNorms[j];
										// OBJ indices are 1-based, hence the +1: builder indices
										// 0, 4 and 2 become 1/5/3.
										faceLine += string.Format("{0}/{1}/{2}", vertexIndex + 1, texVertexIndex + 1, normalIndex + 1);
										if (j < polyEntry.PolyVerts.Length - 1)
										{
											faceLine += " ";
										}
									}
									objWriter.WriteLine(faceLine);
								}
							}
						}
					}
				}
				using (StreamWriter scriptWriter = File.CreateText(Path.Combine(exportFolder, scriptFileName)))
				{
					scriptWriter.WriteLine(string.Format("# Generated from Valvilio {0}.{1} on {2} from {3}", 3, 0, DateTime.Now, Game.Level.Name));
					scriptWriter.WriteLine("import bpy");
					scriptWriter.WriteLine();
					string[] sceneResetLines = new string[7] { "# unlink existing camera;  so the new one we make will be legit default", "origCam = bpy.data.objects['Camera']", "if origCam:", "    bpy.data.objects.remove(origCam, do_unlink=True)", "", "# delete default stuff", "bpy.ops.object.select_all(action = 'SELECT')" };
					foreach (string resetLine in sceneResetLines)
					{
						scriptWriter.WriteLine(resetLine);
					}
					scriptWriter.WriteLine("bpy.ops.object.delete()");
					scriptWriter.WriteLine();
					scriptWriter.WriteLine("# import OBJ");
					// Backslashes are turned into forward slashes so the Windows path is not read
					// as escape sequences inside the Python string literal. The import uses -Z
					// forward and Y up.
					scriptWriter.WriteLine("bpy.ops.import_scene.obj(filepath = '" + Path.Combine(exportFolder, objFileName).Replace('\\', '/') + "', filter_glob = '*.obj;*.mtl', use_edges = True, use_smooth_groups = True, use_split_objects = True, use_split_groups = False, use_groups_as_vgroups = False, use_image_search = True, split_mode = 'ON', global_clamp_size = 0.0, axis_forward = '-Z', axis_up = 'Y')");
					scriptWriter.WriteLine();
					Vec3 position = Game.WorldRenderer.Camera.Position;
					// The camera position gets only the export scaling, not the export rotation
					// applied to the mesh.
					Vec3 cameraLocation = position.Transformed(Mat4.Scaling(ExportOBJOptions.ScaleVal));
					Orient orientation = Game.WorldRenderer.Camera.Orientation;
					scriptWriter.WriteLine("# create camera");
					scriptWriter.WriteLine("camdat = bpy.data.cameras.new(name= 'Camera')");
					scriptWriter.WriteLine("cam = bpy.data.objects.new ('Camera', camdat)");
					scriptWriter.WriteLine("bpy.context.scene.collection.objects.link(cam)");
					scriptWriter.WriteLine(string.Format("cam.location = [{0},{1},{2}]", cameraLocation.x, cameraLocation.y, cameraLocation.z));
					// Pitch is offset by 90 degrees before conversion to radians; yaw maps to
					// Blender's Z rotation and roll to Y.
					scriptWriter.WriteLine(string.Format("cam.rotation_euler = [{0},{1},{2}]", MathLib.ToRad(orientation.pitch + 90.0), MathLib.ToRad(orientation.roll), MathLib.ToRad(orientation.yaw)));
					scriptWriter.WriteLine("cam.data.lens = 13");
					scriptWriter.WriteLine();
					scriptWriter.WriteLine("# create lights");
					// Light energy is scaled with the export scale and truncated to an int: a
					// light value of 0.5 at scale 2 gives energy 100.
					double lightEnergyScale = 100.0 * ExportOBJOptions.ScaleVal;
					List<WorldRenderer.LightInstance> lights = Game.WorldRenderer.DetermineLights();
					int lightNumber = 0;
					foreach (WorldRenderer.LightInstance lightInstance in lights)
					{
						Vec3 lightLocation = lightInstance.Position.Transformed(Mat4.Scaling(ExportOBJOptions.ScaleVal));
						// Lights are numbered in the order returned, giving light0, light1 and so
						// on, each with a matching -data block.
						string lightName = string.Format("light{0}", lightNumber++);
						scriptWriter.WriteLine("lightdata = bpy.data.lights.new(name='" + lightName + "-data', type='POINT')");
						scriptWriter.WriteLine(string.Format("lightdata.energy = {0}", (int)(lightInstance.Value * lightEnergyScale)));
						scriptWriter.WriteLine(string.Format("lightdata.color = [{0},{1},{2}]", lightInstance.Color.r, lightInstance.Color.g, lightInstance.Color.b));
						scriptWriter.WriteLine("light = bpy.data.objects.new(name='" + lightName + "', object_data=lightdata)");
						scriptWriter.WriteLine("bpy.context.collection.objects.link(light)");
						scriptWriter.WriteLine(string.Format("light.location = [{0},{1},{2}]", lightLocation.x, lightLocation.y, lightLocation.z));
						scriptWriter.WriteLine();
					}
					scriptWriter.WriteLine();
					if (ExportOBJOptions.EnableBackfaceCulling)
					{
						scriptWriter.WriteLine("# enable level backface culling  (thanks JaneDoe)");
						// Only materials marked as level materials get the culling setup; thing
						// materials are left as imported.
						List<string> levelMaterialNames = new List<string>();
						foreach (ValvilioMain.ExportOBJBuilder.MaterialEntry exportedMaterial in exportOBJBuilder.Materials)
						{
							if (exportedMaterial.IsLevel)
							{
								levelMaterialNames.Add(exportedMaterial.MTLName);
							}
						}
						string matNamesLine = "matnames = [";
						for (int j = 0; j < levelMaterialNames.Count; j++)
						{
							matNamesLine = matNamesLine + "'" + levelMaterialNames[j] + "'";
							if (j < levelMaterialNames.Count - 1)
							{
								matNamesLine += ",";
								// Names are comma-separated, with a line break and indentation
								// after every third name, so four names come out as 'a', 'b', 'c',
								// then 'd' on the next line.
								if (j % 3 == 2)
								{
									matNamesLine += "\n            ";
								}
								else
								{
									matNamesLine += " ";
								}
							}
						}
						matNamesLine += "]";
						scriptWriter.WriteLine(matNamesLine);
						scriptWriter.WriteLine();
						// The generated Python turns on Eevee backface culling for each listed
						// material. For node materials it mixes the existing shader with a
						// transparent BSDF, using the geometry node's Backfacing output as the mix
						// factor, so back faces render transparent.
						string[] cullingScriptLines = new string[39]
						{
							"for matname in matnames:", "    mat = bpy.data.materials.get(matname)", "    ", "    # eevee single sided material", "    mat.use_backface_culling = True", "    ", "    # cycles single sided material", "    # skip materials that aren't using nodes", "    if mat.use_nodes is False:", "        continue", "    ",
							"    nt = mat.node_tree", "    # materials can have multiple out nodes for eevee and cycles", "    out_nodes = [node for node in nt.nodes if node.type == \"OUTPUT_MATERIAL\"]", "    for out in out_nodes:", "        mx_node = nt.nodes.new(type=\"ShaderNodeMixShader\")", "        mx_node.location = out.location", "        ", "        tp_node = nt.nodes.new(type=\"ShaderNodeBsdfTransparent\")", "        tp_node.location = (out.location[0] - 200, out.location[1] + 100)",
							"        ", "        gm_node = nt.nodes.new(type=\"ShaderNodeNewGeometry\")", "        gm_node.location = (out.location[0] - 200, out.location[1] + 400)", "        ", "        out.location = (out.location[0] + 200.0, out.location[1])", "        ", "        # get the original shader output and link it to the second input", "        # of the mix node", "        input = out.inputs[\"Surface\"]", "        for link in input.links:", "            nt.links.new(link.from_node.outputs[0], mx_node.inputs[1])",
							"        ", "        # link the backfacing value from the geometry node as the factor", "        # of the new mix node", "        nt.links.new(gm_node.outputs[\"Backfacing\"], mx_node.inputs[0])", "        # link the transparent bsdf into the third input of the mix node", "        nt.links.new(tp_node.outputs[\"BSDF\"], mx_node.inputs[2])", "        # link the output of the mix node with the current material output", "        nt.links.new(mx_node.outputs[0], out.inputs[0])"
						};
						foreach (string cullingLine in cullingScriptLines)
						{
							scriptWriter.WriteLine(cullingLine);
						}
						scriptWriter.WriteLine();
					}
				}
			}
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
			{
				// File-access errors close the progress popup, show the message and return, so the
				// folder is not opened. Any other exception is swallowed by the next catch, and
				// execution continues to the normal cleanup.
				progressPopup.Dispose();
				MessageBox.Show(ex.Message, "Export OBJ", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			catch
			{
			}
			progressPopup.Dispose();
			progressPopup = null;
			if (ExportOBJOptions.OpenFolderWhenDone)
			{
				// The folder path is quoted so Explorer treats paths containing spaces as a single
				// argument.
				Process.Start("explorer.exe", "\"" + exportFolder + "\"");
			}
		}

		/// <summary>
		/// Runs the text in the COG box with every optional argument null; the returned message is
		/// not used.
		/// </summary>
		private void executeCogExecute_Click(object sender, EventArgs e)
		{
			string message = string.Empty;
			Plugin.ExecuteCOG(executeCogText.Text, null, null, null, null, null, null, null, ref message);
		}

		/// <summary>
		/// The first call stores the current level in forceKeepOriginalJKLLol, and later calls
		/// leave it unchanged. The renderer then shows a clone of the level with simulation off and
		/// the clone-world flag set.
		/// </summary>
		private void simCloneWorld_Click(object sender, EventArgs e)
		{
			if (Game.WorldRenderer != null)
			{
				if (forceKeepOriginalJKLLol == null)
				{
					forceKeepOriginalJKLLol = Game.Level;
				}
				Game.WorldRenderer.jkl = Game.Level.CloneForSlomo(Game.LocalPlayer, true);
				Game.WorldRenderer.jkl.Simulation = false;
				Game.WorldRenderer.jkl.SimCloneWorld = true;
			}
		}

		private void transformMax_Click(object sender, EventArgs e)
		{
			Game.LocalPlayer.TransformInto("max", null);
		}

		/// <summary>
		/// Transforms the local player only when the selected item is a non-empty string naming a
		/// template that JK.GetTemplate finds.
		/// </summary>
		private void transformActorList_SelectedIndexChanged(object sender, EventArgs e)
		{
			ListBox listBox = sender as ListBox;
			if (listBox != null && listBox.SelectedIndex != -1)
			{
				string text = listBox.SelectedItem as string;
				if (!string.IsNullOrEmpty(text) && JK.GetTemplate(text) != null)
				{
					Game.LocalPlayer.TransformInto(text, null);
				}
			}
		}

		/// <summary>
		/// Disposes the form's designer components only on an explicit dispose, then lets the base
		/// form release its own resources.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
