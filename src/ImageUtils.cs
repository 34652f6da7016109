/*
 * Produces bitmaps in two ways: GenerateNormalMap passes the locked pixel buffers of a source
 * bitmap and a new bitmap to the plugin that handles normal-map generation, and LoadBMP32 overlays
 * a raw 32-bit BMP header on a packed struct, then copies the pixel rows into a new bitmap.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace Valvilio
{
	public static class ImageUtils
	{
		public static Bitmap GenerateNormalMap(Bitmap bmp)
		{
			// Find a plugin that can generate normal maps, or fail.
			Plugin p = PluginManager.FindByPurpose(Plugin.PluginPurpose.GenerateNormal);
			if (p == null)
				return null;

			// Create the output bitmap.
			int width = bmp.Width, height = bmp.Height;
			Bitmap fin = new Bitmap(width, height, PixelFormat.Format32bppPArgb);

			// Now generate the normal map.
			BitmapData src = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppPArgb);
			// Both buffers are locked as 32bpp premultiplied ARGB, so the plugin sees the same
			// layout for input and output.
			BitmapData dst = fin.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, PixelFormat.Format32bppPArgb);
			// Wrap true as wrap has become default behavior in jedi knight.
			p.OnGenerateNormalMap(src.Scan0, dst.Scan0, width, height, true);

			// And we're done.
			fin.UnlockBits(dst);
			bmp.UnlockBits(src);
			return fin;
		}

		/// <summary>
		/// Pack = 2 keeps the 14-byte file header unpadded, so the 40-byte info header follows it
		/// directly and the struct is 54 bytes.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 2)]
		private struct BITMAPHEADER
		{
			public UInt16 bfType;
			public UInt32 bfSize;
			public UInt16 bfReserved1;
			public UInt16 bfReserved2;
			public UInt32 bfOffBits;

			public UInt32 biSize;
			public Int32 biWidth;
			public Int32 biHeight;
			public UInt16 biPlanes;
			public UInt16 biBitCount;
			public UInt32 biCompression;
			public UInt32 biSizeImage;
			public Int32 biXPelsPerMeter;
			public Int32 biYPelsPerMeter;
			public UInt32 biClrUsed;
			public UInt32 biClrImportant;
		}

		public static Bitmap LoadBMP32(Stream bmpFile)
		{
			unsafe
			{
				using (BinaryReader r = new BinaryReader(bmpFile))
				{
					BITMAPHEADER* head = stackalloc BITMAPHEADER[1];
					byte[] headbytes = r.ReadBytes(Marshal.SizeOf(typeof(BITMAPHEADER)));
					Marshal.Copy(headbytes, 0, (IntPtr)head, Marshal.SizeOf(typeof(BITMAPHEADER)));

					if (head->biBitCount != 32)
						return null;
					int w = head->biWidth;
					bool upsidedown;
					int h;
					// A positive height means the rows are stored bottom-up and must be flipped; a
					// negative height means they are stored top-down.
					if (head->biHeight < 0)
					{
						h = -head->biHeight;
						upsidedown = false;
					}
					else
					{
						h = head->biHeight;
						upsidedown = true;
					}
					if (w <= 0 || h <= 0)
						return null;
					// 32-bit rows are already 4-byte aligned
					long rowBytes = (long)w * 4;
					// Example: width 100 and height 50 give a stride of 400 and 20000 data bytes;
					// totals past int.MaxValue are rejected.
					if (rowBytes * h > int.MaxValue)
						return null;
					int stride = (int)rowBytes;
					// Skips any gap between the header and the pixel data that bfOffBits points
					// to.
					if (head->bfOffBits > 0)
						r.ReadBytes((int)head->bfOffBits - headbytes.Length);
					byte[] data = r.ReadBytes(stride * h);
					if (data.Length < stride * h)
						return null;

					Bitmap bmp = new Bitmap(w, h, PixelFormat.Format32bppArgb);
					BitmapData bmpd = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
					fixed (byte* psrc = data)
					{
						byte* linesrc = (byte*)psrc;
						for (var y = 0; y < h; y++)
						{
							// When the file is bottom-up, output row y reads source row h-y-1, so
							// with h = 50 the first output row reads the last stored row.
							byte* src = linesrc + stride * (upsidedown ? h - y - 1 : y);
							byte* dst = (byte*)bmpd.Scan0 + (bmpd.Stride) * y;
							for (var x = 0; x < w; x++)
							{
								*dst = *src;				// b
								(dst + 1)[0] = (src + 1)[0];// g
								(dst + 2)[0] = (src + 2)[0];// r
								(dst + 3)[0] = (src + 3)[0];// a
								dst += 4;
								src += 4;
							}
						}
						bmp.UnlockBits(bmpd);
						return bmp;
					}
				}
			}
		}
	}
}
