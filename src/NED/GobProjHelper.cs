using System;

namespace Valvilio.NED
{
	/// <summary>
	/// Packs the project folder into a GOB.
	/// </summary>
	public class GobProjHelper
	{
		string gobPath;

		public GobProjHelper(string gobPath)
		{
			this.gobPath = gobPath;
		}

		public void Do()
		{
			throw new NotImplementedException();
		}
	}
}
