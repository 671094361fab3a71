public class DynamicLocalizer : Twitchy.Localization.TwitchyDynamicLocalizer
{
    /// <summary>Returns true if the dynamic (User-generated data) translation exists.</summary>
    protected override bool exists(string _key) { return Twitchy.Localization.TwitchyLocalizeBase.Exists(_key); }
    
    /// <summary>Returns the dynamic (User-generated data) translation, or the original key if not found.</summary>
    protected override string get(string _key)
    {
        // Unknown keys come back unchanged, so "foo" returns "foo".
        if (this.exists(_key))
            return Twitchy.Localization.TwitchyLocalizeBase.Get(_key);
        return _key;
    }
    /// <summary>
    /// Sets up Twitchy's OnLocalize Event delegate.
    /// </summary>
    protected override void Set()
    {
        // Each call adds another subscription. Nothing shown removes it.
        Twitchy.Localization.TwitchyLocalizeBase.onLocalize += this.HandleLanguageChange;
    }
    
    #region ease-of-use static couriers and interfaces
    /// <summary>
    /// Setting this changes the shared language on TwitchyLocalizeBase directly.
    /// </summary>
    public static string Language { get { return Twitchy.Localization.TwitchyLocalizeBase.Language; } set { Twitchy.Localization.TwitchyLocalizeBase.Language = value;} }
    public static string[] KnownLanguages { get { return Twitchy.Localization.TwitchyLocalizeBase.KnownLanguages; }}
    #endregion ease-of-use static couriers and interfaces
}
