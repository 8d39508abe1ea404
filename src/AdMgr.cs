/*
 * Wraps the IronSource rewarded-video and offer-wall SDK and the Adjust tracker. InitIronSource
 * registers the SDK event handlers and starts the SDK once. Each Show*Video method checks
 * availability, stores the caller's callbacks and the placement name in static fields, turns on
 * the blackout overlay and starts the ad. When the SDK later raises its closed or rewarded events,
 * OnVideoFinished and OnReward compare currentPlacement with the configured placements to choose
 * the analytics, callbacks and reward handling. Server rewards arrive through RewardEarned into
 * AdRewardData, which DisplayReward shows and then resets.
 */
using com.adjust.sdk;
using Analytic;
using App;
using Com.Dominations.Forge.Unified.Key;
using Data;
using UnityEngine;
using DominationsBridge;
using System.Xml.Serialization;
using System;

public class AdMgr
{
	// ---------- VARS ----------
	//ads
	private static string adjustEventToken = "mlp3xv";
	/// <summary>
	/// Platform segment that InitPlayer puts into the title_sku callback parameter.
	/// </summary>
	private static string platformStr = "AND";
	/// <summary>
	/// Set once InitIronSource has registered the handlers and called init, and cleared by Close.
	/// Without it a second start would add each handler again, and every SDK event would then run
	/// the handler twice.
	/// </summary>
	private static bool m_IronSourceInited = false;
	/// <summary>
	/// Placement of the most recently shown video. The finished and rewarded handlers route on this
	/// value, not on the placement the SDK passes in. ShowOfferWall leaves it unchanged.
	/// </summary>
	private static string currentPlacement = string.Empty;
	/// <summary>
	/// True from ShowRetrainVideo until HandleRetrainReward runs. OnVideoFinished uses it to tell
	/// when the ad closed before its reward event arrived.
	/// </summary>
	private static bool awaitingRetrainReward = false;
	/// <summary>
	/// Reward reported by the server through RewardEarned. A null item means no reward has arrived
	/// yet. ShowDailyVideo, ShowOfferWall and DisplayReward reset it.
	/// </summary>
	public static AdMgr.AdReward AdRewardData = new AdReward();
	public static bool InVideoAd = false;
	public static bool IsVideoAvailable = false;
	/// <summary>
	/// While true, HandleDailyVideoReward does not add to the watched count.
	/// </summary>
	public static bool IsRefreshingDailyVideoRewards = false;

	//reward info

	public static string appId;
	/// <summary>
	/// Set by the retrain, speedup, merchant and artifact Show methods, and each show replaces the
	/// previous pair. The Handle*Reward methods invoke onRewarded, and OnVideoFinished invokes
	/// onVideoFinished. ShowDailyVideo does not set them.
	/// </summary>
	private static System.Action onRewarded = null;
	private static System.Action onVideoFinished = null;

	/// <summary>
	/// item holds the display name, because RewardEarned converts the raw key before storing it.
	/// </summary>
	public struct AdReward
	{
		public string item;
		public int amount;
		public bool offerWall;
	}
	/// <summary>
	/// Tracks one Adjust event carrying the user id, the analytics user code and a title string
	/// that ends in _AND_ followed by the build branch.
	/// </summary>
	public static void InitPlayer (int userId)
	{
		com.adjust.sdk.AdjustEvent ad = new AdjustEvent (adjustEventToken);
		ad.addCallbackParameter ("user", userId.ToString ());
		ad.addCallbackParameter ("usercode", Analytics.Platform.UserCode);
		string note = "Dominations_" + platformStr + "_" + Main.GetInstance ().buildVersion.Branch.ToString ();
		ad.addCallbackParameter ("title_sku", note);
		Adjust.trackEvent (ad);
	}

