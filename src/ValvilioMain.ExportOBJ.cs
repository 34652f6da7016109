/*
 * Exposes the outer ExportOBJBuilder as a nested class of ValvilioMain.
 */
namespace Valvilio
{
	public partial class ValvilioMain
	{
		/// <summary>
		/// Adds no members, so all its behavior comes from the base class.
		/// </summary>
		public class ExportOBJBuilder : Valvilio.ExportOBJBuilder
		{
		}
	}
}
