// Stand-in for the outside FMOD audio engine (its managed wrapper and native library), which
// can't be had here. Creates the stand-in System.
namespace FMOD
{
	public static class Factory
	{
		public static RESULT System_Create( out System system )
		{
			system = new System();
			return RESULT.OK;
		}
	}
}
