// Stand-in for the game's server: a small HTTP server on 127.0.0.1 that answers the REST routes the game calls.
// The route table: methods of Server marked [Route(method, path)], found at construction; each area of the server
// (DLC, players, ...) adds its routes, and an Init<Area>() method that loads its state, in a partial-class file of its own.
// Literal paths win over paths with {parameters}. State is kept in memory; each answer is computed from the request and it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace GameServer
{
	// Who may call a route: anyone (no header), any client with a well-formed "Authorization: TFTK <secret>:<nonce>"
	// header (the secret may be empty before sign-in), or only a client whose secret is a live session.
	public enum Access { Open, Client, Session }

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public sealed class RouteAttribute : Attribute
	{
		public readonly string Method;
		public readonly string Path;
		public Access Access = Access.Session;
		// "path/{name}/more": {name} matches one segment, handed over in Request.Params.
		public RouteAttribute(string method, string path) { Method = method.ToUpperInvariant(); Path = path.Trim('/'); }
	}

	public sealed class Request
	{
		public string Method;
		public string Path;
		public Dictionary<string, string> Params = new Dictionary<string, string>();
		public Dictionary<string, string> Query = new Dictionary<string, string>();
		public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		public string Body = "";
		// The body read as a JSON object (MiniJSON shapes), or an empty one.
		public Dictionary<string, object> Json = new Dictionary<string, object>();
		// The session secret from the Authorization header ("" before sign-in), and its session's player id if live.
		public string Secret = "";
		public string PlayerId;
	}

	public sealed class Response
	{
		public int Status = 200;
		public string ContentType = "application/json";
		public byte[] Body = new byte[0];
		public Dictionary<string, string> Headers = new Dictionary<string, string>();

		public static Response Json(object value, int status = 200) { return Text(MiniJSON.Json.Serialize(value), status); }
		public static Response Text(string text, int status = 200, string contentType = "application/json")
		{
			return new Response { Status = status, Body = Encoding.UTF8.GetBytes(text), ContentType = contentType };
		}
		public static Response Bytes(byte[] bytes, string contentType = "application/octet-stream") { return new Response { Body = bytes, ContentType = contentType }; }
		// The error shape the game reads: {"error": KEY, "desc": text}.
		public static Response Error(string key, string desc, int status = 400)
		{
			return Json(new Dictionary<string, object> { { "error", key }, { "desc", desc } }, status);
		}
		public static readonly string UnauthorizedText = "The supplied authentication is invalid";
	}

	public partial class Server : IDisposable
	{
		sealed class Route
		{
			public string Method;
			public string[] Segments;
			public Access Access;
			public Func<Request, Response> Handler;
		}

		static readonly Regex AuthPattern = new Regex(@"^TFTK ([^:\s]*):(-?\d+)$");

		readonly List<Route> routes = new List<Route>();
		readonly HttpListener listener = new HttpListener();
		readonly object gate = new object();
		Thread thread;

		// Live sessions: secret -> player id.
		public readonly Dictionary<string, string> Sessions = new Dictionary<string, string>();
		// The folder with the game data the server serves (dlc.json and bundles/).
		public readonly string DataPath;
		public string Url { get; private set; }
		public readonly List<string> Log = new List<string>();

		public Server(string dataPath = null)
		{
			DataPath = dataPath ?? FindDataFolder();
			foreach (var m in GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				foreach (RouteAttribute r in m.GetCustomAttributes(typeof(RouteAttribute), true))
					AddRoute(r.Method, r.Path, r.Access, (Func<Request, Response>)Delegate.CreateDelegate(typeof(Func<Request, Response>), this, m));
			foreach (var m in GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic).Where(m => m.Name.StartsWith("Init") && m.GetParameters().Length == 0 && m.ReturnType == typeof(void)))
				m.Invoke(this, null);
		}

		// The data folder beside the program (the build copies it there), else the repository's data/ above it.
		public static string FindDataFolder()
		{
			var dir = new DirectoryInfo(AppContext.BaseDirectory);
			for (; dir != null; dir = dir.Parent)
			{
				var candidate = Path.Combine(dir.FullName, "data");
				if (File.Exists(Path.Combine(candidate, "dlc.json"))) return candidate;
			}
			return Path.Combine(AppContext.BaseDirectory, "data");
		}

		public void AddRoute(string method, string path, Access access, Func<Request, Response> handler)
		{
			routes.Add(new Route { Method = method.ToUpperInvariant(), Segments = path.Trim('/').Split('/'), Access = access, Handler = handler });
			var ordered = routes.OrderBy(r => r.Segments.Count(IsParam)).ToList();
			routes.Clear();
			routes.AddRange(ordered);
		}

		// Starts listening on a free port of 127.0.0.1; Url is then "http://127.0.0.1:<port>/".
		public Server Start()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Url = "http://127.0.0.1:" + port + "/";
			listener.Prefixes.Add(Url);
			listener.Start();
			thread = new Thread(Loop) { IsBackground = true, Name = "GameServer" };
			thread.Start();
			return this;
		}

		public void Dispose()
		{
			try { listener.Stop(); listener.Close(); } catch (ObjectDisposedException) { }
		}

		void Loop()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = listener.GetContext(); }
				catch (Exception) { return; }
				ThreadPool.QueueUserWorkItem(_ => Serve(context));
			}
		}

		void Serve(HttpListenerContext context)
		{
			Response response;
			try
			{
				var request = Read(context.Request);
				lock (gate) response = Dispatch(request);
				lock (Log) Log.Add(request.Method + " /" + request.Path + " " + response.Status);
			}
			catch (Exception e)
			{
				response = Response.Error("SRVERR_UNKNOWN", e.Message, 500);
			}
			try
			{
				context.Response.StatusCode = response.Status;
				context.Response.ContentType = response.ContentType;
				foreach (var h in response.Headers) context.Response.Headers[h.Key] = h.Value;
				context.Response.ContentLength64 = response.Body.Length;
				context.Response.OutputStream.Write(response.Body, 0, response.Body.Length);
				context.Response.Close();
			}
			catch (Exception) { }
		}

		static Request Read(HttpListenerRequest http)
		{
			var request = new Request { Method = http.HttpMethod.ToUpperInvariant(), Path = Uri.UnescapeDataString(http.Url.AbsolutePath.Trim('/')) };
			foreach (string key in http.QueryString.AllKeys) if (key != null) request.Query[key] = http.QueryString[key];
			foreach (string key in http.Headers.AllKeys) request.Headers[key] = http.Headers[key];
			using (var reader = new StreamReader(http.InputStream, Encoding.UTF8)) request.Body = reader.ReadToEnd();
			if (request.Body.Length > 0 && MiniJSON.Json.Deserialize(request.Body) is Dictionary<string, object> json) request.Json = json;
			return request;
		}

		// Finds the route, checks the caller's access, and runs it.
		public Response Dispatch(Request request)
		{
			var segments = request.Path.Split('/');
			bool pathKnown = false;
			foreach (var route in routes)
			{
				if (!Match(route.Segments, segments, request.Params)) continue;
				pathKnown = true;
				if (route.Method != request.Method) continue;
				if (route.Access != Access.Open)
				{
					string auth;
					request.Headers.TryGetValue("Authorization", out auth);
					var m = AuthPattern.Match(auth ?? "");
					if (!m.Success) return Response.Text(Response.UnauthorizedText, 401, "text/plain");
					request.Secret = m.Groups[1].Value;
					string playerId;
					if (Sessions.TryGetValue(request.Secret, out playerId)) request.PlayerId = playerId;
					if (route.Access == Access.Session && request.PlayerId == null) return Response.Text(Response.UnauthorizedText, 401, "text/plain");
				}
				return route.Handler(request);
			}
			return pathKnown ? Response.Error("SRVERR_INVALID", "Method not allowed: " + request.Method, 405) : Response.Error("SRVERR_NOTFOUND", "No route: " + request.Path, 404);
		}

		static bool IsParam(string segment) { return segment.StartsWith("{") && segment.EndsWith("}"); }

		static bool Match(string[] pattern, string[] segments, Dictionary<string, string> found)
		{
			if (pattern.Length != segments.Length) return false;
			var values = new Dictionary<string, string>();
			for (int i = 0; i < pattern.Length; i++)
			{
				if (IsParam(pattern[i])) values[pattern[i].Substring(1, pattern[i].Length - 2)] = segments[i];
				else if (!string.Equals(pattern[i], segments[i], StringComparison.Ordinal)) return false;
			}
			found.Clear();
			foreach (var v in values) found[v.Key] = v.Value;
			return true;
		}
	}
}
