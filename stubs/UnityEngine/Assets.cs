// Stand-in for the Unity engine's assets and services (not the engine): Resources read from the
// Resources folder beside the build, textures as blank PNGs, WWW over HTTP or file://, asset
// bundles of prefab text, PlayerPrefs kept in a file, and the GUI and render settings the game sets.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine {
	public static class Resources {
		public static Object Load(string path) {
			return Load(path, typeof(Object));
		}

		// path.txt a TextAsset, path.png or .jpg a Texture2D, path.prefab a GameObject, path.mat a Material
		public static Object Load(string path, Type type) {
			string p = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			Object o = null;
			if(File.Exists(p + ".txt")) o = new TextAsset(File.ReadAllText(p + ".txt"));
			else if(File.Exists(p + ".png") || File.Exists(p + ".jpg")) o = new Texture2D(1, 1, TextureFormat.RGB24, false);
			else if(File.Exists(p + ".prefab")) o = GameObject.fromPrefab(Path.GetFileName(path), File.ReadAllText(p + ".prefab"));
			else if(File.Exists(p + ".mat")) o = new Material();
			if(type.IsInstanceOfType(o)) return o;
			return null;
		}
	}

	public class TextAsset : Object {
		public string text;

		public TextAsset(string text) {
			this.text = text;
		}
	}

	public class Material : Object {
	}

	public class Font : Object {
	}

	public class Texture : Object {
		public int width;
		public int height;
	}

	public enum TextureFormat { RGB24 }

	// the stand-in renders nothing: a texture's pixels stay blank
	public class Texture2D : Texture {
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) {
			this.width = width;
			this.height = height;
		}

		/// <summary>
		/// Empty here, so no pixels are read and EncodeToPNG gives a black image; Unity copies the
		/// pixels from the screen.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY) {
		}

		public void Apply() {
		}

		public byte[] EncodeToPNG() {
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			byte[] header = new byte[13];
			System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(header, width);
			System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
			header[8] = 8;
			header[9] = 2;
			writeChunk(png, "IHDR", header);
			MemoryStream pixels = new MemoryStream();
			using(ZLibStream z = new ZLibStream(pixels, CompressionLevel.Optimal)) {
				z.Write(new byte[(width * 3 + 1) * height]);
			}
			writeChunk(png, "IDAT", pixels.ToArray());
			writeChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		private static void writeChunk(MemoryStream png, string type, byte[] data) {
			byte[] word = new byte[4];
			System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(word, data.Length);
			png.Write(word);
			byte[] body = new byte[4 + data.Length];
			Encoding.ASCII.GetBytes(type).CopyTo(body, 0);
			data.CopyTo(body, 4);
			png.Write(body);
			uint crc = 0xffffffff;
			foreach(byte b in body) {
				crc ^= b;
				for(int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xedb88320 ^ (crc >> 1) : crc >> 1;
			}
			System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(word, ~crc);
			png.Write(word);
		}
	}

	// a bundle holds one prefab text, as a .prefab file does
	public class AssetBundle {
		public Object mainAsset;

		/// <summary>
		/// The argument is ignored and only mainAsset is dropped; Unity with true also destroys
		/// objects loaded from the bundle.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects) {
			mainAsset = null;
		}
	}

	// fetches over HTTP (through the HTTP_PROXY setting) or from a file:// path
	public class WWW {
		private static HttpClient client = new HttpClient();
		private Task<byte[]> task;

		public WWW(string url) {
			if(url.StartsWith("file://")) task = Task.Run(() => File.ReadAllBytes(url.Substring(7)));
			else task = client.GetByteArrayAsync(url);
		}

		public bool isDone {
			get { return task.IsCompleted; }
		}
		public string error {
			get { return task.IsFaulted ? task.Exception.InnerException.Message : null; }
		}
		public byte[] bytes {
			get { return task.IsCompletedSuccessfully ? task.Result : null; }
		}
		/// <summary>
		/// Always a blank 1×1 texture here; Unity decodes the downloaded image.
		/// </summary>
		public Texture2D texture {
			get { return new Texture2D(1, 1, TextureFormat.RGB24, false); }
		}
		/// <summary>
		/// Reads the downloaded bytes as prefab text, not as a Unity bundle file.
		/// </summary>
		public AssetBundle assetBundle {
			get {
				AssetBundle bundle = new AssetBundle();
				bundle.mainAsset = GameObject.fromPrefab("model", Encoding.UTF8.GetString(bytes));
				return bundle;
			}
		}
	}

	// kept in a file under Application.persistentDataPath, read and written on each call
	public static class PlayerPrefs {
		private static string file() {
			return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
		}

		private static Dictionary<string, string> load() {
			Dictionary<string, string> prefs = new Dictionary<string, string>();
			if(File.Exists(file())) {
				foreach(string line in File.ReadAllLines(file())) {
					string[] kv = line.Split('\t');
					prefs[kv[0]] = kv[1];
				}
			}
			return prefs;
		}

		/// <summary>
		/// Rewrites the file on every call; Unity keeps changes until PlayerPrefs.Save or quit.
		/// </summary>
		public static void SetString(string key, string value) {
			Dictionary<string, string> prefs = load();
			prefs[key] = value;
			List<string> lines = new List<string>();
			foreach(KeyValuePair<string, string> kv in prefs) lines.Add(kv.Key + "\t" + kv.Value);
			File.WriteAllLines(file(), lines);
		}

		public static string GetString(string key, string defaultValue) {
			string value;
			if(load().TryGetValue(key, out value)) return value;
			return defaultValue;
		}

		public static void SetFloat(string key, float value) {
			SetString(key, value.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
		}

		public static float GetFloat(string key, float defaultValue) {
			float value;
			if(float.TryParse(GetString(key, null), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value)) return value;
			return defaultValue;
		}

		public static float GetFloat(string key) {
			return GetFloat(key, 0f);
		}
	}

	public enum TextAnchor { UpperLeft, MiddleCenter }

	public class GUIStyle {
		public Font font;
		public TextAnchor alignment;
		public Vector2 contentOffset;
	}

	public class GUISkin {
		private Dictionary<string, GUIStyle> styles = new Dictionary<string, GUIStyle>();

		public GUIStyle GetStyle(string name) {
			if(!styles.ContainsKey(name)) styles[name] = new GUIStyle();
			return styles[name];
		}
	}

	public static class GUI {
		public static GUISkin skin = new GUISkin();
	}

	public static class RenderSettings {
		public static Material skybox;
	}
}
