using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace Valvilio
{
    /// <summary>
    /// An 8- or 16-bit MAT material: a 76-byte header ("MAT ", version, type, record count, texture count,
    /// colour mode, bits per pixel, twelve channel fields), one record per cel (colour records of 24 bytes,
    /// texture records of 40), then the textures, each a 24-byte header (width, height,
    /// transparent flag, two unused, mipmap count) and its mipmaps, each level halving. Only the
    /// largest mipmap is kept. 8-bit textures are palette indices, coloured through a Colormap;
    /// 16-bit ones carry their colours, decoded with the header's channel fields. A colour
    /// cel is one palette index, shown as a small solid bitmap.
    /// </summary>
    public partial class Material
    {
        public int NumCels, Width, Height;
        public double AnimFPS;
        public int BaseCelOverride = -1;

        public string Name;
        public bool IsStock;

        /// <summary>
        /// Seconds of material animation run so far; Process advances it while AnimFPS is above 0.
        /// </summary>
        public double AnimTime;

        public const int HeaderSize = 76;
        public const int ColorRecordSize = 24;
        public const int TextureRecordSize = 40;
        public const int TextureHeaderSize = 24;

        /// <summary>
        /// Width and height of the bitmap a colour cel gives. Some callers sample pixel (3/width,
        /// 3/height), which needs at least 4 pixels a side.
        /// </summary>
        public const int SolidBitmapSize = 8;

        public enum MaterialType { Color = 0, Texture = 2 }

        /// <summary>
        /// The type named in the header.
        /// </summary>
        public MaterialType Type;

        public class Cel
        {
            /// <summary>
            /// True for a colour cel (record type 0); false for a texture cel (record type 8).
            /// </summary>
            public bool IsColor;
            public int ColorIndex;
            /// <summary>
            /// Index into Textures; -1 for a colour cel.
            /// </summary>
            public int TextureIndex = -1;
        }

        public class Texture
        {
            public int Width, Height;
            public bool Transparent;
            public int MipmapCount;
            /// <summary>
            /// The largest mipmap, row by row from the top: one palette index a pixel for 8-bit
            /// textures, else ARGB values already decoded.
            /// </summary>
            public byte[] Indices;
            public int[] Argb;
        }

        public List<Cel> Cels = new List<Cel>();
        public List<Texture> Textures = new List<Texture>();

        /// <summary>
        /// The header's channel fields of a 16-bit material (null for 8-bit): red, green, blue bits,
        /// red, green, blue bit positions, red, green, blue left shifts, alpha bits, position, shift.
        /// </summary>
        int[] channels;

        public Material(string name, Stream s, bool isStock)
        {
            Name = name;
            IsStock = isStock;
            if (s == null)
                throw new ArgumentNullException("s", "material " + name + " has no data");

            BinaryReader br = new BinaryReader(s);
            byte[] h = ReadExactly(br, HeaderSize, "header");
            if (h[0] != 'M' || h[1] != 'A' || h[2] != 'T')
                throw new InvalidDataException(name + " is not a material");
            Type = (MaterialType)BitConverter.ToInt32(h, 8);
            int recordCount = BitConverter.ToInt32(h, 12);
            int textureCount = BitConverter.ToInt32(h, 16);
            int bpp = BitConverter.ToInt32(h, 24);
            if (bpp != 0 && bpp != 8 && bpp != 16)
                throw new InvalidDataException(name + ": unsupported bits per pixel " + bpp);
            if (bpp == 16)
            {
                channels = new int[12];
                for (int i = 0; i < 12; i++)
                    channels[i] = BitConverter.ToInt32(h, 28 + i * 4);
            }

            if (recordCount < 0 || textureCount < 0 || recordCount > 65536 || textureCount > 65536)
                throw new InvalidDataException(name + ": bad record or texture count");

            for (int i = 0; i < recordCount; i++)
            {
                byte[] r = ReadExactly(br, ColorRecordSize, "records");
                Cel cel = new Cel();
                int recType = BitConverter.ToInt32(r, 0);
                cel.ColorIndex = BitConverter.ToInt32(r, 4) & 0xFF;
                if (recType == 0)
                {
                    cel.IsColor = true;
                }
                else
                {
                    byte[] rest = ReadExactly(br, TextureRecordSize - ColorRecordSize, "records");
                    cel.TextureIndex = BitConverter.ToInt32(rest, 12);
                }
                Cels.Add(cel);
            }

            for (int t = 0; t < textureCount; t++)
                Textures.Add(ReadTexture(br));

            // With one texture per record, record i shows texture i whatever its index field says;
            // otherwise the index field picks the texture.
            bool oneToOne = textureCount == recordCount;
            for (int i = 0; i < Cels.Count; i++)
            {
                Cel c = Cels[i];
                if (c.IsColor)
                    continue;
                if (Textures.Count == 0)
                {
                    c.IsColor = true;
                    c.TextureIndex = -1;
                    continue;
                }
                if (oneToOne || c.TextureIndex < 0 || c.TextureIndex >= Textures.Count)
                    c.TextureIndex = Math.Min(i, Textures.Count - 1);
            }

            // A file without records shows each texture as one cel.
            if (Cels.Count == 0)
            {
                for (int t = 0; t < Textures.Count; t++)
                    Cels.Add(new Cel { IsColor = false, TextureIndex = t });
            }
            if (Cels.Count == 0)
                throw new InvalidDataException(name + " has no cels");

            NumCels = Cels.Count;
            if (Textures.Count > 0)
            {
                Width = Textures[0].Width;
                Height = Textures[0].Height;
            }
            else
            {
                Width = SolidBitmapSize;
                Height = SolidBitmapSize;
            }
        }

        Texture ReadTexture(BinaryReader br)
        {
            byte[] th = ReadExactly(br, TextureHeaderSize, "texture header");
            Texture tex = new Texture();
            tex.Width = BitConverter.ToInt32(th, 0);
            tex.Height = BitConverter.ToInt32(th, 4);
            tex.Transparent = BitConverter.ToInt32(th, 8) != 0;
            tex.MipmapCount = BitConverter.ToInt32(th, 20);
            if (tex.Width <= 0 || tex.Height <= 0 || tex.Width > 16384 || tex.Height > 16384)
                throw new InvalidDataException(Name + ": bad texture size " + tex.Width + "x" + tex.Height);
            if (tex.MipmapCount < 1)
                tex.MipmapCount = 1;
            if (tex.MipmapCount > 16)
                throw new InvalidDataException(Name + ": bad mipmap count " + tex.MipmapCount);

            int bytesPerPixel = channels != null ? 2 : 1;
            byte[] level0 = ReadExactly(br, tex.Width * tex.Height * bytesPerPixel, "texture data");
            if (channels == null)
                tex.Indices = level0;
            else
                tex.Argb = Decode16(level0);

            int w = tex.Width, hgt = tex.Height;
            for (int m = 1; m < tex.MipmapCount; m++)
            {
                w = Math.Max(1, w / 2);
                hgt = Math.Max(1, hgt / 2);
                ReadExactly(br, w * hgt * bytesPerPixel, "mipmap data");
            }
            return tex;
        }

        /// <summary>
        /// 16-bit pixels to ARGB; each channel is scaled by its bit count, so its largest value
        /// gives 255. Without alpha bits a pixel is opaque.
        /// </summary>
        int[] Decode16(byte[] data)
        {
            int[] argb = new int[data.Length / 2];
            for (int i = 0; i < argb.Length; i++)
            {
                int v = BitConverter.ToUInt16(data, i * 2);
                int a = channels[9] > 0 ? Channel(v, channels[9], channels[10]) : 255;
                argb[i] = (a << 24) | (Channel(v, channels[0], channels[3]) << 16) | (Channel(v, channels[1], channels[4]) << 8) | Channel(v, channels[2], channels[5]);
            }
            return argb;
        }

        static int Channel(int v, int bits, int position)
        {
            int max = (1 << bits) - 1;
            return bits > 0 ? ((v >> position) & max) * 255 / max : 0;
        }

        int ClampCel(int cel)
        {
            if (cel < 0)
                return 0;
            if (cel >= NumCels)
                return NumCels - 1;
            return cel;
        }

        /// <summary>
        /// The cel actually shown for a requested cel: a cel set by setmaterialcel wins; else, while
        /// the material animates (materialanim), the cel of the animation time; else the requested
        /// cel, clamped to the cels there are.
        /// </summary>
        public int GetFinalCel(int cel)
        {
            if (NumCels <= 1)
                return 0;
            if (BaseCelOverride >= 0)
                return ClampCel(BaseCelOverride);
            if (AnimFPS > 0)
            {
                long frame = (long)Math.Floor(AnimTime * AnimFPS);
                return (int)(((frame % NumCels) + NumCels) % NumCels);
            }
            return ClampCel(cel);
        }

        /// <summary>
        /// Advances the material animation while AnimFPS is above 0; the time is kept below one
        /// full cycle so it never loses precision.
        /// </summary>
        public void Process(double dt)
        {
            if (AnimFPS <= 0 || NumCels <= 1)
                return;
            AnimTime += dt;
            double cycle = NumCels / AnimFPS;
            if (AnimTime >= cycle)
                AnimTime %= cycle;
        }

        /// <summary>
        /// The colour of a colour cel through the colormap's palette (a grey ramp without one);
        /// null for a texture cel.
        /// </summary>
        public Color4? GetSolidColor(Colormap cmp, int cel)
        {
            Cel c = Cels[ClampCel(cel)];
            if (!c.IsColor)
                return null;
            return (Color4)PaletteColor(cmp, (byte)c.ColorIndex);
        }

        static Colormap.RGB PaletteColor(Colormap cmp, byte index)
        {
            if (cmp == null || cmp.Palette == null)
                return new Colormap.RGB(index, index, index);
            if (cmp.LightLevels != null)
                return cmp.GetLitColor(index, 1.0);
            return cmp.Palette[index];
        }

        /// <summary>
        /// The cel as a new 32-bit ARGB bitmap at full light, and the pixels that light themselves
        /// (those the colormap keeps bright at light level 0) as a second bitmap, transparent
        /// elsewhere; emissive is null when no pixel glows. A transparent 8-bit texture shows
        /// palette index 0 as fully transparent. Without a colormap, 8-bit indices show as grey.
        /// The caller disposes both bitmaps.
        /// </summary>
        public void GenerateBitmap(out Bitmap bmp, out Bitmap emissive, Colormap cmp, int cel = 0)
        {
            emissive = null;
            Cel c = Cels[ClampCel(cel)];
            if (c.IsColor)
            {
                Colormap.RGB rgb = PaletteColor(cmp, (byte)c.ColorIndex);
                int[] solid = new int[SolidBitmapSize * SolidBitmapSize];
                int v = (255 << 24) | (rgb.R << 16) | (rgb.G << 8) | rgb.B;
                for (int i = 0; i < solid.Length; i++)
                    solid[i] = v;
                bmp = MakeBitmap(solid, SolidBitmapSize, SolidBitmapSize);
                if (cmp != null && cmp.IsEmissive((byte)c.ColorIndex))
                {
                    Colormap.RGB e = cmp.Palette[cmp.LightLevels[0][(byte)c.ColorIndex]];
                    int ev = (255 << 24) | (e.R << 16) | (e.G << 8) | e.B;
                    for (int i = 0; i < solid.Length; i++)
                        solid[i] = ev;
                    emissive = MakeBitmap(solid, SolidBitmapSize, SolidBitmapSize);
                }
                return;
            }

            Texture tex = Textures[c.TextureIndex];
            if (tex.Argb != null)
            {
                bmp = MakeBitmap(tex.Argb, tex.Width, tex.Height);
                return;
            }
            int n = tex.Width * tex.Height;
            int[] lit = new int[256];
            int[] glow = new int[256];
            bool anyGlowColor = false;
            for (int i = 0; i < 256; i++)
            {
                Colormap.RGB rgb = PaletteColor(cmp, (byte)i);
                lit[i] = (255 << 24) | (rgb.R << 16) | (rgb.G << 8) | rgb.B;
                if (cmp != null && cmp.IsEmissive((byte)i))
                {
                    Colormap.RGB e = cmp.Palette[cmp.LightLevels[0][i]];
                    glow[i] = (255 << 24) | (e.R << 16) | (e.G << 8) | e.B;
                    anyGlowColor = true;
                }
            }
            if (tex.Transparent)
            {
                lit[0] = 0;
                glow[0] = 0;
            }

            int[] pixels = new int[n];
            int[] glowPixels = anyGlowColor ? new int[n] : null;
            bool anyGlow = false;
            byte[] idx = tex.Indices;
            for (int i = 0; i < n; i++)
            {
                pixels[i] = lit[idx[i]];
                if (glowPixels != null)
                {
                    int g = glow[idx[i]];
                    glowPixels[i] = g;
                    if (g != 0)
                        anyGlow = true;
                }
            }
            bmp = MakeBitmap(pixels, tex.Width, tex.Height);
            if (anyGlow)
                emissive = MakeBitmap(glowPixels, tex.Width, tex.Height);
        }

        static Bitmap MakeBitmap(int[] argb, int width, int height)
        {
            Bitmap b = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            BitmapData d = b.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            try
            {
                for (int y = 0; y < height; y++)
                    Marshal.Copy(argb, y * width, d.Scan0 + y * d.Stride, width);
            }
            finally
            {
                b.UnlockBits(d);
            }
            return b;
        }

        static byte[] ReadExactly(BinaryReader br, int count, string what)
        {
            byte[] b = br.ReadBytes(count);
            if (b.Length < count)
                throw new InvalidDataException("material ends inside its " + what);
            return b;
        }
    }
}
