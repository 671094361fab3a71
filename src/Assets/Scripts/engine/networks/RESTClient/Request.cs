using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace RESTClient {
	/// <summary>
	/// One HTTP request to the game's server. The body object goes out as JSON; Send runs it in the background
	/// and calls back on the game's thread, with either `error` (no answer) or `response` set.
	/// </summary>
	public class Request {
		static readonly HttpClient client = new HttpClient() { Timeout = TimeSpan.FromSeconds(30) };

		readonly string method;
		readonly string uri;
		readonly string body;
		readonly Dictionary<string, List<string>> headers = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

		public Exception error;
		public Response response;
		public State State { get; private set; }

		public Request(string method, string uri) {
			this.method = method.ToUpperInvariant();
			this.uri = uri;
			State = State.Idle;
		}

		public Request(string method, string uri, object obj) : this(method, uri) {
			body = obj as string ?? MiniJSON.Json.Serialize(obj);
			SetHeader("Content-Type", "application/json");
		}

		public void SetHeader(string name, string value) {
			headers[name] = new List<string> { value };
		}

		public void AddHeader(string name, string value) {
			if (!headers.ContainsKey(name)) {
				headers[name] = new List<string>();
			}
			headers[name].Add(value);
		}

		/// <summary>The header's values joined by commas, or an empty string when it isn't set.</summary>
		public string GetHeaderRaw(string name) {
			List<string> values;
			return headers.TryGetValue(name, out values) ? string.Join(",", values) : string.Empty;
		}

		public void Send(Action<Request> callback) {
			State = State.Sending;
			Task.Run(async () => {
				try {
					using (HttpRequestMessage message = Message())
					using (HttpResponseMessage answer = await client.SendAsync(message)) {
						State = State.Receiving;
						response = new Response((int)answer.StatusCode, await answer.Content.ReadAsStringAsync(), answer);
					}
				} catch (Exception e) {
					error = e;
				}
				State = State.Done;
				UnityEngine.PlayerLoop.Post(() => {
					if (callback != null) {
						callback(this);
					}
				});
			});
		}

		HttpRequestMessage Message() {
			HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method), uri);
			foreach (KeyValuePair<string, List<string>> header in headers) {
				if (header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) {
					continue;
				}
				message.Headers.TryAddWithoutValidation(header.Key, header.Value);
			}
			if (body != null) {
				message.Content = new StringContent(body, Encoding.UTF8, "application/json");
			}
			return message;
		}
	}

	/// <summary>
	/// The server's answer: status, text, and the text read as a JSON object or array (null when it is neither).
	/// </summary>
	public class Response {
		readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public int status;
		public string Text { get; private set; }
		public Dictionary<string, object> Object { get; private set; }
		public List<object> Array { get; private set; }

		public Response(int status, string text, HttpResponseMessage message) {
			this.status = status;
			Text = text;
			object parsed = MiniJSON.Json.Deserialize(text);
			Object = parsed as Dictionary<string, object>;
			Array = parsed as List<object>;
			if (message != null) {
				foreach (KeyValuePair<string, IEnumerable<string>> header in message.Headers) {
					headers[header.Key] = string.Join(",", header.Value);
				}
				foreach (KeyValuePair<string, IEnumerable<string>> header in message.Content.Headers) {
					headers[header.Key] = string.Join(",", header.Value);
				}
			}
		}

		public string GetHeaderRaw(string name) {
			string value;
			return headers.TryGetValue(name, out value) ? value : string.Empty;
		}
	}
}
