/*
 * Holds global game state and helpers: unit constants, mapping between weapon and bin numbers by
 * game type, parsers for vector, pitch/yaw/roll and frame strings, player configs with key-bind
 * queries, and the template registry. InitPlayerConfigs must run first; until then every bind
 * query returns false. InitTemplates fills Templates from built-in data, AddTemplate replaces
 * same-named entries, and lookups scan the list without regard to case. ParseTemplates reads a
 * name, a parent and key=value pairs per line, then links parents and children within that batch.
 * The actor helpers filter templates by aiclass and type and pick one at random, optionally
 * matching a weapon lineage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

/*
	This class holds all static JK stuff.
*/
namespace Valvilio
{
	public static class JK
	{
		/// <summary>
		/// Binds are compared with == on these flags, so a bind matches only on an exact flag set;
		/// the bool overloads always include Unknown.
		/// </summary>
		[Flags]
		public enum ControlFlags
		{
			Unknown					= 0x2,
			Inverse					= 0x4,
		}

		public enum ControlFunction
		{
			FORWARD, TURN, SLIDE, SLIDETOGGLE, JUMP, DUCK, FAST, SLOW, PITCH, CENTER,
			FIRE1, FIRE2, ACTIVATE, SELECT1, SELECT2, SELECT3, SELECT4, SELECT5, SELECT6,
			SELECT7, SELECT8, SELECT9, SELECT0, GAMESAVE, DEBUG, NEXTINV, PREVINV,
			USEINV, NEXTWEAPON, PREVWEAPON, NEXTSKILL, PREVSKILL, USESKILL, MAP, INCREASE,
			DECREASE, MLOOK, CAMERAMODE, TALK, GAMMA, SCREENSHOT, TALLY, ACTIVATE0,
			ACTIVATE1, ACTIVATE2, ACTIVATE3, ACTIVATE4, ACTIVATE5, ACTIVATE6, ACTIVATE7,
			ACTIVATE8, ACTIVATE9, ACTIVATE10, ACTIVATE11, ACTIVATE12, ACTIVATE13, ACTIVATE14,
			ACTIVATE15, ACTIVATE16, ACTIVATE17, ACTIVATE18, ACTIVATE19, ACTIVATE20, ACTIVATE21,
			ACTIVATE22, ACTIVATE23, ACTIVATE24, ACTIVATE25, ACTIVATE26, ACTIVATE27, ACTIVATE28,
			ACTIVATE29, ACTIVATE30, ACTIVATE31, MAXFUNCTIONS
		}

		public enum InventoryBin
		{
			Fists = 1, Blaster, StormtrooperRifle, ThermalDetonator, Crossbow, Repeater, RailDetonator, ConcussionCharge, ConcussionRifle, Lightsaber
		}

		public const double					jkusPerMeter				= 0.1;
		public const double					sndUnitsPerJKU				= 1;
		/// <summary>
		/// Works out to 1 * 0.1 = 0.1.
		/// </summary>
		public const double					sndUnitsPerMeter			= sndUnitsPerJKU * jkusPerMeter;
		
		public const double					sndUnitsDefaultMin			= 1;
		public const double					sndUnitsDefaultMax			= 4;
		
		public static GameType				GameType					= GameType.JK;

		/// <summary>
		/// For MOTS the bin number is the weapon number plus 120 (weapon 2 gives bin 122);
		/// BinToWeapon undoes it. Other game types pass the value through unchanged.
		/// </summary>
		public static Flex					WeaponToBin(Flex weapon)
		{
			if (GameType == GameType.MOTS)
				return Flex.From(weapon.AsInt + 120);
			else
				return weapon;
		}
		public static Flex					BinToWeapon(Flex bin)
		{
			if (GameType == GameType.MOTS)
				return Flex.From(bin.AsInt - 120);
			else
				return bin;
		}
		
		/// <summary>
		/// Builds a new array on each read, leaving out destroyed things.
		/// </summary>
		public static Thing[]					Things
		{
			get
			{
				var arr						= new List<Thing>();
				foreach (var thing in Game.Level.Things)
					if (!thing.Destroyed)
						arr.	Add(thing);
				return		arr.ToArray();
			}
		}
		
		public static Thing						GetThingById(int id)
		{
			// Returns null when no level is loaded.
			return Game.Level?.GetThingByIndex(id);
		}
		
