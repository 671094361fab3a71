namespace Twitchy.Localization {
	// "KEY".Get() and "KEY".Localize(): the key's text in the current language, through the scene's dynamic localizer.
	public static class TwitchyLocalizeExtension {
		public static string Get(this string _keysAndSubstrings) {
			return TwitchyDynamicLocalizer.Get(_keysAndSubstrings);
		}

		public static string Localize(this string _keysAndSubstrings) {
			return TwitchyDynamicLocalizer.Get(_keysAndSubstrings);
		}
	}
}
