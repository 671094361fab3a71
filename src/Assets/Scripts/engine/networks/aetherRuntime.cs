/*
 * Defines the string constant naming the auth service.
 */
using MiniJSON;
using Com.Dorvivo.Minilegend;

namespace Aether {
	public static class Auth {

		public const string SERVICE_NAME = "auth";
	}
}
