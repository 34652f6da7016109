/*
 * Channel-control kinds, callback kinds, and reserved negative DSP indices named head, fader and
 * tail.
 */
namespace FMOD
{
	public enum CHANNELCONTROL_TYPE
	{
		CHANNEL,
		CHANNELGROUP
	}

	public enum CHANNELCONTROL_CALLBACK_TYPE
	{
		END,
		VIRTUALVOICE,
		SYNCPOINT,
		OCCLUSION,
		MAX
	}

	public struct CHANNELCONTROL_DSP_INDEX
	{
		public const int HEAD = -1;
		public const int FADER = -2;
		public const int TAIL = -3;
	}
}
