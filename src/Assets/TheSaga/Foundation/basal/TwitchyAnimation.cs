namespace Twitchy
{
    // The Twitchy name of the animation base: Ralmero.RalmeroAnimation is the same class under its Ralmero name,
    // and holds the logic (AnimationStates, RequestedStateIndex, AcceptSetRequestedStateIndex, Run, ...).
    public abstract class TwitchyAnimation : Ralmero.RalmeroAnimation
    {
    }
}
