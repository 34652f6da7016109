using System;

namespace Valvilio.NED
{
	/// <summary>
	/// A point of the editor's geometry. Fields, not properties: callers write v.x directly.
	/// </summary>
	public class Vertex
	{
		public Vec3 v;
		public int num;
		public int mark;

		public override string ToString()
		{
			return "Vertex " + num.ToString();
		}
	}
}
