/*
 * Maps type keywords from template and COG text to value kinds, and parses, resolves and prints
 * COG parameter values against the current level. Four lookup tables are built on first access
 * with case-insensitive keys. The Get helpers fall back to Unknown, or to String, for names not
 * found. COGValue reads a declaration line with FromString and fills obj either directly through
 * JedVal or through Resolve from intval. It prints with AsString or AsJedString. Sectors, surfaces
 * and things come from GlobalVars.Level, so a level must be loaded before JedVal, Resolve or the
 * print properties handle those kinds.
 */
using System;
using System.Collections.Generic;

namespace Valvilio.NED
{
	public class Values : List<Value>
	{
		static Dictionary<string, VType> _tplVTypes;
		/// <summary>
		/// Only frame is listed, so every other template key is treated as text by GetTPLVType.
		/// </summary>
		public static Dictionary<string, VType> tplVTypes
		{
			get
			{
				if (_tplVTypes == null)
				{
					_tplVTypes = new Dictionary<string, VType>(StringComparer.InvariantCultureIgnoreCase);
					_tplVTypes.Add("frame", VType.Frame);
				}
				return _tplVTypes;
			}
		}

		static Dictionary<string, AdjType> _tplNames;
		/// <summary>
		/// Several keys map to AdjType.Template, and frame maps to AdjType.Frame; unlisted keys
		/// give AdjType.Unknown.
		/// </summary>
		public static Dictionary<string, AdjType> tplNames
		{
			get
			{
				if (_tplNames == null)
				{
					_tplNames = new Dictionary<string, AdjType>(StringComparer.InvariantCultureIgnoreCase);
					_tplNames.Add("material", AdjType.MAT);
					_tplNames.Add("cog", AdjType.COG);
					_tplNames.Add("soundclass", AdjType.SND);
					_tplNames.Add("puppet", AdjType.PUP);
					_tplNames.Add("sprite", AdjType.SPR);
					_tplNames.Add("particle", AdjType.PAR);
					_tplNames.Add("model3d", AdjType.Model);
					_tplNames.Add("aiclass", AdjType.AI);

					_tplNames.Add("creatething", AdjType.Template);
					_tplNames.Add("explode", AdjType.Template);
					_tplNames.Add("fleshhit", AdjType.Template);
					_tplNames.Add("weapon", AdjType.Template);
					_tplNames.Add("weapon2", AdjType.Template);
					_tplNames.Add("debris", AdjType.Template);
					_tplNames.Add("trailthing", AdjType.Template);

					_tplNames.Add("frame", AdjType.Frame);
				}
				return _tplNames;
			}
		}

		static Dictionary<string, VType> _cogVTypes;
		/// <summary>
		/// Storage kind per COG keyword: sector, surface and thing hold integer numbers as Pointer,
		/// cog holds an Int, and flex and float hold a Double.
		/// </summary>
		public static Dictionary<string, VType> cogVTypes
		{
			get
			{
				if (_cogVTypes == null)
				{
					_cogVTypes = new Dictionary<string, VType>(StringComparer.InvariantCultureIgnoreCase);
					_cogVTypes.Add("flex", VType.Double);
					_cogVTypes.Add("float", VType.Double);
					_cogVTypes.Add("vector", VType.Vector);
					_cogVTypes.Add("int", VType.Int);
					_cogVTypes.Add("ai", VType.String);
					_cogVTypes.Add("cog", VType.Int);
					_cogVTypes.Add("keyframe", VType.String);
					_cogVTypes.Add("material", VType.String);
					_cogVTypes.Add("message", VType.String);
					_cogVTypes.Add("model", VType.String);
					_cogVTypes.Add("sector", VType.Pointer);
					_cogVTypes.Add("sound", VType.String);
					_cogVTypes.Add("surface", VType.Pointer);
					_cogVTypes.Add("template", VType.String);
					_cogVTypes.Add("thing", VType.Pointer);
				}
				return _cogVTypes;
			}
		}

		static Dictionary<string, COGType> _cogTypes;
		/// <summary>
		/// flex and float both map to COGType.Double, so the reverse lookup in GetCogTypeName has
		/// two keys to pick from.
		/// </summary>
		public static Dictionary<string, COGType> cogTypes
		{
			get
			{
				if (_cogTypes == null)
				{
					_cogTypes = new Dictionary<string, COGType>(StringComparer.InvariantCultureIgnoreCase);
					_cogTypes.Add("ai", COGType.AI);
					_cogTypes.Add("cog", COGType.COG);
					_cogTypes.Add("keyframe", COGType.KEY);
					_cogTypes.Add("material", COGType.MAT);
					_cogTypes.Add("message", COGType.Msg);
					_cogTypes.Add("model", COGType.Model);
					_cogTypes.Add("sector", COGType.Sector);
					_cogTypes.Add("sound", COGType.Wav);
					_cogTypes.Add("surface", COGType.Surface);
					_cogTypes.Add("template", COGType.Template);
					_cogTypes.Add("thing", COGType.Thing);
					_cogTypes.Add("int", COGType.Int);
					_cogTypes.Add("float", COGType.Double);
					_cogTypes.Add("flex", COGType.Double);
					_cogTypes.Add("vector", COGType.Vector);
				}
				return _cogTypes;
			}
		}

