using System;
using System.IO;

namespace Valvilio
{
    /// <summary>
    /// A CMP colormap: a 64-byte header ("CMP ", version, transparency flag, RGB tint as three
    /// floats), 256 palette entries of 3 bytes, 64 light levels of 256 palette indices, and, when
    /// the flag is set, a 256x256 transparency table. Light level 63 is full light and level 0
    /// darkness; an index that stays bright at level 0 glows by itself (Material uses that for
    /// emissive maps).
    /// </summary>
    public partial class Colormap
    {
        /// <summary>
        /// One palette entry. It stays unmanaged, since BMImage reads a palette through a pointer.
        /// </summary>
        public struct RGB
        {
            public byte R, G, B;

            public RGB(byte r, byte g, byte b)
            {
                R = r;
                G = g;
                B = b;
            }

            /// <summary>
            /// Channels scaled to 0..1, alpha 1.
            /// </summary>
            public static explicit operator Color4(RGB c)
            {
                return new Color4(c.R / 255.0, c.G / 255.0, c.B / 255.0);
            }

            public static explicit operator System.Drawing.Color(RGB c)
            {
                return System.Drawing.Color.FromArgb(255, c.R, c.G, c.B);
            }
        }

        public const int HeaderSize = 64;
        public const int NumLightLevels = 64;

        public string Name;
        public RGB[] Palette;
        public Color4 Tint;

        /// <summary>
        /// LightLevels[level][index] is the palette index that shows index at that light level,
        /// level 0 darkest, NumLightLevels - 1 full light. A file that ends early keeps the
        /// identity mapping for the missing levels.
        /// </summary>
        public byte[][] LightLevels;

        /// <summary>
        /// Transparency[front * 256 + back] is the palette index that shows a translucent front
        /// index over a back index; null when the colormap has none.
        /// </summary>
        public byte[] Transparency;

        /// <summary>
        /// False when the light levels are the identity stand-in (no or incomplete tables in the
        /// data); nothing then counts as emissive.
        /// </summary>
        public bool HasLightLevels { get; private set; }

        /// <summary>
        /// A null stream (BMImage asks for uicolormap.cmp whether or not it exists) gives a grey
        /// ramp palette with a warning; data that is not a colormap throws InvalidDataException.
        /// </summary>
        public Colormap(string name, Stream s)
        {
            Name = name;
            if (s == null)
            {
                Log.Warning("Colormap " + name + " not found; using a grey palette");
                InitFromPalette(GreyPalette());
                return;
            }

            BinaryReader br = new BinaryReader(s);
            byte[] header = ReadExactly(br, HeaderSize, "header");
            if (header[0] != 'C' || header[1] != 'M' || header[2] != 'P')
                throw new InvalidDataException(name + " is not a colormap");
            bool hasTransparency = BitConverter.ToUInt32(header, 8) != 0;
            Tint = new Color4(BitConverter.ToSingle(header, 12), BitConverter.ToSingle(header, 16), BitConverter.ToSingle(header, 20));

            byte[] pal = ReadExactly(br, 256 * 3, "palette");
            Palette = new RGB[256];
            for (int i = 0; i < 256; i++)
                Palette[i] = new RGB(pal[i * 3], pal[i * 3 + 1], pal[i * 3 + 2]);

            LightLevels = new byte[NumLightLevels][];
            bool truncated = false;
            for (int l = 0; l < NumLightLevels; l++)
            {
                byte[] level = truncated ? new byte[0] : br.ReadBytes(256);
                if (level.Length < 256)
                {
                    truncated = true;
                    level = IdentityLevel();
                }
                LightLevels[l] = level;
            }

            HasLightLevels = !truncated;
            if (hasTransparency && !truncated)
            {
                byte[] table = br.ReadBytes(256 * 256);
                if (table.Length == 256 * 256)
                    Transparency = table;
            }
        }

        void InitFromPalette(RGB[] palette)
        {
            Palette = new RGB[256];
            if (palette != null)
                Array.Copy(palette, Palette, Math.Min(256, palette.Length));
            Tint = Color4.white();
            LightLevels = new byte[NumLightLevels][];
            for (int l = 0; l < NumLightLevels; l++)
                LightLevels[l] = IdentityLevel();
        }

        /// <summary>
        /// The palette index that shows index at a light level from 0 (dark) to 1 (full light).
        /// </summary>
        public byte GetLitIndex(byte index, double light)
        {
            int level = (int)Math.Round(Math.Max(0, Math.Min(1, light)) * (NumLightLevels - 1));
            return LightLevels[level][index];
        }

        /// <summary>
        /// The colour of index at a light level from 0 (dark) to 1 (full light).
        /// </summary>
        public RGB GetLitColor(byte index, double light)
        {
            return Palette[GetLitIndex(index, light)];
        }

        /// <summary>
        /// True when index keeps a non-black colour in darkness, that is, it lights itself; always
        /// false without light tables.
        /// </summary>
        public bool IsEmissive(byte index)
        {
            if (!HasLightLevels)
                return false;
            RGB c = Palette[LightLevels[0][index]];
            return c.R != 0 || c.G != 0 || c.B != 0;
        }

        static RGB[] GreyPalette()
        {
            RGB[] p = new RGB[256];
            for (int i = 0; i < 256; i++)
                p[i] = new RGB((byte)i, (byte)i, (byte)i);
            return p;
        }

        static byte[] IdentityLevel()
        {
            byte[] level = new byte[256];
            for (int i = 0; i < 256; i++)
                level[i] = (byte)i;
            return level;
        }

        static byte[] ReadExactly(BinaryReader br, int count, string what)
        {
            byte[] b = br.ReadBytes(count);
            if (b.Length < count)
                throw new InvalidDataException("colormap ends inside its " + what);
            return b;
        }
    }
}
