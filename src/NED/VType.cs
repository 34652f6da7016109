namespace Valvilio.NED
{
	/// <summary>
	/// How a value's text is parsed. Stored as an int in JED files: keep the order.
	/// </summary>
	public enum VType
	{
		Unknown, String, Int, Double, Frame, Vector, Pointer, Flag
	}
}
