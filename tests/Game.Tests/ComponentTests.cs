/*
 * Exercises single game components on the test engine: the click sound and the order of click
 * callbacks, the dimming of child renderers by Blinker2, render queues set on particle renderers,
 * Facebook login handling through FBExtensions, and the pending receipt list kept in PlayerPrefs.
 * Each test starts from a reset engine with the static list of played clips emptied. Child and Lit
 * build the small renderer hierarchies the tests work on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ComponentTests : IDisposable
{
	public ComponentTests()
	{
		Engine.Reset();
		// playedClips is static, so clips from an earlier test would spoil the counts.
		AudioSource.playedClips.Clear();
	}

	public void Dispose()
	{
		// Set by the receipts test; cleared so later tests do not write there.
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);
		Engine.Reset();
	}

	static GameObject Child(GameObject parent, string name)
	{
		var go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go;
	}

	static Renderer Lit(GameObject go)
	{
		Renderer renderer = go.AddComponent<Renderer>();
		// One material on the Sprite shader gives Blinker2 a colour to change.
		renderer.sharedMaterials = new[] { new Material(Shader.Find("Sprite")) };
		return renderer;
	}

	[Fact]
	public void TapPlaysTheClickThenRaisesTheEventThenTheAction()
	{
		var order = new List<string>();
		var button = new GameObject("Button");
		InputHandler handler = button.AddComponent<InputHandler>();
		// With no callbacks attached yet, a click must still play the click sound, once.
		button.SendMessage("OnClick");
		Assert.Equal("ui_click", AudioSource.playedClips.Single().name);

		// The event records how many clips have played by the time it runs, which shows whether
		// the sound comes first.
		handler.OnClickEventCallback += () => order.Add("event:" + AudioSource.playedClips.Count);
		handler.OnClickAction = () => order.Add("action");
		button.SendMessage("OnClick");
		// Expected: two rounds of event then action, with the clip count going from 2 to 3 between
		// them, so each round's click sound plays before its event.
		handler.ProcessClicks();
		Assert.Equal(new[] { "event:2", "action", "event:3", "action" }, order);
	}

	[Fact]
	public void Blinker2DimsItsChildrenWithinTheRangeAndRestoresThem()
	{
		var parent = new GameObject("Building");
		Renderer first = Lit(Child(parent, "roof"));
		Renderer nested = Lit(Child(first.gameObject, "flag"));
		Blinker2 blinker = parent.AddComponent<Blinker2>();
		// Brightness must stay within 0.2 to 0.5.
		blinker.SetRange(0.2f, 0.5f);
		var seen = new List<float>();
		// 30 steps of 1/30 s cover one second of game time; the nested child's green must always
		// equal the first child's red, so one value reaches every level and channel.
		for (int i = 0; i < 30; i++)
		{
			Engine.Step(1f / 30f);
			seen.Add(first.material.color.r);
			Assert.Equal(first.material.color.r, nested.material.color.g);
		}
		Assert.All(seen, b => Assert.InRange(b, 0.2f, 0.5f));
		// It must really blink: over that second the value spans more than 0.2 of the 0.3 range.
		Assert.True(seen.Max() - seen.Min() > 0.2f);

		// Disabling must restore full colour at once, without another step.
		blinker.enabled = false;
		Assert.Equal(1f, nested.material.color.b);
		blinker.enabled = true;
		Engine.Step(1f / 30f);
		Assert.True(first.material.color.r < 1f);
		// Destroying the component must also restore full colour.
		UnityEngine.Object.Destroy(blinker);
		Assert.Equal(1f, first.material.color.r);
	}

	[Fact]
	public void RenderQueueIsSetOnEveryParticleRendererBelow()
	{
		var effect = new GameObject("Effect");
		var shared = new Material(Shader.Find("Particles/Additive"));
		var sparks = Child(effect, "sparks").AddComponent<ParticleSystemRenderer>();
		GameObject hidden = Child(effect, "smoke");
		// A particle renderer on an inactive child must be reached too.
		hidden.SetActive(false);
		var smoke = hidden.AddComponent<ParticleSystemRenderer>();
		// Both particle renderers start on one shared material.
		sparks.sharedMaterials = smoke.sharedMaterials = new[] { shared };
		Renderer plain = Lit(Child(effect, "mesh"));
		effect.AddComponent<SetParticleSystemRenderQueue>();
		Engine.Step(1f / 30f);
		// One step later each particle renderer's own material is at 3000, while the shared
		// material and the non-particle renderer keep -1, so the queue is set only on per-renderer
		// copies of particle materials.
		Assert.Equal((3000, 3000), (sparks.materials[0].renderQueue, smoke.materials[0].renderQueue));
		Assert.Equal((-1, -1), (shared.renderQueue, plain.materials[0].renderQueue));
	}

	[Fact]
	public void FacebookLoginIsRefusedAndKeepsTheBehavioursDisabled()
	{
		var hud = new GameObject("Hud").AddComponent<InputHandler>();
		bool called = false;
		using (var log = new LogCapture())
		{
			// Login is refused here: one error is logged with the error result, the SDK ends up
			// initialized but not logged in, the behaviour passed in stays disabled and the
			// callback does not run.
			FBExtensions.InitAndLogIn(() => called = true, hud);
			Assert.Equal(1, log.Count(LogType.Error, "Failed to login to Facebook. Result={\"error\":"));
		}
		Assert.True(Facebook.Unity.FB.IsInitialized);
		Assert.False(Facebook.Unity.FB.IsLoggedIn);
		Assert.False(hud.enabled);
		Assert.False(called);

		// A session already open, found before or after the SDK's init: the behaviours come back
		// and the callback runs.
		var session = typeof(Facebook.Unity.AccessToken).GetProperty("CurrentAccessToken");
		// CurrentAccessToken is set through reflection to fake an open session; the finally block
		// clears it so no later test finds a session.
		session.SetValue(null, new Facebook.Unity.AccessToken());
		try
		{
			// Both cases are tried: the session found with the SDK already initialized, and found
			// before its init.
			foreach (bool initialized in new[] { true, false })
			{
				typeof(Facebook.Unity.FB).GetProperty("IsInitialized").SetValue(null, initialized);
				called = false;
				FBExtensions.InitAndLogIn(() => called = true, hud);
				Assert.True(hud.enabled && called);
			}
		}
		finally
		{
			session.SetValue(null, null);
		}
	}

	[Fact]
	public void PendingReceiptsAreKeptInPlayerPrefs()
	{
		// A fresh folder as persistent data path, so the first read is expected to find no saved
		// list.
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Directory.CreateTempSubdirectory().FullName);
		Assert.Null(FBExtensions.GetPendingReceipts());
		FBExtensions.SavePendingReceipt("r1");
		FBExtensions.SavePendingReceipt("r2");
		// Duplicates are kept, in the order saved.
		FBExtensions.SavePendingReceipt("r1");
		Assert.Equal(new object[] { "r1", "r2", "r1" }, FBExtensions.GetPendingReceipts());
		// Removal takes only the first match: removing r1 from r1, r2, r1 leaves r2, r1.
		FBExtensions.RemovePending("r1");
		Assert.Equal(new object[] { "r2", "r1" }, FBExtensions.GetPendingReceipts());
		FBExtensions.RemovePending("r2");
		FBExtensions.RemovePending("r1");
		Assert.Null(FBExtensions.GetPendingReceipts());
		// Emptying the list must remove the key itself, under this exact spelling, rather than
		// store an empty list.
		Assert.False(PlayerPrefs.HasKey("FB_PENDING_RECIPTS"));
	}
}
