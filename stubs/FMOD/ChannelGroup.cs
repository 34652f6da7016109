// Stand-in for the outside FMOD audio engine (its managed wrapper and native library), which
// can't be had here. The code only passes null for a channel group (the master group).
namespace FMOD
{
	public class ChannelGroup
	{
	}
}
