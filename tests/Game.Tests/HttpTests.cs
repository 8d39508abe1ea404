/*
 * Runs a local HttpServer with handlers on / and /json inside a loaded scene and sends Requests to
 * it from the same process. A request is answered only while frames run, because the server hands
 * requests to their handlers in its Update, so every wait goes through Frames.RunUntil. Further
 * tests drive KeepAliveExample and WebCache through the HTTP_PROXY setting, against this server or
 * against port 1, where nothing is expected to listen.
 */
using System;
using System.IO;
using HTTP;
using HTTP.Server;
using UnityEngine;
using Xunit;

public class HttpTests : IDisposable
{
	readonly HttpServer m_server;

	public HttpTests()
	{
		Engine.Reset();
		// Port 0 takes any free port, read back later through m_server.port.
		Environment.SetEnvironmentVariable("HTTP_SERVER_PORT", "0");
		// A proxy setting left by another test would reroute these requests.
		Environment.SetEnvironmentVariable("HTTP_PROXY", null);
		HttpServer server = null;
		Engine.LoadScene(() =>
		{
			server = new GameObject("HttpServer").AddComponent<HttpServer>();
			new GameObject("HelloWorld").AddComponent<HelloWorldHandler>().path = "/";
			new GameObject("AnotherHelloWorld").AddComponent<AnotherHelloWorldHandler>().path = "/json";
		});
		m_server = server;
	}

	public void Dispose()
	{
		Environment.SetEnvironmentVariable("HTTP_PROXY", null);
		Engine.Reset();
	}

	string Url(string path)
	{
		return "http://127.0.0.1:" + m_server.port + path;
	}

	Response Call(string method, string path)
	{
		var request = new Request(method, Url(path));
		// Methods other than GET and HEAD get a small body.
		if (method != "GET" && method != "HEAD")
			request.Text = "x=1";
		request.Send();
		Assert.True(Frames.RunUntil(() => request.isDone));
		// A transport failure shows up in exception rather than in the status, so it is checked on
		// its own.
		Assert.Null(request.exception);
		return request.response;
	}

	[Fact]
	public void ServerDispatchesToTheHandlerOfThePathOr404()
	{
		Response hello = Call("GET", "/");
		Assert.Equal((200, "OK", "Hello, World!"), (hello.status, hello.message, hello.Text));
		Response json = Call("GET", "/json");
		Assert.Equal(("{\"boo\":\"ya!\"}", "application/json"), (json.Text, json.headers.Get("Content-Type")));
		// A path with no matching handler must give 404.
		Assert.Equal(404, Call("GET", "/nowhere").status);
	}

	[Fact]
	public void MethodsWithoutAHandlerOverrideGetDispatchDefaults()
	{
		// Each method goes to the / handler, which is expected to answer 200 OK with an empty body
		// for all of them.
		foreach (string method in new[] { "POST", "PUT", "DELETE", "HEAD", "PATCH" })
		{
			Response response = Call(method, "/");
			Assert.Equal((200, "OK", ""), (response.status, response.message, response.Text));
		}
	}

	[Fact]
	public void KeepAliveExampleMakesThreeRequestsThroughTheProxySetting()
	{
		Environment.SetEnvironmentVariable("HTTP_PROXY", Url(""));
		using (var log = new LogCapture())
		{
			Engine.LoadScene(() => new GameObject("KeepAlive").AddComponent<KeepAliveExample>());
			// Three successful requests must be logged, the third no sooner than 2 seconds in, and
			// none more in the following 1.5 seconds.
			Assert.True(Frames.RunUntil(() => log.Count(LogType.Log, "200") == 3));
			float third = Time.time;
			Frames.Run(1.5f);
			Assert.True(third >= 2f);
			Assert.Equal(3, log.Count(LogType.Log, "200"));

			// Restart must send one more request.
			GUILayout.Press("Restart");
			Assert.True(Frames.RunUntil(() => log.Count(LogType.Log, "200") == 4));
		}
	}

	[Fact]
	public void KeepAliveExampleLogsTheErrorWhenNothingListens()
	{
		Environment.SetEnvironmentVariable("HTTP_PROXY", "http://127.0.0.1:1");
		using (var log = new LogCapture())
		{
			Engine.LoadScene(() => new GameObject("KeepAlive").AddComponent<KeepAliveExample>());
			// Three refused attempts are expected as errors, with no success logged.
			Assert.True(Frames.RunUntil(() => log.Count(LogType.Error, "Connection refused") == 3));
			Assert.Equal(0, log.Count(LogType.Log, "200"));
		}
	}

	[Fact]
	public void WebCacheDeletesItsFileAndLogsTheLengthOfAHead()
	{
		string root = Directory.CreateTempSubdirectory().FullName;
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", root);
		File.WriteAllText(System.IO.Path.Combine(root, "old.bin"), "data");
		var cache = new WebCache();
		// Delete works on a file under the persistent data path.
		cache.Delete("old.bin");
		Assert.False(File.Exists(System.IO.Path.Combine(root, "old.bin")));
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);

		using (var log = new LogCapture())
		{
			// A download of / is expected to log the bare length 0; / answers methods other than
			// GET with an empty body, as the methods test shows.
			cache.Download("file.bin", Url("/"));
			Assert.True(Frames.RunUntil(() => log.Lines.Exists(l => l.text == "0")));
			// A refused connection here is expected in the log at Log level, once.
			cache.Download("file.bin", "http://127.0.0.1:1/file.bin");
			Assert.True(Frames.RunUntil(() => log.Count(LogType.Log, "Connection refused") == 1));
		}
	}
}
