/*
 * Runs a loading overlay with two child panels, game and battle, while the world is entered or
 * left and when the app starts or resets. Each public transition picks the visible panel, plays
 * that panel's UI tweens forward or in reverse, and schedules timed callbacks through
 * Util.WaitSeconds that run the camera zoom, later hide the overlay and invoke the caller's
 * callback. EnterWorld and LeaveWorld share the isEnteringWorld and isLeavingWorld flags, so an
 * enter that starts while a leave is still running shortens its zoom delay and keeps the overlay
 * up. Update counts down a timeout that only LeaveWorld arms; when it expires, it logs an error
 * and may soft-reset.
 */
using System;
using UnityEngine;

public class LoadingGlobeWinController : MonoBehaviour
{
	private void OnDisable()
	{
	}

	public void SetGameObjectActive(bool value)
	{
		// Only real state changes get through, so each profiler sample begun on activation is
		// matched by one end and log print on deactivation; repeat calls with the same value do
		// nothing.
		if (base.gameObject.activeSelf != value)
		{
			base.gameObject.SetActive(value);
			if (value)
			{
				this.gameObjectActiveSample = PrintProfiler.BeginNamedSample("LoadingScreen.Active");
			}
			else
			{
				PrintProfiler.EndNamedSample(ref this.gameObjectActiveSample);
				PrintProfiler.PrintProfileLog(true);
			}
		}
	}

	public void EnterWorld(Action OnComplete)
	{
		// Disarms the LeaveWorld timeout so Update cannot report or reset while the world is being
		// entered.
		this.m_timeoutEnabled = false;
		this.isEnteringWorld = true;
		this.SetGameObjectActive(true);
		this.battle.SetActive(true);
		this.game.SetActive(false);
		UITweener[] tweens = this.battle.GetComponentsInChildren<UITweener>();
		foreach (UITweener tween in tweens)
		{
			tween.PlayReverse();
		}
		// If a LeaveWorld began less than 2 seconds ago, the zoom-in starts after 0.5 seconds
		// instead of 1.5.
		float zoomInDelay = (!this.isLeavingWorld) ? 1.5f : 0.5f;
		Util.WaitSeconds(this, zoomInDelay, delegate
		{
			if (!GlobalVars.isInStreamingReplayMode)
			{
				Util.DoEnterWorldZoomIn(delegate()
				{
					// The collider is turned off once the zoom-in finishes; LeaveWorld turns it
					// back on 0.25 seconds into its own sequence.
					base.gameObject.GetComponent<Collider>().enabled = false;
				});
			}
		}, null);
		Util.WaitSeconds(this, 2f, delegate
		{
			// While a leave is still in progress, the overlay stays visible because that sequence
			// still needs it.
			if (!this.isLeavingWorld)
			{
				this.SetGameObjectActive(false);
			}
			this.isEnteringWorld = false;
			this.battle.SetActive(true);
			OnComplete();
			Main.GetInstance().StartOffensiveMissileScan();
		}, null);
	}

	public void LeaveWorld()
	{
		// Every LeaveWorld call restarts the countdown from the full configured time.
		this.m_loadingWinTimeoutTime = GlobalVars.LOADING_WIN_TIMEOUT_TIME_SECONDS;
		this.m_timeoutEnabled = true;
		this.isLeavingWorld = true;
		this.searchingLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("loading_snake_searching");
		this.SetGameObjectActive(true);
		this.battle.SetActive(true);
		// The searching panel is hidden during replays and friendly battles; the 0.25-second
		// callback applies the same rule again.
		this.searchingContainer.gameObject.SetActive(!Main.GetInstance().IsInReplay() && !Main.GetInstance().IsInFriendlyBattle());
		this.game.SetActive(false);
		WinMgr.GetInstance().CloseUIs(true, true);
		if (!GlobalVars.isInStreamingReplayMode)
		{
			Util.DoLeaveWorldZoomOut(delegate()
			{
			});
		}
		Util.WaitSeconds(this, 0.25f, delegate
		{
			base.gameObject.GetComponent<Collider>().enabled = true;
			this.battle.SetActive(true);
			this.searchingContainer.gameObject.SetActive(!Main.GetInstance().IsInReplay() && !Main.GetInstance().IsInFriendlyBattle());
			UITweener[] tweens = this.battle.GetComponentsInChildren<UITweener>();
			foreach (UITweener tween in tweens)
			{
				tween.PlayForward();
			}
		}, null);
		// Clearing the flag after 2 seconds restores the longer zoom delay for later EnterWorld
		// calls and lets them hide the overlay.
		Util.WaitSeconds(this, 2f, delegate
		{
			this.isLeavingWorld = false;
		}, null);
	}

