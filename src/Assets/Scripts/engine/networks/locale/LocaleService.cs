/*
 * Defines the locale service name and a contract for reading the current locale.
 */
using MiniJSON;
using Aether;

namespace Aether
{
	public static class Locale {

		public const string SERVICE_NAME = "locale";
	}

	public interface LocaleService : AetherService {

		string getCurrentLocale();

	}
}
