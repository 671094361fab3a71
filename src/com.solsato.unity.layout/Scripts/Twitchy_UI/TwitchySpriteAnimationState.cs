namespace Twitchy.UI
{
    /// <summary>
    /// The two state indices of a UI fade or sprite animation: hidden (Off) and shown (On).
    /// </summary>
    public enum TwitchySpriteAnimationState
    {
        Off,
        On
    }
}
