/*
 * Signs the player in to Facebook, then asks the Graph API for the user's currency, and keeps a
 * list of purchase receipts in PlayerPrefs. InitAndLogIn stores a callback and Behaviours in
 * static fields, then goes through FB.Init, OnInitComplete and LoginCallback, or straight to
 * OnLoggedIn, depending on SDK state. OnLoggedIn re-enables the Behaviours, runs and clears the
 * callback, and requests the currency. The three receipt methods share one PlayerPrefs key holding
 * a JSON array of strings.
 */
using System.Collections.Generic;
using System;
using Facebook.Unity;
using Facebook.MiniJSON;
using UnityEngine;

/// <summary>
/// FB extensions for game functionality.
/// </summary>
public static class FBExtensions
{
	/// <summary>
	/// Key under which the receipt methods store their JSON array of pending receipts.
	/// </summary>
	private const string PREFS_RECEIPTS_KEY = "FB_PENDING_RECIPTS";

	//There is no callback for failure, if something goes wrong the login just won't happen. It's recommended to callback with the disabled things to enable, instead of attempting to submit those calls yourself.
	private static System.Action loginCallback = null;
	private static UnityEngine.Behaviour[] disableDuringLogin = null;

	/// <summary>
	/// Disables every given Behaviour before signing in. They are re-enabled, and the callback
	/// runs, once the user is logged in: at once with a session already open, else after a
	/// successful login.
	/// </summary>
	internal static void InitAndLogIn(System.Action callback, params UnityEngine.Behaviour[] thingsToDisableDuringLogin)
	{
		// A second call while a login is still pending only logs this error; the new callback and
		// Behaviours then replace the stored ones.
		if( loginCallback != null )
		{
			Debug.LogError("[FBExtensions] Multiple calls not supported");
		}

		FBExtensions.loginCallback = callback;
		disableDuringLogin = thingsToDisableDuringLogin;

		for( int i = 0; i < disableDuringLogin.Length; ++i )
		{
			disableDuringLogin[i].enabled = false;
		}

		DBG.LogNonShipbuild("[FBExtensions] InitAndLogIn(), checking for Facebook SDK initialization...", DBG.LogSeverity.INFO);
		// Each branch reaches OnLoggedIn once a session exists, either directly or through
		// OnInitComplete and LoginCallback.
		if( !FB.IsInitialized )
		{
			DBG.LogNonShipbuild("[FBExtensions] Facebook SDK not initialized. Calling FB.Init().", DBG.LogSeverity.INFO);
			FB.Init(OnInitComplete, null, null);
		}
		else if( !FB.IsLoggedIn )
		{
			DBG.LogNonShipbuild("[FBExtensions] Facebook SDK is initialized, but user is not logged in. Calling FB.LogInWithPublishPermissions().", DBG.LogSeverity.INFO);
			FB.LogInWithPublishPermissions(SocialNetworkMgr.FB_PERMISSIONS, LoginCallback);
		}
		else
		{
			DBG.LogNonShipbuild("[FBExtensions] Facebook SDK is initialized, and user is logged in.", DBG.LogSeverity.INFO);
			OnLoggedIn();
		}
	}

	/// <summary>
	/// Returns the access token string to the client.
	/// </summary>
	/// <returns>
	/// The token.
	/// </returns>
	internal static string GetToken()
	{
		// Depends on a current access token, which exists once a login has succeeded.
		return AccessToken.CurrentAccessToken.TokenString;
	}

	internal static string GetDomFBAuthToken()
	{
		// Same token as GetToken with a fixed three-character prefix.
		return "FCB" + AccessToken.CurrentAccessToken.TokenString;
	}

	internal static string GetDeviceId()
	{
		return AccessToken.CurrentAccessToken.UserId;
	}

	private static void OnInitComplete()
	{
		if(!FB.IsLoggedIn)
		{
			FB.LogInWithPublishPermissions(SocialNetworkMgr.FB_PERMISSIONS, LoginCallback);
		}
		else
		{
			OnLoggedIn();
		}
	}

