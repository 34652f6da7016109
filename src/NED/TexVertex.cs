using System;

namespace Valvilio.NED
{
	/// <summary>
	/// Texture coordinate of a polygon corner plus the corner's light (intensity, and r, g, b for coloured light).
	/// </summary>
	public class TexVertex
	{
		public Vec2 v;
		public double intensity;
		public double r;
		public double g;
		public double b;

		public void Assign(TexVertex tv)
		{
			v = tv.v;
			intensity = tv.intensity;
			r = tv.r;
			g = tv.g;
			b = tv.b;
		}
	}
}
