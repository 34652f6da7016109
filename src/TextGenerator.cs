/*
 * Measures and renders text with GDI+ for code that lays things out in millimetres. Initialize
 * must run first: it configures a hidden control's Graphics, and every measurement here goes
 * through it. Fonts are cached by font name, millimetre height, vertical DPI and style. The
 * character-rect methods measure characters in batches of 32, place them in a target box through
 * BuildRenderRectMM, and wrap lines at newlines or at the box's right edge. RenderString draws
 * into a power-of-two ARGB bitmap, and Shutdown disposes the cached fonts and the Graphics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Valvilio
{
	public static class TextGenerator
	{
		private static Control DummyControl = null;
		private static Graphics DummyGraphics = null;

		public static bool Initialize()
		{
			// Shutdown runs first so that a second Initialize releases the earlier control,
			// graphics and fonts instead of leaking them.
			Shutdown();

			DummyControl = new Control();
			DummyControl.Visible = false;
			// The control is never shown; its Graphics is used only for measuring, and
			// RenderString copies these settings so drawn text matches measured text.
			DummyGraphics = DummyControl.CreateGraphics();
			DummyGraphics.PageUnit = GraphicsUnit.Pixel;
			DummyGraphics.PageScale = 1.0f;
			DummyGraphics.TextRenderingHint = TextRenderingHint.AntiAlias;
			DummyGraphics.SmoothingMode = SmoothingMode.HighQuality;
			DummyGraphics.PixelOffsetMode = PixelOffsetMode.HighQuality;

			return true;
		}

		public static void Shutdown()
		{
			// Each handle is null-checked, so this also works before Initialize or when called
			// twice.
			foreach (Font font in FontGenMap.Values)
				font.Dispose();
			FontGenMap.Clear();
			if (DummyGraphics != null)
			{
				DummyGraphics.Dispose();
				DummyGraphics = null;
			}
			if (DummyControl != null)
			{
				DummyControl.Dispose();
				DummyControl = null;
			}
		}

		/// <summary>
		/// Cache key for FontGenMap; two descriptors are equal only when all four fields match, and
		/// the stored hash serves as a quick reject.
		/// </summary>
		class FontDescriptor : IEquatable<FontDescriptor>
		{
			public readonly String Font;
			public readonly double CharHeightMM;
			public readonly double DPIY;
			public readonly FontStyle Style;

			private readonly int HashCode;

			/// <summary>
			/// Example: 5 mm at 96 dpi gives 5 / 25.4 * 96 ≈ 18.9 px, the same formula GetFont uses
			/// for the font size.
			/// </summary>
			public double CharHeightPix { get { return CharHeightMM / 25.4 * DPIY; } }

			public static FontDescriptor FromTextDescriptor(TextDescriptor td, Vec2 dpi)
			{
				return new FontDescriptor(td.Font, td.CharacterHeightMM, dpi.y, td.Style);
			}
			public FontDescriptor(String font, double charHeightMM, double dpiY, FontStyle style)
			{
				this.Font = font;
				this.CharHeightMM = charHeightMM;
				this.DPIY = dpiY;
				this.Style = style;

				// The fields are readonly, so the hash is computed once here and reused by Equals
				// and GetHashCode.
				HashCode = Font.GetHashCode() + CharHeightMM.GetHashCode() + DPIY.GetHashCode() + Style.GetHashCode();
			}

			// IEquatable<FontDescriptor> Stuff Below Here
			public bool Equals(FontDescriptor o)
			{
				if (o == null)
					return false;

				// Different hashes prove the descriptors differ, so most mismatches are rejected
				// before the string comparison.
				if (HashCode != o.HashCode)
					return false;
				if (Font != o.Font ||
					 CharHeightMM != o.CharHeightMM ||
					 DPIY != o.DPIY ||
					 Style != o.Style)
					return false;

				return true;
			}
			public override bool Equals(Object obj)
			{
				return Equals(obj as FontDescriptor);
			}
			public override int GetHashCode()
			{
				return this.HashCode;
			}
		}
		private static Dictionary<FontDescriptor, Font> FontGenMap = new Dictionary<FontDescriptor, Font>();

		/// <summary>
		/// Returns the cached font for this text and DPI, creating it with a pixel size on first
		/// use. The cache owns these fonts until Shutdown, so callers must not dispose them. A
		/// non-positive height returns null and is never cached.
		/// </summary>
		private static Font GetFont(TextDescriptor td, Vec2 dpi)
		{
			FontDescriptor fd = FontDescriptor.FromTextDescriptor(td, dpi);
			Font font = null;

			if (!FontGenMap.TryGetValue(fd, out font))
			{
				if (td.CharacterHeightMM <= 0.0)
					return null;
				font = new Font(td.Font, (float)(td.CharacterHeightMM / 25.4 * dpi.y), td.Style, GraphicsUnit.Pixel);
				FontGenMap.Add(fd, font);
			}

			return font;
		}

		public static Vec2 MeasureString(TextDescriptor td, Vec2 dpi)
		{
			Font font = GetFont(td, dpi);
			if (font == null)
				return Vec2.Zero;
			return new Vec2(DummyGraphics.MeasureString(td.Text, font)).PixToMM(dpi);
		}

		/// <summary>
		/// Chooses the text centre from each alignment, then builds a box of the text size around
		/// it. Example: Left 10 with a text width of 4 and Near gives a centre x of 12; Right 30
		/// with Far gives 28.
		/// </summary>
		public static Box2 BuildRenderRectMM(Box2 rcMM, Vec2 textSizeMM, StringAlignment hAlign, StringAlignment vAlign)
		{
			Vec2 textCenterMM;

			textCenterMM = new Vec2();
			switch (hAlign)
			{
				case StringAlignment.Near: textCenterMM.x = rcMM.Left + textSizeMM.x / 2.0; break;
				case StringAlignment.Center: textCenterMM.x = rcMM.Center.x; break;
				case StringAlignment.Far: textCenterMM.x = rcMM.Right - textSizeMM.x / 2.0; break;
			}
			switch (vAlign)
			{
				case StringAlignment.Near: textCenterMM.y = rcMM.Top + textSizeMM.y / 2.0; break;
				case StringAlignment.Center: textCenterMM.y = rcMM.Center.y; break;
				case StringAlignment.Far: textCenterMM.y = rcMM.Bottom - textSizeMM.y / 2.0; break;
			}

			return Box2.Around(textCenterMM, textSizeMM);
		}

		public static Box2[] GetCharacterRects(TextDescriptor td, Vec2 dpi, Box2 trc, bool oneLine)
		{
			// Single-line text is centred vertically in the box, while multi-line text starts at
			// the top; horizontal placement comes from td.Alignment.
			return GetCharacterRects(td, dpi, trc, td.Alignment, oneLine ? StringAlignment.Center : StringAlignment.Near, oneLine);
		}

		public static Box2[] GetCharacterRects(TextDescriptor td, Vec2 dpi, Box2 trc, StringAlignment hAlign, StringAlignment vAlign, bool oneLine)
		{
			// Empty text, a missing font or a failed size calculation all return null, so callers
			// must check for it.
			if (String.IsNullOrEmpty(td.Text))
				return null;

			Font font = GetFont(td, dpi);
			if (font == null)
				return null;

			Box2[] ret = new Box2[td.Text.Length];
			StringFormat sf = new StringFormat();
			sf.Alignment = StringAlignment.Near;
			sf.LineAlignment = StringAlignment.Near;
			sf.FormatFlags = StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoClip;

			int texWidth, texHeight;
			Vec2 texSize;
			Box2 texRC;

			if (!CalculateTextureSizeAndRects(td.Text, font, out texSize, out texWidth, out texHeight, out texRC))
				return null;
			Box2 renderRC = BuildRenderRectMM(trc, texSize.PixToMM(dpi), hAlign, vAlign);

			int ridx = 0;

			if (oneLine)
			{
				int jStart = 0, jEnd;
				while (jStart < td.Text.Length)
				{
					// GDI+ accepts at most 32 measurable ranges per call, so characters are
					// measured in batches; 70 characters give the batches 0–32, 32–64 and 64–70.
					jEnd = jStart + Math.Min(td.Text.Length - jStart, 32);
					CharacterRange[] ranges = new CharacterRange[jEnd - jStart];
					for (int i = jStart; i < jEnd; i++)
						ranges[i - jStart] = new CharacterRange(i, 1);
					sf.SetMeasurableCharacterRanges(ranges);
					// The whole string is measured on every pass, and the ranges index into it
					// directly, so each rect only needs the render-box offset.
					Region[] regions = DummyGraphics.MeasureCharacterRanges(td.Text, font, Box2.At(Vec2.Zero, texRC.Size), sf);

					for (int i = 0; i < regions.Length; i++)
					{
						Box2 r = new Box2(regions[i].GetBounds(DummyGraphics));
						ret[ridx++] = r.PixToMM(dpi).Offsetted(renderRC.UL);
					}

					jStart = jEnd;
				}
			}
			else
			{
				// lineCount counts finished lines, yLoc is the current line's top relative to
				// zero, and accum is the width already placed on the current line.
				int lineCount = 0;
				double yLoc = 0.0;
				double accum = 0.0;

				int jStart = 0, jEnd;
				while (jStart < td.Text.Length)
				{
					jEnd = jStart + Math.Min(td.Text.Length - jStart, 32);
					CharacterRange[] ranges = new CharacterRange[jEnd - jStart];
					// The ranges are relative to the substring that starts at jStart, so each
					// batch is measured as if it began a line and is then shifted right by
					// startAccum.
					for (int i = 0; i < jEnd - jStart; i++)
						ranges[i] = new CharacterRange(i, 1);
					sf.SetMeasurableCharacterRanges(ranges);

					double startAccum = accum;
					// After a wrap, the new line's top is the bottom of the last placed rect.
					if (lineCount > 0 && startAccum == 0.0) yLoc = ret[jStart - 1].Bottom;

					string s = td.Text.Substring(jStart);
					Region[] regions = DummyGraphics.MeasureCharacterRanges(s, font, Box2.At(Vec2.Zero, texRC.Size), sf);

					for (int i = 0; i < regions.Length; i++)
					{
						Box2 rMM = new Box2(regions[i].GetBounds(DummyGraphics)).PixToMM(dpi).Offsetted(renderRC.UL);
						// The measured y is replaced by yLoc, and x is moved right by the width
						// already placed on this line.
						rMM = Box2.At(new Vec2(rMM.Left + startAccum, yLoc), rMM.Size);

						// A character that overflows the right edge wraps unless it is first on
						// its line, so an overlong character is still placed. A newline also ends
						// the line. jEnd then points at this character so the next batch measures
						// it again from a fresh line start. A newline instead gets a zero-width
						// rect at trc.Left and is skipped.
						if ((rMM.Right > trc.Right && (i > 0 || startAccum > 0.0)) ||
							td.Text.Substring(ridx, 1) == "\n")
						{
							jEnd = jStart + i;
							lineCount++;
							accum = 0.0;
							if (td.Text.Substring(ridx, 1) == "\n")
							{
								ret[ridx++] = Box2.At(new Vec2(trc.Left, yLoc), new Vec2(0, rMM.Height));
								jEnd++;
							}
							break;
						}

						ret[ridx++] = rMM;
						accum += rMM.Width;
					}

					jStart = jEnd;
				}

				// Moves every rect down by trc.Top; Bottom is reset from the saved height so each
				// rect keeps its size.
				for (int i = 0; i < ret.Length; i++)
				{
					double h = ret[i].Height;
					ret[i].Top += trc.Top;
					ret[i].Bottom = ret[i].Top + h;
				}
			}

			// The first rect takes the second's top and bottom, and its right edge snaps to the
			// second's left edge.
			if (ret.Length > 1)
			{
				ret[0].Top = ret[1].Top;
				ret[0].Right = ret[1].Left;
				ret[0].Bottom = ret[1].Bottom;
			}

			return ret;
		}

		/// <summary>
		/// Uses the same wrapping as the multi-line branch, tracking the line top in refx.
		/// realSpacing returns the tallest character height, or 0 when null is returned.
		/// </summary>
		public static Box2[] GetCharacterRectGrid(TextDescriptor td, Vec2 dpi, Box2 trc, double spacing, StringAlignment hAlign, StringAlignment vAlign, out double realSpacing)
		{
			realSpacing = 0;

			if (String.IsNullOrEmpty(td.Text))
				return null;

			Font font = GetFont(td, dpi);
			if (font == null)
				return null;

			Box2[] ret = new Box2[td.Text.Length];
			StringFormat sf = new StringFormat();
			sf.Alignment = StringAlignment.Near;
			sf.LineAlignment = StringAlignment.Near;
			sf.FormatFlags = StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoClip;

			int texWidth, texHeight;
			Vec2 texSize;
			Box2 texRC;
			if (!CalculateTextureSizeAndRects(td.Text, font, out texSize, out texWidth, out texHeight, out texRC))
				return null;

			Box2 renderRC = BuildRenderRectMM(trc, texSize.PixToMM(dpi), hAlign, vAlign);

			int ridx = 0;
			int ctcnt = 0;
			double accum = 0.0;
			double refx = 0.0;

			int jStart = 0, jEnd;
			while (jStart < td.Text.Length)
			{
				jEnd = jStart + Math.Min(td.Text.Length - jStart, 32);

				double startAccum = accum;

				CharacterRange[] ranges = new CharacterRange[jEnd - jStart];
				for (int i = 0; i < jEnd - jStart; i++)
					ranges[i] = new CharacterRange(i, 1);
				sf.SetMeasurableCharacterRanges(ranges);

				string s = td.Text.Substring(jStart);
				Region[] regions = DummyGraphics.MeasureCharacterRanges(s, font, Box2.At(Vec2.Zero, texRC.Size), sf);

				for (int i = 0; i < regions.Length; i++)
				{
					Box2 rMM = new Box2(regions[i].GetBounds(DummyGraphics)).PixToMM(dpi).Offsetted(renderRC.UL);
					rMM = Box2.At(new Vec2(rMM.Left + startAccum, refx), rMM.Size);

					if ((rMM.Right > trc.Right && (i > 0 || startAccum > 0.0)) ||
						td.Text.Substring(ridx, 1) == "\n")
					{
						jEnd = jStart + i;
						ctcnt++;
						// The next line starts at the previous rect's bottom, or at this rect's
						// height when nothing has been placed yet.
						if (ridx != 0)
							refx = ret[ridx - 1].Bottom;
						else
							refx = rMM.Height;

						accum = 0.0;

						if (td.Text.Substring(ridx, 1) == "\n")
						{
							rMM = Box2.At(new Vec2(trc.Left, refx), new Vec2(0, rMM.Height));
							ret[ridx++] = rMM;
							jEnd++;
						}

						break;
					}

					ret[ridx++] = rMM;
					accum += ret[ridx - 1].Width;
				}

				jStart = jEnd;
			}

			for (int i = 0; i < ret.Length; i++)
			{
				double h = ret[i].Height;
				ret[i].Top += trc.Top;
				ret[i].Bottom = ret[i].Top + h;
			}

			// Text is non-empty at this point, so ret has elements and Max does not throw.
			realSpacing = ret.Max(x => x.Height);

			return ret;
		}

		private static bool CalculateTextureSizeAndRects(String text, Font font, out Vec2 texSize, out int texWidth, out int texHeight, out Box2 texRC)
		{
			if (text == null)
			{
				texSize = new Vec2(0.0, 0.0);
				texWidth = 0;
				texHeight = 0;
				texRC = Box2.Empty;
				return false;
			}

			// Calculate needed size for the GDI+ texture space.
			// Textures are always powers of two.
			texSize = new Vec2(DummyGraphics.MeasureString(text, font));
			// Rounds up to the next power of two: 100.3 px gives log2 ≈ 6.65, rounded up to 7, so
			// 128. A zero size gives Log = -∞ and a result of 0, which fails the check below.
			texWidth = (int)Math.Pow(2, Math.Ceiling(Math.Log(texSize.x) / Math.Log(2.0)));
			texHeight = (int)Math.Pow(2, Math.Ceiling(Math.Log(texSize.y) / Math.Log(2.0)));

			if (texWidth <= 0 || texHeight <= 0)
			{
				texRC = Box2.Empty;
				return false;
			}
			else
			{
				// texRC is the exact measured text size at the origin, not the padded texture
				// size.
				texRC = Box2.At(0.0, 0.0, texSize.x, texSize.y);
				return true;
			}
		}

		/// <summary>
		/// BMP holds the drawn text and TextBounds the text's area within it; the caller owns the
		/// bitmap.
		/// </summary>
		public class RenderedString
		{
			public Bitmap BMP;
			public Box2 TextBounds;
		}
		public static RenderedString RenderString(TextDescriptor td, Vec2 dpi)
		{
			if (td.Text == null)
				return null;

			Font font = GetFont(td, dpi);
			if (font == null)
				return null;

			// The gradient brush is one line tall so that its white-to-grey shading repeats about
			// once per line.
			int lineCount = 1;
			foreach (char c in td.Text)
				if (c == '\n')
					lineCount++;

			double dropShadowPix = td.DropShadowMM / 25.4 * dpi.y;

			StringFormat sf = new StringFormat();
			sf.Alignment = StringAlignment.Near;
			sf.LineAlignment = StringAlignment.Near;

			int texWidth, texHeight;
			Vec2 texSize;
			Box2 texRC;

			if (!CalculateTextureSizeAndRects(td.Text, font, out texSize, out texWidth, out texHeight, out texRC))
				return null;

			Bitmap bmp = new Bitmap(texWidth, texHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			Graphics gr = Graphics.FromImage(bmp);

			gr.Clear(Color.FromArgb(0, 0, 0, 0));
			// These settings are copied from the measuring Graphics so that drawing matches the
			// sizes computed there.
			gr.PageUnit = DummyGraphics.PageUnit;
			gr.PageScale = DummyGraphics.PageScale;
			gr.TextRenderingHint = DummyGraphics.TextRenderingHint;
			gr.SmoothingMode = DummyGraphics.SmoothingMode;
			gr.PixelOffsetMode = DummyGraphics.PixelOffsetMode;

			// A positive shadow is drawn first, below the text and offset down; a negative one is
			// drawn after, over the text and offset up. For example, 0.5 mm at 96 dpi ≈ 1.9 px.
			if (dropShadowPix > 0.0)
			{
				using (SolidBrush shadowBrush = new SolidBrush(Color.FromArgb(100, 0, 0, 0)))
					gr.DrawString(td.Text, font, shadowBrush, texRC.Offsetted(0.0, dropShadowPix).UL, sf);
			}
			using (LinearGradientBrush brush = new LinearGradientBrush(Box2.At(texRC.UL, new Vec2(texRC.Width, texRC.Height / lineCount)), Color.FromArgb(255, 255, 255, 255), Color.FromArgb(255, 220, 220, 220), 90.0f))
				gr.DrawString(td.Text, font, brush, texRC.UL, sf);
			if (dropShadowPix < 0.0)
			{
				using (SolidBrush shadowBrush = new SolidBrush(Color.FromArgb(100, 0, 0, 0)))
					gr.DrawString(td.Text, font, shadowBrush, texRC.Offsetted(0.0, dropShadowPix).UL, sf);
			}

			// Only the Graphics is disposed here; the bitmap goes to the caller.
			gr.Dispose();

			RenderedString ret = new RenderedString();

			ret.BMP = bmp;
			ret.TextBounds = texRC;

			return ret;
		}
	}
}
