/*
 * Byte offset and length of one entry within its container file.
 */
namespace Valvilio.NED
{
	public class FInfo
	{
		public int offs, size;
		public FInfo ()
		{
		}
	}	
}
