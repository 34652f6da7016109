using System;
using System.Collections.Generic;

namespace Valvilio
{
	/// <summary>
	/// Per-frame tree of named timing steps. Start ends the previous step at the same depth and
	/// starts a new one; Push makes the last started step the parent of the following ones; Pop
	/// ends the open child and returns to the parent's level (the parent runs on until the next
	/// Start or StopLast at its level). GetReport lists the steps recorded since Reset.
	/// </summary>
	public static class PerfTrack
	{
		public class StepReport
		{
			public string Name;
			public int Depth;
			public double Milliseconds;

			public override string ToString() { return new string(' ', Depth * 2) + Name + ": " + Milliseconds.ToString("0.00") + " ms"; }
		}

		class Step
		{
			public string Name;
			public int Depth;
			public long Begin, End = -1;
		}

		static readonly object sync = new object();
		static readonly List<Step> steps = new List<Step>();
		static readonly Stack<Step> parents = new Stack<Step>();
		static Step current;

		static void EndCurrent()
		{
			if (current != null && current.End < 0)
				current.End = PerfTimer.Timestamp;
		}

		public static void Start(string name)
		{
			lock (sync)
			{
				EndCurrent();
				// Bounded in case nobody calls Reset (no frames rendered).
				if (steps.Count >= 4096)
					steps.Clear();
				current = new Step { Name = name, Depth = parents.Count, Begin = PerfTimer.Timestamp };
				steps.Add(current);
			}
		}
		public static void Push()
		{
			lock (sync)
			{
				parents.Push(current);
				current = null;
			}
		}
		public static void Pop()
		{
			lock (sync)
			{
				EndCurrent();
				current = parents.Count > 0 ? parents.Pop() : null;
			}
		}
		public static void StopLast()
		{
			lock (sync)
				EndCurrent();
		}
		public static void Reset()
		{
			lock (sync)
			{
				steps.Clear();
				parents.Clear();
				current = null;
			}
		}
		/// <summary>
		/// Steps still open are measured up to now.
		/// </summary>
		public static StepReport[] GetReport()
		{
			lock (sync)
			{
				long now = PerfTimer.Timestamp;
				return steps.ConvertAll(s => new StepReport { Name = s.Name, Depth = s.Depth, Milliseconds = PerfTimer.TimeBetween(s.Begin, s.End < 0 ? now : s.End) * 1000 }).ToArray();
			}
		}
	}
}
