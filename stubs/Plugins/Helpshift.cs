// Stand-in for the Helpshift support SDK's delegate interfaces: the SDK calls them with campaign
// and inbox events; no Helpshift service is reached from here.
namespace Helpshift
{
	public interface IHelpshiftCampaignsDelegate
	{
		void didReceiveUnreadMessagesCount(int count);
		void sessionBegan();
		void sessionEnded();
	}

	public interface IHelpshiftInboxPushNotificationDelegate
	{
		void OnInboxMessagePushNotificationClicked(string messageIdentifier);
	}
}
