// Stand-in for Unity's Application, Screen, Time, Debug, Resources (text, audio clips, blank prefabs) and
// PlayerPrefs. Settings of the player (data path, language, platform) come from environment variables,
// read through Engine.Setting.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public enum LogType
	{
		Error,
		Assert,
		Warning,
		Log,
		Exception,
	}

	public enum RuntimePlatform
	{
		LinuxPlayer,
		Android,
	}

	public enum SystemLanguage
	{
		English,
		French,
		German,
		Korean,
		Portuguese,
		Russian,
		Spanish,
		Unknown,
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		/// <summary>
		/// Raised for every log line, from whichever thread logged it.
		/// </summary>
		public static event LogCallback logMessageReceived;

		internal static void RaiseLog(string condition, LogType type)
		{
			logMessageReceived?.Invoke(condition, string.Empty, type);
		}

		/// <summary>
		/// UNITY_PERSISTENT_DATA_PATH, or a folder under the temporary path; made when missing.
		/// </summary>
		public static string persistentDataPath
		{
			get
			{
				string path = Engine.Setting("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "unity-player"));
				Directory.CreateDirectory(path);
				return path;
			}
		}

		/// <summary>
		/// UNITY_SYSTEM_LANGUAGE (English when unset, Unknown when not a language of the enum).
		/// </summary>
		public static SystemLanguage systemLanguage
		{
			get
			{
				SystemLanguage language;
				return Enum.TryParse(Engine.Setting("UNITY_SYSTEM_LANGUAGE", "English"), true, out language) ? language : SystemLanguage.Unknown;
			}
		}

		/// <summary>
		/// UNITY_PLATFORM; the game is built for Android, so that is the default.
		/// </summary>
		public static RuntimePlatform platform
		{
			get
			{
				RuntimePlatform platform;
				return Enum.TryParse(Engine.Setting("UNITY_PLATFORM", "Android"), true, out platform) ? platform : RuntimePlatform.Android;
			}
		}

		/// <summary>
		/// At the end of the frame, the scene's objects that DontDestroyOnLoad did not keep are
		/// destroyed and the named scene is built.
		/// </summary>
		public static void LoadLevel(string name)
		{
			Engine.RequestLevel(name);
		}
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Screen
	{
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static int frameCount { get; internal set; }
	}

	public static class Debug
	{
		static readonly object s_lock = new object();

		public static void Log(object message)
		{
			Write(LogType.Log, message);
		}

		public static void LogWarning(object message)
		{
			Write(LogType.Warning, message);
		}

		public static void LogError(object message)
		{
			Write(LogType.Error, message);
		}

		public static void LogException(Exception exception)
		{
			Write(LogType.Exception, exception);
		}

		static void Write(LogType type, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			lock (s_lock)
			{
				Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
			}
			Application.RaiseLog(text, type);
		}
	}

	public class TextAsset : Object
	{
		public TextAsset(string text)
		{
			this.text = text;
		}

		public string text { get; }
	}

	public static class Resources
	{
		/// <summary>
		/// Loads the file at path (no extension) under the program's Resources folder; null when
		/// there is none or the type is not one this stand-in reads. A .prefab file loads as a blank
		/// GameObject (the file is not read); being an asset, it is no object of the scene.
		/// </summary>
		public static T Load<T>(string path) where T : Object
		{
			string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
			if (!Directory.Exists(dir))
				return null;
			foreach (string file in Directory.GetFiles(dir))
			{
				if (Path.GetFileNameWithoutExtension(file) != Path.GetFileName(path))
					continue;
				Object asset = null;
				if (typeof(T) == typeof(TextAsset))
					asset = new TextAsset(File.ReadAllText(file));
				else if (typeof(T) == typeof(AudioClip))
					asset = new AudioClip();
				else if (typeof(T) == typeof(GameObject) && Path.GetExtension(file) == ".prefab")
				{
					var prefab = new GameObject();
					Engine.Unregister(prefab);
					asset = prefab;
				}
				if (asset != null)
					asset.name = Path.GetFileName(path);
				return asset as T;
			}
			return null;
		}
	}
}

namespace UnityEngine
{
	/// <summary>
	/// Kept in PlayerPrefs.json under persistentDataPath, written at each change.
	/// </summary>
	public static class PlayerPrefs
	{
		static string File
		{
			get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
		}

		static Dictionary<string, string> Read()
		{
			return System.IO.File.Exists(File) ? JsonSerializer.Deserialize<Dictionary<string, string>>(System.IO.File.ReadAllText(File)) : new Dictionary<string, string>();
		}

		static void Write(Dictionary<string, string> prefs)
		{
			System.IO.File.WriteAllText(File, JsonSerializer.Serialize(prefs));
		}

		public static bool HasKey(string key)
		{
			return Read().ContainsKey(key);
		}

		public static string GetString(string key)
		{
			string value;
			return Read().TryGetValue(key, out value) ? value : "";
		}

		public static void SetString(string key, string value)
		{
			Dictionary<string, string> prefs = Read();
			prefs[key] = value;
			Write(prefs);
		}

		public static void DeleteKey(string key)
		{
			Dictionary<string, string> prefs = Read();
			prefs.Remove(key);
			Write(prefs);
		}
	}
}
