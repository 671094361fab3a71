using Twitchy;

namespace Ralmero
{
    // The Ralmero name of TwitchyChanger: the Ralmero animation kit is a renamed copy of the Twitchy one.
    public abstract class RalmeroChanger : TwitchyChanger
    {
    }
}
