// Stand-in for the Android side of the Aether SDK (com.dorvivo.aether.AetherSDK, its services, and the
// com.dorvivo.aethersdkbridgeandroid bridge), reached through the AndroidJavaObject/AndroidJavaClass stand-in.
// It answers the calls of the SDK's C# side and calls back as the bridge does, by sending "dispatch" with a
// "svc://call#a|b|c" message to the game object that setGameObjectName named, on a later frame. An ad watched to its
// end is told to the game's server (AdWatched, which the host and the tests set where they start the server), as the
// ad network tells it, and its reward is confirmed only where the server gives one (not for an interstitial); a
// test's own call (CloseAd) closes a showing ad before its end, as the user may.
// The accounts live as long as the process (the Aether server); what the game asked is kept from the
// bridge's start (setGameObjectName) on, for tests to read.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using UnityEngine;

namespace AetherAndroid
{
	public class AetherIdentityRecord
	{
		public string IdType, Id, Token;
	}

	public class AetherAccountRecord
	{
		public string Uid;
		public readonly List<AetherIdentityRecord> Identities = new List<AetherIdentityRecord>();
	}

	public class AnalyticsEventRecord
	{
		public string Name;
		public Dictionary<string, string> Params;
		public string CustomerId;
	}

	public static class AetherNative
	{
		static readonly object gate = new object();

		// The device this process runs on, and the accounts the Aether server keeps.
		public static readonly string DeviceId = Guid.NewGuid().ToString("N");
		static readonly List<AetherAccountRecord> accounts = new List<AetherAccountRecord>();

		// What the game asked since the bridge started.
		public static string GameObjectName { get; private set; }
		public static string Endpoint { get; private set; }
		public static string ApiKey { get; private set; }
		public static string[] AuthorizedServices { get; private set; } = new string[0];
		public static AetherAccountRecord Account { get; private set; }
		// The game's own id for its player (the custom identity it asked to link last).
		public static string PlayerId { get; private set; }
		public static Dictionary<string, string> AnalyticsSession { get; private set; }
		public static int LogEventFilter { get; private set; } = -1;
		public static string CustomerId { get; private set; }
		public static readonly List<AnalyticsEventRecord> Events = new List<AnalyticsEventRecord>();
		public static readonly List<string> Preloads = new List<string>();
		public static readonly List<string> Shows = new List<string>();
		public static readonly List<string> Rewards = new List<string>();
		public static bool EventsSuppressed { get; private set; }
		// The placements' settings on the mediation server (a placement's data is these plus the game's own opt data).
		public static readonly Dictionary<string, Dictionary<string, object>> PlacementSettings = new Dictionary<string, Dictionary<string, object>>();
		// The placements the mediation has no ad to fill (set by a test): their preload fails.
		public static readonly HashSet<string> Unfilled = new HashSet<string>();
		// Told of each ad watched to its end: the player's id (PlayerId), the placement and its extra; answers whether the
		// placement gives a reward.
		public static Func<string, string, string, bool> AdWatched;

		static readonly Dictionary<string, List<AndroidJavaObject>> listeners = new Dictionary<string, List<AndroidJavaObject>>();
		static readonly HashSet<string> loaded = new HashSet<string>();
		static readonly HashSet<string> showing = new HashSet<string>();
		static readonly Dictionary<string, string> extras = new Dictionary<string, string>();

#pragma warning disable CA2255 // the handlers are in place before any call reaches the bridge
		[ModuleInitializer]
		internal static void Register()
		{
			AndroidJavaObject.handlers["com.dorvivo.aethersdkbridgeandroid.AetherSDKBridge"] = Bridge;
			AndroidJavaObject.handlers["com.dorvivo.aethersdkbridgeandroid.AuthServiceListener"] = (t, m, a) => null;
			AndroidJavaObject.handlers["com.dorvivo.aethersdkbridgeandroid.MediationServiceListener"] = (t, m, a) => null;
			AndroidJavaObject.handlers["com.dorvivo.aether.AetherSDK"] = Sdk;
			AndroidJavaObject.handlers["com.dorvivo.aether.AetherService"] = Service;
		}
#pragma warning restore CA2255

		static object Bridge(AndroidJavaObject target, string method, object[] args)
		{
			if (method != "setGameObjectName") return null;
			lock (gate)
			{
				GameObjectName = (string)args[0];
				Endpoint = ApiKey = CustomerId = PlayerId = null;
				AuthorizedServices = new string[0];
				Account = null;
				AnalyticsSession = null;
				LogEventFilter = -1;
				EventsSuppressed = false;
				Events.Clear(); Preloads.Clear(); Shows.Clear(); Rewards.Clear();
				listeners.Clear(); loaded.Clear(); showing.Clear(); extras.Clear();
			}
			return null;
		}

