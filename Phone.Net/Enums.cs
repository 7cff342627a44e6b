/*
 * Declares the call direction and agent event enums, the callback signature for adding a codec
 * under a media channel type, and Lexem codes with explicit contiguous values from 0 to 22.
 */
namespace Phone.Net
{
	internal enum AgentEvent
	{
		Unknown,
		Connect,
		Disconnect,
		NoAnswer,
		Hold,
		Transfer,
		Conference,
		Call
	}


	public enum CallType
	{
		None,
		Incoming,
		Outgoing
	}

	public delegate void delegateAddCodec(Library.SP_MediaChannelType type, Codec codec);

	public enum Lexem
	{
		// Служебные
		EOS = 0,   	// конец
		none = 1,   	// ни один из известных символов
		// Алфавитные символы
		soundRate_plus = 2,
		soundRate_minus = 3,
		video_plus = 4,
		video_minus = 5,
		fps_plus = 6,
		fps_minus = 7,
		bitrate_plus = 8,
		bitrate_minus = 9,
		videoQuality_plus = 10,
		videoQuality_minus = 11,
		notifyIncomingCall = 12,
		//камера
		camera0 = 13,
		camera1 = 14,
		camera2 = 15,
		camera3 = 16,
		camera4 = 17,
		camera5 = 18,
		camera6 = 19,
		camera7 = 20,
		camera8 = 21,
		camera9 = 22
	}
}
