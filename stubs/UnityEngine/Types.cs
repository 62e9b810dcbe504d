// Stand-in for the game engine's value types, settings, logging and assets (not the engine).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine {
	public struct Vector3 {
		public float x, y, z;

		public Vector3(float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) {
			return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Vector3 operator *(Vector3 a, float d) {
			return new Vector3(a.x * d, a.y * d, a.z * d);
		}

		/// <summary>
		/// Compares components exactly, unlike Unity, where == also treats nearly equal vectors as
		/// equal.
		/// </summary>
		public static bool operator ==(Vector3 a, Vector3 b) {
			return a.x == b.x && a.y == b.y && a.z == b.z;
		}

		public static bool operator !=(Vector3 a, Vector3 b) {
			return !(a == b);
		}

		public override bool Equals(object other) {
			return other is Vector3 v && v == this;
		}

		public override int GetHashCode() {
			return HashCode.Combine(x, y, z);
		}

		public override string ToString() {
			return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
		}
	}

	public static class Mathf {
		public static int Abs(int value) {
			return Math.Abs(value);
		}

		public static float Abs(float value) {
			return Math.Abs(value);
		}

		public static int RoundToInt(float value) {
			return (int)Math.Round(value, MidpointRounding.ToEven);
		}
	}

	public static class Random {
		static System.Random source = new System.Random();

		public static float Range(float min, float max) {
			// max itself is never returned here, unlike Unity's float Range, which includes it.
			return min + (float)source.NextDouble() * (max - min);
		}
	}

	public static class Debug {
		public static void Log(object message) {
			Console.WriteLine(message);
		}

		public static void LogWarning(object message) {
			Console.WriteLine("Warning: " + message);
		}

		public static void LogError(object message) {
			Console.WriteLine("Error: " + message);
		}
	}

	public class UnityException : Exception {
		public UnityException(string message) : base(message) {
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute {
	}

	public static class Time {
		/// <summary>
		/// These never advance by themselves in this stub, unlike Unity, which updates them every
		/// frame.
		/// </summary>
		public static float deltaTime;
		public static float time;
		public static float realtimeSinceStartup;
	}

	public static class Screen {
		public static int width = 640;
		public static int height = 960;
	}

	public static class Application {
		public static string loadedLevelName = string.Empty;

		/// <summary>The PERSISTENT_DATA_PATH setting, else a folder under the temp folder.</summary>
		public static string persistentDataPath {
			get {
				return Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH") ?? Path.Combine(Path.GetTempPath(), "persistentData");
			}
		}

		/// <summary>There are no scenes: destroys every object that is not kept and keeps the name.</summary>
		public static void LoadLevel(string name) {
			foreach (GameObject go in GameObject.all.ToArray()) {
				if (go.transform.parent == null && !go.keepOnLoad) Object.Destroy(go);
			}
			loadedLevelName = name;
		}
	}

	public static class PlayerPrefs {
		/// <summary>
		/// Values live only in memory for the process, unlike Unity, which saves them between runs.
		/// </summary>
		static Dictionary<string, object> values = new Dictionary<string, object>();

		public static bool HasKey(string key) {
			return values.ContainsKey(key);
		}

		public static int GetInt(string key) {
			return values.TryGetValue(key, out object v) && v is int i ? i : 0;
		}

		public static void SetInt(string key, int value) {
			values[key] = value;
		}

		public static string GetString(string key) {
			return values.TryGetValue(key, out object v) && v is string s ? s : string.Empty;
		}

		public static void SetString(string key, string value) {
			values[key] = value;
		}
	}

	public static class Resources {
		/// <summary>Reads Resources/&lt;path&gt;.&lt;any extension&gt; beside the running assembly; null when missing.</summary>
		public static Object Load(string path, Type systemTypeInstance = null) {
			// systemTypeInstance is ignored and the first file with that name is returned whatever
			// its type, unlike Unity, which filters by type.
			string full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			string dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir)) return null;
			foreach (string file in Directory.GetFiles(dir, Path.GetFileName(full) + ".*")) {
				string ext = Path.GetExtension(file).ToLowerInvariant();
				if (ext == ".png" || ext == ".jpg" || ext == ".jpeg") return Texture2D.FromBytes(File.ReadAllBytes(file));
				return new TextAsset { name = path, text = File.ReadAllText(file) };
			}
			return null;
		}
	}

	public class TextAsset : Object {
		public string text;
	}

	public enum TextureFormat {
		DXT1
	}

	public class Texture2D : Object {
		public int width;
		public int height;

		public Texture2D(int width, int height, TextureFormat format, bool mipmap) {
			this.width = width;
			this.height = height;
		}

		/// <summary>Reads the size from a PNG or JPEG header; null for anything else.</summary>
		internal static Texture2D FromBytes(byte[] b) {
			if (b.Length > 24 && b[0] == 0x89 && b[1] == 'P') {
				return new Texture2D(BigEndian(b, 16, 4), BigEndian(b, 20, 4), TextureFormat.DXT1, false);
			}
			for (int i = 2; b.Length > 1 && b[0] == 0xFF && b[1] == 0xD8 && i + 9 < b.Length; i += 2 + BigEndian(b, i + 2, 2)) {
				if (b[i] == 0xFF && b[i + 1] >= 0xC0 && b[i + 1] <= 0xC2) {
					return new Texture2D(BigEndian(b, i + 7, 2), BigEndian(b, i + 5, 2), TextureFormat.DXT1, false);
				}
			}
			return null;
		}

		static int BigEndian(byte[] b, int at, int count) {
			int value = 0;
			for (int i = 0; i < count; i++) value = (value << 8) | b[at + i];
			return value;
		}
	}

	public class Shader : Object {
		/// <summary>
		/// Always returns a new shader, unlike Unity, which gives null for a name it cannot find.
		/// </summary>
		public static Shader Find(string name) {
			return new Shader { name = name };
		}
	}

	public class Material : Object {
		public Texture2D mainTexture;
		public Shader shader;

		public Material(Shader shader) {
			this.shader = shader;
		}
	}

	public class BoxCollider : Component {
		public Vector3 size;
		public Vector3 center;
	}

	public class AudioClip : Object {
	}

	/// <summary>A plain audio stand-in: it logs the clip it would play.</summary>
	public class AudioSource : Component {
		public void PlayOneShot(AudioClip clip) {
			Debug.Log("[AudioSource] play " + (clip == null ? "nothing" : clip.name));
		}
	}
}