	public static void InitIronSource (int userId)
	{
		if (Application.isEditor) {
			return;
		}
		
		// Does nothing if both video ads and the offer wall are disabled, on low-end devices or on
		// iOS 8. It also returns early in the editor above.
		bool adsEnabled = GlobalVars.videoAdsEnabled || GlobalVars.offerWallEnabled;
		bool canShowAds = adsEnabled && !ScalabilityMgr.IsLowEndDevice () && !Util.IsIOS8 ();
		if (!canShowAds) {
			return;
		}
		
		DBG.Log ("IRONSOURCE: Starting IronSource with uid = " + userId.ToString ());
		// On later calls only the SDK's dynamic user id is updated. Handlers and init run just
		// once until Close.
		if (AdMgr.m_IronSourceInited) {
			IronSource.Agent.setDynamicUserId (userId.ToString ());
			return;
		}
		// Handlers are attached before init. The user id is set and the rewarded-video and
		// offer-wall units are started with the Android app id.
		AdMgr.OnEnable ();
		IronSource.Agent.setUserId (userId.ToString ());
		IronSource.Agent.init (GlobalVars.IronsourceWestAndroidAppId, new[]
                                   {
                                       IronSourceAdUnits.REWARDED_VIDEO,
                                       IronSourceAdUnits.OFFERWALL
                                   });
		
		AdMgr.appId = GlobalVars.IronsourceWestAndroidAppId;
		AdMgr.m_IronSourceInited = true;
	}

	public static void VerifyIntegrations ()
	{
		IronSource.Agent.validateIntegration ();
	}

	/// <summary>
	/// The closed event is wired to OnVideoFinished, so every close of a video goes through the
	/// finished path.
	/// </summary>
	private static void OnEnable ()
	{
		DBG.Log ("IRONSOURCE: Setting Ad Callbacks");
		IronSourceEvents.onRewardedVideoAdClosedEvent += new System.Action (AdMgr.OnVideoFinished);
		IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += new System.Action<bool> (AdMgr.OnVideoAvailabilityChanged);
		IronSourceEvents.onRewardedVideoAdRewardedEvent += new System.Action<IronSourcePlacement> (AdMgr.OnReward);
	}

	/// <summary>
	/// Each delegate here is built from the same static method as in OnEnable, so it matches and
	/// removes the one added there.
	/// </summary>
	private static void OnDisable ()
	{
		DBG.Log ("IRONSOURCE: Removing Ad Callbacks");
		IronSourceEvents.onRewardedVideoAdClosedEvent -= new System.Action (AdMgr.OnVideoFinished);
		IronSourceEvents.onRewardedVideoAvailabilityChangedEvent -= new System.Action<bool> (AdMgr.OnVideoAvailabilityChanged);
		IronSourceEvents.onRewardedVideoAdRewardedEvent -= new System.Action<IronSourcePlacement> (AdMgr.OnReward);
	}

	public static string GetCurrentPlacement ()
	{
		return currentPlacement;
	}

	/// <summary>
	/// Queries the SDK directly and overwrites the cached IsVideoAvailable, which the availability
	/// event also updates.
	/// </summary>
	public static bool CheckForVideo ()
	{
		AdMgr.IsVideoAvailable = IronSource.Agent.isRewardedVideoAvailable ();
		DBG.Log ("IRONSOURCE: Manual availability check came back as " + AdMgr.IsVideoAvailable.ToString ());
		return AdMgr.IsVideoAvailable;
	}

	public static bool CheckForOfferWall ()
	{
		return IronSource.Agent.isOfferwallAvailable ();
	}

	/// <summary>
	/// Unlike the other video methods, this clears AdRewardData and stores no callbacks, because
	/// its result goes through HandleDailyVideoReward. When no video is ready it returns false and
	/// changes no state.
	/// </summary>
	public static bool ShowDailyVideo ()
	{
		if (CheckForVideo ()) {
			AdMgr.AdRewardData = new AdReward ();
			AdMgr.InVideoAd = true;
			Main.GetInstance ().blackout.SetActive (true);
			DBG.Log ("IRONSOURCE: Showing daily video ad");
			AdMgr.currentPlacement = GlobalVars.DailyRewardedVideoPlacement;
			IronSource.Agent.showRewardedVideo (GlobalVars.DailyRewardedVideoPlacement);
			return true;
		}
		
		DBG.Log ("IRONSOURCE: No daily video ad to show!");
		return false;
	}

