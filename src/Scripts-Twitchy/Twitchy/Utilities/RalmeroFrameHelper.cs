namespace Ralmero.Utility
{
	// The Ralmero name of TwitchyFrameHelper; Instance is the one TwitchyFrameHelper of the scene.
	public class RalmeroFrameHelper : Twitchy.Utility.TwitchyFrameHelper
	{
	}
}
