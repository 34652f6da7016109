using System.IO;
using System.Text;
using Xunit;

namespace Valvilio.Tests
{
	public class TokenizerTests
	{
		static Tokenizer Open(string text)
		{
			return new Tokenizer(new MemoryStream(Encoding.ASCII.GetBytes(text)));
		}

		[Fact]
		public void ReadsTemplateLineTokensAndSkipsComments()
		{
			Tokenizer t = Open("# templates\n_walkplayer  none  type=player mass=150.5\nnext 3 // comment\n");
			Assert.Equal("_walkplayer", t.ReadToken());
			Assert.Equal("none", t.ReadToken());
			Assert.Equal("type", t.ReadToken());
			Assert.Equal("player", t.ReadToken());
			Assert.Equal("mass", t.ReadToken());
			Assert.Equal(150.5, t.ReadDouble());
			Assert.Equal("next", t.ReadToken());
			Assert.Equal(3, t.ReadInt());
			// Past the last token ReadToken returns an empty string, not an error.
			Assert.Equal("", t.ReadToken());
			Assert.True(t.EndOfStream);
		}

		[Fact]
		public void SeekToLineFindsSectionAndWrapsAround()
		{
			Tokenizer t = Open("SECTION: HEADER\nVersion 1\nSECTION: SECTORS\nWorld sectors 2\n");
			// The match ignores case.
			Assert.True(t.SeekToLine("section: sectors"));
			Assert.Equal("World", t.ReadToken());
			// HEADER lies behind the current position, so the search wraps to the start.
			Assert.True(t.SeekToLine("SECTION: HEADER"));
			Assert.Equal("Version", t.ReadToken());
			// A section that is not there gives false.
			Assert.False(t.SeekToLine("SECTION: COGS"));
		}
	}
}