	/// <summary>
	/// The only show method that sets awaitingRetrainReward, so the retrain placement alone gets
	/// the loading window in OnVideoFinished.
	/// </summary>
	public static bool ShowRetrainVideo (System.Action onRewarded, System.Action onVideoFinished)
	{
		if (AdMgr.CheckForVideo ()) {
			AdMgr.onRewarded = onRewarded;
			AdMgr.onVideoFinished = onVideoFinished;
			AdMgr.InVideoAd = true;
			AdMgr.awaitingRetrainReward = true;
			Main.GetInstance ().blackout.SetActive (true);
			DBG.Log ("IRONSOURCE: Showing retrain video ad");
			AdMgr.currentPlacement = GlobalVars.RetrainIronSourcePlacement;
			IronSource.Agent.showRewardedVideo (GlobalVars.RetrainIronSourcePlacement);
			return true;
		}
		
		DBG.Log ("IRONSOURCE: No video ad to show!");
		return false;
	}

	/// <summary>
	/// Follows the same steps as ShowRetrainVideo but leaves the retrain flag alone. It saves the
	/// callbacks, marks the ad as running, raises the blackout and shows the speedup placement.
	/// </summary>
	public static bool ShowSpeedupVideo (System.Action onRewarded, System.Action onVideoFinished)
	{
		if (AdMgr.CheckForVideo ()) {
			AdMgr.onRewarded = onRewarded;
			AdMgr.onVideoFinished = onVideoFinished;
			AdMgr.InVideoAd = true;
			Main.GetInstance ().blackout.SetActive (true);
			DBG.Log ("IRONSOURCE: Showing speedup video ad");
			AdMgr.currentPlacement = GlobalVars.SpeedupIronSourcePlacement;
			IronSource.Agent.showRewardedVideo (GlobalVars.SpeedupIronSourcePlacement);
			return true;
		}
		
		DBG.Log ("IRONSOURCE: No video ad to show!");
		return false;
	}

	public static bool ShowArtifactVideo (System.Action onRewarded, System.Action onVideoFinished)
	{
		if (AdMgr.CheckForVideo ()) {
			AdMgr.onRewarded = onRewarded;
			AdMgr.onVideoFinished = onVideoFinished;
			AdMgr.InVideoAd = true;
			Main.GetInstance ().blackout.SetActive (true);
			DBG.Log ("IRONSOURCE: Showing artifact video ad");
			AdMgr.currentPlacement = GlobalVars.ArtifactIronSourcePlacement;
			IronSource.Agent.showRewardedVideo (GlobalVars.ArtifactIronSourcePlacement);
			return true;
		}
		
		DBG.Log ("IRONSOURCE: No video ad to show!");
		return false;
	}

	public static bool ShowMerchantVideo (System.Action onRewarded, System.Action onVideoFinished)
	{
		if (AdMgr.CheckForVideo ()) {
			AdMgr.onRewarded = onRewarded;
			AdMgr.onVideoFinished = onVideoFinished;
			AdMgr.InVideoAd = true;
			Main.GetInstance ().blackout.SetActive (true);
			DBG.Log ("IRONSOURCE: Showing merchant video ad");
			AdMgr.currentPlacement = GlobalVars.MerchantIronSourcePlacement;
			IronSource.Agent.showRewardedVideo (GlobalVars.MerchantIronSourcePlacement);
			return true;
		}
		
		DBG.Log ("IRONSOURCE: No video ad to show!");
		return false;
	}

	/// <summary>
	/// Clears AdRewardData even when no offer wall is available. currentPlacement keeps its value,
	/// so later video events still route by the last video placement.
	/// </summary>
	public static bool ShowOfferWall ()
	{
		AdMgr.AdRewardData = new AdReward ();
		if (CheckForOfferWall ()) {
			DBG.Log ("IRONSOURCE: Showing offer wall ad");
			IronSource.Agent.showOfferwall ();
			return true;
		}
		
		DBG.Log ("IRONSOURCE: No video offer wall ad to show!");
		return false;
	}