		/// <summary>
		/// Reverse lookup by scanning every key. With tryToUseFlex set, float is skipped, so Double
		/// yields flex. Without it, the winner depends on dictionary enumeration order. Returns
		/// unknown when nothing matches.
		/// </summary>
		public static string GetCogTypeName(COGType ct, bool tryToUseFlex = true)
        {
			foreach (string name in cogTypes.Keys)
				if (cogTypes[name] == ct && !(tryToUseFlex && name.Equals("float", StringComparison.InvariantCultureIgnoreCase)))
					return name;
			return "unknown";
        }

		/// <summary>
		/// Unlisted names default to String rather than Unknown, unlike the COG lookups below.
		/// </summary>
		public static VType GetTPLVType(string name)
		{
			if (!tplVTypes.ContainsKey(name))
				return VType.String;

			return tplVTypes[name];
		}

		public static AdjType GetTPLType(string name)
		{
			if (!tplNames.ContainsKey(name))
				return AdjType.Unknown;

			return tplNames[name];
		}

		public static VType GetCOGVType(string name)
		{
			if (!cogVTypes.ContainsKey(name))
				return VType.Unknown;
			return cogVTypes[name];
		}

		public static COGType GetCOGType(string name)
		{
			if (!cogTypes.ContainsKey(name))
				return COGType.Unknown;
			return cogTypes[name];
		}
	}

	/// <summary>
	/// cogType fixes the meaning of the value; obj holds the resolved sector, surface or thing, and
	/// null stands for none.
	/// </summary>
	public class COGValue : Value
	{
		public COGType cogType;
		public bool local = false;
		public string desc;
		public uint mask = 0;

		public object obj;

		/// <summary>
		/// Sector, thing and surface numbers are parsed as plain integers whatever vType says;
		/// other kinds go through Value.Val.
		/// </summary>
		public override bool Val(string s)
		{
			if (cogType == COGType.Sector || cogType == COGType.Thing || cogType == COGType.Surface)
				return Int32.TryParse(s, out this.intval);
			return base.Val(s);
		}

		/// <summary>
		/// Reads JED notation and sets obj directly. A surface is a 'sector surface' pair, and a
		/// sector or thing is a single index. Negative indices clear obj and succeed, while
		/// out-of-range ones fail. Any other kind falls back to Val.
		/// </summary>
		public bool JedVal(string s)
		{
			switch (cogType)
			{
				case COGType.Surface:
					{
						string[] split = s.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
						// A lone -1 means no surface; otherwise '3 5' picks surface 5 of sector 3.
						if (split.Length == 1 && split[0] == "-1")
						{
							obj = null;
							return true;
						}
						if (split.Length != 2)
							return false;

						Int32 sec, srf;
						if (!Int32.TryParse(split[0], out sec) || !Int32.TryParse(split[1], out srf))
							return false;

						if (sec < 0)
						{
							obj = null;
							return true;
						}

						// An indexing exception on either index becomes a false result and leaves
						// obj unchanged.
						try
						{
							obj = GlobalVars.Level.sectors[sec].surfaces[srf];
						}
						catch
						{
							return false;
						}
						return true;
					}
				case COGType.Sector:
					{
						Int32 isc;
						if (!Int32.TryParse(s, out isc))
							return false;

						if (isc < 0)
						{
							obj = null;
							return true;
						}

						// Negatives returned above, so only the upper bound is checked here.
						if (isc >= GlobalVars.Level.sectors.Count)
							return false;

						obj = GlobalVars.Level.sectors[isc];
						return true;
					}
				case COGType.Thing:
					{
						Int32 itc;
						if (!Int32.TryParse(s, out itc))
							return false;

						if (itc < 0)
						{
							obj = null;
							return true;
						}

						if (itc >= GlobalVars.Level.things.Count)
							return false;

						obj = GlobalVars.Level.things[itc];
						return true;
					}
			}

			return this.Val(s);
		}

		/// <summary>
		/// For JED text, a surface prints as its 'sector surface' pair, for example '3 5', and
		/// prints -1 when unset; other kinds use AsString.
		/// </summary>
		public string AsJedString
		{
			get
			{
				if (this.cogType == COGType.Surface)
				{
					if (this.obj == null)
						return "-1";
					JKSurface s = this.obj as JKSurface;
					return s.sector.num.ToString() + " " + s.num.ToString();
				}
				return this.AsString;
			}
		}

