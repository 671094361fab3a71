namespace Twitchy
{
    // The Twitchy name of Ralmero.RalmeroAnimationActor (animatedGO, intervalTime, stateAry).
    public abstract class TwitchyAnimationActor : Ralmero.RalmeroAnimationActor
    {
    }
}
