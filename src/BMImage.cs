/*
 * Decodes a BM image stream holding one or more frames into 32-bit ARGB bitmaps. The constructor
 * reads a header, then every frame's raw pixels (8-bit indices or 16-bit 565 values), then an
 * embedded 256-colour palette when the palette type is 2, and only after all that converts each
 * frame. Eight-bit frames take their palette from the file, from the caller or, for type 1, from
 * the uicolormap.cmp resource. With type 0 and no palette supplied, construction stops with no
 * bitmaps. A nonzero transparent key turns matching pixels fully transparent.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Valvilio
{
    public unsafe class BMImage
    {
        public readonly string Name;
        public readonly int XOffset;
        public readonly int YOffset;

        public Colormap.RGB[] Palette;

        public List<Bitmap> Bitmaps = new List<Bitmap>();

        /// <summary>
        /// Holds one frame's raw pixels between reading and conversion. Conversion has to wait
        /// because a type-2 palette is stored after all the frames. Only Worddata is filled for 565
        /// files, and only Bytedata otherwise.
        /// </summary>
        private class ImgPlaceholder
        {
            public int Width;
            public int Height;
            public byte[] Bytedata;
            public ushort[] Worddata;
        }

        public BMImage(string n, Stream s, Colormap.RGB[] palette = null, bool suppressPaletteErrorLog = false)
        {
            Name = n;

            // A null stream yields just the name: no bitmaps, a null Palette and zero offsets.
            if (s == null)
                return;

            long startPos = s.Position;

            BinaryReader r = new BinaryReader(s);

            r.ReadBytes(3); // "BM\0"
            r.ReadByte(); // version
            r.ReadInt32(); // time
            r.ReadInt32(); // unknown
            int paletteType = r.ReadInt32();
            int imgCount = r.ReadInt32();
            XOffset = r.ReadInt32();
            YOffset = r.ReadInt32();
            // Compared against a raw 565 value or against an 8-bit palette index. A key of 0
            // disables transparency, so pixel value 0 can never be keyed out.
            int transparentKey = r.ReadInt32();
            bool is565 = r.ReadInt32() != 0;
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadBytes(13);

            // Frame data always starts 128 bytes after the stream's starting position, however
            // many header bytes were read above.
            s.Position = startPos + 128;
            r = new BinaryReader(s);
            var images = new ImgPlaceholder[imgCount];
            for (int i = 0; i < imgCount; i++)
            {
                var img = new ImgPlaceholder();

                img.Width = r.ReadInt32();
                img.Height = r.ReadInt32();
                if (is565)
                {
                    // Pixels are stored row by row, so pixel (x, y) sits at x + y * Width.
                    img.Worddata = new ushort[img.Width * img.Height];
                    for (int y = 0; y < img.Height; y++)
                    {
                        for (int x = 0; x < img.Width; x++)
                        {
                            img.Worddata[x + y * img.Width] = r.ReadUInt16();
                        }
                    }
                }
                else
                {
                    img.Bytedata = new byte[img.Width * img.Height];
                    for (int y = 0; y < img.Height; y++)
                    {
                        for (int x = 0; x < img.Width; x++)
                        {
                            img.Bytedata[x + y * img.Width] = r.ReadByte();
                        }
                    }
                }

                images[i] = img;
            }

            // An embedded palette replaces any palette passed in. It is 256 R, G, B triplets that
            // follow the last frame.
            if (paletteType == 2)
            {
                palette = new Colormap.RGB[256];
                for (int i = 0; i < 256; i++)
                {
                    palette[i] = new Colormap.RGB()
                    {
                        R = r.ReadByte(),
                        G = r.ReadByte(),
                        B = r.ReadByte()
                    };
                }
            }
            else
            {
                // Returning here leaves Bitmaps empty and Palette null. 565 files, and palette
                // types other than 0, carry on without a caller palette.
                if (!is565 && paletteType == 0 && palette == null)
                {
                    if (!suppressPaletteErrorLog)
                        Log.Error("Can't load BM file " + n + ", requires palette but none was provided");

                    return;
                }
            }

            // This is assigned before the type-1 fallback below, so a colormap loaded there is
            // used for the pixels but is not stored in Palette.
            Palette = palette;

            for (int i = 0; i < imgCount; i++)
            {
                var src = images[i];

                Bitmap image = new Bitmap(src.Width, src.Height, PixelFormat.Format32bppArgb);

                // Rows are addressed through Stride rather than Width * 4. Bytes are written as B,
                // G, R, A, which is the in-memory order of Format32bppArgb.
                var d = image.LockBits(new Rectangle(0, 0, src.Width, src.Height), ImageLockMode.WriteOnly,
                    PixelFormat.Format32bppArgb);

                if (is565)
                {
                    fixed (ushort* shrt = src.Worddata)
                    {
                        for (int y = 0; y < src.Height; y++)
                        {
                            byte* row = (byte*) (d.Scan0 + (y * d.Stride));

                            ushort* srcPtr = shrt + (y * src.Width);
                            for (int x = 0; x < src.Width; x++)
                            {
                                ushort px = srcPtr[x];
                                if (transparentKey != 0 && px == transparentKey)
                                {
                                    row[x * 4 + 0] = 0;
                                    row[x * 4 + 1] = 0;
                                    row[x * 4 + 2] = 0;
                                    row[x * 4 + 3] = 0;
                                }
                                else
                                {
                                    // Blue comes from bits 0-4, green from bits 5-10 and red from
                                    // bits 11-15, each scaled to 0..255 and truncated. For
                                    // example, 0xF800 gives B 0, G 0, R 255, and a green field of
                                    // 32 gives (byte)(32 / 63.0 * 255) = 129.
                                    row[x * 4 + 0] = (byte) (((px >> 0) & 31) / 31.0 * 255);
                                    row[x * 4 + 1] = (byte) (((px >> 5) & 63) / 63.0 * 255);
                                    row[x * 4 + 2] = (byte) (((px >> 11) & 31) / 31.0 * 255);
                                    row[x * 4 + 3] = 255;
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (palette == null)
                    {
                        // Force grayscale for 8-bit images without a palette
                        if (paletteType == 0)
                        {
                            palette = new Colormap.RGB[256];
                            for (int j = 0; j < 256; j++)
                            {
                                palette[j] = new Colormap.RGB()
                                {
                                    R = (byte) j,
                                    G = (byte) j,
                                    B = (byte) j
                                };
                            }
                        }
                        else if (paletteType == 1)
                        {
                            // After the first frame the local palette is no longer null, so later
                            // frames reuse this colormap rather than loading it again.
                            palette = new Colormap("uicolormap.cmp", Resource.GetFile("uicolormap.cmp"))
                                .Palette;
                        }
                    }

                    // fixed pins both arrays so the raw pointers stay valid. Indices run from 0 to
                    // 255, so the palette needs at least 256 entries.
                    fixed (Colormap.RGB* rgb = palette)
                    {
                        fixed (byte* bt = src.Bytedata)
                        {
                            for (int y = 0; y < src.Height; y++)
                            {
                                byte* row = (byte*) (d.Scan0 + (y * d.Stride));

                                byte* srcPtr = bt + (y * src.Width);
                                for (int x = 0; x < src.Width; x++)
                                {
                                    int idx = srcPtr[x];
                                    Colormap.RGB color = rgb[idx];

                                    row[x * 4 + 0] = color.B;
                                    row[x * 4 + 1] = color.G;
                                    row[x * 4 + 2] = color.R;
                                    // Only the alpha is zeroed for the keyed index; the colour
                                    // bytes are still written, unlike the 565 path, which zeroes
                                    // all four.
                                    row[x * 4 + 3] = (byte) (transparentKey != 0 && idx == transparentKey ? 0 : 255);
                                }
                            }
                        }
                    }
                }

                image.UnlockBits(d);

                Bitmaps.Add(image);
            }
        }
    }
}
