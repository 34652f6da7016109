/*
 * Declares an enum whose only two values are Up and Down.
 */
namespace Valvilio.NED
{
	public enum RaiseObjectType
	{
		/// <summary>
		/// Up is 0 and Down is 1, since no values are assigned.
		/// </summary>
		Up, Down
	}
}
