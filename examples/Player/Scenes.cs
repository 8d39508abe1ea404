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
		Engine.RegisterScene("http", Http);
	}

	/// <summary>
	/// The HTTP server with its two handlers, and the keep-alive example. Its requests for a fixed
	/// host go to this server, as a proxy, unless HTTP_PROXY is set.
	/// </summary>
	static void Http()
	{
		new GameObject("HttpServer").AddComponent<HTTP.Server.HttpServer>();
		new GameObject("HelloWorld").AddComponent<HelloWorldHandler>().path = "/";
		new GameObject("AnotherHelloWorld").AddComponent<AnotherHelloWorldHandler>().path = "/json";
		new GameObject("KeepAliveExample").AddComponent<KeepAliveExample>();
		if (Environment.GetEnvironmentVariable("HTTP_PROXY") == null)
			Environment.SetEnvironmentVariable("HTTP_PROXY", "http://127.0.0.1:" + Engine.Setting("HTTP_SERVER_PORT", "8080"));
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
