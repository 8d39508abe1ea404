/*
 * Holds plain data for a campaign: its rewards, its map dots and the edges joining them. Each dot
 * can look up its own star count through the campaign manager.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class CampaignData 
{
	public List<KeyValuePair<TagEnum, int>> rewards;
	public List<CampaignDotData> dots;
	public List<CampaignEdgeData> edges;
}

public class CampaignDotData
{
	public int id;
	public Vector3 position;
	public string displayName;
	public string description		= string.Empty;
	public string completionMessage	= string.Empty;
	public string spritename;
	public string mapFile;
	public XmlNodeList rewardNodes;
    public bool canAttack;
	public double duration;
	public bool hasReward;
	public XmlNodeList objectRewards;
	public string postDescription   = string.Empty;
	public Dictionary<TagEnum, int> troopValueList;
	public Dictionary<TagEnum, int> troopLevelList;

	public bool useTroops				= true;
	public bool hasCost 				= false;
	public bool hasPaid					= false;
	public XmlNodeList objectCosts;
	public string ftue					= null;
	public TagEnum lifetimeStat;

	// should be base off 5
	public int GetStarCount()
	{
		// The key joins the current campaign with this dot's id, e.g. campaign "c" and id 3 give
		// "c_3", and the count is the STARS resource stored under that key.
		string campaignKey		= Main.GetInstance().campaignMgr.GetCurrentCampaign() + "_" + id;

		return Main.GetInstance().campaignMgr.GetResourceForCampaign( campaignKey, TagEnum.STARS );
	}

	public bool HasMaxStars()
	{
		string campaignKey		= Main.GetInstance().campaignMgr.GetCurrentCampaign() + "_" + id;
		int count               = Main.GetInstance().campaignMgr.GetResourceForCampaign( campaignKey, TagEnum.STARS );
		// Five counts as the maximum, so any count of five or more returns true.
		return count >= 5;
	}
}

public class CampaignEdgeData
{
	public int a;
	public int b;
}