	/// <summary>
	/// Runs for every closed video. Each placement branch logs analytics and tracks its own Adjust
	/// event. All branches except the daily one also run the stored onVideoFinished. Afterwards,
	/// music is restored if the player enables it. The daily ad Adjust event is sent when the
	/// player model allows it, followed by TrackAdDailyEvent, and the model is saved.
	/// </summary>
	private static void OnVideoFinished ()
	{
		DBG.Log ("IRONSOURCE: Video finished for placement: " + AdMgr.currentPlacement);
		AdMgr.InVideoAd = false;
		
		if (AdMgr.currentPlacement == GlobalVars.DailyRewardedVideoPlacement) {
			Analytics.GetEvent<Analytic.FyberEvent> ().VideoFinished ();
			Adjust.trackEvent (new AdjustEvent ("g2xdms"));
		} else if (AdMgr.currentPlacement == GlobalVars.RetrainIronSourcePlacement) {
			Analytics.GetEvent<Analytic.FyberEvent> ().RetrainVideoFinished ();
			AdMgr.onVideoFinished.Invoke ();
			
			// If the reward event has not come yet, the flag is still set, so a loading window is
			// shown in its processing state. HandleRetrainReward hides it when the reward arrives.
			if (awaitingRetrainReward) {
				WinMgr winMgr = WinMgr.GetInstance ();
				winMgr.ShowVideoLoading ();
				winMgr.WhitelistNewlyCreatedWindow (winMgr.loadingVideoWin.gameObject);
				winMgr.loadingVideoWin.SetProcessingStatus ();
			}

			Adjust.trackEvent(new AdjustEvent("wbh7zg"));
		} else if (AdMgr.currentPlacement == GlobalVars.SpeedupIronSourcePlacement) {
			Analytics.GetEvent<Analytic.FyberEvent> ().SpeedupVideoFinished ();
			
			AdMgr.onVideoFinished.Invoke ();
			Adjust.trackEvent (new AdjustEvent ("sx1ras"));
		} else if (AdMgr.currentPlacement == GlobalVars.MerchantIronSourcePlacement) {
			Analytics.GetEvent<Analytic.FyberEvent> ().MerchantVideoFinished ();
			
			AdMgr.onVideoFinished.Invoke ();
			Adjust.trackEvent (new AdjustEvent ("ksvzvi"));
		} else if (AdMgr.currentPlacement == GlobalVars.ArtifactIronSourcePlacement) {
			Analytics.GetEvent<Analytic.FyberEvent> ().ArtifactVideoFinished ();
			
			AdMgr.onVideoFinished.Invoke ();
			Adjust.trackEvent (new AdjustEvent ("vlzd1j"));
		}

		if (Main.GetInstance ().player.IsMusicEnabled ()) {
			AudioMgr.ToggleMusic (true);
		}
		
		if (Main.GetInstance ().pm.cm.CanSendAdDailyEvent ())
        { 
			Adjust.trackEvent(new AdjustEvent("qlrx8h"));
			Main.GetInstance ().pm.cm.TrackAdDailyEvent ();
		}

		Main.GetInstance ().SavePlayerModel ();

	}

	/// <summary>
	/// The placement argument is only logged. A currentPlacement that matches none of the five
	/// placements is ignored.
	/// </summary>
	private static void OnReward (IronSourcePlacement placement)
	{
		DBG.Log ("IRONSOURCE: Rewarded for placement: " + placement.getPlacementName ());

		if (AdMgr.currentPlacement == GlobalVars.RetrainIronSourcePlacement) {
			HandleRetrainReward ();
		} else if (AdMgr.currentPlacement == GlobalVars.SpeedupIronSourcePlacement) {
			HandleSpeedupReward ();
		} else if (AdMgr.currentPlacement == GlobalVars.MerchantIronSourcePlacement) {
			HandleMerchantReward ();
		} else if (AdMgr.currentPlacement == GlobalVars.ArtifactIronSourcePlacement) {
			HandleArtifactReward ();
		} else if (AdMgr.currentPlacement == GlobalVars.DailyRewardedVideoPlacement) {
			HandleDailyVideoReward ();
		}
	}

