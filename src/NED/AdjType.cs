namespace Valvilio.NED
{
	/// <summary>
	/// Kind of resource a template value refers to. Stored as an int in JED files: keep the order.
	/// </summary>
	public enum AdjType
	{
		Unknown, MAT, COG, SND, PUP, SPR, PAR, Model, AI, Template, Frame
	}
}
