/*
 * Runs the same enter and leave timing as the globe loading window, but with only a battle panel.
 * It toggles the GameObject directly, with no profiling, no timeout and no game panel. LeaveWorld
 * takes a callback, which runs when isLeavingWorld clears after 2 seconds.
 */
using System;
using UnityEngine;

public class LoadingWorldWarWinController : MonoBehaviour
{
	public void EnterWorld(Action OnComplete)
	{
		this.isEnteringWorld = true;
		base.gameObject.SetActive(true);
		this.battle.SetActive(true);
		UITweener[] tweens = this.battle.GetComponentsInChildren<UITweener>();
		foreach (UITweener tween in tweens)
		{
			tween.PlayReverse();
		}
		// An enter that overlaps a leave started less than 2 seconds ago zooms in after 0.5
		// seconds instead of 1.5.
		float zoomInDelay = (!this.isLeavingWorld) ? 1.5f : 0.5f;
		Util.WaitSeconds(this, zoomInDelay, delegate
		{
			if (!GlobalVars.isInStreamingReplayMode)
			{
				Util.DoEnterWorldZoomIn(delegate()
				{
					base.gameObject.GetComponent<Collider>().enabled = false;
				});
			}
		}, null);
		Util.WaitSeconds(this, 2f, delegate
		{
			// The overlay stays active while a leave is still running.
			if (!this.isLeavingWorld)
			{
				base.gameObject.SetActive(false);
			}
			this.isEnteringWorld = false;
			this.battle.SetActive(true);
			OnComplete();
		}, null);
	}

	public void LeaveWorld(Action OnComplete)
	{
		this.isLeavingWorld = true;
		base.gameObject.SetActive(true);
		this.battle.SetActive(true);
		if (!GlobalVars.isInStreamingReplayMode)
		{
			Util.DoLeaveWorldZoomOut(delegate()
			{
			});
		}
		Util.WaitSeconds(this, 0.25f, delegate
		{
			// Re-enables the collider that the zoom-in callback in EnterWorld turned off.
			base.gameObject.GetComponent<Collider>().enabled = true;
			this.battle.SetActive(true);
			UITweener[] tweens = this.battle.GetComponentsInChildren<UITweener>();
			foreach (UITweener tween in tweens)
			{
				tween.PlayForward();
			}
		}, null);
		Util.WaitSeconds(this, 2f, delegate
		{
			this.isLeavingWorld = false;
			OnComplete();
		}, null);
	}

	public GameObject battle;

	public GameObject searchingContainer;

	public bool isEnteringWorld;

	public bool isLeavingWorld;
}
