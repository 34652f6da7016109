using System;

namespace Valvilio.NED
{
	/// <summary>
	/// Check-list dialogs for the flag fields of sectors, surfaces, things and lights.
	/// </summary>
	public static class FlagEdit
	{
		public static void EditSectorFlags(ref uint flags)
		{
			throw new NotImplementedException();
		}

		public static void EditAdjoinFlags(ref uint flags)
		{
			throw new NotImplementedException();
		}

		public static void EditSurfaceFlags(ref uint flags)
		{
			throw new NotImplementedException();
		}

		public static void EditFaceFlags(ref uint flags)
		{
			throw new NotImplementedException();
		}

		public static void EditThingFlags(ref uint flags)
		{
			throw new NotImplementedException();
		}

		public static void EditLightFlags(ref uint flags)
		{
			throw new NotImplementedException();
		}
	}
}
