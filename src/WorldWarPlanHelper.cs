/*
 * Offers the world-war plan action for one entity: FillActionIconDataList adds an icon that opens
 * the plans window, and DoDoubleTapAction opens that window directly.
 */
using UnityEngine;

public class WorldWarPlanHelper
{
	private EntityController ec;

	public WorldWarPlanHelper(EntityController ec)
	{
		this.ec = ec;
	}

 	/// <summary>
 	/// Adds nothing when world-war plans are disabled or ec is upgrading; otherwise adds one icon
 	/// whose action opens the plans window with the good plan manager.
 	/// </summary>
 	public void FillActionIconDataList(System.Collections.Generic.List<ActionIconData> actionIconDataList)
	{
		if (GlobalVars.worldWarPlansEnabled)
		{
			// Are we busy right now?
			if (!ec.IsUpgrading())
			{
				ActionIconData actionIconData = new ActionIconData();
				actionIconData.id = "action_war_plan";
				actionIconData.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_world_war_plan");
				actionIconData.icon = "action_war_plan";
				actionIconData.action = delegate
				{
					WinMgr.GetInstance().ShowWorldWarPlans(Main.GetInstance().worldWarMgr.GetGoodPlanManager());
				};
				actionIconDataList.Add(actionIconData);
			}
		}
	}

	public void DoDoubleTapAction()
	{
		WinMgr.GetInstance().ShowWorldWarPlans(Main.GetInstance().worldWarMgr.GetGoodPlanManager());
	}
}
