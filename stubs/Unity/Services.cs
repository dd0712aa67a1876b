// Stand-in for the Unity engine (UnityEngine, UnityEngine.SceneManagement): Application, Debug, PlayerPrefs,
// Resources/TextAsset, Time, Input/KeyCode, Screen, GUIUtility and SceneManager.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public static class Application
	{
		static string data, persistent;
		internal static void ResetPaths() { data = persistent = null; }

		/// <summary>
		/// Unlike Unity, where this is the player's own data folder, the path comes from
		/// UNITY_DATA_PATH or from src/Assets beside the nearest Program.sln above the current or
		/// base directory. Failing both, it falls back to src/Assets under the current directory.
		/// </summary>
		public static string dataPath => data ??= Environment.GetEnvironmentVariable("UNITY_DATA_PATH") is string s && s != "" ? s : FindAssets();
		public static string streamingAssetsPath => dataPath + "/StreamingAssets";
		public static string persistentDataPath
		{
			get
			{
				if (persistent != null) return persistent;
				string p = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(p)) p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Program");
				Directory.CreateDirectory(p);
				return persistent = p;
			}
		}
		public static void Quit() => Runtime.QuitRequested = true;

		static string FindAssets()
		{
			foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
				for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
					if (File.Exists(Path.Combine(d.FullName, "Program.sln"))) return Path.Combine(d.FullName, "src", "Assets");
			return Path.Combine(Directory.GetCurrentDirectory(), "src", "Assets");
		}
	}

	public static class Debug
	{
		static string Text(object message) => message?.ToString() ?? "Null";
		public static void Log(object message) => Console.Out.WriteLine(Text(message));
		public static void LogWarning(object message) => Console.Out.WriteLine("Warning: " + Text(message));
		public static void LogError(object message) => Console.Out.WriteLine("Error: " + Text(message));
		public static void LogException(Exception exception) => Runtime.LogException(exception);
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;
		static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
		internal static void Unload() { values = null; }

		static Dictionary<string, object> Values
		{
			get
			{
				if (values != null) return values;
				values = new Dictionary<string, object>();
				if (File.Exists(FilePath))
					foreach (string line in File.ReadAllLines(FilePath))
					{
						string[] p = line.Split('\t');
						if (p.Length != 3) continue;
						string key = Unescape(p[1]), val = Unescape(p[2]);
						values[key] = p[0] == "i" ? int.Parse(val) : p[0] == "f" ? float.Parse(val, System.Globalization.CultureInfo.InvariantCulture) : val;
					}
				return values;
			}
		}

		static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		static string Unescape(string s)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
				char c = s[++i];
				sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
			}
			return sb.ToString();
		}

		public static void Save()
		{
			File.WriteAllLines(FilePath, Values.Select(kv =>
				(kv.Value is int ? "i" : kv.Value is float ? "f" : "s") + "\t" + Escape(kv.Key) + "\t" +
				Escape(kv.Value is float f ? f.ToString("R", System.Globalization.CultureInfo.InvariantCulture) : kv.Value.ToString())));
		}

		public static bool HasKey(string key) => Values.ContainsKey(key);
		public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
		public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
		public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
		/// <summary>
		/// Every set or delete rewrites the whole file at once, whereas Unity keeps changes in
		/// memory until Save or quit.
		/// </summary>
		public static void SetInt(string key, int value) { Values[key] = value; Save(); }
		public static void SetString(string key, string value) { Values[key] = value ?? ""; Save(); }
	}

	public class TextAsset : Object
	{
		public string text { get; internal set; }
		public byte[] bytes { get; internal set; }
		public TextAsset() { }
		public TextAsset(string text) { this.text = text; bytes = System.Text.Encoding.UTF8.GetBytes(text); }
		public override string ToString() => text;
	}

	public static class Resources
	{
		public static T Load<T>(string path) where T : Object
		{
			// Only TextAsset loads resolve, from a file under Assets/Resources with one of the
			// listed extensions. Any other type gives null, unlike Unity, which loads other kinds
			// of asset too.
			if (!typeof(T).IsAssignableFrom(typeof(TextAsset))) return null;
			foreach (string ext in new[] { ".txt", ".json", ".bytes", ".csv", ".xml" })
			{
				string file = Path.Combine(Application.dataPath, "Resources", path + ext);
				if (File.Exists(file))
					return (T)(Object)new TextAsset { objName = Path.GetFileName(path), text = File.ReadAllText(file), bytes = File.ReadAllBytes(file) };
			}
			return null;
		}
		public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
	}

	public static class Screen
	{
		/// <summary>
		/// A fixed 1920 by 1080 unless set, rather than the real window size as in Unity.
		/// </summary>
		public static int width { get; set; } = 1920;
		public static int height { get; set; } = 1080;
	}

	public static class GUIUtility
	{
		// The system's clipboard: the log tells what is put on it.
		public static string systemCopyBuffer { get => copied; set => Debug.Log("clipboard:\n" + (copied = value).TrimEnd('\n')); }
		/// <summary>
		/// The text lives only in this field: unlike Unity, the operating system's clipboard is
		/// never read or written.
		/// </summary>
		internal static string copied = "";
	}

	public static class Input
	{
		internal static HashSet<KeyCode> down = new HashSet<KeyCode>(), held = new HashSet<KeyCode>(), releaseAfterFrame = new HashSet<KeyCode>();
		internal static HashSet<int> mouseDown = new HashSet<int>(), mouseHeld = new HashSet<int>(), mouseUp = new HashSet<int>(), mouseReleaseAfterFrame = new HashSet<int>();

		public static Vector3 mousePosition { get; internal set; }
		public static Vector2 mouseScrollDelta { get; internal set; }
		public static bool GetKey(KeyCode key) => held.Contains(key);
		public static bool GetKeyDown(KeyCode key) => down.Contains(key);
		public static bool GetMouseButton(int button) => mouseHeld.Contains(button);
		public static bool GetMouseButtonDown(int button) => mouseDown.Contains(button);
		public static bool GetMouseButtonUp(int button) => mouseUp.Contains(button);

		internal static void EndFrame()
		{
			down.Clear(); mouseDown.Clear(); mouseUp.Clear();
			foreach (KeyCode k in releaseAfterFrame) held.Remove(k);
			foreach (int b in mouseReleaseAfterFrame) if (mouseHeld.Remove(b)) mouseUp.Add(b);
			releaseAfterFrame.Clear(); mouseReleaseAfterFrame.Clear();
			mouseScrollDelta = Vector2.zero;
		}
		internal static void Clear()
		{
			EndFrame();
			down.Clear(); held.Clear(); mouseHeld.Clear(); mouseUp.Clear();
			mousePosition = Vector3.zero;
		}
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Comma = 44, Minus = 45, Period = 46, Slash = 47,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		Equals = 61,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
		KeypadEnter = 271,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		Mouse0 = 323, Mouse1, Mouse2,
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }
	}

	public enum LoadSceneMode { Single, Additive }

	public static class SceneManager
	{
		public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
		internal static void RaiseSceneLoaded(string name) => sceneLoaded?.Invoke(new Scene { name = name }, LoadSceneMode.Single);
		public static Scene GetActiveScene() => new Scene { name = Runtime.CurrentScene };
		public static void LoadScene(string sceneName) => Runtime.pendingScene = sceneName;
	}
}
