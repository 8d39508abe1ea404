using System;
using UnityEngine;

/// <summary>
/// What the game's scene files would hold: each scene is a function that creates its objects.
/// </summary>
public static class Scenes
{
	public static void Register()
	{
		Engine.RegisterScene("boot", () => { });
		Engine.RegisterScene("main", () => { });
		Engine.RegisterScene("http", () => { });
	}

	/// <summary>
	/// The active objects, each under its parents' path.
	/// </summary>
	public static void PrintScreen()
	{
		Console.WriteLine("== screen ==");
		foreach (GameObject go in Engine.Objects)
		{
			if (go.activeInHierarchy)
				Console.WriteLine(Path(go.transform));
		}
	}

	static string Path(Transform t)
	{
		return t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
	}
}
