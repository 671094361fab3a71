using MiniJSON;
using Aether;
using play.place.proto;

namespace Aether
{
	public static class Locale {

		public const string SERVICE_NAME = "locale";
	}

	public interface LocaleService : AetherService {

		string getCurrentLocale();

	}
}
