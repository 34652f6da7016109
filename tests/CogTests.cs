/*
 * These tests load cog script text through the COG constructor and add each cog to an empty
 * in-memory level, which is set as the game's simulation override. They then drive the cog with
 * Message and Process and read symbol values back by name. The constructor swaps out the thread
 * culture, the override level and the cog time limit, and Dispose puts the saved values back. Load
 * and Startup wrap the script text, and Int reads a symbol as an integer.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace Valvilio.Tests
{
	/// <summary>
	/// Cog scripts loaded through the COG constructor, as a level loads them, and run by messages
	/// and COG.Process in an empty level.
	/// </summary>
	public class CogTests : IDisposable
	{
		/// <summary>
		/// Field initializers run before the constructor body, so these hold the values from before
		/// the constructor overwrites them.
		/// </summary>
		readonly CultureInfo previousCulture = Thread.CurrentThread.CurrentCulture;
		readonly JKL previousLevel = Game.SimulationOverrideJKL;
		readonly double previousMaxTime = COG.MaxSynchronousTime;
		readonly JKL level;

		public CogTests()
		{
			// Culture-sensitive parsing and formatting then use a dot as the decimal separator,
			// whatever the machine's own culture is.
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			level = new JKL("empty.jkl", new MemoryStream(), null, null, null);
			Game.SimulationOverrideJKL = level;
			// The "unlimited" cog time setting: a message runs to its end or its first wait.
			COG.MaxSynchronousTime = double.MaxValue;
		}

		public void Dispose()
		{
			Game.SimulationOverrideJKL = previousLevel;
			COG.MaxSynchronousTime = previousMaxTime;
			Thread.CurrentThread.CurrentCulture = previousCulture;
		}

		COG Load(string name, string text, params Flex[] values)
		{
			COG cog = new COG(name, new MemoryStream(Encoding.ASCII.GetBytes(text)), COG.Flag.Local, values);
			level.COGs.Add(cog);
			return cog;
		}

		/// <summary>
		/// A cog whose startup handler is the given code.
		/// </summary>
		COG Startup(string code)
		{
			// An extra "return;" is appended so the handler ends even when the given code has no
			// return.
			COG cog = Load("t.cog", "symbols\nmessage startup\nend\ncode\nstartup:\n" + code + "\nreturn;\nend\n");
			// Running startup here is what assigns the symbols the tests read afterwards.
			Assert.NotNull(cog.Message("startup"));
			return cog;
		}

		static int Int(COG cog, string name)
		{
			// GetIdentifierSymbol gives null for a name the script never assigned, so the tests
			// use Assert.Null for such names rather than Int.
			return cog.GetIdentifierSymbol(name).Value.AsInt;
		}

		[Fact]
		public void StartupRunsLoopsBranchesCallAndTimer()
		{
			COG cog = Load("example.cog",
				"flags=0x240\n" +
				"symbols\n" +
				"message startup\nmessage timer\n" +
				"int seed\n" +
				"int count=0 local\nint i local\nflex total=0.0 local\n" +
				"int branch=0 local\nint called=0 local\nint fired=0 local\n" +
				"end\n" +
				"code\n" +
				"startup:\n" +
				"	for (i = 0; i < 4; i = i + 1)\n" +
				"	{\n" +
				"		total = total + i;   // 0+1+2+3\n" +
				"	}\n" +
				"	while (count < 3) count = count + 1;\n" +
				"	if (total == 6 && count == 3) branch = 1; else branch = -1;\n" +
				"	if (count > 3) branch = branch + 10; else branch = branch + 20;\n" +
				"	call bump;\n" +
				"	SetTimer(0.5);\n" +
				"	return;\n" +
				"bump:\n" +
				"	called = called + seed;\n" +
				"	return;\n" +
				"timer:\n" +
				"	fired = fired + 1;\n" +
				"	return;\n" +
				"end\n", Flex.From(7));
			Assert.Equal(COG.Flag.Local | COG.Flag.NoSync, cog.Flags);

			// One step runs startup: total is 0+1+2+3 = 6 and count is 3, branch is 1 and then
			// 1+20 = 21, and called is 0+7 from the seed value. The 0.5 timer has not elapsed
			// after 0.125.
			cog.Process(0.125, 0.125);
			Assert.Equal(6.0, cog.GetIdentifierSymbol("total").Value.AsDouble);
			Assert.Equal(3, Int(cog, "count"));
			Assert.Equal(21, Int(cog, "branch"));
			Assert.Equal(7, Int(cog, "called"));
			Assert.Equal(0, Int(cog, "fired"));

			// Six more steps bring the total time to 7 × 0.125 = 0.875, which passes 0.5 once.
			for (int n = 0; n < 6; n++)
				cog.Process(0.125, 0.125);
			Assert.Equal(1, Int(cog, "fired"));

			// Sending a message the script does not declare gives null and leaves every symbol as
			// it was.
			Assert.Null(cog.Message("damaged"));
			Assert.Null(cog.VM.CurrentCall);
			Assert.Equal(1, Int(cog, "fired"));
			Assert.Equal(3, Int(cog, "count"));
		}

		[Fact]
		public void SyntaxErrorsAreReportedAndLaterStatementsKept()
		{
			string text = "symbols\nmessage startup\nend\ncode\nstartup:\n" +
				"	a = 1;\n" +
				"	b = (2 + ;\n" +
				"	{ f = 1 +; g = 2; }\n" +
				"	e = 5;\n" +
				"	return;\n" +
				"	z = (\n" +
				"end\n";
			// Console output is captured so the parser's "syntax error" reports can be counted.
			// The finally block restores the console even if loading fails.
			TextWriter console = Console.Out;
			StringWriter log = new StringWriter();
			COG cog = null;
			Console.SetOut(log);
			try
			{
				// Loading runs on a background thread with a 10-second join, so a parser that
				// never stops on this input fails the test instead of hanging it.
				Thread load = new Thread(() => cog = Load("bad.cog", text)) { IsBackground = true };
				load.Start();
				Assert.True(load.Join(TimeSpan.FromSeconds(10)), "the cog did not finish loading");
			}
			finally
			{
				Console.SetOut(console);
			}
			// "(2 + ;", "1 +;", the stray "}" and the unfinished "z = (" at the end.
			Assert.Equal(4, log.ToString().Split(new string[] { "syntax error" }, StringSplitOptions.None).Length - 1);

			// a, g (after the bad statement inside the braces) and e are still assigned. f and z
			// never get a value.
			Assert.NotNull(cog.Message("startup"));
			Assert.Equal(1, Int(cog, "a"));
			Assert.Equal(2, Int(cog, "g"));
			Assert.Equal(5, Int(cog, "e"));
			Assert.Null(cog.GetIdentifierSymbol("f"));
			Assert.Null(cog.GetIdentifierSymbol("z"));
		}

		[Fact]
		public void OperatorsBindAsInCAndLogicShortCircuits()
		{
			COG cog = Startup(
				"a = 1 + 2 * 3; b = (1 + 2) * 3; c = 10 - 3 - 2; d = 4 | 2 & 1; e = 1 || 0 && 0;\n" +
				"f = 2 < 3 == 1; g = -2 * -3; h = !0 + !5;\n" +
				"0 && (s1 = 1); 1 || (s2 = 1); 1 && (s3 = 1);\n" +
				"k = 1, 2; m = (1, 2); p = q = 4; t = \";\"; u = 5;");
			// Traced: 1+6 = 7, then 9, then (10-3)-2 = 5, then 4|(2&1) = 4, then 1||(0&&0) = 1,
			// then (2<3)==1 gives 1, then 6, then 1+0 = 1.
			Assert.Equal(new int[] { 7, 9, 5, 4, 1, 1, 6, 1 },
				new int[] { Int(cog, "a"), Int(cog, "b"), Int(cog, "c"), Int(cog, "d"), Int(cog, "e"), Int(cog, "f"), Int(cog, "g"), Int(cog, "h") });
			// The right-hand side is skipped, so s1 and s2 are never created.
			Assert.Null(cog.GetIdentifierSymbol("s1"));
			Assert.Null(cog.GetIdentifierSymbol("s2"));
			Assert.Equal(1, Int(cog, "s3"));
			// Assignment binds tighter than the comma, so k is 1 while the bracketed m takes the
			// last value 2. The chained p = q = 4 sets both.
			Assert.Equal(new int[] { 1, 2, 4, 4 }, new int[] { Int(cog, "k"), Int(cog, "m"), Int(cog, "p"), Int(cog, "q") });
			// u being set shows that the ";" inside the string did not end the statement early.
			Assert.Equal(5, Int(cog, "u"));
		}

		[Fact]
		public void HeapGetAndSetBeforeHeapNewFailQuietly()
		{
			// With no heap created, both calls give 0 and the handler goes on to set after.
			COG cog = Startup("a = HeapGet(0); b = HeapSet(0, 5); after = 1;");
			Assert.Equal(new int[] { 0, 0, 1 }, new int[] { Int(cog, "a"), Int(cog, "b"), Int(cog, "after") });
		}

		[Fact]
		public void SyscallArgumentsReachMessagesAndSleepWaits()
		{
			COG sender = Load("sender.cog",
				"symbols\nmessage startup\nend\ncode\nstartup:\n" +
				"	SendMessage(1, user0);\n" +
				"	r = SendMessageEx(1, user1, 10, 20, 30, 40);\n" +
				"	Sleep(0.1);\n" +
				"	slept = 1;\n" +
				"	return;\nend\n");
			COG receiver = Load("receiver.cog",
				"symbols\nmessage user0\nmessage user1\nend\ncode\n" +
				"user0:\n	got = got + 1;\n	return;\n" +
				"user1:\n	from = GetSenderRef();\n	ReturnEx((GetParam(0) + GetParam(3)) * 2);\n	return;\n" +
				"end\n");

			// SendMessageEx returns the value given to ReturnEx: (10 + 40) × 2 = 100. Sleep
			// suspends the handler, so slept is unset and a call stays in progress.
			sender.Message("startup");
			Assert.Equal(1, Int(receiver, "got"));
			Assert.Equal(0, Int(receiver, "from"));
			Assert.Equal(100, Int(sender, "r"));
			Assert.Null(sender.GetIdentifierSymbol("slept"));
			Assert.NotNull(sender.VM.CurrentCall);

			Thread.Sleep(150);
			// Process is given zero time, so resuming depends on the 150 ms of real time that have
			// passed since Sleep(0.1).
			sender.Process(0.0, 0.0);
			Assert.Equal(1, Int(sender, "slept"));
		}

		[Fact]
		public void DoWhileAndBreakLeaveTheInnermostLoop()
		{
			COG cog = Startup(
				"do { i = i + 1; if (i == 3) break; } while (i < 10);\n" +
				"do k = k + 1; while (0);\n" +
				"for (;;) { q = q + 1; if (q == 5) break; }\n" +
				"for (a = 0; a < 3; a = a + 1) while (1) { if (b == 2) break; b = b + 1; n = n + 1; }\n" +
				"after = 1;");
			// Traced: i stops at 3, the do body runs once for k, and q stops at 5. The inner while
			// breaks only when b is 2, so b and n reach 2 in the first outer pass only, while a
			// still counts to 3.
			Assert.Equal(new int[] { 3, 1, 5, 3, 2, 2, 1 },
				new int[] { Int(cog, "i"), Int(cog, "k"), Int(cog, "q"), Int(cog, "a"), Int(cog, "b"), Int(cog, "n"), Int(cog, "after") });
		}
	}
}
