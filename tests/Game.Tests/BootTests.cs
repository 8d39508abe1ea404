/*
 * Boots the game's first scene on the test engine in each OBB situation the boot screen must
 * handle: the file already on disk, the file fetched through HTTP_PROXY from a local HttpServer
 * after one failed try, and no server listening at all. Each test gets its own temporary
 * persistent data folder and a reset engine. The constructor and Dispose set and clear the
 * environment variables the booted code reads. Progress is followed through the text of the
 * progressLabel object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using HTTP;
using HTTP.Server;
using UnityEngine;
using Xunit;

/// <summary>
/// The boot screen, started as the Player starts it, with the live OBB server behind a local proxy.
/// </summary>
public class BootTests : IDisposable
{
	/// <summary>
	/// The path this handler answers on. With the proxy set, the boot code's OBB request is
	/// expected to arrive here, because the server picks a handler by the request's path alone.
	/// </summary>
	const string OBB_PATH = "/obb/Live/main.1.com.example.game.etc.obb";

	/// <summary>
	/// Answers 404 while failures counts down, then serves data. failures-- compares the old value,
	/// so a count of 1 fails exactly one request.
	/// </summary>
	public class ObbServerHandler : HttpRequestHandler
	{
		public int failures;
		public byte[] data;

		public override void GET(Request request)
		{
			if (failures-- > 0)
			{
				request.response.status = 404;
				request.response.message = "Not Found";
				return;
			}
			request.response.Bytes = data;
		}
	}

	/// <summary>
	/// A new temporary folder per test instance, used as the persistent data path, so no OBB left
	/// by another test is found.
	/// </summary>
	readonly string m_root = Directory.CreateTempSubdirectory().FullName;

	public BootTests()
	{
		Engine.Reset();
		Scenes.Register();
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", m_root);
		// Port 0 lets the server take any free port; ServeObb reads the real one back.
		Environment.SetEnvironmentVariable("HTTP_SERVER_PORT", "0");
		// Cleared under its lock so that the call-order check in the download test sees only that
		// test's Java calls.
		lock (AndroidJavaObject.recordedCalls)
			AndroidJavaObject.recordedCalls.Clear();
	}

	public void Dispose()
	{
		// Clears the variables some tests set, so they do not carry over into the next test.
		foreach (string name in new[] { "UNITY_PERSISTENT_DATA_PATH", "HTTP_PROXY", "UNITY_SYSTEM_LANGUAGE" })
			Environment.SetEnvironmentVariable(name, null);
		Engine.Reset();
	}

	static string Label()
	{
		GameObject label = GameObject.Find("progressLabel");
		return label == null ? null : label.GetComponent<UILabel>().text;
	}

	ObbServerHandler ServeObb(int failures)
	{
		ObbServerHandler handler = null;
		// Built in its own loaded scene and marked DontDestroyOnLoad, so the server outlives the
		// later load of the boot scene.
		Engine.LoadScene(() =>
		{
			var server = new GameObject("ObbServer");
			server.AddComponent<HttpServer>();
			handler = server.AddComponent<ObbServerHandler>();
			handler.path = OBB_PATH;
			handler.failures = failures;
			// 300000 bytes with the last one set to 7, so the download test can tell a whole file
			// from a cut-off or empty one.
			handler.data = new byte[300000];
			handler.data[299999] = 7;
			UnityEngine.Object.DontDestroyOnLoad(server);
		});
		// Set only after the scene loads, because with port 0 the real port is known only once
		// OnEnable has started the listener.
		Environment.SetEnvironmentVariable("HTTP_PROXY", "http://127.0.0.1:" + handler.GetComponent<HttpServer>().port);
		return handler;
	}

	[Fact]
	public void WithTheFilePresentItLoadsMain()
	{
		// A one-byte file under the expected name counts as present: one step later Main exists
		// and the checker object is gone.
		Directory.CreateDirectory(Path.Combine(m_root, "obb"));
		File.WriteAllBytes(Path.Combine(m_root, "obb", "main.1.com.example.game.obb"), new byte[1]);
		Engine.LoadScene("boot");
		Engine.Step(1f / 30f);
		Assert.NotNull(Main.GetInstance());
		Assert.Null(GameObject.Find("OBBChecker"));
	}

	[Fact]
	public void WithTheFileMissingItRetriesAFailedDownloadThenSavesRestartsAndLoadsMain()
	{
		// One failed request first, so the error text shows before a retry succeeds.
		ServeObb(1);
		var seen = new HashSet<string>();
		Engine.LoadScene("boot");
		Assert.True(Frames.RunUntil(() => Label() == "Error downloading the game data. Please try again later."));
		float failedAt = Time.time;
		// Every label shown on the way is recorded, so the zero-percent progress text can be
		// checked afterwards.
		Assert.True(Frames.RunUntil(() => { seen.Add(Label()); return Label().StartsWith("Unpacking"); }, 20));
		// The retry is expected no sooner than 3 seconds of game time after the error text
		// appears.
		Assert.True(Time.time - failedAt >= 3f);
		Assert.Contains("Downloading additional content - 00% complete", seen);
		// The saved file must have all 300000 bytes and the marker byte 7 at its end.
		byte[] saved = File.ReadAllBytes(Path.Combine(m_root, "obb", "main.1.com.example.game.obb"));
		Assert.Equal((300000, 7), (saved.Length, (int)saved[299999]));
		// After saving, a restart is expected as these two Java calls, in this order.
		Assert.Equal(new[] { "com.nexonm.ct.plugin.android.AndroidOBBCheckerActivity.startRestartService", "com.nexonm.ct.plugin.android.AndroidOBBCheckerActivity.restartActivity" }, AndroidJavaObject.recordedCalls);

		// Then the main scene comes up and the checker object is gone.
		Assert.True(Frames.RunUntil(() => Main.GetInstance() != null && GameObject.Find("OBBChecker") == null, 15));
	}

	[Fact]
	public void TextsFollowTheSystemLanguage()
	{
		// Nothing is expected to listen on port 1, so the download fails and the error text shows
		// in French.
		Environment.SetEnvironmentVariable("HTTP_PROXY", "http://127.0.0.1:1");
		Environment.SetEnvironmentVariable("UNITY_SYSTEM_LANGUAGE", "French");
		Engine.LoadScene("boot");
		Assert.True(Frames.RunUntil(() => Label() == "Erreur lors du téléchargement des données de jeu. Veuillez réessayer ultérieurement."));

		// The language is changed after boot; the key is then expected to give its English text.
		Environment.SetEnvironmentVariable("UNITY_SYSTEM_LANGUAGE", "Italian");
		Assert.Equal("Content pack invalid, retrying...", GameObject.Find("OBBChecker").GetComponent<OBBChecker>().GetLocalizedString("invalid"));
	}
}
