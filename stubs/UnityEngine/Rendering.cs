// Stand-in for UnityEngine's renderers, meshes and mesh filters, material properties, textures' pixels,
// render textures, lights and GL. Nothing is drawn: each holds the values that code sets, and textures hold
// real pixels that PNG files can be read into and written from.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
	public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public partial class Material
	{
		readonly Dictionary<string, object> properties = new Dictionary<string, object>();
		public void SetColor(string name, Color value) { properties[name] = value; }
		public Color GetColor(string name) { return properties.TryGetValue(name, out var v) && v is Color c ? c : name == "_Color" ? Color.white : default(Color); }
		public void SetTexture(string name, Texture value) { properties[name] = value; }
		public Texture GetTexture(string name) { return properties.TryGetValue(name, out var v) ? v as Texture : null; }
		public void SetVector(string name, Vector4 value) { properties[name] = value; }
		public Vector2 mainTextureOffset
		{
			get { return properties.TryGetValue("_MainTex.offset", out var v) ? (Vector2)v : Vector2.zero; }
			set { properties["_MainTex.offset"] = value; }
		}
		public Vector2 mainTextureScale
		{
			get { return properties.TryGetValue("_MainTex.scale", out var v) ? (Vector2)v : Vector2.one; }
			set { properties["_MainTex.scale"] = value; }
		}
		internal void CopyPropertiesFromMaterial(Material source) { foreach (var p in source.properties) properties[p.Key] = p.Value; }
	}

	public partial class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		/// <summary>
		/// Assigning vertices or triangles here leaves bounds as they were until RecalculateBounds
		/// runs, whereas in Unity assigning triangles recalculates the bounds by itself.
		/// </summary>
		public int[] triangles { get; set; } = new int[0];
		public Rendering.IndexFormat indexFormat { get; set; }
		// The box around the vertices, as RecalculateBounds last found it (or as set).
		public Bounds bounds { get; set; }
		public void RecalculateBounds()
		{
			if (vertices.Length == 0) { bounds = new Bounds(); return; }
			var b = new Bounds(vertices[0], Vector3.zero);
			foreach (var v in vertices) b.Encapsulate(v);
			bounds = b;
		}
	}

	public partial class Renderer : Component
	{
		Material[] shared = new Material[0];
		bool instanced;

		public bool enabled { get; set; } = true;

		public Material sharedMaterial
		{
			get { return shared.Length > 0 ? shared[0] : null; }
			set { shared = new[] { value }; instanced = false; }
		}

		// As in Unity, reading material(s) gives this renderer its own copies of the shared materials, once.
		public Material material
		{
			get { var m = materials; return m.Length > 0 ? m[0] : null; }
			set { materials = new[] { value }; }
		}
		public Material[] materials
		{
			get
			{
				if (!instanced)
				{
					shared = shared.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
					instanced = true;
				}
				return (Material[])shared.Clone();
			}
			set { shared = value ?? new Material[0]; instanced = true; }
		}
	}

	public partial class MeshRenderer : Renderer { }

	public partial class MeshFilter : Component
	{
		Mesh meshValue;
		bool instanced;
		public Mesh sharedMesh { get { return meshValue; } set { meshValue = value; instanced = false; } }
		// As in Unity, reading mesh gives this filter its own copy of the shared mesh, once.
		public Mesh mesh
		{
			get
			{
				if (!instanced && meshValue != null)
				{
					var m = meshValue;
					// The copy shares the vertex and triangle arrays of the shared mesh and keeps
					// the default indexFormat, whereas Unity's instance holds its own copy of all
					// the mesh's data.
					meshValue = new Mesh { name = m.name + " Instance", vertices = m.vertices, triangles = m.triangles, bounds = m.bounds };
					instanced = true;
				}
				return meshValue;
			}
			set { meshValue = value; instanced = true; }
		}
	}

	public partial class Light : Behaviour
	{
		public Color color { get; set; } = Color.white;
	}

	public partial class Texture2D
	{
		Color[] pixels;
		byte[] encoded;

		public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { this.format = format; }
		internal TextureFormat format { get; private set; } = TextureFormat.RGBA32;
		// How many times the pixels were handed on (Apply); nothing draws them.
		internal int applyCount { get; private set; }

		Color[] Pixels
		{
			get
			{
				if (pixels == null || pixels.Length != width * height)
				{
					pixels = new Color[Math.Max(0, width * height)];
					if (encoded != null) Png.Decode(encoded, out _, out _, pixels);
				}
				return pixels;
			}
		}

		public Color GetPixel(int x, int y)
		{
			if (width == 0 || height == 0) return Color.clear;
			// Coordinates out of range are always clamped here, whereas Unity clamps or repeats
			// them according to the texture's wrap mode.
			x = Mathf.Clamp(x, 0, width - 1); y = Mathf.Clamp(y, 0, height - 1);
			return Pixels[y * width + x];
		}
		internal void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= width || y >= height) return;
			Pixels[y * width + x] = color;
		}
		public Color[] GetPixels() { return (Color[])Pixels.Clone(); }
		public void SetPixels(Color[] colors) { SetPixels(0, 0, width, height, colors); }
		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
					if (j * blockWidth + i < colors.Length) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
		}
		public void Apply() { applyCount++; }

		// Copies the screen (or the active render texture) into the texture. Nothing is drawn, so the screen is clear.
		public void ReadPixels(Rect source, int destX, int destY)
		{
			var screen = RenderTexture.active;
			for (int j = 0; j < (int)source.height; j++)
				for (int i = 0; i < (int)source.width; i++)
					SetPixel(destX + i, destY + j, screen != null ? screen.GetPixel((int)source.x + i, (int)source.y + j) : Color.clear);
		}

		// Reads a PNG (its size and pixels); other image data keeps its bytes and leaves the size as it was.
		public bool LoadImage(byte[] data)
		{
			// Any non-empty data gives true here and only PNG pixels are read, whereas Unity also
			// decodes JPG and returns false for data it cannot load.
			if (data == null || data.Length == 0) return false;
			encoded = data;
			if (Png.ReadSize(data, out int w, out int h)) { width = w; height = h; pixels = null; }
			return true;
		}

		public byte[] EncodeToPNG() { return Png.Encode(width, height, Pixels); }
	}

	public partial class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }
		Color[] pixels;
		internal Color GetPixel(int x, int y)
		{
			if (pixels == null || x < 0 || y < 0 || x >= width || y >= height) return Color.clear;
			return pixels[y * width + x];
		}
		// Fills the whole target with one colour, as a clear does.
		internal void Fill(Color color) { pixels = Enumerable.Repeat(color, Math.Max(0, width * height)).ToArray(); }
	}

	public partial class Sprite
	{
		// The pixels per unit only matter to drawing.
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) { return Create(texture, rect, pivot); }
	}

	public static class GL
	{
		// Clears the active render texture; the screen holds nothing, so clearing it changes nothing.
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
		{
			// clearDepth is ignored because there is no depth buffer here, whereas Unity also
			// clears depth when it is true.
			if (clearColor && RenderTexture.active != null) RenderTexture.active.Fill(backgroundColor);
		}
	}

	// PNG files: the size from the header, 8-bit greyscale/RGB/RGBA pixels decoded, and RGBA written.
	static class Png
	{
		static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

		public static bool ReadSize(byte[] data, out int width, out int height)
		{
			width = height = 0;
			if (data.Length < 24 || !data.Take(8).SequenceEqual(Signature)) return false;
			width = BigEndian(data, 16); height = BigEndian(data, 20);
			return true;
		}

		static int BigEndian(byte[] d, int at) { return (d[at] << 24) | (d[at + 1] << 16) | (d[at + 2] << 8) | d[at + 3]; }

		// Fills pixels (bottom row first, as Unity keeps them); false for a layout this reader does not know.
		public static bool Decode(byte[] data, out int width, out int height, Color[] pixels)
		{
			if (!ReadSize(data, out width, out height)) return false;
			int bitDepth = data[24], colorType = data[25], interlace = data[28];
			int channels = colorType == 0 ? 1 : colorType == 2 ? 3 : colorType == 4 ? 2 : colorType == 6 ? 4 : 0;
			if (bitDepth != 8 || channels == 0 || interlace != 0 || pixels.Length < width * height) return false;
			var idat = new MemoryStream();
			for (int at = 8; at + 8 <= data.Length;)
			{
				int length = BigEndian(data, at);
				string type = System.Text.Encoding.ASCII.GetString(data, at + 4, 4);
				if (type == "IDAT") idat.Write(data, at + 8, length);
				at += 12 + length;
			}
			idat.Position = 0;
			var raw = new MemoryStream();
			using (var z = new ZLibStream(idat, CompressionMode.Decompress)) z.CopyTo(raw);
			var bytes = raw.ToArray();
			int stride = width * channels;
			var prev = new byte[stride];
			var row = new byte[stride];
			for (int y = 0; y < height; y++)
			{
				int filter = bytes[y * (stride + 1)];
				Array.Copy(bytes, y * (stride + 1) + 1, row, 0, stride);
				for (int i = 0; i < stride; i++)
				{
					int a = i >= channels ? row[i - channels] : 0, b = prev[i], c = i >= channels ? prev[i - channels] : 0;
					int p = filter == 1 ? a : filter == 2 ? b : filter == 3 ? (a + b) / 2 : filter == 4 ? Paeth(a, b, c) : 0;
					row[i] = (byte)(row[i] + p);
				}
				for (int x = 0; x < width; x++)
				{
					int o = x * channels;
					Color32 px = channels == 1 ? new Color32(row[o], row[o], row[o], 255)
						: channels == 2 ? new Color32(row[o], row[o], row[o], row[o + 1])
						: new Color32(row[o], row[o + 1], row[o + 2], channels == 4 ? row[o + 3] : (byte)255);
					pixels[(height - 1 - y) * width + x] = px;
				}
				var t = prev; prev = row; row = t;
			}
			return true;
		}

		static int Paeth(int a, int b, int c)
		{
			int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
			return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
		}

		public static byte[] Encode(int width, int height, Color[] pixels)
		{
			var raw = new MemoryStream();
			for (int y = height - 1; y >= 0; y--)
			{
				raw.WriteByte(0);
				for (int x = 0; x < width; x++)
				{
					Color32 c = pixels[y * width + x];
					raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a);
				}
			}
			var compressed = new MemoryStream();
			using (var z = new ZLibStream(compressed, CompressionLevel.Optimal, true)) { raw.Position = 0; raw.CopyTo(z); }
			var png = new MemoryStream();
			png.Write(Signature, 0, 8);
			var header = new byte[13];
			Put(header, 0, width); Put(header, 4, height);
			header[8] = 8; header[9] = 6;
			Chunk(png, "IHDR", header);
			Chunk(png, "IDAT", compressed.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void Put(byte[] d, int at, int v) { d[at] = (byte)(v >> 24); d[at + 1] = (byte)(v >> 16); d[at + 2] = (byte)(v >> 8); d[at + 3] = (byte)v; }

		static void Chunk(Stream s, string type, byte[] body)
		{
			var len = new byte[4]; Put(len, 0, body.Length); s.Write(len, 0, 4);
			var typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
			s.Write(typeBytes, 0, 4); s.Write(body, 0, body.Length);
			var crc = new byte[4]; Put(crc, 0, (int)Crc(typeBytes.Concat(body))); s.Write(crc, 0, 4);
		}

		static uint[] table;
		static uint Crc(IEnumerable<byte> bytes)
		{
			if (table == null)
			{
				table = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					table[n] = c;
				}
			}
			uint crc = 0xFFFFFFFFu;
			foreach (var b in bytes) crc = table[(crc ^ b) & 0xFF] ^ (crc >> 8);
			return crc ^ 0xFFFFFFFFu;
		}
	}
}

namespace UnityEngine.Rendering
{
	public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
}
