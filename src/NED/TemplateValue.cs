/*
 * Stores named template values that also carry an adjustment type. Values are written to and read
 * from a ZipUtil stream as a count, then name, adjType, vType and text for each value.
 */
using System;
using System.Collections.Generic;

namespace Valvilio.NED
{
	public class TemplateValues : List<TemplateValue>
	{
		public void SerializeTo(ZipUtil zip)
		{
			zip.WriteInt(this.Count);
			foreach (TemplateValue tmpV in this)
				tmpV.SerializeTo(zip);
		}

		public void SerializeFrom(ZipUtil zip)
		{
			int count = zip.ReadInt();
			// Clearing first means reading replaces the list instead of appending to it.
			this.Clear();

			for (int i = 0; i < count; i++)
				this.Add(TemplateValue.SerializeFrom(zip));
		}

		/// <summary>
		/// Case-insensitive lookup that returns the first matching index, or -1.
		/// </summary>
		public int IndexOfName(string name)
		{
			for (int i = 0; i < this.Count; i++)
				if (this[i].name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
					return i;

			return -1;
		}
	}

	public class TemplateValue : Value
	{
		public AdjType adjType;

		public override void Assign(Value v)
		{
			base.Assign(v);
			if (v is TemplateValue)
				this.adjType = (v as TemplateValue).adjType;
		}

		public void SerializeTo(ZipUtil zip)
		{
			zip.WriteString(name);
			zip.WriteInt((int)adjType);
			zip.WriteInt((int)vType);
			zip.WriteString(AsString);
		}

		/// <summary>
		/// vType has to be read before Val runs, because Val parses the text according to vType.
		/// </summary>
		public static TemplateValue SerializeFrom(ZipUtil zip)
		{
			TemplateValue v = new TemplateValue();
			v.name = zip.ReadString();
			v.adjType = (AdjType)zip.ReadInt();
			v.vType = (VType)zip.ReadInt();
			v.Val(zip.ReadString());

			return v;
		}
	}
}