	/// <summary>
	/// Each rewarded event adds one watched video unless a refresh is in progress. One completed
	/// video is added only if RewardEarned has already filled AdRewardData. Otherwise a player
	/// heartbeat is scheduled after videoRewardSyncDelaySeconds. The daily video window is
	/// refreshed in either case.
	/// </summary>
	private static void HandleDailyVideoReward ()
	{
		DBG.Log (string.Format ("VIDEO_ADS: AdMgr.HandleDailyVideoReward: IsRefreshingDailyVideoRewards:  {0}",
                                IsRefreshingDailyVideoRewards));

		// update watches
		if (!AdMgr.IsRefreshingDailyVideoRewards)
        {
			DBG.Log ("VIDEO_ADS: Update watches by 1");
			Main.GetInstance().pm.AddDailyVideosWatched (1);
			Main.GetInstance().SavePlayerModelImmediate();
		}

		// update completed only if reward is retrieved
		bool hasReward = AdMgr.AdRewardData.item != null;
		if(hasReward)
        {
			Main.GetInstance().pm.AddDailyVideosCompleted (1);
			DBG.Log (string.Format ("VIDEO_ADS: AdMgr.HandleDailyVideoReward: Daily Videos Watched: {0} | Daily Videos Completed: {1}", 
                                    Main.GetInstance().pm.GetDailyVideosWatched(),
                                    Main.GetInstance().pm.GetDailyVideosCompleted ()));
			
			AdMgr.DisplayReward ();
		}
        else
        {			
			Util.WaitSeconds (GlobalVars.videoRewardSyncDelaySeconds, delegate {
				Main.GetInstance().player.ServiceHeartbeat();
			});
		}

		// update ui
		if(WinMgr.GetInstance().IsDailyVideoWinActive()) {
			WinMgr.GetInstance().dailyVideoWin.UpdateUI();
		}
	}
	
	/// <summary>
	/// Clears the flag and hides any loading window that OnVideoFinished opened, before running the
	/// caller's reward callback.
	/// </summary>
	private static void HandleRetrainReward ()
	{
		DBG.Log ("IRONSOURCE: Handling reward for placement: " + AdMgr.currentPlacement);
		AdMgr.awaitingRetrainReward = false;
		WinMgr.GetInstance().HideVideoLoading ();
		Analytics.GetEvent<Analytic.FyberEvent> ().RetrainRewardReceived ();
		AdMgr.onRewarded.Invoke ();
	}

	private static void HandleSpeedupReward ()
	{
		DBG.Log ("IRONSOURCE: Handling reward for placement: " + AdMgr.currentPlacement);
		Analytics.GetEvent<Analytic.FyberEvent> ().SpeedupRewardReceived ();
		AdMgr.onRewarded.Invoke ();
	}

	private static void HandleMerchantReward ()
	{
		DBG.Log ("IRONSOURCE: Handling reward for placement: " + AdMgr.currentPlacement);
		Analytics.GetEvent<Analytic.FyberEvent> ().MerchantRewardReceived ();
		AdMgr.onRewarded.Invoke ();
	}

	private static void HandleArtifactReward ()
	{
		DBG.Log ("IRONSOURCE: Handling reward for placement: " + AdMgr.currentPlacement);
		Analytics.GetEvent<Analytic.FyberEvent> ().ArtifactRewardReceived ();
		AdMgr.onRewarded.Invoke ();
	}

	public static bool IsAwaitingRetrainReward ()
	{
		return AdMgr.awaitingRetrainReward;
	}

