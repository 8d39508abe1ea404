// Stand-in for the Android device behind Unity's AndroidJavaClass/AndroidJavaObject. It answers the
// calls the game makes: the activity's package name (ANDROID_PACKAGE_NAME, default
// com.example.game) and version code (ANDROID_VERSION_CODE, default 1), and the OBB checker
// plug-in's instance; its void calls (starting the restart service, restarting the activity) are
// only recorded in recordedCalls. Any other call throws, as a missing Java method does.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	public class AndroidJavaException : Exception
	{
		public AndroidJavaException(string message) : base(message)
		{
		}
	}

	public class AndroidJavaObject : IDisposable
	{
		/// <summary>
		/// "class.method" of each void call, in order.
		/// </summary>
		public static readonly List<string> recordedCalls = new List<string>();

		readonly string m_className;

		public AndroidJavaObject(string className, params object[] args)
		{
			m_className = className;
		}

		object Answer(string member)
		{
			switch (m_className + "." + member)
			{
			case "com.unity3d.player.UnityPlayer.currentActivity":
				return new AndroidJavaObject("android.app.Activity");
			case "android.app.Activity.getPackageName":
				return Engine.Setting("ANDROID_PACKAGE_NAME", "com.example.game");
			case "android.app.Activity.getPackageManager":
				return new AndroidJavaObject("android.content.pm.PackageManager");
			case "android.content.pm.PackageManager.getPackageInfo":
				return new AndroidJavaObject("android.content.pm.PackageInfo");
			case "android.content.pm.PackageInfo.versionCode":
				return int.Parse(Engine.Setting("ANDROID_VERSION_CODE", "1"), CultureInfo.InvariantCulture);
			case "com.nexonm.ct.plugin.android.AndroidOBBCheckerActivity.getInstance":
				return new AndroidJavaObject(m_className);
			default:
				throw new AndroidJavaException("java.lang.NoSuchMethodError: " + m_className + "." + member);
			}
		}

		public T Call<T>(string methodName, params object[] args)
		{
			return (T)Answer(methodName);
		}

		public void Call(string methodName, params object[] args)
		{
			if (m_className != "com.nexonm.ct.plugin.android.AndroidOBBCheckerActivity")
				throw new AndroidJavaException("java.lang.NoSuchMethodError: " + m_className + "." + methodName);
			lock (recordedCalls)
				recordedCalls.Add(m_className + "." + methodName);
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			return (T)Answer(methodName);
		}

		public T Get<T>(string fieldName)
		{
			return (T)Answer(fieldName);
		}

		public T GetStatic<T>(string fieldName)
		{
			return (T)Answer(fieldName);
		}

		public void Dispose()
		{
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}

	public enum TextureFormat
	{
		ETC_RGB4,
		DXT1,
		PVRTC_RGB4,
		ATC_RGB4,
	}

	/// <summary>
	/// The device's texture formats: UNITY_TEXTURE_FORMATS, a comma list of TextureFormat names;
	/// ETC_RGB4 alone (what every Android GPU reads) by default.
	/// </summary>
	public static class SystemInfo
	{
		public static bool SupportsTextureFormat(TextureFormat format)
		{
			return Array.IndexOf(Engine.Setting("UNITY_TEXTURE_FORMATS", "ETC_RGB4").Split(','), format.ToString()) >= 0;
		}
	}
}