	private void Update()
	{
		// The counter keeps falling even when disarmed, so it goes negative; only m_timeoutEnabled
		// decides whether anything happens.
		this.m_loadingWinTimeoutTime -= Time.deltaTime;
		if (this.m_loadingWinTimeoutTime <= 0.0 && this.m_timeoutEnabled)
		{
			// Disarming first makes the error log and soft reset happen once per LeaveWorld.
			this.m_timeoutEnabled = false;
			DBG.Log("Loading window up for >= " + GlobalVars.LOADING_WIN_TIMEOUT_TIME_SECONDS, DBG.LogSeverity.ERROR);
			if (GlobalVars.ALLOW_SOFT_RESET_ON_LOADING_WIN_TIMEOUT)
			{
				Main.GetInstance().SoftReset();
			}
		}
	}

	public void OnAppEnterAnimation(Action OnComplete)
	{
		PrintProfileSample printProfileSample = PrintProfiler.BeginNamedSample("OnAppEnterAnimation");
		Util.WaitForNextFrame(delegate()
		{
			this.SetGameObjectActive(true);
			this.game.SetActive(true);
			this.battle.SetActive(false);
			WinMgr.GetInstance().loadinGlobeWin.versionLabel.gameObject.SetActive(false);
			UITweener[] tweens = this.game.GetComponentsInChildren<UITweener>();
			foreach (UITweener tween in tweens)
			{
				tween.PlayForward();
			}
			Util.WaitSeconds(this, 0.75f, delegate
			{
				if (!GlobalVars.isInStreamingReplayMode)
				{
					Util.DoEnterWorldZoomIn(delegate()
					{
						base.gameObject.GetComponent<Collider>().enabled = false;
					});
				}
			}, null);
			Util.WaitSeconds(this, 1f, delegate
			{
				// The sample covers the deferred frame and both timers, up to the 1-second mark.
				PrintProfiler.EndNamedSample(ref printProfileSample);
				this.SetGameObjectActive(false);
				this.battle.SetActive(true);
				this.searchingContainer.gameObject.SetActive(!Main.GetInstance().IsInReplay() && !Main.GetInstance().IsInFriendlyBattle());
				OnComplete();
			}, null);
		});
	}

	public void OnSoftReset()
	{
		// Disarming here also keeps a timeout-triggered SoftReset from firing again. The game
		// panel's tweens play in reverse, the opposite of OnAppEnterAnimation.
		this.m_timeoutEnabled = false;
		this.SetGameObjectActive(true);
		this.game.SetActive(true);
		this.battle.SetActive(false);
		WinMgr.GetInstance().CloseUIs(true, true);
		UITweener[] tweens = this.game.GetComponentsInChildren<UITweener>();
		foreach (UITweener tween in tweens)
		{
			tween.PlayReverse();
		}
	}

	public void OnHardReset()
	{
		this.m_timeoutEnabled = false;
		this.SetGameObjectActive(true);
		this.game.SetActive(true);
		this.battle.SetActive(false);
	}

	public GameObject battle;

	public GameObject game;

	public GameObject searchingContainer;

	public UILabel searchingLabel;

	public UILabel versionLabel;

	public UITexture gameLoadingImage;

	public UITexture battleLoadingImage;

	public bool isEnteringWorld;

	public bool isLeavingWorld;

	private PrintProfileSample gameObjectActiveSample;

	public GameObject ageBadge;

	private double m_loadingWinTimeoutTime;

	private bool m_timeoutEnabled;
}
