using System.Collections.Generic;
using Helpshift;
using UnityEngine;

/// <summary>
/// Wrapper for the Helpshift SDK; Init must run before Show or onApplicationQuit, because help
/// starts null.
/// </summary>
public class HelpShiftController
{
	private static HelpshiftSdk help;

	public static void Init()
	{
		HelpShiftController.help = HelpshiftSdk.getInstance();
		HelpShiftController.help.install(GlobalVars.HelpShift_API_KEY, GlobalVars.HelpShift_DOMAIN_NAME, GlobalVars.HelpShift_APP_ID_ANDROID);
	}

	public void Show()
	{
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		Main instance = Main.GetInstance();
		dictionary.Add("uid", instance.pm.GetPlayerID().id.ToString());
		dictionary.Add("player_level", instance.pm.GetLevel().ToString());
		dictionary.Add("current_crowns", instance.pm.GetTotalStat(TagEnum.GEMS).ToString());
		dictionary.Add("alliance_name", instance.pm.GetAllianceName());
		dictionary.Add("alliance_id", instance.pm.GetClanId2().ToString());
		dictionary.Add("nation", Tag.GetStringFromTag(instance.pm.GetNation()));
		dictionary.Add("age", instance.pm.GetAge().ToString());
		dictionary.Add("paid_user", instance.player.IsPayer.ToString());
		dictionary.Add("paytier", instance.player.PayTier.ToString());
		dictionary.Add("payamount", instance.player.PayAmount.ToString());
		// Dates the SDK can't get are sent as the text "null" rather than left out.
		if (instance.player.CreationDate != null)
		{
			dictionary.Add("install_date", instance.player.CreationDate);
		}
		else
		{
			dictionary.Add("install_date", "null");
		}
		if (instance.player.CreationTimestamp > 0L)
		{
			// 2.592e9 ms is 30 days (30 × 86,400,000), so new_player is tagged within a month of
			// creation and omitted after.
			double num = (double)(Main.GetUnwarpedTimeMilliseconds() - instance.player.CreationTimestamp);
			if (num < 2.592E+09)
			{
				dictionary.Add("new_player", "true");
			}
		}
		if (instance.player.LastPaymentDate != null)
		{
			dictionary.Add("last_purchase_date", instance.player.LastPaymentDate);
		}
		else
		{
			dictionary.Add("last_purchase_date", "null");
		}
		if (instance.player.EvoStatus != null)
		{
			// Evo status names map to ban levels, compared case-insensitively; an unknown or
			// missing status becomes "none".
			if (string.Compare(instance.player.EvoStatus, "worm", true) == 0)
			{
				dictionary.Add("banned_status", "warned");
			}
			else if (string.Compare(instance.player.EvoStatus, "cocoon", true) == 0)
			{
				dictionary.Add("banned_status", "temporary");
			}
			else if (string.Compare(instance.player.EvoStatus, "moth", true) == 0)
			{
				dictionary.Add("banned_status", "permanent");
			}
			else
			{
				dictionary.Add("banned_status", "none");
			}
		}
		else
		{
			dictionary.Add("banned_status", "none");
		}
		List<string> list = new List<string>();
		if (instance.player.IsPayer)
		{
			list.Add("a");
		}
		// Spend tiers are exclusive, so 150.0 gets only "$100+". A spend below 10 gets no tier
		// tag.
		if (instance.player.PayAmount >= 1000.0)
		{
			list.Add("$1000+");
		}
		else if (instance.player.PayAmount >= 100.0)
		{
			list.Add("$100+");
		}
		else if (instance.player.PayAmount >= 10.0)
		{
			list.Add("$10+");
		}
		// hs-tags is added only if non-empty.
		if (list.Count > 0)
		{
			dictionary.Add("hs-tags", list.ToArray());
		}
		Dictionary<string, object> dictionary2 = new Dictionary<string, object>();
		dictionary2.Add("enableContactUs", "after_viewing_faqs");
		dictionary2.Add("showConversationResolutionQuestion", "no");
		dictionary2.Add("showSearchOnNewConversation", "yes");
		dictionary2.Add("gotoConversationAfterContactUs", "yes");
		dictionary2.Add("hs-custom-metadata", dictionary);
		// The identifier reads player.id, while the uid above reads pm's player ID.
		HelpShiftController.help.setUserIdentifier(instance.player.id.id.ToString());
		HelpShiftController.help.showFAQs(dictionary2);
	}

	public static void onApplicationQuit()
	{
		HelpShiftController.help.onApplicationQuit();
	}
}
