/// <summary>
/// One shared category label, so callers reference a single string constant.
/// </summary>
public static class TwitchyPlaymakerCategories
{
    public const string GAME_UI = "GameUI";
}