		static object Sdk(AndroidJavaObject target, string method, object[] args)
		{
			if (method != "getService") return null;
			string name = (string)args[0];
			if (name != "auth" && name != "analytics" && name != "locale" && name != "mediation") return null;
			return new AndroidJavaObject("com.dorvivo.aether.AetherService", name);
		}

		static object Service(AndroidJavaObject target, string method, object[] args)
		{
			if (method == "<init>") { target.state = args[0]; return null; }
			string service = (string)target.state;
			lock (gate)
			{
				switch (method)
				{
					case "registerListener":
						if (!listeners.ContainsKey(service)) listeners[service] = new List<AndroidJavaObject>();
						listeners[service].Add((AndroidJavaObject)args[0]);
						return null;
					case "removeListener":
						if (listeners.ContainsKey(service)) listeners[service].Remove((AndroidJavaObject)args[0]);
						return null;
				}
				switch (service)
				{
					case "auth": return Auth(method, args);
					case "analytics": return Analytics(method, args);
					case "locale": return method == "getCurrentLocale" ? CurrentLocale() : null;
					case "mediation": return Mediation(method, args);
				}
			}
			return null;
		}

		// ----- auth -----
		static object Auth(string method, object[] args)
		{
			switch (method)
			{
				case "overrideEndpoint":
					Endpoint = (string)args[0];
					break;
				case "authenticate":
					ApiKey = (string)args[0];
					AuthorizedServices = (string[])args[2];
					var ident = ReadIdentity((string)args[3]);
					AetherAccountRecord account;
					if (ident == null)
					{
						ident = new AetherIdentityRecord { IdType = "device", Id = DeviceId };
						account = Find(ident) ?? NewAccount(ident);
					}
					else
					{
						account = Find(ident);
						if (account == null && ident.IdType == "pw") { Send("auth", "onAuthenticationFailed", "404", "404", "nil", "no such user"); break; }
						if (account != null && ident.IdType == "pw" && Linked(account, ident).Token != ident.Token) { Send("auth", "onAuthenticationFailed", "401", "401", "nil", "wrong password"); break; }
						if (account == null) account = NewAccount(ident);
					}
					Account = account;
					Send("auth", "onAuthenticated", AccountJson(account));
					break;
				case "linkIdentity":
					var alt = ReadIdentity((string)args[0]);
					if (alt.IdType == "custom") PlayerId = alt.Id;
					if (Account == null) { Send("auth", "onLinkIdentityFailed", "401", "401", "nil", "not authenticated"); break; }
					var owner = Find(alt);
					if (owner != null && owner != Account) { Send("auth", "onLinkIdentityFailed", "409", "409", "nil", "identity linked to another account"); break; }
					if (owner == null) Account.Identities.Add(alt);
					Send("auth", "onLinkIdentity");
					break;
			}
			return null;
		}

		static AetherIdentityRecord ReadIdentity(string json)
		{
			if (json == null) return null;
			var d = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
			d.TryGetValue("pw", out var pw);
			d.TryGetValue("token", out var token);
			return new AetherIdentityRecord { IdType = d["idType"], Id = d["id"], Token = pw ?? token };
		}

		static AetherAccountRecord Find(AetherIdentityRecord ident)
		{
			lock (accounts) return accounts.FirstOrDefault(a => Linked(a, ident) != null);
		}

		static AetherIdentityRecord Linked(AetherAccountRecord account, AetherIdentityRecord ident)
		{
			return account.Identities.FirstOrDefault(i => i.IdType == ident.IdType && i.Id == ident.Id);
		}

		static AetherAccountRecord NewAccount(AetherIdentityRecord ident)
		{
			var account = new AetherAccountRecord { Uid = Guid.NewGuid().ToString("N") };
			account.Identities.Add(new AetherIdentityRecord { IdType = "uid", Id = account.Uid });
			account.Identities.Add(ident);
			lock (accounts) accounts.Add(account);
			return account;
		}

		// The account as the SDK's C# side reads it: {"uid":..., "ids":[{"idType":..., "uid":..., "pw"|"token":...}]}.
		static string AccountJson(AetherAccountRecord account)
		{
			var ids = account.Identities.Select(i =>
			{
				var d = new Dictionary<string, object> { { "idType", i.IdType }, { "uid", i.Id } };
				if (i.IdType == "pw") d["pw"] = i.Token;
				if (i.IdType == "fb") d["token"] = i.Token;
				return d;
			}).ToList();
			return JsonConvert.SerializeObject(new Dictionary<string, object> { { "uid", account.Uid }, { "ids", ids } });
		}

