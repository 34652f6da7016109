/*
 * Holds a named value whose vType decides which of intval, doubleval or stringval is live. Val
 * parses text into that slot and AsString formats it back. Frame text has the form
 * (x/y/z:pitch/yaw/roll); SetFrame writes it and GetFrame reads it.
 */
using System;

namespace Valvilio.NED
{
	public class Value
	{
		public string name;
		public VType vType;
		public int intval;
		public double doubleval;
		public string stringval;

		public virtual void Assign(Value v)
		{
			this.name = v.name;
			this.vType = v.vType;
			this.intval = v.intval;
			this.doubleval = v.doubleval;
			this.stringval = v.stringval;
		}

		/// <summary>
		/// Returns false when parsing fails or vType is not listed. Int, Pointer and Double use
		/// TryParse, which sets the field to 0 on failure.
		/// </summary>
		public virtual bool Val(string s)
		{
			switch (vType)
            {
                case VType.Unknown:
                case VType.String:
                    this.stringval = s;
                    return true;
                case VType.Frame:
                case VType.Vector:
                    this.stringval = s;
                    return true;
                case VType.Int:
                case VType.Pointer:
                    return int.TryParse(s, out intval);
                case VType.Double:
                    return double.TryParse(s, out doubleval);
                case VType.Flag:
                    try
                    {
                        // Any exception from JK.ParseFlags becomes a false result, leaving intval
                        // as it was.
                        this.intval = (int)JK.ParseFlags(s);
                        return true;
                    } catch
                    {
                        return false;
                    }
            }
			return false;
		}

		public void SetFrame(Vec3 v, Orient o)
		{
			// Only a value named frame, in any case, is changed; other values are left untouched.
			if (!name.Equals("frame", StringComparison.InvariantCultureIgnoreCase))
				return;

			// Example: position (1,2,3) with yaw 90 gives
			// (1.000000/2.000000/3.000000:0.000000/90.000000/0.000000).
			stringval = "("
				+ v.x.ToString("#0.000000")
				+ "/" + v.y.ToString("#0.000000")
				+ "/" + v.z.ToString("#0.000000")
				+ ":" + o.pitch.ToString("#0.000000")
				+ "/" + o.yaw.ToString("#0.000000")
				+ "/" + o.roll.ToString("#0.000000")
				+ ")";
		}

		public void GetFrame(out Vec3 v, out Orient o)
		{
			v = Vec3.Zero;
			o = Orient.Zero;

			if (String.IsNullOrEmpty(stringval))
				return;

			// Splitting on blanks, brackets, slashes and colons turns the SetFrame text into six
			// numbers. Three or more numbers set the position, six also set the orientation, and
			// fewer than three leave both at zero.
			string[] splitval = stringval.Split(new char[] { ' ', '\t', '(', ')', '/', ':' }, StringSplitOptions.RemoveEmptyEntries);

			if (splitval.Length >= 3)
			{
				v.x = Double.Parse(splitval[0]);
				v.y = Double.Parse(splitval[1]);
				v.z = Double.Parse(splitval[2]);
			}

			if (splitval.Length >= 6)
			{
				o.pitch = Double.Parse(splitval[3]);
				o.yaw = Double.Parse(splitval[4]);
				 o.roll= Double.Parse(splitval[5]);
			}
		}

		public virtual string AsString
		{
			get
			{
	            switch (vType)
	            {
	                case VType.Unknown:
	                case VType.String:
	                    return this.stringval;
	                case VType.Frame:
	                case VType.Vector:
	                    return this.stringval;
	                case VType.Int:
	                case VType.Pointer:
	                    return this.intval.ToString();
	                case VType.Double:
	                    return this.doubleval.ToString();
	                case VType.Flag:
	                    // Flags print as hex with a 0x prefix; for example, intval 10 gives 0xA.
	                    return "0x" + this.intval.ToString("X");
					default:
						return string.Empty;
	            }
			}
		}
	}
}
