/*
 * Declares analytics provider bit flags and a service contract that logs named events, with or
 * without parameters, and sets a customer id.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Aether {
	public enum AnalyticsProviders {
		/// <summary>
		/// As an int, -1 has every bit set, so it covers each provider flag.
		/// </summary>
		ALL = -1,
		FlurryAnalytics = 1 << 0,
		AppsFlyer = 1 << 1,
	}

	public interface AnalyticsService : AetherService {
		void SetLogEventFilter(int bits);
		void LogEvent(string eventName);
		void LogEvent(string eventName, Dictionary<string, object> eventParams);
		void SetCustomerID(string cid);
	}
}
