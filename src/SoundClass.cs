/*
 * Parses a sound class stream of whitespace-separated lines into Entry records and looks them up
 * by name. The constructor reads lines through Tokenizer, maps up to six columns by position onto
 * an Entry, and appends each accepted one to Entries in file order. Lookups compare names ignoring
 * case. The Mode overload turns enum values into lowercase names and passes them to the string
 * overload, which calls GetEntries for each name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace Valvilio
{
	public class SoundClass
	{
		public readonly string Name;
		public List <Entry> Entries = new List <Entry> ();
		/// <summary>
		/// Produces the lowercase enum name, e.g. Mode.LWalkHard gives "lwalkhard", which is the
		/// form GetEntries compares against entry names.
		/// </summary>
		public static string ModeToName (Mode mode)
		{
			return mode.ToString ().ToLower ();
		}
		/// <summary>
		/// Returns every entry whose name matches ignoring case, in list order, or an empty array
		/// when none does.
		/// </summary>
		public Entry[] GetEntries (string name)
		{
			List<Entry> ret = new List<Entry>();
			foreach (Entry e in Entries) {
				if (e.Name.Equals (name, StringComparison.InvariantCultureIgnoreCase))
					ret.Add (e);	
			}
			return ret.ToArray();
		}
		/// <summary>
		/// Joins the matches for each name in the order given, so a repeated name adds its entries
		/// again.
		/// </summary>
		public Entry[] GetAnyOfEntries (IEnumerable<string> names)
		{
			List<Entry> ret = new List<Entry>();
			foreach (string s in names) {
				Entry[] e = GetEntries (s);
				if (e.Length != 0)
					ret.AddRange (e);
			}
			return ret.ToArray();
		}
		public Entry[] GetAnyOfEntries (Mode[] modes)
		{
			string[] arr = new string[modes.Length];
			for (int i = 0; i < modes.Length; i ++) {
				arr[i] = ModeToName(modes[i]);
			}
			return GetAnyOfEntries (arr);
		}
		public SoundClass (string n, Stream s)
		{
			Name = n;
			Tokenizer tk = new Tokenizer (s);
			while (!tk.EndOfStream) {
				string line = tk.ReadLine ();
				// An empty line ends parsing, and any lines after it are ignored.
				if (string.IsNullOrEmpty (line))
					break;
				// Returning here keeps the entries already added.
				if (Tokenizer.IsGarbage (line)) {
					Log.Error ("Corrupt soundclass file " + n);
					return;
				}
				// Columns are read by position as name, filename, flags, min radius, max radius
				// and max volume, and missing trailing columns keep Entry's defaults.
				string[] arr = line.Split (new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				try {
					Entry e = new Entry ();
					if (arr.Length >= 1)
						e.Name = arr [0];
					if (arr.Length >= 2) {
						e.Filename = arr [1];
						// A filename with no dot drops the whole line, but a line with only a name
						// still gets added.
						if (e.Filename.IndexOf ('.') == -1) {
							Log.Warning ("Soundclass " + n + " has invalid definition for " + e.Name + ", skipping");
							continue;
						}
					}
					if (arr.Length >= 3)
						e.PlayFlags = (Entry.Flag)JK.ParseFlags (arr [2]);
					if (arr.Length >= 4)
						e.MinRadius = double.Parse (arr [3], CultureInfo.InvariantCulture);
					if (arr.Length >= 5)
						e.MaxRadius = double.Parse (arr [4], CultureInfo.InvariantCulture);
					if (arr.Length >= 6)
						e.MaxVolume = double.Parse (arr [5], CultureInfo.InvariantCulture);
					Entries.Add (e);
				} catch {
					Log.Warning ("Problem parsing soundclass " + n + ", skipping line: " + line);
				}
			}
		}
		/// <summary>
		/// Holds one parsed line; fields left unset default to radii 1 and 4 and volume 1.
		/// </summary>
		public class Entry
		{
			public string Name = string.Empty;
			public string Filename = string.Empty;
			public double MinRadius = 1;
			public double MaxRadius = 4;
			public double MaxVolume = 1;
			public Flag PlayFlags;
			public override string ToString ()
			{
				return Name + " (" + Filename + ")";
			}
			/// <summary>
			/// Bit values combine, so a parsed value of 5 means Looping plus Ambient.
			/// </summary>
			[Flags]
			public enum Flag : uint
			{
				Looping = 1,
				Unknown0 = 2,
				Ambient = 4,
				Unknown1 = 8,
				MinimalVolume = 16,
				FadeToMinimalVolume = 32,
				ClassSoundNoFollow = 64,
				FollowThing = 128,
				HighPriority = 256,
				PlayASAP = 512,
				Unknown2 = 1024,
				Unknown3 = 2048,
				Unknown4 = 4096,
				RapidRolloff = 8192,
				UnknownActorFlag = (1 << 14),
				Unknown6 = (1 << 15),
				ExclusiveFlag = (1 << 16),
			}
		}
		/// <summary>
		/// The lookups here use only the member names, through ModeToName; values run up from zero
		/// except the last two, which are set to 101 and 102.
		/// </summary>
		public enum Mode
		{
			Reserved,
			Create,
			Activate,
			StartMove,
			StopMove,
			Moving,
			LWalkHard,
			RWalkHard,
			LRunHard,
			RRunHard,
			LWalkMetal,
			RWalkMetal,
			LRunMetal,
			RRunMetal,
			LWalkWater,
			RWalkWater,
			LRunWater,
			RRunWater,
			LWalkPuddle,
			RWalkPuddle,
			LRunPuddle,
			RRunPuddle,
			LWalkEarth,
			RWalkEarth,
			LRunEarth,
			RRunEarth,
			EnterWater,
			EnterWaterSlow,
			ExitWater,
			ExitWaterSlow,
			LSwimSurface,
			RSwimSurface,
			TreadSurface,
			LSwimUnder,
			RSwimUnder,
			TreadUnder,
			Jump,
			JumpMetal,
			JumpEarth,
			LandPuddle,
			LandEarth,
			LandHurt,
			HitHard,
			HitMetal,
			HitEarth,
			Deflected,
			ScrapeHard,
			ScrapeMetal,
			ScrapeEarth,
			HitDamaged,
			Falling,
			CorpseHit,
			HurtImpact,
			HurtEnergy,
			HurtFire,
			HurtMagic,
			HurtSpecial,
			Drowning,
			Choking,
			Death1,
			Death2,
			DeathUnder,
			Drowned,
			Splattered,
			Pant,
			Breath,
			Gasp,
			Fire1,
			Fire2,
			Fire3,
			Fire4,
			Curious,
			Alert,
			Idle,
			Gloat,
			Fear,
			Boast,
			Happy,
			Victory,
			Help,
			Flee,
			Search,
			Calm,
			Surprise,
			Reserved1,
			Reserved2,
			Reserved3,
			Reserved4,
			Reserved5,
			Reserved6,
			Reserved7,
			Reserved8,
			LandMetal = 101,
			LandHard = 102,
		}
	}
}
