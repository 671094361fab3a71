namespace Twitchy
{
    // The Twitchy name of Ralmero.RalmeroAnimationController: runs its LayeredAnimations layer by layer.
    public class TwitchyAnimationController : Ralmero.RalmeroAnimationController
    {
    }
}
