// Stand-in for the Google Play downloader plug-in: where the expansion (OBB) files go
// (OBB_EXPANSION_PATH, default the obb folder under persistentDataPath), and the main file's path
// when it is there, named after the package and version code the device gives.
using System.IO;
using UnityEngine;

public static class GooglePlayDownloader
{
	public static string GetExpansionFilePath()
	{
		return Engine.Setting("OBB_EXPANSION_PATH", Path.Combine(Application.persistentDataPath, "obb"));
	}

	/// <summary>
	/// Null when the main expansion file is missing.
	/// </summary>
	public static string GetMainOBBPath(string expansionFilePath)
	{
		using (var player = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			AndroidJavaObject activity = player.GetStatic<AndroidJavaObject>("currentActivity");
			string package = activity.Call<string>("getPackageName");
			int version = activity.Call<AndroidJavaObject>("getPackageManager").Call<AndroidJavaObject>("getPackageInfo", package, 0).Get<int>("versionCode");
			string main = string.Format("{0}/main.{1}.{2}.obb", expansionFilePath, version, package);
			return File.Exists(main) ? main : null;
		}
	}
}
