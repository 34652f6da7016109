using System;
using System.Diagnostics;

namespace Valvilio
{
	/// <summary>
	/// Stopwatch timer; Duration is in seconds, measured up to now while the timer runs.
	/// </summary>
	public class PerfTimer
	{
		long start, stop;
		bool running;

		public void Start() { start = Timestamp; running = true; }
		public void Stop() { if (running) stop = Timestamp; running = false; }
		public double Duration { get { return TimeBetween(start, running ? Timestamp : stop); } }

		public static long Timestamp { get { return Stopwatch.GetTimestamp(); } }
		public static double TimeBetween(long a, long b) { return (b - a) / (double)Stopwatch.Frequency; }
	}
}
