using System;
using System.Globalization;

namespace Valvilio
{
	/// <summary>
	/// Script value kept as text, int, double or vector. Operators and conversions go through Text
	/// or the As* accessors, so mixed types are coerced rather than rejected.
	/// </summary>
	public abstract class Flex
	{
		/// <summary>
		/// The kind of data this variable is storing as a native type.
		/// </summary>
		public enum NativeType
		{
			String,
			Int,
			Double,
			Vector,
			Auto
		}

		public abstract string Text { get; set; }
		public abstract NativeType Type { get; }

		/// <summary> Create a new flex that always evaluates to "true". </summary>
		public static Flex True { get { return From(true); } }
		/// <summary> Create a new flex that always evaluates to "false". </summary>
		public static Flex False { get { return From(false); } }

		/// <summary> Clone this flex to a new object. </summary>
		public virtual Flex Clone()
		{
			return From(Text, NativeType.Auto);
		}

		/// <summary> Create a new flex that represents a thing based on its ID. </summary>
		public static Flex From(Thing t) { return From(t != null ? t.ID : -1); }
		/// <summary> Create a new flex that represents a surface based on its ID. </summary>
		public static Flex From(Surface s) { return From(s != null ? s.ID : -1); }
		/// <summary> Create a new flex that represents a sector based on its ID. </summary>
		public static Flex From(Sector s) { return From(s != null ? s.ID : -1); }
		/// <summary> Create a new flex from a boolean. </summary>
		public static Flex From(bool b) { return From(b ? 1 : 0); }
		/// <summary> Create a new flex from a double. </summary>
		public static Flex From(double d) { return new FlexDouble(d); }
		/// <summary> Create a new flex from an int. </summary>
		public static Flex From(int i) { return new FlexInt(i); }
		/// <summary> Create a new flex from another flex. </summary>
		public static Flex From(Flex f) { return f.Clone(); }

		/// <summary>
		/// Create a new flex from a string.
		/// </summary>
		/// <param name="s">The string to reference.</param>
		/// <param name="type">The type of flex to create.</param>
		public static Flex From(string s, NativeType type)
		{
			// Null or empty text always becomes an empty FlexString, whatever type was asked for.
			if (string.IsNullOrEmpty(s))
			{
				s = string.Empty;
				type = NativeType.String;
			}
			else if (type == NativeType.Auto)
			{
				// Auto typing scans characters. Anything other than digits, '.', 'x', 'X', '-' or
				// '+' makes a string. Examples: "12" gives Int, "1.5" gives Double, "0x10" gives
				// Int, "abc" gives String.
				bool containsNonNumeric = false;
				bool containsRadix = false;
				bool containsHex = false;
				foreach (char c in s)
				{
					bool isRadix = c == '.';
					bool isHex = c == 'x' || c == 'X';

					containsRadix |= isRadix;
					containsHex |= isHex;

					if (!char.IsDigit(c) && !isRadix && !isHex && c != '-' && c != '+')
					{
						containsNonNumeric = true;
						break;
					}
				}

				// Text with both '.' and 'x' fits neither the decimal nor the hex form, so it
				// stays text.
				if (containsNonNumeric || (containsRadix && containsHex))
				{
					type = NativeType.String;
				}
				else if (containsRadix)
				{
					type = NativeType.Double;
				}
				else
				{
					// A hex marker counts only in second place. "0x10" stays numeric, while "10x"
					// becomes a string.
					if (containsHex && (s.Length < 2 || (s[1] != 'x' && s[1] != 'X')))
					{
						type = NativeType.String;
					}
					else if (!containsHex)
					{
						// grr literal fucking math, some guy *maybe me* was writing stuff like:
						// sound.play(snd, t_org, 1-0.75); // freaking (1-0.75)
						if (s == "1-")
							s = "-1";

						// check for overflow. this is not the same
						// type resolution as how it used to be.. 
						// this could break some stuff or who knows, it doesnt seem to. 
						double v;
						bool isNumber = double.TryParse(s, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out v);
						if (!isNumber)
							type = NativeType.String; // signs only or an expression: keep as text
						// The upper bound is uint.MaxValue, not int.MaxValue. So 3000000000 still
						// resolves to Int, and only values outside that range become Double.
						bool isOutOfRange = v < int.MinValue || v > uint.MaxValue;
						if (isNumber && isOutOfRange)
							type = NativeType.Double; //number too big to be int? store as double
					}

					// Reaching here still Auto means a hex form or an in-range integer.
					if (type == NativeType.Auto)
						type = NativeType.Int; // integral
				}
			}

			switch (type)
			{
				case NativeType.String:
					return new FlexString(s);
				case NativeType.Int:
					// Int text goes through JK.ParseFlags, the same path AsInt uses for hex text.
					return new FlexInt((int)JK.ParseFlags(s));
				case NativeType.Double:
					{
						// this is for things like '100.0', which can confuse double.parse
						if (s.EndsWith(".0"))
							s = s.Substring(0, s.Length - 2);

						double d;
						// Text that won't parse logs a warning and yields 0 instead of throwing.
						if (!double.TryParse(s, out d)) {
							Log.Warning ("WARNING: CANT parse '" + s + "' into a double");
							return new FlexDouble (0);
						}
						return new FlexDouble(d);
					}
				case NativeType.Vector:
					string[] vecComps = SplitVectorString(s);
					// A single component, such as '5', is read as a double instead of a vector.
					if (vecComps.Length == 1) {
						Log.Info ("someone put a single value in apostrophes.. guess it aint a vector");
						return From(vecComps [0], NativeType.Double);
					}
					return new FlexVec3(VecFromString(vecComps));
				default:
					return null;
			}
		}

