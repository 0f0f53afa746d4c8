// Stand-in for the game engine's platform services: Input, KeyCode, Time, Cursor, Application,
// WWW (file URLs only), PlayerPrefs, JsonUtility, Debug and the script attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine {
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute {
		//what the engine saves of an object: its public fields not marked [NonSerialized], and the ones marked [SerializeField]
		internal static bool IsSerialized(FieldInfo f) {
			return (f.IsPublic && !f.IsDefined(typeof(NonSerializedAttribute))) || f.IsDefined(typeof(SerializeField));
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class RangeAttribute : Attribute {
		public readonly float min, max;
		public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HeaderAttribute : Attribute {
		public readonly string header;
		public HeaderAttribute(string header) { this.header = header; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute {
		public readonly Type[] types;
		public RequireComponent(params Type[] types) { this.types = types; }
	}

	/// <summary>
	/// These members are numbered from zero in this order, so their integer values differ from
	/// Unity's. In Unity, for example, Tab is 9 and Space is 32; only the names carry over.
	/// </summary>
	public enum KeyCode {
		None, Tab, Return, Escape, Space, LeftArrow, RightArrow, UpArrow, DownArrow,
		LeftControl, RightControl, LeftShift, RightShift, LeftAlt, RightAlt,
		Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		JoystickButton0, JoystickButton1, JoystickButton2, JoystickButton3
	}

	//a key or button is down in the one frame in which it is pressed
	public static class Input {
		private static HashSet<KeyCode> keys = new HashSet<KeyCode>(), lastKeys = new HashSet<KeyCode>();
		private static HashSet<int> buttons = new HashSet<int>(), lastButtons = new HashSet<int>();

		public static Vector3 mousePosition { get; private set; }

		internal static void BeginFrame(HashSet<KeyCode> heldKeys, HashSet<int> heldButtons, Vector3 mouse) {
			lastKeys = keys;
			lastButtons = buttons;
			keys = new HashSet<KeyCode>(heldKeys);
			buttons = new HashSet<int>(heldButtons);
			mousePosition = mouse;
		}

		public static bool GetKey(KeyCode key) { return keys.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return keys.Contains(key) && !lastKeys.Contains(key); }
		public static bool GetMouseButton(int button) { return buttons.Contains(button); }
		public static bool GetMouseButtonDown(int button) { return buttons.Contains(button) && !lastButtons.Contains(button); }
		public static bool GetMouseButtonUp(int button) { return !buttons.Contains(button) && lastButtons.Contains(button); }
		public static bool anyKey { get { return keys.Count > 0 || buttons.Count > 0; } }
		public static bool anyKeyDown { get { return !keys.IsSubsetOf(lastKeys) || !buttons.IsSubsetOf(lastButtons); } }
	}

	public static class Time {
		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
		public static int frameCount { get; internal set; }
	}

	public static class Cursor {
		/// <summary>
		/// In this stub, setting this only stores the flag; Unity also shows or hides the system
		/// cursor.
		/// </summary>
		public static bool visible { get; set; } = true;
	}

	public enum RuntimePlatform { WindowsPlayer, OSXPlayer, LinuxPlayer }

	public static class Application {
		/// <summary>
		/// This stub always gives LinuxPlayer, whatever the machine, unlike Unity, which reports
		/// the platform the player runs on.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		//the build puts this folder beside the program
		public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }
	}

	public static class Debug {
		public static void Log(object message) { Console.Error.WriteLine(message); }
		public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
	}

	/// <summary>
	/// Reads "file:///" + path URLs at once; error is set when the file can't be read.
	/// </summary>
	public class WWW : YieldInstruction, IDisposable {
		public readonly string url;
		public readonly byte[] bytes = new byte[0];
		public readonly string error;
		/// <summary>
		/// Always true, because the constructor reads the whole local file at once; Unity's WWW
		/// downloads asynchronously and is done only later.
		/// </summary>
		public bool isDone { get { return true; } }
		public int bytesDownloaded { get { return bytes.Length; } }

		public WWW(string url) {
			this.url = url;
			try {
				bytes = File.ReadAllBytes(url.StartsWith("file:///") ? url.Substring(8) : url);
			}
			catch(Exception e) {
				error = e.Message;
			}
		}

		public string text {
			get {
				using(StreamReader reader = new StreamReader(new MemoryStream(bytes), true))
					return reader.ReadToEnd();
			}
		}
		public Texture2D texture {
			get {
				Texture2D tex = new Texture2D(8, 8);
				LoadImageIntoTexture(tex);
				return tex;
			}
		}
		//decodes the image into the texture, resizing it
		public void LoadImageIntoTexture(Texture2D tex) {
			if(!tex.LoadImage(bytes))
				Debug.LogError("Could not decode " + url);
		}
		//nothing is held open: the file was read whole at the start
		public void Dispose() {
		}
	}

	/// <summary>
	/// Kept in a file in the user's application-data folder, so the settings outlive the program.
	/// </summary>
	public static class PlayerPrefs {
		private class Store {
			public Dictionary<string, int> ints = new Dictionary<string, int>();
			public Dictionary<string, float> floats = new Dictionary<string, float>();
			public Dictionary<string, string> strings = new Dictionary<string, string>();
		}
		private static Store store;

		private static string FilePath {
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "unity3d", "3D Model Importer", "prefs.json"); }
		}
		private static Store Data {
			get {
				if(store == null)
					store = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(FilePath)) : new Store();
				return store;
			}
		}
		internal static void Reload() {
			store = null;
		}
		private static void Save() {
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			File.WriteAllText(FilePath, JsonConvert.SerializeObject(store));
		}
		private static void Remove(string key) {
			Data.ints.Remove(key);
			Data.floats.Remove(key);
			Data.strings.Remove(key);
		}

		public static int GetInt(string key, int defaultValue = 0) {
			int v;
			return Data.ints.TryGetValue(key, out v) ? v : defaultValue;
		}
		public static float GetFloat(string key, float defaultValue = 0f) {
			float v;
			return Data.floats.TryGetValue(key, out v) ? v : defaultValue;
		}
		/// <summary>
		/// Each Set writes the whole store to disk at once in this stub, whereas Unity keeps
		/// changes in memory until PlayerPrefs.Save is called or the application quits.
		/// </summary>
		public static void SetInt(string key, int value) { Remove(key); Data.ints[key] = value; Save(); }
		public static void SetFloat(string key, float value) { Remove(key); Data.floats[key] = value; Save(); }
		public static void SetString(string key, string value) { Remove(key); Data.strings[key] = value; Save(); }
		public static void DeleteAll() { store = new Store(); Save(); }
	}

	/// <summary>
	/// Public and [SerializeField] fields only; objects are made without running a constructor.
	/// </summary>
	public static class JsonUtility {
		private class FieldsOnly : DefaultContractResolver {
			protected override List<MemberInfo> GetSerializableMembers(Type type) {
				List<MemberInfo> members = new List<MemberInfo>();
				foreach(FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
					if(SerializeField.IsSerialized(f))
						members.Add(f);
				}
				return members;
			}
			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization) {
				JsonProperty p = base.CreateProperty(member, memberSerialization);
				p.Readable = p.Writable = true;
				return p;
			}
			protected override JsonObjectContract CreateObjectContract(Type type) {
				JsonObjectContract contract = base.CreateObjectContract(type);
				contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(type);
				return contract;
			}
		}
		private static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new FieldsOnly() };

		public static string ToJson(object obj) { return JsonConvert.SerializeObject(obj, settings); }
		public static T FromJson<T>(string json) { return JsonConvert.DeserializeObject<T>(json, settings); }
	}
}
