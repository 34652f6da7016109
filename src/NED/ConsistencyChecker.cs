using System;
using System.Windows.Forms;

namespace Valvilio.NED
{
	/// <summary>
	/// The "Consistency Check" tab: checks the level and its resources and lists what is wrong.
	/// </summary>
	public class ConsistencyChecker : UserControl
	{
		public void Check()
		{
			throw new NotImplementedException();
		}

		public void CheckResources()
		{
			throw new NotImplementedException();
		}
	}
}
