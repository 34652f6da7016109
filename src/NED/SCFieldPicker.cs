using System;

namespace Valvilio.NED
{
	/// <summary>
	/// Pickers for the geometry, texture and lighting modes of a surface.
	/// </summary>
	public static class SCFieldPicker
	{
		public static void PickGeo(ref int mode)
		{
			throw new NotImplementedException();
		}

		public static void PickTex(ref int mode)
		{
			throw new NotImplementedException();
		}

		public static void PickLightMode(ref int mode)
		{
			throw new NotImplementedException();
		}
	}
}
