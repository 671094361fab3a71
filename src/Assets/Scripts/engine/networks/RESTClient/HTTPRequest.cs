#if (UNITY_METRO && !UNITY_EDITOR) || !UNITY_WEBGL
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
#endif

namespace RESTClient {
	public enum State {
		Idle,
		Sending,
		Receiving,
		Done
	}
}
