// Stand-in for UnityEngine's WWW: real HTTP through HttpClient, and file:// reads. A WWW is a yield instruction
// (`yield return www` waits until it is done). The answer is handed to the player loop's thread and the WWW
// becomes done at the start of a frame, so nothing of the game runs on HttpClient's threads; a file read too
// becomes done at the next frame's start, as no WWW is done when it is made. Only the loopback
// host (127.0.0.1 / localhost) is reached; any other host fails as on a device without a connection.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace UnityEngine
{
	public partial class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient client = new HttpClient();
		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		byte[] data;
		Texture2D textureValue;
		AssetBundle bundleValue;
		volatile bool done;

		readonly string url;

		public WWW(string url)
		{
			this.url = url;
			if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) ReadFile();
			else Send();
		}

		// Unity keeps downloaded bundles in a cache by version; here every call downloads.
		public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }

		public bool isDone { get { return done; } }
		public float progress { get { return done ? 1f : 0f; } }
		public string error { get; private set; }
		public override bool keepWaiting { get { return !done; } }

		public byte[] bytes { get { return data ?? new byte[0]; } }
		public string text { get { return data == null ? "" : new UTF8Encoding(false).GetString(data).TrimStart('\uFEFF'); } }

		// The image in the answer; a texture of 8x8 when the answer is not a PNG, as Unity's question-mark image.
		public Texture2D texture
		{
			get
			{
				if (textureValue == null && done)
				{
					textureValue = new Texture2D(8, 8) { name = Path.GetFileNameWithoutExtension(url.Split('?')[0]) };
					if (data != null) textureValue.LoadImage(data);
				}
				return textureValue;
			}
		}

		public AssetBundle assetBundle
		{
			get
			{
				if (bundleValue == null && done && error == null && data != null)
				{
					bundleValue = AssetBundle.LoadFromMemory(data);
					if (bundleValue != null) bundleValue.name = Path.GetFileNameWithoutExtension(url.Split('?')[0]);
				}
				return bundleValue;
			}
		}

		void ReadFile()
		{
			var path = Uri.UnescapeDataString(url.Substring("file://".Length));
			// "file://" + a path whose leading slash was taken off still names the file from the root, as on the device.
			if (!Path.IsPathRooted(path) && !File.Exists(path)) path = "/" + path;
			if (File.Exists(path)) data = File.ReadAllBytes(path);
			else error = "Couldn't open file " + path;
			PlayerLoop.Post(() => done = true);
		}

		void Send()
		{
			Uri uri;
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
			{
				error = "<url> malformed";
				done = true;
				return;
			}
			if (!uri.IsLoopback)
			{
				error = "Cannot resolve destination host";
				done = true;
				return;
			}
			client.GetAsync(uri, cancel.Token).ContinueWith(async t =>
			{
				string err = null; byte[] body = null;
				try
				{
					var response = t.Result;
					body = await response.Content.ReadAsByteArrayAsync();
					if ((int)response.StatusCode >= 400) err = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
				catch (AggregateException e) { err = e.InnerException is System.Threading.Tasks.TaskCanceledException ? "Request aborted" : "Cannot connect to destination host"; }
				catch (Exception) { err = "Cannot connect to destination host"; }
				PlayerLoop.Post(() =>
				{
					data = body; error = err;
					done = true;
				});
			});
		}

		// Stops a download that has not finished; it then ends with an error.
		public void Dispose() { if (!done) cancel.Cancel(); }
	}
}
