/*
 * Declares an enum with two members, Open and Revert.
 */
namespace Valvilio.NED
{
	public enum OpenMethod
	{
		Open, Revert
	}
}