	/// <summary>
	/// Uses the same placement branches as OnVideoFinished but only logs abort analytics. It runs
	/// no callbacks, tracks no Adjust event and does not save.
	/// </summary>
	private static void OnVideoClosed ()
	{
		DBG.Log ("IRONSOURCE: Video aborted for placement: " + AdMgr.currentPlacement);
		AdMgr.InVideoAd = false;
		
		if (AdMgr.currentPlacement == GlobalVars.DailyRewardedVideoPlacement) {
			Analytics.GetEvent<Analytic.FyberEvent> ().VideoAborted ();
		} else if (AdMgr.currentPlacement == GlobalVars.RetrainIronSourcePlacement) {
			Analytics.GetEvent<Analytic.FyberEvent> ().RetrainVideoAborted ();
		} else if (AdMgr.currentPlacement == GlobalVars.SpeedupIronSourcePlacement) {
			Analytics.GetEvent<Analytic.FyberEvent> ().SpeedupVideoAborted ();
		} else if (AdMgr.currentPlacement == GlobalVars.MerchantIronSourcePlacement) {
			Analytics.GetEvent<Analytic.FyberEvent> ().MerchantVideoAborted ();
		} else if (AdMgr.currentPlacement == GlobalVars.ArtifactIronSourcePlacement) {
			Analytics.GetEvent<Analytic.FyberEvent> ().ArtifactVideoAborted ();
		}
		
		if (Main.GetInstance ().player.IsMusicEnabled ())
        {
			AudioMgr.ToggleMusic (true);
		}
    }

	/// <summary>
	/// Keeps IsVideoAvailable in step with the SDK between manual checks.
	/// </summary>
	private static void OnVideoAvailabilityChanged (bool available)
	{
		DBG.Log ("IRONSOURCE: Video Availability has changed to " + available.ToString ());
		AdMgr.IsVideoAvailable = available;
	}

	/// <summary>
	/// Stores the item's display name, the amount and the source in AdRewardData for DisplayReward,
	/// and sends the raw item key to analytics. Resource items also report the player's current
	/// total of that stat. Only offer-wall rewards track the extra Adjust event.
	/// </summary>
	public static void RewardEarned (string item, int amount, bool offerWall)
	{
		DBG.Log ("IRONSOURCE: Server rewards earned");
		string displayName = Util.GetInventoryItemDisplayName (item);
		AdMgr.AdRewardData.item = displayName;
		AdMgr.AdRewardData.amount = amount;
		AdMgr.AdRewardData.offerWall = offerWall;
		Analytics.GetEvent<Analytic.FyberEvent> ().RewardReceived (item, amount, offerWall);

		TagEnum tag = Tag.GetTagFromString (item);
		if (Util.IsResource (tag)) {
			int total = Main.GetInstance ().pm.GetTotalStat (tag);
			Analytics.GetEvent<Analytic.EarnEvent> ().FyberReward (tag, amount, total);
		}

		if (offerWall) {
			Adjust.trackEvent(new AdjustEvent("u46bi9"));
		}
	}

	/// <summary>
	/// A null item returns early and leaves the data in place. An offer-wall reward becomes a
	/// global message, with the amount formatted by NumericFormatter.ToDelimitedString (for example
	/// 1500) before it is put into the localized text. A video reward is shown only while the daily
	/// video window is open and the last placement was the daily one. In every non-null case the
	/// data is then cleared.
	/// </summary>
	public static void DisplayReward ()
	{
		if (AdMgr.AdRewardData.item == null) {
			DBG.Log ("IRONSOURCE: AdMgr: OnVideoFinished: AdReward.Key is null");
			return;
		}
		if (AdMgr.AdRewardData.offerWall) {
			string message = string.Format (Main.GetInstance ().miscMessagesMgr.GetWithLoc ("video_reward_received"), NumericFormatter.ToDelimitedString (AdMgr.AdRewardData.amount), AdMgr.AdRewardData.item);
			GlobalMessage.Add (message);
		} else if(WinMgr.GetInstance().IsDailyVideoWinActive() && currentPlacement == GlobalVars.DailyRewardedVideoPlacement) {
			WinMgr.GetInstance().dailyVideoWin.DisplayReward();
		}

		AdMgr.AdRewardData = new AdReward ();
	}

	public static void Pause (bool isPaused)
	{
	}

	/// <summary>
	/// Unsubscribes the handlers and clears the flag, so the next InitIronSource registers them and
	/// calls init again.
	/// </summary>
	public static void Close ()
	{
		if (AdMgr.m_IronSourceInited) {
			AdMgr.OnDisable ();
			AdMgr.m_IronSourceInited = false;
		}
	}
}
