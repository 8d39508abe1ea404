/*
 * Wraps the Helpshift SDK: Init fetches the SDK instance into a static field and installs it with
 * keys from GlobalVars. Show builds metadata, tags and display settings from player state, then
 * opens the FAQ screen. onApplicationQuit forwards to the SDK. Init must run before Show or
 * onApplicationQuit, since both use the static field it sets.
 */
using System.Collections.Generic;
using Helpshift;
using UnityEngine;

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
		Dictionary<string, object> metadata = new Dictionary<string, object>();
		Main main = Main.GetInstance();
		// Metadata values are strings except the hs-tags array. Missing dates are sent as the
		// literal "null", so those keys are always present.
		metadata.Add("uid", main.pm.GetPlayerID().id.ToString());
		metadata.Add("player_level", main.pm.GetLevel().ToString());
		metadata.Add("current_crowns", main.pm.GetTotalStat(TagEnum.GEMS).ToString());
		metadata.Add("alliance_name", main.pm.GetAllianceName());
		metadata.Add("alliance_id", main.pm.GetClanId2().ToString());
		metadata.Add("nation", Tag.GetStringFromTag(main.pm.GetNation()));
		metadata.Add("age", main.pm.GetAge().ToString());
		metadata.Add("paid_user", main.player.IsPayer.ToString());
		metadata.Add("paytier", main.player.PayTier.ToString());
		metadata.Add("payamount", main.player.PayAmount.ToString());
		if (main.player.CreationDate != null)
		{
			metadata.Add("install_date", main.player.CreationDate);
		}
		else
		{
			metadata.Add("install_date", "null");
		}
		// With no positive creation timestamp, the new_player key is left out entirely.
		if (main.player.CreationTimestamp > 0L)
		{
			// 2.592e9 ms is 30 days (30 × 86,400,000), so new_player is tagged within a month of
			// creation and omitted after.
			double age = Main.GetUnwarpedTimeMilliseconds() - main.player.CreationTimestamp;
			if (age < 2.592E+09)
			{
				metadata.Add("new_player", "true");
			}
		}
		if (main.player.LastPaymentDate != null)
		{
			metadata.Add("last_purchase_date", main.player.LastPaymentDate);
		}
		else
		{
			metadata.Add("last_purchase_date", "null");
		}
		// The comparisons ignore case, so "Worm" also maps to warned; a null status or any other
		// value maps to none.
		if (main.player.EvoStatus != null)
		{
			if (string.Compare(main.player.EvoStatus, "worm", true) == 0)
			{
				metadata.Add("banned_status", "warned");
			}
			else if (string.Compare(main.player.EvoStatus, "cocoon", true) == 0)
			{
				metadata.Add("banned_status", "temporary");
			}
			else if (string.Compare(main.player.EvoStatus, "moth", true) == 0)
			{
				metadata.Add("banned_status", "permanent");
			}
			else
			{
				metadata.Add("banned_status", "none");
			}
		}
		else
		{
			metadata.Add("banned_status", "none");
		}
		List<string> tags = new List<string>();
		if (main.player.IsPayer)
		{
			tags.Add("a");
		}
		// The spend tiers are exclusive, so only the highest match is added; for example,
		// PayAmount 250 gives only "$100+", and below 10 no spend tag is added. The payer tag is
		// added independently.
		if (main.player.PayAmount >= 1000.0)
		{
			tags.Add("$1000+");
		}
		else if (main.player.PayAmount >= 100.0)
		{
			tags.Add("$100+");
		}
		else if (main.player.PayAmount >= 10.0)
		{
			tags.Add("$10+");
		}
		// The hs-tags key is omitted when no tag applies.
		if (tags.Count > 0)
		{
			metadata.Add("hs-tags", tags.ToArray());
		}
		Dictionary<string, object> config = new Dictionary<string, object>();
		config.Add("enableContactUs", "after_viewing_faqs");
		config.Add("showConversationResolutionQuestion", "no");
		config.Add("showSearchOnNewConversation", "yes");
		config.Add("gotoConversationAfterContactUs", "yes");
		// The metadata dictionary is nested inside the config under hs-custom-metadata.
		config.Add("hs-custom-metadata", metadata);
		// The user identifier is set just before the FAQ screen opens.
		HelpShiftController.help.setUserIdentifier(main.player.id.id.ToString());
		HelpShiftController.help.showFAQs(config);
	}

	public static void onApplicationQuit()
	{
		HelpShiftController.help.onApplicationQuit();
	}
}