		// ----- analytics -----
		static object Analytics(string method, object[] args)
		{
			switch (method)
			{
				case "startSession": AnalyticsSession = ReadMap(args[0]); break;
				case "setLogEventFilter": LogEventFilter = Convert.ToInt32(args[0]); break;
				case "setCustomerID": CustomerId = (string)args[0]; break;
				case "logEvent":
					Events.Add(new AnalyticsEventRecord { Name = (string)args[0], Params = args.Length > 1 ? ReadMap(args[1]) : null, CustomerId = CustomerId });
					break;
			}
			return null;
		}

		static Dictionary<string, string> ReadMap(object map)
		{
			var entries = (map as AndroidJavaObject)?.state as Dictionary<object, object>;
			if (entries == null) return new Dictionary<string, string>();
			return entries.ToDictionary(e => Convert.ToString(e.Key), e => Convert.ToString(e.Value));
		}

		// ----- locale: the device language, as Java's Locale names it -----
		static string CurrentLocale()
		{
			var language = Application.systemLanguage;
			if (language == SystemLanguage.ChineseSimplified) return "zh_CN";
			if (language == SystemLanguage.ChineseTraditional) return "zh_TW";
			var culture = CultureInfo.GetCultures(CultureTypes.NeutralCultures).FirstOrDefault(c => c.EnglishName == language.ToString());
			return culture != null ? culture.TwoLetterISOLanguageName : "en";
		}

		// ----- mediation: a preloaded ad loads; a shown ad starts, then rewards and closes -----
		static object Mediation(string method, object[] args)
		{
			string placement = args.Length > 0 ? args[0] as string : null;
			switch (method)
			{
				case "suppressEvents":
					EventsSuppressed = (bool)args[0];
					break;
				case "preloadEvent":
					Preloads.Add(placement);
					if (Unfilled.Contains(placement)) { Send("mediation", "didFailToPreload", placement); break; }
					var data = PlacementSettings.TryGetValue(placement, out var settings) ? new Dictionary<string, object>(settings) : new Dictionary<string, object>();
					if (args.Length > 1 && args[1] != null)
						foreach (var kv in JsonConvert.DeserializeObject<Dictionary<string, object>>((string)args[1])) data[kv.Key] = kv.Value;
					loaded.Add(placement);
					extras[placement] = data.TryGetValue("extra", out var extra) ? extra as string : null;
					Send("mediation", "didPreload", placement, JsonConvert.SerializeObject(data));
					break;
				case "startEvent":
					if (!loaded.Remove(placement)) { Send("mediation", "didFailToStart", placement); break; }
					Shows.Add(placement);
					showing.Add(placement);
					Later(() =>
					{
						Deliver("mediation", "didStart", placement);
						Later(() =>
						{
							bool finished;
							string player, extra;
							lock (gate)
							{
								finished = showing.Remove(placement);
								player = PlayerId;
								extras.TryGetValue(placement, out extra);
							}
							if (!finished) return;
							if (player != null && AdWatched != null && AdWatched(player, placement, extra))
							{
								lock (gate) Rewards.Add(placement);
								Deliver("mediation", "didConfirmReward", placement);
							}
							Deliver("mediation", "didStop", placement);
						});
					});
					break;
				case "stopEvent":
					if (showing.Remove(placement)) Send("mediation", "didStop", placement);
					break;
			}
			return null;
		}

		// The user closes the showing ad before its end: it stops with no reward.
		public static void CloseAd(string placement)
		{
			lock (gate) if (showing.Remove(placement)) Send("mediation", "didStop", placement);
		}

		// ----- calling back: as the bridge's listeners do, on a later frame -----
		static void Send(string service, string call, params string[] args)
		{
			Later(() => Deliver(service, call, args));
		}

		// Runs on the next frame, after the replies already queued.
		static void Later(Action action)
		{
			PlayerLoop.Post(action);
		}

		static void Deliver(string service, string call, params string[] args)
		{
			int count;
			string name;
			lock (gate) { count = listeners.TryGetValue(service, out var l) ? l.Count : 0; name = GameObjectName; }
			if (count == 0 || name == null) return;
			var target = GameObject.Find(name);
			if (target == null) return;
			target.SendMessage("dispatch", service + "://" + call + "#" + string.Join("|", args));
		}
	}
}