		/// <summary>
		/// Given an array of strings, create flexs, deducing the type.
		/// </summary>
		/// <param name="s">Text values.</param>
		/// <returns>Array of flexible values.</returns>
		public static Flex[] From(string[] s)
		{
			// Each element is typed on its own, so {"1", "a"} gives a FlexInt then a FlexString.
			Flex[] flexes = new Flex[s.Length];
			for (int i = 0; i < s.Length; ++i)
				flexes [i] = From (s [i], NativeType.Auto);
			return flexes;
		}

		// Declarative conversions and implications for typing.
		public static implicit operator double(Flex f) { return f.AsDouble; }
		public static implicit operator bool(Flex f) { return f.AsBool; }
		public static implicit operator int(Flex f) { return f.AsInt; }
		public static implicit operator Vec3(Flex f) { return f.AsVec3; }
		public static implicit operator Thing(Flex f) { return f.AsThing; }

		public static Flex From(Vec3 v) { return new FlexVec3(v); }
		/// <summary>
		/// Pitch, yaw and roll go into x, y and z, the same order FlexVec3.AsOrient reads them
		/// back.
		/// </summary>
		public static Flex From(Orient o) { return new FlexVec3(new Vec3(o.pitch, o.yaw, o.roll)); }
		public static Flex From(Color4 c, bool includeAlpha = false)
		{
			// Colour is kept as space-separated text, which AsColor4 splits again on spaces or
			// '/'.
			string text = c.r + " " + c.g + " " + c.b;
			if(includeAlpha)
				text += " " + c.a;
			return new FlexString(text);
		}

		/// <summary>
		/// Convert from a string based vector to a number based one.
		/// Splits at ' ', '/', '\\', ',', and removes '(', ')' and '\''
		/// Example: '(32.0/9.0/123.0)'
		/// </summary>
		/// <param name="s">A string of floats. Can be a literal, or have the form of: '( 1 2 3)' or '(1,23,4)' or '32/123/33' etc.</param>
		/// <returns>Parsed vector.</returns>
		public static Vec3 VecFromString(string s)
		{
			string[] vecComps = SplitVectorString(s);
			if (vecComps.Length != 3)
			{
				Log.Warning("Could not convert " + s + " to vec3");
				return Vec3.Zero;
			}
			return VecFromString(vecComps);
		}

