namespace Valvilio.NED
{
	/// <summary>
	/// Type of a cog symbol (Values.cogTypes). The JED writer may store these as ints: keep the order.
	/// </summary>
	public enum COGType
	{
		Unknown, AI, COG, KEY, MAT, Msg, Model, Sector, Wav, Surface, Template, Thing, Int, Double, Vector
	}
}
