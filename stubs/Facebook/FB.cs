// Stand-in for the Facebook SDK for Unity (Facebook.Unity): logged out until a test's own call signs a user in.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod { GET }

	public interface IResult
	{
		string Error { get; }
		string RawResult { get; }
	}

	public interface ILoginResult : IResult
	{
		AccessToken AccessToken { get; }
	}

	public interface IGraphResult : IResult
	{
		Texture2D Texture { get; }
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get { return FB.State.token; } internal set { FB.State.token = value; } }

		public string TokenString { get; private set; }
		public string UserId { get; private set; }

		internal AccessToken(string tokenString, string userId)
		{
			TokenString = tokenString;
			UserId = userId;
		}
	}

	class Result : ILoginResult, IGraphResult
	{
		public string Error { get; set; }
		public string RawResult { get; set; }
		public AccessToken AccessToken { get; set; }
		public Texture2D Texture { get; set; }
		public override string ToString() { return Error ?? RawResult ?? ""; }
	}

	// The SDK's state lives on a hidden object, so that a reset of the engine starts it afresh (logged out).
	class FacebookState : MonoBehaviour
	{
		// The Facebook account on the device, set only by a test: the login dialog accepts it.
		public string accountId, accountName;
		public bool initialized;
		public AccessToken token;
	}

	public static class FB
	{
		static FacebookState state;

		internal static FacebookState State
		{
			get
			{
				if (state == null)
				{
					var go = new GameObject("~Facebook");
					go.hideFlags = HideFlags.HideAndDontSave;
					state = go.AddComponent<FacebookState>();
				}
				return state;
			}
		}

		public static bool IsInitialized { get { return State.initialized; } private set { State.initialized = value; } }
		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

		// For tests: a Facebook account on the device; the next login dialog signs it in.
		public static void SetTestUser(string userId, string name)
		{
			State.accountId = userId;
			State.accountName = name;
		}

		public static void Init(InitDelegate onInitComplete)
		{
			IsInitialized = true;
			if (onInitComplete != null) onInitComplete();
		}

		public static void ActivateApp() { }

		// The login dialog: signs the device's account in, or answers cancelled when there is none.
		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			var result = new Result();
			if (!IsInitialized) result.Error = "Facebook SDK is not initialized";
			else if (string.IsNullOrEmpty(State.accountId)) result.RawResult = "{\"cancelled\":true}";
			else
			{
				AccessToken.CurrentAccessToken = new AccessToken(Guid.NewGuid().ToString("N"), State.accountId);
				result.AccessToken = AccessToken.CurrentAccessToken;
				result.RawResult = "{\"user_id\":\"" + State.accountId + "\",\"access_token\":\"" + result.AccessToken.TokenString + "\"}";
			}
			if (callback != null) callback(result);
		}

		public static void LogOut() { AccessToken.CurrentAccessToken = null; }

		// Graph calls answer from the signed-in account: "me" (or its id) and "<id>/picture".
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
		{
			var result = new Result();
			string path = query.Split('?')[0].Trim('/');
			string[] parts = path.Split('/');
			string id = parts[0] == "me" && IsLoggedIn ? AccessToken.CurrentAccessToken.UserId : parts[0];
			if (!IsLoggedIn) result.Error = "An active access token must be used to query information about the current user.";
			else if (id != AccessToken.CurrentAccessToken.UserId) result.Error = "Unsupported get request. Object with ID '" + id + "' does not exist.";
			else if (parts.Length == 1)
				result.RawResult = "{\"id\":\"" + State.accountId + "\",\"name\":\"" + State.accountName + "\"}";
			else if (parts.Length == 2 && parts[1] == "picture")
			{
				int width = QueryInt(query, "width", 50), height = QueryInt(query, "height", 50);
				result.Texture = new Texture2D(width, height) { name = id + "/picture" };
				result.RawResult = "";
			}
			else result.Error = "Unknown path components: /" + path;
			if (callback != null) callback(result);
		}

		static int QueryInt(string query, string key, int fallback)
		{
			int q = query.IndexOf('?');
			if (q < 0) return fallback;
			foreach (var pair in query.Substring(q + 1).Split('&'))
			{
				var kv = pair.Split('=');
				int value;
				if (kv.Length == 2 && kv[0] == key && int.TryParse(kv[1], out value)) return value;
			}
			return fallback;
		}
	}
}