		// split a vector string into its parts
		public static string[] SplitVectorString(string s)
		{
			// Brackets and apostrophes are trimmed only at the ends. Empty entries are dropped, so
			// "(1, 2, 3)" and "'1/2/3'" both give "1", "2", "3".
			return s.Trim ('(', ')', '\'').Split (new char[] { '/', '\\', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
		}

		public static Vec3 VecFromString(string[] vecComps)
		{
			if (vecComps.Length != 3) {
				Log.Warning ("ppl are dumb for vectors");
				return Vec3.Zero;
			}
			Vec3 v = Vec3.Zero;
			// Invariant culture makes '.' the decimal point. If any one component fails, the whole
			// result is the zero vector, never a partial one.
			if (!double.TryParse(vecComps[0], NumberStyles.Float | NumberStyles.AllowLeadingSign, NumberFormatInfo.InvariantInfo, out v.x) ||
				!double.TryParse(vecComps[1], NumberStyles.Float | NumberStyles.AllowLeadingSign, NumberFormatInfo.InvariantInfo, out v.y) ||
				!double.TryParse(vecComps[2], NumberStyles.Float | NumberStyles.AllowLeadingSign, NumberFormatInfo.InvariantInfo, out v.z))
			{
				Log.Warning("Could not convert (" + vecComps[0] + "/" + vecComps[1] + "/" + vecComps[2] + ")  to vec3");
				return Vec3.Zero;
			}
			return v;
		}

		// Generic accessors.
		public virtual Vec3 AsVec3 { get { return VecFromString(Text); } }
		public virtual Orient AsOrient { get { return JK.ParsePYR(Text); } }

		public virtual bool AsBool { get { return AsInt != 0; } }
		/// <summary>
		/// Tried in order: hex prefix, then int, then double truncated toward zero, else 0. "-2.9"
		/// gives -2 and "abc" gives 0. The length check means "0x" alone is not treated as hex.
		/// </summary>
		public virtual int AsInt
		{
			get
			{
				// if its a hex string, use hexadecimal notation conversion.
				if (Text.Length > 2 && Text[0] == '0' && (Text[1] == 'x' || Text[1] == 'X'))
					return (int)JK.ParseFlags(Text);

				// if its an integer string, yielding a NUMBER, we return that
				int iResult;
				if (int.TryParse(Text, out iResult))
					return iResult;

				// if not, the number may be of form: 1.2342
				double dResult;
				if (double.TryParse(Text, NumberStyles.Float | NumberStyles.AllowLeadingSign, NumberFormatInfo.InvariantInfo, out dResult))
					return (int)dResult;

				return 0;
			}
		}

		public virtual double AsDouble
		{
			get
			{
				double d;
				if (double.TryParse(Text, NumberStyles.Float | NumberStyles.AllowLeadingSign, NumberFormatInfo.InvariantInfo, out d))
					return d;
				// Falls back to AsInt, so text that only the hex path understands still gives a
				// number.
				return AsInt;
			}
		}

		// Interpreted type ops:
		public Thing AsThing { get { return JK.GetThingById(AsInt); } }
		public Surface AsSurface { get { return Game.Level.GetSurface(this); } }
		public COG.JKForm AsForm { get { return COG.FormFromID(AsInt); } }
		public COG.JKBitmap AsBitmap { get { return COG.BitmapFromID(AsInt); } }
		public Color4 AsColor4
		{
			get
			{
				string[] s = Text.Split(new char[] { ' ', '/' }, StringSplitOptions.RemoveEmptyEntries);
				// Fewer than three parts gives pink. A missing fourth part keeps the alpha from
				// white.
				if (s.Length < 3)
					return Color4.pink();

				Color4 c = Color4.white();
				double.TryParse(s[0], out c.r);
				double.TryParse(s[1], out c.g);
				double.TryParse(s[2], out c.b);
				if (s.Length > 3)
					double.TryParse(s[3], out c.a);
				return c;
			}
		}

		/// <summary>
		/// Equals compares Text exactly. In contrast, == ignores case for strings and compares
		/// numbers as doubles. So Int "1" == String "1.0" is true, but Equals is false.
		/// </summary>
		public override bool Equals(object obj)
		{
			Flex r = obj as Flex;
			if ((object)r == null)
				return false;
			return Text == r.Text;
		}

		/// <summary>
		/// The hash follows Text so it agrees with Equals.
		/// </summary>
		public override int GetHashCode() { return Text.GetHashCode(); }
		public override string ToString() { return Text; }

		// Operator overloading.
		public static Flex operator +(Flex a, Flex b)
		{
			if (a.Type == NativeType.Vector && b.Type == NativeType.Vector)
				return From(a.AsVec3 + b.AsVec3);
			// Concatenation depends only on the left operand. "a" + 1 gives "a1", but 1 + "a"
			// gives 1, because "a" reads as 0.
			if (a.Type == NativeType.String)
				return From(a.Text + b.Text, NativeType.String);
			return From(a.AsDouble + b.AsDouble);
		}

		public static Flex operator -(Flex a, Flex b)
		{
			if (a.Type == NativeType.Vector && b.Type == NativeType.Vector)
				return From(a.AsVec3 - b.AsVec3);
			return From(a.AsDouble - b.AsDouble);
		}

		public static Flex operator *(Flex a, Flex b)
		{
			if (a.Type == NativeType.Vector && b.Type == NativeType.Vector)
				return From(a.AsVec3 * b.AsVec3);
			// A vector on either side is scaled by the other operand read as a double.
			if (a.Type == NativeType.Vector)
				return From(a.AsVec3 * b.AsDouble);
			if (b.Type == NativeType.Vector)
				return From(a.AsDouble * b.AsVec3);
			return From(a.AsDouble * b.AsDouble);
		}

		public static Flex operator /(Flex a, Flex b)
		{
			// Only the left operand is checked for a vector. A vector on the right is read through
			// AsDouble.
			if (a.Type == NativeType.Vector)
				return From(a.AsVec3 / b.AsDouble);
			return From(a.AsDouble / b.AsDouble);
		}

		public static Flex operator %(Flex a, Flex b) { return From(a.AsDouble % b.AsDouble); }
		/// <summary>
		/// Bitwise operators truncate through AsInt, so 3.7 | 1 gives 3.
		/// </summary>
		public static Flex operator |(Flex a, Flex b) { return From(a.AsInt | b.AsInt); }
		public static Flex operator &(Flex a, Flex b) { return From(a.AsInt & b.AsInt); }
		public static Flex operator ^(Flex a, Flex b)
		{
			if (a.Type == NativeType.Vector && b.Type == NativeType.Vector)
				return From(a.AsVec3 ^ b.AsVec3);	// dot product.
			return From(a.AsInt ^ b.AsInt);			// xor
		}

		// Equality operators.
		public static bool operator ==(Flex a, Flex b)
		{
			bool aNull = (object)a == null;
			bool bNull = (object)b == null;
			if (aNull || bNull)
				return aNull == bNull;
			// Whether the comparison is textual depends on the left operand's type alone.
			if (a.Type == NativeType.String)
				return a.Text.Equals(b.Text, StringComparison.InvariantCultureIgnoreCase);
			return a.AsDouble == b.AsDouble;
		}
		public static bool operator !=(Flex a, Flex b)
		{
			bool aNull = (object)a == null;
			bool bNull = (object)b == null;
			if (aNull || bNull)
				return !(aNull == bNull);
			if (a.Type == NativeType.String)
				return !a.Text.Equals(b.Text, StringComparison.InvariantCultureIgnoreCase);
			return !(a.AsDouble == b.AsDouble);
		}

		// Numerical equalitors.
		public static bool operator <(Flex a, Flex b) { return a.AsDouble < b.AsDouble; }
		public static bool operator >(Flex a, Flex b) { return a.AsDouble > b.AsDouble; }
		public static bool operator <=(Flex a, Flex b) { return a.AsDouble <= b.AsDouble; }
		public static bool operator >=(Flex a, Flex b) { return a.AsDouble >= b.AsDouble; }

		// Unary ops.
		public static Flex operator -(Flex v) { return From(-v.AsDouble); }
		public static Flex operator ~(Flex v) { return From(~v.AsInt); }
		public static bool operator !(Flex v) { return !v.AsBool; }
	}

	public class FlexString : Flex
	{
		private string Value;
		public override Flex Clone() { return new FlexString(Value); }
		public override NativeType Type { get { return NativeType.String; } }
		public override string Text { get { return Value; } set { Value = value; } }
		public FlexString(string v)
		{
			Value = v;
		}
	}

	public class FlexInt : Flex
	{
		private int Value;
		public override Flex Clone() { return new FlexInt(Value); }
		public override NativeType Type { get { return NativeType.Int; } }
		/// <summary>
		/// The setter uses int.Parse, so text such as "1.5" throws rather than being coerced.
		/// </summary>
		public override string Text { get { return Value.ToString(); } set { Value = int.Parse(value); } }
		public FlexInt(int i)
		{
			Value = i;
		}

		public override int AsInt		{ get { return Value; } }
		public override double AsDouble { get { return Value; } }
	}

	// Double==Float here.
	public class FlexDouble : Flex
	{
		private double Value;
		public override Flex Clone() { return new FlexDouble(Value); }
		public override NativeType Type { get { return NativeType.Double; } }
		public override string Text { get { return Value.ToString(); } set { Value = double.Parse(value, CultureInfo.InvariantCulture); } }
		public FlexDouble(double v)
		{
			Value = v;
		}

		/// <summary>
		/// Casting truncates toward zero: 2.9 gives 2 and -2.9 gives -2.
		/// </summary>
		public override int AsInt { get { return (int)Value; } }
		public override double AsDouble { get { return Value; } }
	}

	public class FlexVec3 : Flex
	{
		private Vec3 Value;
		public override Flex Clone() { return new FlexVec3(Value); }
		public override NativeType Type { get { return NativeType.Vector; } }
		public override string Text
		{
			get
			{
				// Writes the '(x/y/z)' form that VecFromString reads back.
				return "(" + Value.x + "/" + Value.y + "/" + Value.z + ")";
			}
			set
			{
				Value = VecFromString(value);
			}
		}

		public FlexVec3(Vec3 v)
		{
			Value = v;
		}

		public override Vec3 AsVec3
		{
			get { return Value; }
		}

		public override Orient AsOrient
		{
			get { return new Orient(Value.x, Value.y, Value.z); }
		}
	}

}
