/*
 * Drives the globe and world-war loading overlays through simulated frames and checks which panels
 * are shown, which way their tweens run, the camera's orthographic size and the log lines written.
 * Each test starts from a fresh engine with the main scene loaded and the globe controller fetched
 * from WinMgr. Most tests first run 1.5 seconds so the opening animation has finished. LogCapture
 * counts log messages by type and text, and teardown releases it, restores the soft-reset flag and
 * resets the engine.
 */
using System;
using UnityEngine;
using Xunit;

/// <summary>
/// The loading overlays, in the Player's main scene, started by Main.
/// </summary>
public class OverlayTests : IDisposable
{
	readonly LoadingGlobeWinController m_globe;
	/// <summary>
	/// A new capture is made for each test instance, so an expected count of one means the message
	/// was written exactly once during that test.
	/// </summary>
	readonly LogCapture m_log = new LogCapture();

	public OverlayTests()
	{
		// The engine is reset before the scene loads so each test begins from the same state.
		Engine.Reset();
		Engine.LoadScene(Scenes.MainScene);
		m_globe = WinMgr.GetInstance().loadinGlobeWin;
	}

	public void Dispose()
	{
		m_log.Dispose();
		// Restored here because TimeoutWithoutSoftResetOnlyLogs sets this global to false, and it
		// would otherwise carry into later tests.
		GlobalVars.ALLOW_SOFT_RESET_ON_LOADING_WIN_TIMEOUT = true;
		Engine.Reset();
	}

	/// <summary>
	/// The tests compare the returned tween's direction with 1 or -1 to tell which way the panel
	/// last played.
	/// </summary>
	static UITweener Tween(GameObject panel)
	{
		return panel.GetComponent<UITweener>();
	}

	static Camera Camera
	{
		get { return Camera.main; }
	}

	[Fact]
	public void MainPlaysTheAppEnterAnimationAtStart()
	{
		// The overlay is still inactive after the first frame and active after the second, so Main
		// shows it one frame after the scene starts, with only the game panel visible.
		Engine.Step(1f / 30f);
		Assert.False(m_globe.gameObject.activeSelf);
		Engine.Step(1f / 30f);
		Assert.True(m_globe.gameObject.activeSelf);
		Assert.Equal((true, false, false), (m_globe.game.activeSelf, m_globe.battle.activeSelf, m_globe.versionLabel.gameObject.activeSelf));
		Assert.Equal(1, Tween(m_globe.game).direction);

		// After 0.9 s the overlay is still up with no completion log. By 1.4 s it has hidden,
		// switched to the battle panel, logged once, left the camera at size 5 and turned its
		// collider off.
		Frames.Run(0.9f);
		Assert.True(m_globe.gameObject.activeSelf);
		Assert.Equal(0, m_log.Count(LogType.Log, "App enter animation done"));
		Frames.Run(0.5f);
		Assert.False(m_globe.gameObject.activeSelf);
		Assert.True(m_globe.battle.activeSelf);
		Assert.Equal(1, m_log.Count(LogType.Log, "App enter animation done"));
		Assert.Equal(1, m_log.Count(LogType.Log, "OnAppEnterAnimation"));
		Assert.Equal(5f, Camera.orthographicSize);
		Assert.False(m_globe.GetComponent<Collider>().enabled);
	}

	[Fact]
	public void EnterWorldShowsTheBattlePanelZoomsInAndHidesAfterTwoSeconds()
	{
		Frames.Run(1.5f);
		// Set to 10 so the zoom-in during EnterWorld shows as a drop below 10, followed later by
		// the return to 5.
		Camera.orthographicSize = 10f;
		int done = 0;
		m_globe.EnterWorld(() => done++);
		Assert.Equal((true, true, false), (m_globe.gameObject.activeSelf, m_globe.battle.activeSelf, m_globe.game.activeSelf));
		Assert.Equal(-1, Tween(m_globe.battle).direction);
		// The callback has not run after 1.9 s but has run once by 2.1 s, which brackets the
		// two-second hide.
		Frames.Run(1.9f);
		Assert.Equal(0, done);
		Assert.True(Camera.orthographicSize < 10f);
		Frames.Run(0.2f);
		Assert.Equal(1, done);
		Assert.False(m_globe.gameObject.activeSelf);
		Assert.Equal(1, m_log.Count(LogType.Log, "Offensive missile scan started"));
		Frames.Run(0.5f);
		Assert.Equal(5f, Camera.orthographicSize);
	}