		/// <summary>
		/// Sector, surface and thing print numbers taken from obj rather than intval, so the value
		/// must be resolved first, and a null obj prints -1. A surface prints the level-wide number
		/// from GetGlobalSFN built from its sector number and index.
		/// </summary>
		public override string AsString
		{
			get
			{
				if ((cogType == COGType.Surface && obj == null)
					|| (cogType == COGType.Sector && obj == null)
					|| (cogType == COGType.Thing && obj == null))
					return "-1";

				switch (cogType)
				{
					case COGType.Sector:
						return (this.obj as JKSector).num.ToString();
					case COGType.Surface:
						JKSurface surf = this.obj as JKSurface;
						return surf.sector.level.GetGlobalSFN(surf.sector.num, surf.sector.surfaces.IndexOf(surf)).ToString();
					case COGType.Thing:
						return (this.obj as JKThing).num.ToString();
				}
				return base.AsString;
			}
		}

		/// <summary>
		/// This is an overload, not an override: a COGValue-typed argument picks it and copies only
		/// the declaration fields, leaving intval, stringval, doubleval and obj as they were. A
		/// call through the Value overload copies all the slots instead.
		/// </summary>
		public void Assign(COGValue o)
		{
			name = o.name;
			cogType = o.cogType;
			vType = o.vType;

			desc = o.desc;
			local = o.local;
		}

		/// <summary>
		/// Parses a declaration such as 'thing door = 5 local desc=Main door'. Everything from
		/// 'desc' on becomes desc ('Main door'). Blanks around '=' are then removed, giving the
		/// tokens thing, door=5 and local. Token 0 is the type keyword (Thing, Pointer), token 1 is
		/// name[=default] (name door, intval 5), and later tokens are options. Returns null when
		/// fewer than two tokens remain.
		/// </summary>
		public static COGValue FromString(string ln)
		{
			COGValue val = new COGValue();

			int descpos = ln.IndexOf("desc", StringComparison.InvariantCultureIgnoreCase);
			if (descpos != -1)
			{
				int eqPos = ln.IndexOf('=', descpos);
				val.desc = ln.Substring(eqPos + 1).Trim();
				ln = ln.Substring(0, descpos);
			}
			for (int i = 0; i < ln.Length; i++)
			{
				if (ln[i] == '=')
				{
					string b = ln.Substring(0, i).TrimEnd(new char[] { ' ', '\t' });
					string c = ln.Substring(i + 1).TrimStart(new char[] { ' ', '\t' });
					// The rewrite shortens the string, so moving i to b.Length continues the scan
					// right after the new '='.
					i = b.Length;
					ln = b + "=" + c;
				}
			}
			string[] split = ln.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);

			if (split.Length < 2)
				return null;

			// Unknown keywords give COGType.Unknown and VType.Unknown instead of failing.
			val.cogType = Values.GetCOGType(split[0]);
			val.vType = Values.GetCOGVType(split[0]);
			string[] linkSplit = split[1].Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);

			val.name = linkSplit[0];
			// Without '=default', Val is never called and every slot keeps its default.
			if (linkSplit.Length == 2)
				val.Val(linkSplit[1]);

			val.local = false;

			for (int i = 2; i < split.Length; i++)
			{
				string[] keyAndVal = split[i].Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);

				// Only local is recognised; other option tokens are ignored.
				switch (keyAndVal[0].ToLowerInvariant())
				{
					case "local":
						val.local = true;
						break;
				}
			}

			return val;
		}

        /// <summary>
        /// Turns the stored number into an object: sector, surface and thing pass intval to the
        /// level's GetSectorN, GetSurfaceN or GetThingN. Every other kind returns unchanged. A null
        /// result raises a warning unless intval is -1.
        /// </summary>
        public void Resolve()
        {
			switch (this.cogType)
			{
				case COGType.Sector:
					this.obj = GlobalVars.Level.GetSectorN(intval);
					break;
				case COGType.Surface:
					this.obj = GlobalVars.Level.GetSurfaceN(intval);
					break;
				case COGType.Thing:
					this.obj = GlobalVars.Level.GetThingN(intval);
					break;
				case COGType.Template:
				case COGType.Wav:
					return;
				default:
					return;
			}
			if (this.obj == null && intval != -1)
				Utils.PanMessage(Utils.MessageType.Warning, "Cog parameter resolution failed: no " + Values.GetCogTypeName(cogType) + " num: " + intval);
        }
	}

	public class COGValues : List<COGValue>
	{
		/// <summary>
		/// Case-insensitive lookup by name that returns the first matching index, or -1.
		/// </summary>
		public int IndexOfName(string name)
		{
			for (int i = 0; i < this.Count; i++)
				if (this[i].name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
					return i;

			return -1;
		}
	}
}
