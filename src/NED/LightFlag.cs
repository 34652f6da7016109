using System;

namespace Valvilio.NED
{
	/// <summary>
	/// Flags of an editor light (JedLight.flags); stored as a uint in JED files.
	/// </summary>
	[Flags]
	public enum LightFlag : uint
	{
		None = 0
	}
}