	[Fact]
	public void ALeaveDuringAnEnterKeepsTheOverlayUp()
	{
		Frames.Run(1.5f);
		int done = 0;
		m_globe.EnterWorld(() => done++);
		// LeaveWorld comes 1 s into the enter. The enter's callback still fires once, yet the
		// overlay stays active for the leave.
		Frames.Run(1f);
		m_globe.LeaveWorld();
		Frames.Run(1.1f);
		Assert.Equal(1, done);
		Assert.True(m_globe.gameObject.activeSelf);
	}

	[Fact]
	public void LeaveWorldShowsTheSearchClosesTheUIsAndZoomsOut()
	{
		Frames.Run(1.5f);
		// The quest tree is opened, with replay mode on, before LeaveWorld, which is expected to
		// close it.
		Main.GetInstance().isInReplay = true;
		WinMgr.GetInstance().ToggleQuestTreeWin();
		m_globe.LeaveWorld();
		Assert.Equal("Searching for an opponent...", m_globe.searchingLabel.text);
		Assert.Equal((true, true, false, false), (m_globe.gameObject.activeSelf, m_globe.battle.activeSelf, m_globe.game.activeSelf, m_globe.searchingContainer.activeSelf));
		Assert.False(WinMgr.GetInstance().questTreeWin.gameObject.activeSelf);
		Frames.Run(0.3f);
		Assert.True(m_globe.GetComponent<Collider>().enabled);
		Assert.Equal(1, Tween(m_globe.battle).direction);
		// After the zoom-out the camera ends at size 10, and the overlay stays up with
		// isLeavingWorld cleared.
		Frames.Run(2f);
		Assert.Equal(10f, Camera.orthographicSize);
		Assert.True(m_globe.gameObject.activeSelf);
		Assert.False(m_globe.isLeavingWorld);
	}

	[Fact]
	public void TimeoutLogsOnceAndSoftResetsWhereAllowed()
	{
		Frames.Run(1.5f);
		m_globe.LeaveWorld();
		m_globe.game.GetComponent<UITweener>().PlayForward();
		// At 29.5 s after LeaveWorld there is no error yet. By 30.5 s there is one error and one
		// soft reset, which shows the game panel with its tween at -1. Another 31 s adds no second
		// error.
		Frames.Run(29.5f);
		Assert.Equal(0, m_log.Count(LogType.Error, "Loading window up"));
		Frames.Run(1f);
		Assert.Equal(1, m_log.Count(LogType.Error, "Loading window up for >= 30"));
		Assert.Equal(1, m_log.Count(LogType.Log, "Soft reset"));
		Assert.Equal((true, true, false), (m_globe.gameObject.activeSelf, m_globe.game.activeSelf, m_globe.battle.activeSelf));
		Assert.Equal(-1, Tween(m_globe.game).direction);
		Frames.Run(31f);
		Assert.Equal(1, m_log.Count(LogType.Error, "Loading window up"));
	}

	[Fact]
	public void TimeoutWithoutSoftResetOnlyLogs()
	{
		GlobalVars.ALLOW_SOFT_RESET_ON_LOADING_WIN_TIMEOUT = false;
		Frames.Run(1.5f);
		m_globe.LeaveWorld();
		// With the flag off, the timeout logs the error but does no soft reset, and the battle
		// panel stays shown.
		Frames.Run(31f);
		Assert.Equal(1, m_log.Count(LogType.Error, "Loading window up"));
		Assert.Equal(0, m_log.Count(LogType.Log, "Soft reset"));
		Assert.True(m_globe.battle.activeSelf);
	}

	[Fact]
	public void HardResetShowsTheGamePanel()
	{
		Frames.Run(1.5f);
		m_globe.OnHardReset();
		Assert.Equal((true, true, false), (m_globe.gameObject.activeSelf, m_globe.game.activeSelf, m_globe.battle.activeSelf));
	}

	[Fact]
	public void WorldWarOverlayRunsItsCallbacks()
	{
		// The world-war overlay takes a callback on both LeaveWorld and EnterWorld. Each runs once
		// within 2.1 s, the collider is enabled after leaving, and the overlay hides after
		// entering.
		LoadingWorldWarWinController worldWar = WinMgr.GetInstance().loadingWorldWarWin;
		Frames.Run(1.5f);
		int left = 0, entered = 0;
		worldWar.LeaveWorld(() => left++);
		Assert.True(worldWar.gameObject.activeSelf);
		Frames.Run(2.1f);
		Assert.Equal(1, left);
		Assert.True(worldWar.GetComponent<Collider>().enabled);
		worldWar.EnterWorld(() => entered++);
		Frames.Run(2.1f);
		Assert.Equal(1, entered);
		Assert.False(worldWar.gameObject.activeSelf);
	}
}
