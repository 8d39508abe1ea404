/*
 * Two Helpshift delegates that answer SDK events only by writing them to the Unity console,
 * keeping no state between calls.
 */
namespace HelpshiftExample
{
	using UnityEngine;
	using Helpshift;
	
	public class CampaignsDelegate : IHelpshiftCampaignsDelegate
	{
		public CampaignsDelegate()
		{
		}

		/// <summary>
		/// The unread campaign message count is logged as given and not stored.
		/// </summary>
		public void didReceiveUnreadMessagesCount(int count)
		{
			Debug.Log("Campaigns : didReceiveUnreadMessagesCount : " + count);
		}

		public void sessionBegan()
		{
			Debug.Log("Helpshift Campaigns Session Has Begun ************************************************************");
		}
		
		public void sessionEnded()
		{
			Debug.Log("Helpshift Campaigns Session Has Ended ************************************************************");
		}
	}

	public class InboxPushNotificationDelegate : IHelpshiftInboxPushNotificationDelegate
	{
		public InboxPushNotificationDelegate()
		{
		}
		public void OnInboxMessagePushNotificationClicked(string messageIdentifier)
		{
			Debug.Log("OnInboxMessagePushNotificationClicked : " + messageIdentifier);
		}
	}
}