		/*
			Vector evaluation
		*/
		public static Vec3				ImportVec(Vec3 v)
		{
			return							v;
		}
		/// <summary>
		/// Splits on parentheses and slashes, so "(1/2/3)" yields 1, 2 and 3, parsed with invariant
		/// culture. A token starting with "--" loses one dash, so "--5" becomes "-5". Fewer than
		/// three tokens throws.
		/// </summary>
		public static Vec3				ParseVec(string s)
		{
			if (string.IsNullOrEmpty(s))
				return Vec3.Zero;
			
			var							t	= s.Split(new char[] { '(', '/', ')' }, StringSplitOptions.RemoveEmptyEntries);
			
			for (int i = 0; i < t.Length; i++)
				if ((t[i]).StartsWith("--"))
					t[i]					= (t[i]).Substring(1);

			return ImportVec(new Vec3(double.Parse(t[0], CultureInfo.InvariantCulture), double.Parse(t[1], CultureInfo.InvariantCulture), double.Parse(t[2], CultureInfo.InvariantCulture)));
		}

		public static Orient				ParsePYR(string s)
		{
			if (string.IsNullOrEmpty(s))
				return Orient.Zero;
			
			try
			{
				// Also splits on spaces, tabs and commas. A missing or unparseable component stays
				// 0, so "(10/20)" gives roll 0.
				var						t	= s.Split		(new char[] { '(', '/', ')', ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries);

				Orient					o	= Orient.Zero;
				if (t.Length > 0)
					double.TryParse		(t[0], out o.pitch);
				if (t.Length > 1)
					double.TryParse		(t[1], out o.yaw);
				if (t.Length > 2)
					double.TryParse		(t[2], out o.roll);

				return					o;
			}
			catch
			{
				// The string "false" falls back to zero orientation without a warning.
				if (!s.Equals("false", StringComparison.InvariantCultureIgnoreCase))
					Log.Warning("Invalid pitch/yaw/roll format: " + s);
				
				return					Orient.Zero;
			}
		}

		/// <summary>
		/// Expects "position:orientation". An empty string zeroes both outputs; with no colon part,
		/// orientation keeps the value passed in by ref.
		/// </summary>
		public static void				ParseFrame(string s, out Vec3 position, ref Orient orientation)
		{
			if (string.IsNullOrEmpty(s))
			{
				position				= Vec3.Zero;
				orientation				= Orient.Zero;
				return;
			}
			
			var							t		= s.Split(new char[] { ':' });
			position					= ParseVec(t[0]);
			
			if (t.Length >= 2)
				orientation				= ParsePYR(t[1]);
		}

		public static			List<PlayerConfig>	PlayerConfigs		= new List<PlayerConfig>();
		public static			PlayerConfig		ActivePlayerConfig	= null;
		
		/// <summary>
		/// Rebuilds the list with one config per subfolder of the "player" folder. The finally
		/// block runs even when the folder is missing or listing it throws, so there is always at
		/// least one config, and the first one becomes active.
		/// </summary>
		public static void		InitPlayerConfigs(string jkpath)
		{
			PlayerConfigs.Clear();
			ActivePlayerConfig		= null;
			
			try
			{
				string				player_folder	= Path.Combine(jkpath, "player");
				if (!Directory.Exists(player_folder))
					return;
				var					dirs			= Directory.GetDirectories(player_folder);
				foreach (var d in dirs)
					PlayerConfigs.Add(new PlayerConfig(Path.GetFileName(d), d));
			}
			finally
			{
				if (PlayerConfigs.Count == 0)
					PlayerConfigs.Add(new PlayerConfig("Kyle"));
				ActivePlayerConfig					= PlayerConfigs[0];
			}
		}
		
		/// <summary>
		/// The first bind with the same function, exactly the same flags and a held key wins, and
		/// its Param is returned.
		/// </summary>
		public static bool		IsFunctionActive(ControlFunction function, ControlFlags flags, out double? param)
		{
			param									= null;
			if (ActivePlayerConfig == null)
				return false;
			
			foreach (var bind in ActivePlayerConfig.Binds)
			{
				if (bind.Function == function && bind.Flags == flags && Input.IsKeyDown(bind.Key))
				{
					param							= bind.Param;
					return true;
				}
			}
			return false;
		}
		public static bool		IsFunctionActive(ControlFunction function, bool inverse = false)
		{
			double? param							= null;
			// Example: inverse true gives Unknown | Inverse, that is 0x6.
			return IsFunctionActive(function, ControlFlags.Unknown | (inverse ? ControlFlags.Inverse : 0), out param);
		}
		
		/// <summary>
		/// Same matching as IsFunctionActive, but uses Input.WasKeyPressed instead of the held
		/// state.
		/// </summary>
		public static bool		WasFunctionActivated(ControlFunction function, ControlFlags flags, out double? param)
		{
			param									= null;
			if (ActivePlayerConfig == null)
				return false;
			
			foreach (var bind in ActivePlayerConfig.Binds)
			{
				if (bind.Function == function && bind.Flags == flags && Input.WasKeyPressed(bind.Key))
				{
					param							= bind.Param;
					return true;
				}
			}
			return false;
		}
		public static bool		WasFunctionActivated(ControlFunction function, bool inverse = false)
		{
			double? param							= null;
			return WasFunctionActivated(function, ControlFlags.Unknown | (inverse ? ControlFlags.Inverse : 0), out param);
		}
		
		/// <summary>
		/// Same matching again, using Input.WasKeyReleased.
		/// </summary>
		public static bool		WasFunctionDeactivated(ControlFunction function, ControlFlags flags, out double? param)
		{
			param									= null;
			if (ActivePlayerConfig == null)
				return false;
			
			foreach (var bind in ActivePlayerConfig.Binds)
			{
				if (bind.Function == function && bind.Flags == flags && Input.WasKeyReleased(bind.Key))
				{
					param							= bind.Param;
					return true;
				}
			}
			return false;
		}
		public static bool		WasFunctionDeactivated(ControlFunction function, bool inverse = false)
		{
			double? param							= null;
			return WasFunctionDeactivated(function, ControlFlags.Unknown | (inverse ? ControlFlags.Inverse : 0), out param);
		}
		
		/*
			JK template shit
		*/
		
		public static List<Template>			Templates		= new List<Template>();
		
		public static void						InitTemplates()
		{
			Templates.Clear();

			Log.Info("Loading some standard templates HEHE");

			// Only JK and MOTS load built-in templates; other game types leave the list empty.
			if (GameType == GameType.JK || GameType == GameType.MOTS)
				Templates.AddRange(ParseTemplates(new Tokenizer(Jeddata.GetDefaultMasterJKTemplates(GameType == GameType.MOTS))));
		}

		/// <summary>
		/// Removes at most one existing entry with the same name, ignoring case, then appends. The
		/// break also stops the loop before the list it is enumerating changes.
		/// </summary>
		public static void						AddTemplate(Template t)
		{
			// No dupes
			foreach (var ot in Templates)
				if (t.Name.Equals(ot.Name, StringComparison.InvariantCultureIgnoreCase))
				{
					Templates.Remove(ot);

					break;
				}

			Templates.Add(t);
		}
		
		public static void						AddTemplates(Template[] templates)
		{
			foreach (var t in templates)
				AddTemplate(t);
		}
		
		public static Template[]				SearchTemplatesByParentClass(string parentName)
		{
			var									l = new List<Template>();
			foreach (var t in Templates)
				if (t.ParentName?.Equals(parentName, StringComparison.InvariantCultureIgnoreCase) ?? false)
					l.Add(t);
			return								l.ToArray();
		}
		/// <summary>
		/// A ".key" file is resolved to the anim class that references it, and the search is
		/// repeated with that class name. Otherwise a template matches when its final "model3d" or
		/// "puppet" property equals the file name; a template matching both is added twice.
		/// </summary>
		public static Template[]				SearchTemplatesByFilename(string searchfile)
		{
			var									l = new List<Template>();
			
			if (searchfile.EndsWith(".key", StringComparison.InvariantCultureIgnoreCase))
			{
				var								animClass = Resource.FindAnimClassThatReferencesKEY(searchfile);

				if (animClass == null)
				{
					Log.Warning($"couldnt find any puppetfile that references animation {searchfile}");
				}
				else
				{
					return						SearchTemplatesByFilename(animClass.Name);
				}

				return							l.ToArray();
			}

			foreach (var t in Templates)
				foreach (var p in new string[] { "model3d", "puppet" })
				{
					string						v = t.GetFinalProperty(p)?.Text ?? string.Empty;
					if (!string.IsNullOrEmpty(v))
						if (v.Equals(searchfile, StringComparison.InvariantCultureIgnoreCase))
							l.Add(t);
				}
			return								l.ToArray();
		}
		
		public static Template					GetTemplate(string name)
		{
			foreach (var t in Templates)
				if (t.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
					return t;
			return null;
		}

		/// <summary>
		/// With numTemplates at -1 it reads until the end of the stream; otherwise it reads at most
		/// that many. An "end" token stops it early. Example: "foo bar type=item model3d=a.3do"
		/// gives name foo, parent bar and two properties.
		/// </summary>
		public static Template[]				ParseTemplates(Tokenizer t, int numTemplates = -1)
		{
			var									l = new List<Template>();

			for (int i = 0; (numTemplates == -1) ? !t.EndOfStream : (i < numTemplates); i++)
			{
				var								templateName = t.ReadToken();

				if (templateName.Equals("end", StringComparison.InvariantCultureIgnoreCase))
					break;
				
				Template					tp			= new Template();
				tp.Name							= templateName;
				tp.ParentName					= t.ReadToken();

				var								thing = t.ReadLine().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

				foreach (var th in thing)
				{
					// Pieces that do not split into exactly two parts are dropped; a repeated key
					// adds another value to its list.
					var ths = th.Split(new char[] { ' ', '=' }, StringSplitOptions.RemoveEmptyEntries);

					if (ths.Length == 2)
					{
						if (!tp.Properties.ContainsKey(ths[0]))
							tp.Properties[ths[0]]	= new List<Flex>();
						tp.Properties[ths[0]].Add(Flex.From(ths[1], Flex.NativeType.Auto));
					}
				}

				l.Add(tp);
			}
			
			// Reconnect parents with children
			for (int i = 0; i < l.Count; i++)
			{
				// Links only templates inside this batch; parents parsed earlier are not
				// connected. If two templates share a parent's name, the child's Parent ends up as
				// the later one.
				var							ti			= l[i];
				for (int j = 0; j < l.Count; j++)
					if (i != j)
					{
						var					tj			= l[j];
						if (ti.Name.Equals(tj.ParentName, StringComparison.InvariantCultureIgnoreCase))
						{
							ti.Children.Add(tj);
							tj.Parent		= ti;
						}
					}
			}
			
			return							l.ToArray();
		}
		
		/// <summary>
		/// "x1F" and "0x1F" are read as hex (31). A leading '-' is parsed as a signed int and
		/// reinterpreted, so "-1" becomes 0xFFFFFFFF. Anything else is parsed as unsigned decimal.
		/// </summary>
		public static uint						ParseFlags(string s)
		{
			if (s.Length >= 1)
				if (s[0] == 'x' || s[0] == 'X')
					return	UInt32.Parse(s.Substring(1), NumberStyles.HexNumber);
			if (s.Length >= 2)
				if (s[1] == 'x' || s[1] == 'X')
					return	UInt32.Parse(s.Substring(2), NumberStyles.HexNumber);
			if (s[0] == '-')
				return	(uint) Int32.Parse(s);
			
			// Finally, signed integer
			try
			{
				return	UInt32.Parse(s);
			}
			catch (OverflowException)
			{
				// Result too large/small for signed/unsigned (safe to assume someone wanted max int). Imperial bins use 999999
				if (s[0] == '9')
				{
					Log.Warning("Out of range " + s + ", assuming max uint value");
					return UInt32.MaxValue;
				}
				else
				{
					Log.Warning("Out of range " + s + ", returning 0");
					return 0;
				}
			}
			catch
			{
				Log.Error("Error parsing " + s + " as flags, returning 0");
				return 0;
			}
		}
		
		/*
			AI grouping
		*/
		public static Template[]				GetAllActorTemplates()
		{
			// A template counts as an actor when its final aiclass and type are both present and
			// non-empty and type is "actor".
			var									l = new List<Template>();
			foreach (var t in Templates)
			{
				Flex							aiclass = t.GetFinalProperty("aiclass");
				Flex							type = t.GetFinalProperty("type");

				if (aiclass == null || type == null)
					continue;
				if (aiclass .Text.Length == 0 || type.Text.Length == 0)
					continue;
				if (!type.Text.Equals("actor", StringComparison.InvariantCultureIgnoreCase))
					continue;

				l.Add(t);
			}
			return							l.ToArray();
		}
		/// <summary>
		/// Returns null when there are no actor templates. With a weapon list, each try picks a
		/// random wanted weapon name. The actor is accepted only if its weapon template, found by
		/// exact-case name, or one of that template's ancestors has that name. After 1000
		/// rejections the current random pick is returned anyway.
		/// </summary>
		public static Template					GetRandomActorTemplate(string[] typicalWeaponTemplate = null)
		{
			var								l				= GetAllActorTemplates();

			if (l.Length == 0)
				return null;

			// Let's search a few times
			int								iterations		= 0;

			for (; ; iterations++)
			{
				var							t				= l[Program.random.Next(l.Length)];

				if (iterations >= 1000)
					return t;

				if (typicalWeaponTemplate != null && typicalWeaponTemplate.Length > 0)
				{
					var						selectedWpnTmpl	= typicalWeaponTemplate[Program.random.Next(typicalWeaponTemplate.Length)];

					Flex					weapon = t.GetFinalProperty("weapon");

					if (weapon == null)
						continue;

					Template				tw				= null;

					foreach (var wt in Templates)
						if (wt.Name.Equals(weapon.Text))
						{
							tw							= wt;
							break;
						}

					if (tw == null)
						continue;

					bool					ok				= false;

					for (Template g = tw; g != null; g = g.Parent)
						if (g.Name.Equals(selectedWpnTmpl, StringComparison.InvariantCultureIgnoreCase))
						{
							ok							= true;
							break;
						}

					if (ok == false) // doesn't match
						continue;
				}
				
				return						t;
			}
		}
	}
}