	private static void LoginCallback(ILoginResult result)
	{
		// A cancelled or failed login ends here, leaving the Behaviours disabled and the callback
		// stored, so the next InitAndLogIn also logs the multiple-call error.
		if( result.Cancelled || ! string.IsNullOrEmpty(result.Error) )
		{
			DBG.Log("[FBExtensions] Failed to login to Facebook. Result=" + result.RawResult, DBG.LogSeverity.ERROR);
			return;
		}

		// OnLoggedIn runs from here only while a callback is stored, that is, while a request is
		// pending.
		if( FBExtensions.loginCallback == null )
		{
			return;
		}

		OnLoggedIn();
	}

	private static void OnLoggedIn()
	{
		for( int i = 0; i < disableDuringLogin.Length; ++i )
		{
			disableDuringLogin[i].enabled = true;
		}

		if( FBExtensions.loginCallback != null )
		{
			FBExtensions.loginCallback();
		}
		// Clearing both fields lets the next InitAndLogIn start without the multiple-call error.
		FBExtensions.loginCallback = null;
		FBExtensions.disableDuringLogin = null;

		FBExtensions.GetCurrency();
	}

	public static void GetCurrency()
	{
		FB.API("/me?fields=currency", HttpMethod.GET, SuccessFBCurrency, null);
	}

	static void SuccessFBCurrency(IResult data)
	{
		if(!data.ResultDictionary.ContainsKey("currency"))
			return;

		Dictionary<string, object> currency = data.ResultDictionary["currency"] as Dictionary<string, object>;

		// Values are read only when all three fields are present; the exchange value goes through
		// ToString, so both an integer and a fractional JSON number parse.
		if(currency.ContainsKey("usd_exchange_inverse") &&
		   currency.ContainsKey("user_currency") &&
		   currency.ContainsKey("currency_offset"))
		{
			string userCurrency = currency["user_currency"] as string;
			double usd_exchange_inverse = double.Parse(currency["usd_exchange_inverse"].ToString());
			long currency_offset = (long)currency["currency_offset"];
		}
	}

	public static void SavePendingReceipt(string receipt)
	{
		if(PlayerPrefs.HasKey(PREFS_RECEIPTS_KEY))
		{
			string receiptsString = PlayerPrefs.GetString(PREFS_RECEIPTS_KEY);
			// The stored array comes back as a List of objects and the new receipt is appended; an
			// equal receipt already stored is kept, so duplicates can build up.
			var receipts = Json.Deserialize(receiptsString) as List<object>;

			receipts.Add(receipt);
			PlayerPrefs.SetString(PREFS_RECEIPTS_KEY, Json.Serialize(receipts));
		}
		else
		{
			PlayerPrefs.SetString(PREFS_RECEIPTS_KEY, Json.Serialize(new List<string>(){receipt}));
		}
	}

	public static void RemovePending(string receipt)
	{
		if(PlayerPrefs.HasKey(PREFS_RECEIPTS_KEY))
		{
			string receiptsString = PlayerPrefs.GetString(PREFS_RECEIPTS_KEY);
			var receipts = Json.Deserialize(receiptsString) as List<object>;

			// List.Remove drops only the first equal entry and changes nothing if none matches.
			receipts.Remove(receipt);

			// Deleting the key when the list empties means GetPendingReceipts then returns null
			// rather than an empty list.
			if(receipts.Count > 0)
				PlayerPrefs.SetString(PREFS_RECEIPTS_KEY, Json.Serialize(receipts));
			else
				PlayerPrefs.DeleteKey(PREFS_RECEIPTS_KEY);
		}
	}

	public static List<object> GetPendingReceipts()
	{
		if( PlayerPrefs.HasKey(PREFS_RECEIPTS_KEY) )
		{
			string receiptsString = PlayerPrefs.GetString(PREFS_RECEIPTS_KEY);
			return Json.Deserialize(receiptsString) as List<object>;
		}

		return null;
	}
}
