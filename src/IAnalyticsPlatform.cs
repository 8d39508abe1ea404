/// <summary>
/// Contract for an analytics backend that receives game events through typed methods. Earn, spend,
/// gift and revenue methods report currency amounts with wallet size and cap or purchase details,
/// and spend and shield events accept an optional alternatePlayer. Battle methods take a double ts,
/// with a worldWar flag defaulting to false on the PvP and stats variants, while load and funnel
/// events carry named steps. Further calls cover FTUE steps, alliances, social networks, memory and
/// user events. Flush, LoadAnalyticsEventsFromDisk and DispatchAnalyticsEvents, whose max defaults
/// to -1, handle stored events, and UserCode and GetAPIKey expose identifiers.
/// </summary>
public interface IAnalyticsPlatform
{
	void EarnEvent(string action, string category, string classification, TagEnum currency, int free_amount, int base_amount, int tech_amount, int artifact_amount, int boost_amount, string objectName, int objectLevel, int paid_amount, int quantity, int wallet_size, int cap);
	void FTUEEvent(string ftue_step);
	void PVEBattleEvent(double ts);
	void PVPBattleEvent(double ts, bool worldWar = false);
	void BattleStatsEvent(double ts, bool worldWar = false);
	void DefenderBattleStatsEvent(double ts, bool worldWar = false);
	void RevenueEvent(int crown_wallet_size, string currency_code, string name, int sale_id, string sku, double total, int crowns_purchased, string transaction_id, string price_locale, double price, string sale, string package);
	void SpendEvent(string action, string category, string classification, TagEnum currency, int cost, string objectName, int objectLevel, int quantity, int wallet_size, int cap, PlayerModel alternatePlayer = null);
	void UserEvent(TagEnum eventType);
	void GiftEvent(TagEnum currency, int free_amount, int wallet_size);
	void SpecialDealGiftEvent(int specialDealIndex);
	string GetAPIKey();
	void BattleLoadEvent(string step, string elapsed_time, string defender_uid, int sequence = -1);
	void BattleFunnelPvpEvent(string step, int defenderId, bool isWorldWar = false);
	void BattleFunnelPveEvent(string step, string name = "");
	void AllianceEvent(int alliance_id, bool clean_language, string description, string invite_rules, string language, string min_trophies, string name, int rank, int member_count);
	void NetworkEvent(string network, string network_uid, string name, string email, string gender);
	void ShieldEvent(string state, string action, double duration, PlayerModel alternatePlayer = null);
	void MemoryEvent(string device, int total_pages, int free_pages);
	void UidAssignedEvent();
	void Flush();
	void LoadAnalyticsEventsFromDisk();
	void DispatchAnalyticsEvents(int max = -1);
	string UserCode { get; }
}
