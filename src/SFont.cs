/*
 * Loads a bitmap font from a binary stream and draws strings with it. The constructor skips a
 * 20-byte header block, reads a table count, and skips 16 more bytes. Each table is an inclusive
 * character range, with one offset and width pair per character, and the font image follows the
 * last table in the same stream. DrawText picks one table and copies each character's vertical
 * strip of that image to the screen. It advances a pen in virtual units, so both methods rely on
 * CharTables and Image, which only the constructor fills.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Valvilio
{
    public class SFont
    {
        /// <summary>
        /// A glyph's horizontal slice of the font image in pixels. Every glyph spans the image's
        /// full height.
        /// </summary>
        public class CharEntry
        {
            public int XOffset = 0;
            public int Width = 0;
        }
        /// <summary>
        /// Indexed by DrawText's charTableIndex. With a null stream the list stays empty, so
        /// DrawText returns at once.
        /// </summary>
        public List<Dictionary<char, CharEntry>> CharTables = new List<Dictionary<char, CharEntry>>();
        public readonly string Name = null;
        public BMImage Image = null;
        /// <summary>
        /// Positions are in a 640x480 virtual space, scaled by uiscale and the client size. For
        /// example, on a 1280-wide client with uiscale 1, x 10 maps to 20 pixels. Any character not
        /// in the chosen table throws. An empty font (its file was missing) draws nothing.
        /// </summary>
        public void DrawText(Renderer r, string txt, Box2 rc, Color4 clr, Vec2 uiscale, double inflatescale, System.Drawing.Rectangle clientRectangle, double xOffset, double yOffset, double fixedSpacing = -1, int charTableIndex = 0)
        {
            if (Image == null || charTableIndex >= CharTables.Count) return;
            var tbl = CharTables[charTableIndex];
            var img = r.GetBMTexture(Image, 0);
            double l = xOffset;
            for (int i = 0; i < txt.Length; i++)
            {
                char c = txt[i];
                // The indexer itself throws for a missing character.
                var ch = tbl[c];
                Box2 finalRC = new Box2();
                finalRC.Left = (l * uiscale.x * clientRectangle.Width / 640);
                finalRC.Top = (yOffset * uiscale.y * clientRectangle.Height / 480);
                finalRC.Right = finalRC.Left + ((ch.Width * uiscale.x*clientRectangle.Width / 640));
                // Height comes from the whole image, so all glyphs on a line share one height.
                finalRC.Bottom = finalRC.Top + ((img.Height * uiscale.y*clientRectangle.Height / 480));
                finalRC.Offset(rc.UL);
                Box2 srcRC = new Box2();
                // Source coordinates are normalised to 0..1. For example, XOffset 64 and Width 8
                // in a 256-wide image give u from 0.25 to 0.28125.
                srcRC.Left = (double)ch.XOffset / (double)img.Width;
                srcRC.Top = 0;
                srcRC.Right = srcRC.Left + ((double)ch.Width / (double)img.Width);
                srcRC.Bottom = 1;
                Box2 finalRCInflated = finalRC.Inflated(uiscale * inflatescale);
                r.DrawImage(img.ID, finalRCInflated, clr, srcRC);
                // A fixedSpacing of -1 means proportional spacing. Either way the pen moves in
                // 640x480 virtual units, which are scaled again on the next character.
                if (fixedSpacing == -1)
                    l += ch.Width;
                else
                    l += fixedSpacing;
            }
        }
        public SFont(string n, Stream s)
        {
            Name = n;
            if (s == null)
                return;
            var br = new BinaryReader(s);
            byte[] unk = br.ReadBytes(20);
            int charTableLen = br.ReadInt32();
            byte[] unk2 = br.ReadBytes(16);
            CharTables = new List<Dictionary<char, CharEntry>>();
            for (int i = 0; i < charTableLen; i++)
            {
                Dictionary<char, CharEntry> ct = new Dictionary<char, CharEntry>();
                UInt16 _min = br.ReadUInt16();
                UInt16 _max = br.ReadUInt16();
                // The range is inclusive, so min 32 and max 126 read 95 entries of 8 bytes each,
                // in code order.
                for (char j = (char)_min; j <= (char)_max; j++)
                {
                    CharEntry ce = new CharEntry();
                    ce.XOffset = br.ReadInt32();
                    ce.Width = br.ReadInt32();
                    ct[j] = ce;
                }
                CharTables.Add(ct);
            }
            // The image must start right after the last table, because it is read from the same
            // stream position.
            Image = new BMImage(n + ".bm", s, null, false);
        }
    }
}
