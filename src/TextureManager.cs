using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Drawing;
using System.Drawing.Imaging;

namespace Valvilio
{
	/// <summary>
	/// Keeps one OpenGL texture per file name, shared by reference count.
	/// </summary>
	public class TextureManager
	{
		private RendererBase OwnerRenderer = null;

		private class Texture
		{
			public UInt32 ID = 0;
			public int RefCount = 0;
		}
		private Dictionary<String, Texture> Textures = new Dictionary<String, Texture>(StringComparer.InvariantCultureIgnoreCase);

		/// <summary>
		/// Alpha is -1..255.
		/// If -1, act normal (texture alpha determines final alpha), if 0..255 then the effective alpha is this valud modulated with texture alpha.
		/// Think of this as a custom "SourceConstantAlpha" for alphaBlended textures
		/// </summary>
		private int _UseCustomAlphaValue = -1;
		/// <summary>
		/// Values other than -1 are clamped to 0..255, e.g. 300 becomes 255 and -5 becomes 0.
		/// </summary>
		public int UseCustomAlphaValue
		{
			get { return this._UseCustomAlphaValue; }
			set
			{
				if (value != -1)
				{
					if (value < 0)
						value = 0;
					else if (value > 255)
						value = 255;
				}
				this._UseCustomAlphaValue = value;
			}
		}

		public TextureManager(RendererBase renderer)
		{
			OwnerRenderer = renderer;
		}

		// Only ever called when creating new textures, so no need to check for power-of-two.
		// The parameter is required to be an ARGB32BPP bitmap, expects a file that is 32-BPP ARGB (loaded from PNG fike)
		// Returns the texture ID.
		public unsafe UInt32 TextureFromPNG_ARGB32(Bitmap bmp)
		{
			UInt32 ret = 0;

			// GL calls are made inside the renderer's context scope.
			using (OwnerRenderer.Context)
			{
				// Generate a TextureObject
				gl.GenTextures(1, new IntPtr(&ret));
				OwnerRenderer.AllocatedTextureIDs.Add(ret);

				OwnerRenderer.BindTexture(ret);

				int tw = bmp.Width;
				int th = bmp.Height;
				// Locking as 32bpp ARGB gives bytes in B, G, R, A order in memory, which is why
				// BGRA is passed to TexImage2D.
				BitmapData bmpData = bmp.LockBits(new Rectangle(0, 0, tw, th), ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

				// Setup the basic texture paramters.
				gl.TexParameteri(gl.TEXTURE_2D, gl.TEXTURE_MIN_FILTER, gl.LINEAR);
				gl.TexParameteri(gl.TEXTURE_2D, gl.TEXTURE_MAG_FILTER, gl.LINEAR);
				gl.TexParameteri(gl.TEXTURE_2D, gl.TEXTURE_WRAP_S, gl.REPEAT);
				gl.TexParameteri(gl.TEXTURE_2D, gl.TEXTURE_WRAP_T, gl.REPEAT);

				// Specify the texture specification.
				gl.TexImage2D(gl.TEXTURE_2D, 0, 4, tw, th, 0, gl.BGRA, gl.UNSIGNED_BYTE, bmpData.Scan0);

				bmp.UnlockBits(bmpData);

				// Records the texture's memory as 4 bytes per pixel, e.g. 256x256 gives 262144.
				OwnerRenderer.TextureSizesMap.Add(ret, (UInt32)(tw * th * 4));
			}

			return ret;
		}

		public UInt32? LoadTexture(string fullFilePath)
		{
			UInt32? ret = null;

			Bitmap bmp = null;
			string fileKey = null;
			try
			{
				// The key is the name without folder or extension, so files with the same name in
				// different folders or formats share one entry. Case is ignored.
				fileKey = System.IO.Path.GetFileNameWithoutExtension(fullFilePath);

				// Check if the file name is already loaded, use a ref count
				if (Textures.ContainsKey(fileKey))
				{
					// Refcount incremented, return the original ID
					Textures[fileKey].RefCount++;
					ret = Textures[fileKey].ID;
				}
				else
				{
					bmp = (Bitmap)System.Drawing.Image.FromFile(fullFilePath);	// Throws on non-compliant images
				}
			}
			catch (Exception ex) { }

			if (bmp != null)
			{
				// Error check image geometry.
				if ((bmp.Width & (bmp.Width - 1)) == 0 && (bmp.Height & (bmp.Height - 1)) == 0)
				{
					// Width and Height are power-of-two
					bool loadedCompliantFile = false;
					UInt32 textureID = 0;

					// The extension check is case-sensitive, so only a lowercase ".png" qualifies.
					if (System.IO.Path.GetExtension(fullFilePath) == ".png" &&
						 bmp.PixelFormat == PixelFormat.Format32bppArgb)
					{
						loadedCompliantFile = true;
						textureID = TextureFromPNG_ARGB32(bmp);
					}

					if (loadedCompliantFile)
					{
						// Add to textures map.
						Texture tex = new Texture();
						tex.ID = textureID;
						tex.RefCount = 1;
						Textures.Add(fileKey, tex);
						ret = textureID;
					}
				}

				// Pixel data has already been copied into GL, so the bitmap is released whether or
				// not it was loaded.
				bmp.Dispose();
			}

			return ret;
		}
		/// <summary>
		/// Drops one reference. The GL texture and its entry are deleted when the count reaches
		/// zero or when force is set.
		/// </summary>
		public unsafe void DeleteTexture(string fileKey, bool force = false)
		{
			if (Textures.ContainsKey(fileKey))
			{
				Texture tex = Textures[fileKey];
				tex.RefCount--;
				if (tex.RefCount <= 0 || force)
				{
					UInt32 texID = tex.ID;
					using (OwnerRenderer.Context)
					{
						gl.DeleteTextures(1, new IntPtr(&texID));
						OwnerRenderer.AllocatedTextureIDs.Remove(texID);
						OwnerRenderer.TextureSizesMap.Remove(texID);
						Textures.Remove(fileKey);
					}
				}
			}
		}
		public unsafe void DeleteTexture(UInt32 texID, bool force = false)
		{
			foreach (KeyValuePair<string, Texture> kvp in Textures)
			{
				if (kvp.Value.ID == texID)
				{
					kvp.Value.RefCount--;
					if (kvp.Value.RefCount <= 0 || force)
					{
						using (OwnerRenderer.Context)
						{
							gl.DeleteTextures(1, new IntPtr(&texID));
							OwnerRenderer.AllocatedTextureIDs.Remove(texID);
							OwnerRenderer.TextureSizesMap.Remove(texID);
							Textures.Remove(kvp.Key);
						}
					}
					// The loop stops right after any removal, so the dictionary is not enumerated
					// again after it changes.
					break;
				}
			}
		}
		/// <summary>
		/// Deletes every texture regardless of reference count and empties the map.
		/// </summary>
		public unsafe void DestroyAllTextures()
		{
			foreach (KeyValuePair<string, Texture> kvp in Textures)
			{
				UInt32 texID = kvp.Value.ID;
				using (OwnerRenderer.Context)
				{
					gl.DeleteTextures(1, new IntPtr(&texID));
					OwnerRenderer.AllocatedTextureIDs.Remove(texID);
					OwnerRenderer.TextureSizesMap.Remove(texID);
				}
			}
			Textures.Clear();
		}
	}
}
