// Stand-in for the game server's DLC service: the list of downloadable asset bundles with their versions, and the
// downloads. A bundle (<name>.unity3d) is a zip of the files in data/bundles/<name>/, built when it is asked for.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace GameServer
{
	public partial class Server
	{
		// The published bundles: name -> version, from data/dlc.json ({"gameData": {"version": 1}, ...}).
		public readonly Dictionary<string, int> DlcVersions = new Dictionary<string, int>();

		void InitDlc()
		{
			var file = Path.Combine(DataPath, "dlc.json");
			if (!File.Exists(file)) return;
			var catalogue = (Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(file));
			foreach (var entry in catalogue)
				DlcVersions[entry.Key] = Convert.ToInt32(((Dictionary<string, object>)entry.Value)["version"]);
		}

		// Publishes a new version of a bundle: clients that hold an older one download it on their next check.
		public void PublishDlc(string name) { DlcVersions[name] = DlcVersions.TryGetValue(name, out var v) ? v + 1 : 1; }

		string BundleFolder(string name) { return Path.Combine(DataPath, "bundles", name); }

		// The asset bundle: the bundle folder's files, zipped.
		public byte[] BuildBundle(string name)
		{
			using (var memory = new MemoryStream())
			{
				using (var zip = new ZipArchive(memory, ZipArchiveMode.Create, true))
					foreach (var path in Directory.GetFiles(BundleFolder(name)))
					{
						var entry = zip.CreateEntry(Path.GetFileName(path), CompressionLevel.Optimal);
						using (var stream = entry.Open()) stream.Write(File.ReadAllBytes(path));
					}
				return memory.ToArray();
			}
		}

		// POST dlc {platform, packageId, version}: every published bundle, keyed by id, for the client to compare with
		// what it has installed. Size is in MB.
		[Route("POST", "dlc", Access = Access.Open)]
		Response DlcList(Request request)
		{
			foreach (var key in new[] { "platform", "packageId", "version" })
				if (!request.Json.ContainsKey(key)) return Response.Error("SRVERR_INVALID", "Missing " + key);
			var list = new Dictionary<string, object>();
			foreach (var item in DlcVersions)
			{
				if (!Directory.Exists(BundleFolder(item.Key))) continue;
				list[item.Key] = new Dictionary<string, object> {
					{ "id", item.Key }, { "name", item.Key }, { "type", "unity3d" }, { "version", item.Value },
					{ "size", Math.Round(BuildBundle(item.Key).Length / 1048576.0, 2) } };
			}
			return Response.Json(list);
		}

		// GET <name>.unity3d: the bundle's zip.
		[Route("GET", "{file}", Access = Access.Open)]
		Response DlcDownload(Request request)
		{
			var file = request.Params["file"];
			var name = Path.GetFileNameWithoutExtension(file);
			if (Path.GetExtension(file) != ".unity3d" || !DlcVersions.ContainsKey(name) || !Directory.Exists(BundleFolder(name)))
				return Response.Error("SRVERR_NOTFOUND", "No such download: " + file, 404);
			return Response.Bytes(BuildBundle(name));
		}
	}
}
