/*
 * Drives how an entity looks and reacts on screen: display refreshes, state strings, group and
 * garrison sprites, particles, UI scales and health regeneration. Much of it forwards to optional
 * helper fields such as m_wonder, m_tend, m_upgrade, m_wall and m_road, and a null helper gives a
 * neutral default (false, 0, null, TagEnum.NULL) or no action. UpdateDisplay splits entities into
 * a wall/road/gate path and everything else. GetUIDisplayState, GetDisplayPrefix and
 * GetGroupUIDisplays build "level_N..." strings that key into EntityConfig display states. Aiming
 * and looping particles are kept in m_targetedParticle, m_targetedParticleContainer and
 * m_particle, so a later call can stop and replace them.
 */
using Bronze;
using _pg.Bronze;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Ionic.Zlib;
using SmartFoxClientAPI.Data;
using _pg.Unity;
using _pg.Core;
using _pg;


public partial class EntityController : MonoBehaviour 
{
	/// <summary>
	/// Queues a line for the speech bubble and sets m_fireBubbleText. On the second line only, the
	/// text already pending is padded with one space on each side, and m_multiLines stops that
	/// padding from repeating. A newline then separates the lines, and each message is closed with
	/// UIMarkup.endMarkup. Example: "A" then "B" gives " A" + endMarkup + " \nB" + endMarkup.
	/// </summary>
	public void AddBubbleText(string message)
	{
		// The using block disposes the profiler when the block exits, so its scope covers exactly
		// this append.
		using(new ScopeProfiler("EntityController.AddBubbleText", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
		{
			m_fireBubbleText = true;
			if (!string.IsNullOrEmpty(m_bubbleTextMessage))
			{
				if (!m_multiLines)
				{
					m_multiLines = true;
					m_bubbleTextMessage = " " + m_bubbleTextMessage + " ";
				}
				m_bubbleTextMessage += "\n";
			}
			m_bubbleTextMessage += message + UIMarkup.endMarkup;
		}
	}

	/// <summary>
	/// Estimates the cost from node to (endX, endY) as Manhattan distance times
	/// GlobalVars.BASE_MOVE_COST, doubled when the node is an expansion node. Example: a node at
	/// (2,5) with the end at (6,3) gives distance 4+2=6, a cost of 6*BASE_MOVE_COST, or
	/// 12*BASE_MOVE_COST on an expansion node.
	/// </summary>
	public int ApproximateCostToTarget(FloodNode node, int endX, int endY)
	{
		// Battering rams always get 0, so this estimate adds nothing to their cost.
		if (this.IsBatteringRam())
		{
			return 0;
		}

		int nodeX = node.worldX;
		int nodeY = node.worldY;

		// Absolute differences are written out by hand; the two axis distances are summed with no
		// diagonal shortcut.
		int distance = (endX > nodeX) ? (endX - nodeX) : (nodeX - endX);
		distance += (endY > nodeY) ? (endY - nodeY) : (nodeY - endY);
		
		int costToTraverse = GlobalVars.BASE_MOVE_COST * distance;
		if (node.expansion)
		{
			costToTraverse *= 2;
		}

		return costToTraverse;
	}

	/// <summary>
	/// This method and the wonder calls below forward to m_wonder. Without a wonder helper, queries
	/// return false, TagEnum.NULL or 0, and commands do nothing.
	/// </summary>
	public bool CanContribute()
	{
		if (m_wonder != null)
		{
			return m_wonder.CanContribute();
		}
		return false;
	}

	public TagEnum GetContributionType()
	{
		if (m_wonder != null)
		{
			return m_wonder.GetContributionType();
		}
		return TagEnum.NULL;
	}

	public int GetContributionAmount()
	{
		if (m_wonder != null)
		{
			return m_wonder.GetContributionAmount();
		}
		return 0;
	}

	public void StartConstruction()
	{
		if (m_wonder != null)
		{
			m_wonder.StartConstruction();
		}
	}

	public void StartChange()
	{
		if (m_wonder != null)
		{
			m_wonder.StartChange();
		}
	}

	public void StartReplace()
	{
		if (m_wonder != null)
		{
			m_wonder.StartReplace();
		}
	}

	public void InstantContributeResources()
	{
		if (m_wonder != null)
		{
			m_wonder.InstantContributeResources();
		}
	}

	public void ContributeResources()
	{
		if (m_wonder != null)
		{
			m_wonder.ContributeResources(false);
		}
	}

	public void SetContributedResources(int amount)
	{
		if (m_wonder != null)
		{
			m_wonder.SetContributedResources(amount);
		}
	}

	public int GetStageXp()
	{
		if (m_wonder != null)
		{
			return m_wonder.GetStageXp();
		}
		return 0;
	}

	public void ReplaceWonder(TagEnum type, bool take_resources = false, bool instant = false)
	{
		if (m_wonder != null)
		{
			m_wonder.ReplaceWonder(type, take_resources, instant);
		}
	}

	public void ProcessWonderPower(WonderHelper.IncomingData data)
	{
		if (m_wonder != null)
		{
			m_wonder.ProcessWonderPower(data);
		}
	}

	public int GetWonderHarvestBonus()
	{
		if (m_wonder != null)
		{
			return m_wonder.GetWonderHarvestBonus();
		}
		return 0;
	}

	/// <summary>
	/// Speed-up request state lives in m_tend. Without it, setters do nothing, the time reads 0 and
	/// the current request id reads null.
	/// </summary>
	public void SetLastSpeedupRequestTime(double time)
	{
		if (m_tend != null)
		{
			m_tend.SetLastSpeedupRequestTime(time);
		}
	}

	public double GetLastSpeedupRequestTime()
	{
		if (m_tend != null)
		{
			return m_tend.GetLastSpeedupRequestTime();
		}
		return 0;
	}

	public string GetCurrentSpeedUpRequest()
	{
		if (m_tend != null)
		{
			return m_tend.GetCurrentSpeedUpRequest();
		}
		return null;
	}

	public void CancelCurrentSpeedUpRequest()
	{
		if (m_tend != null)
		{
			m_tend.CancelCurrentSpeedUpRequest();
		}
	}

	public void SetCurrentSpeedUpRequest(string messageId)
	{
		if (m_tend != null)
		{
			m_tend.SetCurrentSpeedUpRequest(messageId);
		}
	}

	/// <summary>
	/// The upgrade queries forward to m_upgrade and report false when there is no upgrade helper.
	/// </summary>
	public bool HasNextUpgradeLevel()
	{
		if (m_upgrade != null)
		{
			return m_upgrade.HasNextUpgradeLevel();
		}
		return false;
	}

	public bool CanUpgrade(bool useAlternateResource = false)
	{
		if (m_upgrade != null)
		{
			return m_upgrade.CanUpgrade(useAlternateResource);
		}
		return false;
	}

	/// <summary>
	/// The cached artset is cleared even when there is no upgrade helper.
	/// </summary>
	public void InvalidateCaches()
	{
		this.InvalidateCachedArtset();
		if (m_upgrade != null)
		{
			m_upgrade.InvalidateCaches();
		}
	}

	public bool AtMaxUpgrades()
	{
		if (m_upgrade != null)
		{
			return m_upgrade.AtMaxUpgrades();
		}
		return false;
	}

	/// <summary>
	/// Cancels the garrisoned defender's upgrade as well as the entity's own.
	/// </summary>
	public void CancelUpgrade()
	{
		if (m_upgrade != null)
		{
			m_upgrade.CancelUpgrade();
		}

		if (m_garrisonedDefender != null)
			m_garrisonedDefender.CancelUpgrade();
	}

	/// <summary>
	/// Notifies the harvest, server-harvest and toll helpers before starting the upgrade. Compared
	/// with StartUpgrade, the fifth flag is true, the sixth is fixed to true instead of
	/// savePlayerState, and the garrisoned defender is not started.
	/// </summary>
	public void StartInstantUpgrade(bool useAlternateResource = false)
	{
		if (m_harvest != null)
		{
			m_harvest.StartUpgrade();
		}

		if (m_serverHarvest != null)
		{
			m_serverHarvest.StartUpgrade();
		}

		if (m_toll != null)
		{
			m_toll.StartUpgrade();
		}

		if (m_upgrade != null)
		{
			m_upgrade.StartUpgrade(false, true, 0, false, true, true, true, 0, false, useAlternateResource);
		}
	}

	/// <summary>
	/// The harvest, server-harvest and toll helpers hear of the upgrade before m_upgrade starts it;
	/// the garrisoned defender is started last.
	/// </summary>
	public void StartUpgrade(bool savePlayerState = true, bool useAlternateResource = false)
	{
		if (m_harvest != null)
		{
			m_harvest.StartUpgrade();
		}

		if (m_serverHarvest != null)
		{
			m_serverHarvest.StartUpgrade();
		}

		if (m_toll != null)
		{
			m_toll.StartUpgrade();
		}

		if (m_upgrade != null)
		{
			m_upgrade.StartUpgrade(false, true, 0, false, false, savePlayerState, true, 0, false, useAlternateResource);
		}

		if (m_garrisonedDefender != null)
			m_garrisonedDefender.StartUpgrade();
	}

	/// <summary>
	/// Only m_upgrade is involved; the harvest, toll and defender helpers are not notified here or
	/// in StartUpgrade_WithoutPay.
	/// </summary>
	public void StartUpgrade_WithPay(bool savePlayerState = true, bool useAlternateResource = false)
	{
		if (m_upgrade != null) 
		{
			m_upgrade.StartUpgrade_WithPay(false, true, 0, false, false, savePlayerState, true, useAlternateResource);
		}
	}

	public void StartUpgrade_WithoutPay(bool savePlayerState = true, bool useAlternateResource = false)
	{
		if (m_upgrade != null) 
		{
			m_upgrade.StartUpgrade_WithoutPay(false, true, 0, false, false, savePlayerState, true, useAlternateResource);
		}
	}

	public void UpgradeWithManuals()
	{
		if (m_upgrade != null) 
		{
			// Passes eleven positional arguments, unlike the eight in StartUpgrade_WithoutPay
			// above, so a different overload is chosen; the final flag is true.
			m_upgrade.StartUpgrade_WithoutPay(false,true,0,false,false,false,false,false,0,false,true);
		}
	}

	public void SetUpgradingRoad(EntityController road)
	{
		if (m_roadUpgrade != null)
		{
			m_roadUpgrade.SetUpgradingRoad(road);
		}
	}

	public EntityController GetUpgradingRoad()
	{
		if (m_roadUpgrade != null)
		{
			return m_roadUpgrade.GetUpgradingRoad();
		}
		return null;
	}

	public void InstantUpgrade()
	{
		if (m_upgrade != null)
		{
			m_upgrade.InstantUpgrade();
		}
	}

	/// <summary>
	/// Hidden entities are skipped. Road and wall get a forced refresh with the flag set to true,
	/// while ForcedUpdateDisplay below also covers gates and bastions without the flag.
	/// </summary>
	public void ForceUpdateAdjacentTiles()
	{
		if (!display.IsHidden())
		{
			if (m_road != null)
			{
				m_road.ForcedUpdateDisplay(true);
			}
			if (m_wall != null)
			{
				m_wall.ForcedUpdateDisplay(true);
			}
		}
	}

	public void ForcedUpdateDisplay()
	{
		if(!display.IsHidden()) 
		{
			if (m_wall != null)
			{
				m_wall.ForcedUpdateDisplay();
			}

			if (m_gate != null) 
			{
				m_gate.ForcedUpdateDisplay();
			}

			if (m_road != null) 
			{
				m_road.ForcedUpdateDisplay();
			}
			
			if (m_bastion != null)
			{
				m_bastion.ForcedUpdateDisplay();
			}
		}
	}

	/// <summary>
	/// Entities with a wall, road or gate helper take the first branch, and all others take the
	/// second. While GlobalVars.isPurchasingBuilding is set, road and wall refreshes are deferred
	/// through DelayedUpdateDisplay, but a gate always refreshes at once. forceSimulation reaches
	/// only m_upgrade.
	/// </summary>
	public void UpdateDisplay(bool forceSimulation = false)
	{
		if (m_wall != null || m_road != null || m_gate != null)
		{
			if (GlobalVars.isPurchasingBuilding)
			{
				if (m_road != null)
				{
					m_road.DelayedUpdateDisplay();
				}

				if (m_wall != null)
				{
					m_wall.DelayedUpdateDisplay();
				}
			}
			else
			{
				if (m_road != null)
				{
					m_road.UpdateDisplay();
				}

				if (m_wall != null)
				{
					m_wall.UpdateDisplay();
				}
			}

			if (m_gate != null) 
			{
				m_gate.UpdateDisplay();
			}
		}
		else // not a wall
		{
			// Only the first helper present in this chain is refreshed. For example, an entity
			// with both a trap and an upgrade helper refreshes only the trap.
			if (m_rotatingShooter != null)
			{
				m_rotatingShooter.UpdateDisplay();
			}
			else if (m_allianceGate != null)
			{
				m_allianceGate.UpdateDisplay();
			}
			else if (m_embassy != null)
			{
				m_embassy.UpdateDisplay();
			}
			else if (m_museum != null)
			{
				m_museum.UpdateDisplay();
			}
			else if (m_trap != null)
			{
				m_trap.UpdateDisplay();
			}
			else if (m_upgrade != null)
			{
				m_upgrade.UpdateDisplay(forceSimulation);
			}

			// Unlike the chain above, each of these helpers is refreshed whenever it is present.
			if (m_ageDisplay != null)
			{
				m_ageDisplay.UpdateAgeDisplay();
			}

			if (m_wonder != null)
			{
				m_wonder.UpdateDisplay();
			}

			if (m_gatherable != null)
			{
				m_gatherable.UpdateDisplay();
			}

			if (m_eventFillableBuilding != null)
			{
				m_eventFillableBuilding.UpdateDisplay();
			}

			if (m_replaceOnBuilt != null)
			{
				m_replaceOnBuilt.UpdateDisplay();
			}

			if (m_goldMine != null)
			{
				m_goldMine.UpdateDisplay();
			}

			if ( m_caravan != null) 
			{
				m_caravan.UpdateDisplay();
			}

			if (m_leagueDock != null)
			{
				m_leagueDock.UpdateDisplay();
			}

			if (m_travelingMerchant != null)
			{
				m_travelingMerchant.UpdateDisplay();
			}

			if (m_supplyDrop != null)
			{
				m_supplyDrop.UpdateDisplay();
			}

			if (m_crownDock != null)
			{
				m_crownDock.UpdateDisplay();
			}

			if (m_group != null)
			{
				// In the map editor a bastion's group is force-refreshed instead of taking the
				// normal update.
				if (IsBastion() && GlobalVars.inMapEditorMode)
				{
					m_group.ForcedUpdateDisplay();
				}
				else
				{
					m_group.UpdateDisplay();
				}
			}
		}
	}

	/// <summary>
	/// No priority chain here: every secondary display helper that exists is refreshed.
	/// </summary>
	public void UpdateSecondaryDisplay()
	{
		if (m_upgrade != null)
		{
			m_upgrade.UpdateSecondaryDisplay();
		}

		if (m_rotatingShooter != null)
		{
			m_rotatingShooter.UpdateSecondaryDisplay();
		}

		if (m_resourceContainer != null)
		{
			m_resourceContainer.UpdateSecondaryDisplay();
		}

		if (m_tradeGoodContainer != null)
		{
			m_tradeGoodContainer.UpdateSecondaryDisplay();
		}
	
		if (m_troopContainer != null)
		{
			m_troopContainer.UpdateSecondaryDisplay();
		}
		
		if (m_troopSpellContainer != null)
		{
			m_troopSpellContainer.UpdateSecondaryDisplay();
		}

		if (m_activation != null)
		{
			m_activation.UpdateSecondaryDisplay();
		}

		if (m_threat != null)
		{
			m_threat.UpdateSecondaryDisplay();
		}
		
		if (m_powerPlant != null)
		{
			m_powerPlant.UpdateSecondaryDisplay();
		}
	}


	/// <summary>
	/// Outside simulation, and without forceSimulation, any entity with an upgrade helper shows
	/// "level_1"; in simulation the helper supplies the prefix. A rotatable entity then appends "_"
	/// plus its orientation tag text, so without an upgrade helper the prefix starts with an
	/// underscore.
	/// </summary>
	public string GetDisplayPrefix(bool forceSimulation = false)
	{
		string prefix = string.Empty;

		if (m_upgrade != null)
		{
			if(!InSimulation && !forceSimulation)
			{
				prefix = "level_1";
			}
			else 
			{
				prefix = m_upgrade.GetDisplayPrefix(forceSimulation);
			}
		}

		if (m_rotatableHelper != null)
		{
			prefix += "_" + Tag.GetStringFromTag(m_rotatableHelper.GetOrientation());
		}
		
		return prefix;
	}

	/// <summary>
	/// The first matching helper decides the state. Age display uses the display's current state. A
	/// wall gives "level_N" plus "_ne_nw" unless it is a gate, a road gives "level_N_ne_nw_se_sw",
	/// and a gatherable gives "harvest". Example: a level 3 wall without a gate gives
	/// "level_3_ne_nw".
	/// </summary>
	public string GetUIDisplayState(bool forceSimulation = false)
	{
		string state = string.Empty;
		if (m_ageDisplay != null)
		{
			state = display.GetState();
		}
		else if (m_wall != null)
		{
			state = "level_" + GetLevel().ToString();
			if (m_gate == null)
			{
				state += "_ne_nw";
			}
		}
		else if (m_road != null)
		{
			state = "level_" + GetLevel().ToString() + "_ne_nw_se_sw";
		}
		else if (m_gatherable != null)
		{
			state = "harvest";
		}
		else
		{
			state = GetDisplayPrefix(forceSimulation);
		}
		return state;
	}

	/// <summary>
	/// Maps screen offsets to the display assets drawn at each offset for UI previews, and a
	/// bastion gets an empty map. Several group children at the same offset have their asset lists
	/// combined under one key.
	/// </summary>
	public Dictionary<Vector3, List<DisplayAssetConfig>> GetGroupUIDisplays(bool forceSimulation = false)
	{
		Dictionary<Vector3, List<DisplayAssetConfig>> displays = new Dictionary<Vector3, List<DisplayAssetConfig>>();
		if (m_bastion != null)
		{
			return displays;
		}
		if (m_group != null)
		{
			string tempState = "default";
			string stateForGroup = "level_" + GetLevel().ToString();

			// gate state
			if (m_gate != null)
			{
				// A gate uses its "group1" child list with the state "level_N_default". Example: a
				// level 2 gate looks up "level_2_default" in each child's config.
				tempState = "level_" + GetLevel().ToString() + "_" + tempState;
				stateForGroup = "group1";
				// If the config has no "group1" entry, no gate children are added.
				if (c.groupHelperConfig.groups.ContainsKey(stateForGroup))
				{
					List<GroupChildConfig> groupChildren = c.groupHelperConfig.groups[stateForGroup];
					foreach (GroupChildConfig gcc in groupChildren._foreach())
					{
						if (displays.ContainsKey(gcc.position))
						{
							// AddRange appends to the list stored in the map, which is a copy of
							// the config's list, so the config itself is left as it is.
							displays[gcc.position].AddRange(EntityConfig.Get(gcc.entityId).displayConfig.states[tempState]);
						}
						else
						{
							// Copying the config's list here lets a later AddRange at the same
							// position extend the map's list only.
							displays.Add(gcc.position, new List<DisplayAssetConfig>(EntityConfig.Get(gcc.entityId).displayConfig.states[tempState]));
						}
					}
				}
			}
			else
			{
				// A group that is not a gate takes each member's current position and its plain
				// "default" state.
				Dictionary<EntityController, Vector3> defaultGroupPositions = m_group.GetGroupPositions();

				foreach (KeyValuePair<EntityController, Vector3> kvp in defaultGroupPositions)
				{
					if (displays.ContainsKey(kvp.Value))
					{
						displays[kvp.Value].AddRange(EntityConfig.Get(kvp.Key.entityId).displayConfig.states[tempState]);
					}
					else
					{
						displays.Add(kvp.Value, new List<DisplayAssetConfig>(EntityConfig.Get(kvp.Key.entityId).displayConfig.states[tempState]));
					}
				}
			}

			// during sim, show the proper group
			if (forceSimulation)
			{
				if (m_gate != null)
				{
					m_group.ShowGroupObjects("group1");
				}
				else
				{
					// Passing true makes the prefix come from the upgrade helper; the group is
					// shown only if it has an id equal to that state.
					string thisState = GetUIDisplayState(true);
					if (m_group.HasGroupId(thisState))
					{
						m_group.ShowGroupObjects(thisState);
					}
				}
			}
		}

		if (m_road != null)
		{
			string baseStateLevel = "level_" + GetLevel().ToString();
			Dictionary<string, List<DisplayAssetConfig>> roadStates = EntityConfig.Get(entityId).displayConfig.states;
			// A road adds its four neighbour offsets, each with the matching direction state; at
			// level 2, (0,1) gets "level_2_se". Dictionary.Add throws on a duplicate key, so these
			// offsets and the zero offset below must not already be in the map.
			displays.Add(new Vector3(0, 1), roadStates[baseStateLevel + "_se"]);
			displays.Add(new Vector3(1, 0), roadStates[baseStateLevel + "_sw"]);
			displays.Add(new Vector3(-1, 0), roadStates[baseStateLevel + "_ne"]);
			displays.Add(new Vector3(0, -1), roadStates[baseStateLevel + "_nw"]);
		}

		if (m_threat != null)
		{
			// A threat entity draws its "level_N_idle" assets at the zero offset.
			string threatState = "level_" + GetLevel().ToString() + "_idle";
			Dictionary<string, List<DisplayAssetConfig>> threatWallDisplayStates = EntityConfig.Get(entityId).displayConfig.states;
			displays.Add(Vector3.zero, threatWallDisplayStates[threatState]);
		}
		return displays;
	}

	public string GetDestroyedState()
	{
		if (m_bastion != null)
		{
			// Example: a level 2 bastion gives "level_2_destroyed_" followed by its orientation as
			// text; every other entity gives "destroyed".
			return "level_" + GetLevel() + "_destroyed_" + GetOrientation();
		}

		return "destroyed";
	}

	public void FireDestroyParticles(Vector3 location, int radius)
	{
		TagEnum type = TagEnum.destruction;
		if (m_bastion != null)
		{
			type = TagEnum.bastion_death;
		}
		ParticleEffectsMgr.instance.Play(type, location, radius, -1);
	}

	/// <summary>
	/// Maps placement offsets to idle sprites for the defenders placed at the current defender
	/// level. The level is raised to at least 1, and all sprites face se. Mercenaries, generals and
	/// barracks troops each use their own sprite lookup.
	/// </summary>
	public Dictionary<Vector3, SpriteConfig> GetGarrisonedSoldierUIDisplays()
	{
		Dictionary<Vector3, SpriteConfig> displays = new Dictionary<Vector3, SpriteConfig>();
		
		List<TagEnum> generals = new List<TagEnum>();
		int generalsUsed = 0;
		
		if (m_general != null)
		{
			generals = m_general.GetActiveGenerals();
		}

		if (m_garrisonedDefender != null)
		{
			int defenderLevel = Mathf.Max(m_garrisonedDefender.GetDefenderLevel(), 1);
			List<EntityPlacementConfig> displayList = m_garrisonedDefender.GetListForLevel();
			if (displayList != null)
			{
				for (int i = 0; i < displayList.Count; ++i)
				{
					EntityPlacementConfig placement = displayList[i];
					SpriteConfig spriteConfig;

					if (GlobalVars.mercTypes.Contains(placement.type))
					{
						spriteConfig = ConfigMgr.GetMercenarySpriteConfig(placement.type, defenderLevel, this.GetArtset(), TagEnum.idle, TagEnum.se);
					}
					else if (placement.type == TagEnum.general)
					{
						// With no active generals at all, each general slot shows
						// general_alexander. When active generals run out, the loop stops at the
						// first extra slot and drops every placement after it. Example: generals
						// [A] with slots general, general, troop adds only A.
						TagEnum generalEntity = TagEnum.general_alexander;
						if (generals.Count > 0 && generalsUsed < generals.Count)
						{
							generalEntity = generals[generalsUsed];
							generalsUsed++;
						}
						else if (generalsUsed > 0)
						{
							// we dont have enough generals
							break;
						}

						// Generals are always drawn at level 1 in the idle_castle pose.
						spriteConfig = ConfigMgr.GetGeneralSpriteConfig(generalEntity, 1, this.GetArtset(), TagEnum.idle_castle, TagEnum.se);
					}
					else
					{
						spriteConfig = ConfigMgr.GetBarracksTroopSpriteConfig(placement.type, defenderLevel, this.GetArtset(), TagEnum.idle, TagEnum.se);
					}
					// Two placements with the same offsets would make Add throw, so each placement
					// needs its own offsets.
					displays.Add(new Vector3(placement.xOffset, placement.yOffset, placement.zOffset), spriteConfig);
				}
			}
		}
		return displays;
	}

	/// <summary>
	/// Without the scale helper these fixed defaults apply: 0.75 for advisor and recommendation,
	/// 1.5 for info, and 1 for inventory and map editor; UI offsets are off and zero.
	/// </summary>
	public float GetUIScaleAdvisor()
	{
		if (m_tkUIScaleHelper != null)
		{
			return m_tkUIScaleHelper.GetAdvisorScale();
		}
		return 0.75f;
	}

	public float GetUIScaleInfo()
	{
		if (m_tkUIScaleHelper != null)
		{
			return m_tkUIScaleHelper.GetInfoScale();
		}
		return 1.5f;
	}

	public float GetUIScaleRecommendation()
	{
		if (m_tkUIScaleHelper != null)
		{
			return m_tkUIScaleHelper.GetRecommendationScale();
		}
		return 0.75f;
	}

	public float GetUIScaleInventory()
	{
		if (m_tkUIScaleHelper != null)
		{
			return m_tkUIScaleHelper.GetInventoryScale();
		}
		return 1;
	}

	public float GetUIScaleMapEditor()
	{
		if (m_tkUIScaleHelper != null)
		{
			return m_tkUIScaleHelper.GetMapEditorScale();
		}
		return 1;
	}

	public bool UsesTKUIOffsets()
	{
		if (m_tkUIScaleHelper != null)
		{
			return m_tkUIScaleHelper.UsesUIOffsets();
		}
		return false;
	}

	public Vector2 GetTKUIOffsets()
	{
		if (m_tkUIScaleHelper != null)
		{
			return m_tkUIScaleHelper.GetUIOffsets();
		}
		return Vector2.zero;
	}

	/// <summary>
	/// InSimulation is cleared before Main removes the entity. An entity with a health bar is not
	/// reported dismissable until the battle manager's deterministic 8-second wait runs its
	/// callback; without a health bar it is dismissable at once.
	/// </summary>
	public void RemoveFromSimulation()
	{
		InSimulation = false;

		if( m_healthBar != null ) 
		{
			m_isSafeToDismiss = false;
			Main.GetInstance().battleMgr.WaitSecondsDeterministic(8.0f, delegate() {
				m_isSafeToDismiss = true;
			});
		} else {
			m_isSafeToDismiss = true;
		}

		Main.GetInstance().RemoveFromSimulation(this);
	}

	public bool IsSafeToDismiss()
	{
		return m_isSafeToDismiss;
	}

	/// <summary>
	/// Acts only on buildings with a tag helper that are attackable, walls or caravans. At a
	/// peaceful home, and not returning from battle, a damaged building regenerates gradually
	/// through _RegenerateBuilding. Elsewhere, unless visiting, health fills at once and
	/// m_tradeGoodThreshold is reset to max health; while visiting nothing happens.
	/// </summary>
	public void RegenerateHealth()
	{
		try {
			if (m_building != null && m_tag != null)
			{

				if (m_tag.HasTag(TagEnum.attackable) || m_tag.HasTag(TagEnum.wall) || m_tag.HasTag(TagEnum.caravan))
				{
					if (Main.GetInstance().IsAtPeacefulHome() && !GlobalVars.returningFromBattle)
					{
						if (!m_building.IsAtFullHealth())
						{
							StartCoroutine(_RegenerateBuilding());
						}
					}
					else if(!Main.GetInstance().IsVisiting())
					{
						m_building.FillHealth();

						m_tradeGoodThreshold = m_building.GetMaxHealth();
					}
				}
			}
		} 
		catch (Exception e)
		{
			// Any exception is logged by its message and not rethrown.
			DBG.Log(e.Message);
		}
	}

	public void FireParticleInForward(TagEnum particleName, float heightOffset)
	{
		FireParticleInForward(particleName, heightOffset, 0f, 0f);
	}

	/// <summary>
	/// The container is created once, parented under the display object, and reused. It is rotated
	/// so its local up axis follows the facing direction on screen: atan2 in degrees minus 90.
	/// Example: facing screen (1,0) gives atan2 0, so -90, which turns +y onto +x.
	/// </summary>
	public void FireParticleInForward(TagEnum particleName, float heightOffset, float offsetX, float offsetY)
	{
		if (m_targetedParticleContainer == null)
		{
			m_targetedParticleContainer = new GameObject("TargetedParticleContainer");
			Util.Parent(m_targetedParticleContainer, display.display);
		}
		
		Vector3 targetedParticleContainerTargetPosition = IsoTransform.iso2Screen(isobody.direction.V2D());
		m_targetedParticleContainer.transform.localRotation = Quaternion.Euler(0f, 0f,  Mathf.Atan2(targetedParticleContainerTargetPosition.y, targetedParticleContainerTargetPosition.x) * 180 / Mathf.PI - 90f);
		
		m_targetedParticleContainer.transform.localPosition = new Vector3(0f, heightOffset, 0f);
		
		// The previous targeted particle is stopped before the field is overwritten by the new
		// one.
		if(m_targetedParticle != null) {
			m_targetedParticle.GetComponent<ParticleSystem>().Stop();
		}
		
		ParticleEffectsMgr.instance.Play(out m_targetedParticle, particleName, this, true);
		
		// Play may leave the particle null, and then nothing is parented or positioned.
		if (m_targetedParticle != null)
		{
			Util.Parent(m_targetedParticle, m_targetedParticleContainer);
			m_targetedParticle.transform.localRotation = Quaternion.Euler(Vector3.zero);
			m_targetedParticle.transform.localPosition = new Vector3(offsetX, offsetY, 0f);
			
		}
	}

	public void TargetWithParticle(TagEnum particleName, EntityController target, float heightOffset = 0f)
	{
		TargetWithParticle(particleName, target.isobody.position, heightOffset);
	}

	/// <summary>
	/// Aims the shared container from isobody.position toward the target, using atan2 minus 45
	/// degrees. Example: a delta of (1,1) gives 45, so 0. The heightOffset set next survives only
	/// for a redoubt, because every branch below overrides the position.
	/// </summary>
	public void TargetWithParticle(TagEnum particleName, Vector3 targetPosition, float heightOffset = 0f)
	{
		if (m_targetedParticleContainer == null)
		{
			m_targetedParticleContainer = new GameObject();
			Util.Parent(m_targetedParticleContainer, display.display);
		}
		
		Vector3 targetedParticleContainerTargetPosition = (targetPosition - isobody.position);
		m_targetedParticleContainer.transform.localRotation = Quaternion.Euler(0f, 0f,  Mathf.Atan2(targetedParticleContainerTargetPosition.y, targetedParticleContainerTargetPosition.x) * 180 / Mathf.PI - 45f);
		
		m_targetedParticleContainer.transform.localPosition = new Vector3(0f, heightOffset, 0f);
		Vector3 temp = m_targetedParticleContainer.transform.localPosition;

		if (HasTag(TagEnum.tower_redoubt))
		{
			temp.x = 0;
			temp.y = 100 + heightOffset;
		}
		else if(HasTag(TagEnum.event_livens_large))
		{
			temp.y = 60;
		}
		else
		{
			temp.x = -50;
			temp.y = 50;
		}
        
		m_targetedParticleContainer.transform.localPosition = temp;

		if(m_targetedParticle != null) {
			m_targetedParticle.GetComponent<ParticleSystem>().Stop();
		}

		// The extra true argument, also used by FireParticleInForward, is passed only for redoubts
		// or entities tagged force_play_particles.
		if (HasTag(TagEnum.tower_redoubt) || HasTag(TagEnum.force_play_particles))
		{
			ParticleEffectsMgr.instance.Play(out m_targetedParticle, particleName, this, true);
		}
		else
		{
			ParticleEffectsMgr.instance.Play(out m_targetedParticle, particleName, this);
		}

		if (m_targetedParticle != null)
		{
			Util.Parent(m_targetedParticle, m_targetedParticleContainer);
			m_targetedParticle.transform.localRotation = Quaternion.Euler(Vector3.zero);

			// The particle's own position is reset as well. A redoubt applies the 100+heightOffset
			// lift again inside the rotated container, and every other entity sits at the
			// container's origin.
			temp = m_targetedParticle.transform.localPosition;
			if (HasTag(TagEnum.tower_redoubt))
			{
				temp.x = 0;
				temp.y = 100 + heightOffset;
			}
			else
			{
				temp.x = 0;
				temp.y = 0;
			}
			m_targetedParticle.transform.localPosition = temp;
		}
	}
	
	public void StopTargetedParticle()
	{
		if (m_targetedParticle != null)
		{
			m_targetedParticle.GetComponent<ParticleSystem>().Stop();
		}
	}

	/// <summary>
	/// Marks m_buildingRegenerating while it runs. A building at zero health or below first shows
	/// its destroyed state (caravans excepted), plays regenerative fire and is set to 1 health.
	/// After one second the fire stops and health rises each frame until full. Main and the display
	/// are then refreshed.
	/// </summary>
	private IEnumerator _RegenerateBuilding()
	{
		if (m_building != null)
		{
			m_buildingRegenerating = true;
			if (m_building.GetHealth() <= 0)
			{
				if (this.entityId != TagEnum.caravan && this.display != null)
				{
					this.display.changeState(this.GetDestroyedState());
				}
				m_building.PlayRegenerativeFire();
				m_building.SetHealth(1);
				UpdateHealth(1, false);
			}

			yield return new WaitForSeconds(1);

			// The building may be gone after the yield, so it is checked again;
			// m_buildingRegenerating is still cleared when it is gone.
			if(m_building != null) 
			{
				m_building.StopRegenerativeFire();
				// Computed once after the wait: true when health already reaches the unboosted
				// maximum.
				bool shouldHideHealthBar = (int)m_building.GetHealth() >= m_building.GetUnboostedMaxHealth();
				
				while (m_building != null && !m_building.IsAtFullHealth())
				{
					// About one fifth of max health per second, at least 1 per frame. Example: max
					// 1000 at dt 0.0167 adds about 3.3 per frame, so a full refill takes about
					// five seconds.
					float healthGain = Math.Max(1, Time.deltaTime * m_building.GetMaxHealth() / 5);
					UpdateHealth(healthGain, false, shouldHideHealthBar);
					
					yield return 0;
				}

				if (Main.GetInstance() != null)
				{
					Main.GetInstance().UpdateEntity(this);
				}

				// Only displays that have an "upgrade" state are switched back, to "upgrade" while
				// upgrading, otherwise to "built" if it exists.
				if (display != null && display.HasState("upgrade"))
				{
					if( IsUpgrading() )
					{
						display.changeState("upgrade");
					}
					else if( display.HasState("built") )
					{
						display.changeState("built");
					}
				}

				this.UpdateDisplay();
			}
			
			m_buildingRegenerating = false;
		}
	}

	/// <summary>
	/// Stops any looped particle of the same type before replacing m_particle, then offsets it by
	/// type. Example: boat_wake at level 3 sits at (110, 80, 600). An expedition boat's smoke trail
	/// uses fixed offsets for levels 8 and 9 and (50, 230) otherwise. A smoke trail on other
	/// entities keeps the position it was given, and every other case is zeroed.
	/// </summary>
	public void PlayParticle(TagEnum particleName)
	{
		StopParticle(particleName);

		ParticleEffectsMgr.instance.Play(out m_particle, particleName, this);

		if (m_particle != null)
		{
			Util.Parent(m_particle.gameObject, display.display);

			Vector3 particlePos = m_particle.gameObject.transform.localPosition;
			if (particleName == TagEnum.invulnerability_buff && HasTag(TagEnum.general))
			{
				particlePos.x = 5;
				particlePos.y = 75;
			}
			else if (particleName == TagEnum.Smoketrail_boat)
			{
				if (HasTag(TagEnum.expeditionBoat))
				{
					if (GetLevel() == 8)
					{
						particlePos.x = 50;
						particlePos.y = 250;
					}
					else if (GetLevel() == 9)
					{
						particlePos.x = 171;
						particlePos.y = 344;
					}
					else
					{
						particlePos.x = 50;
						particlePos.y = 230;
					}
				}
			}
			else if (particleName == TagEnum.boat_wake)
			{
				//base offset (80x,65y,600z), + distance per level(10x, 5y, 0z) for forward facing objects
                particlePos.x = 80 + (10 * GetLevel());
                particlePos.y = 65 + (5 * GetLevel());
                particlePos.z = 600 + (0 * GetLevel());
			}
			else
			{
				particlePos.x = 0;
				particlePos.y = 0;
			}

			m_particle.gameObject.transform.localPosition = particlePos;
		}
	}

	/// <summary>
	/// Calls the overlay's own Destroy, then removes the component at once rather than at frame
	/// end, as DestroyImmediate does.
	/// </summary>
	public void DestroySimpleConfirmationOverlay()
	{
		if (GetComponent<SimpleConfirmationOverlay>() != null)
		{
			GetComponent<SimpleConfirmationOverlay>().Destroy();
			DestroyImmediate(GetComponent<SimpleConfirmationOverlay>());
		}
	}

	

    /// <summary>
    /// The troop damage queries report 0 for entities without a troop helper.
    /// </summary>
    public float GetApproximateDamageDoneToTarget_FAST( EntityController target )
    {
        if (m_troop != null)
        {
            return m_troop.GetApproximateDamageDoneToTarget_FAST( target );
        }
        return 0f;
    }

    public float GetDamageDoneToTarget(EntityController target)
    {
        if( m_troop != null )
        {
            return m_troop.GetDamageDoneToTarget(target);
        }
        return 0f;
    }

	/// <summary>
	/// With a type, the manager stops that looped particle only when at least one of that type is
	/// tracked for this entity. With the default NULL, only m_particle's ParticleSystem is stopped.
	/// </summary>
	public void StopParticle(TagEnum particleType = TagEnum.NULL)
	{
		if (particleType != TagEnum.NULL)
		{
			if (NumParticlesTracked(particleType) > 0)
			{
				ParticleEffectsMgr.instance.StopLoopedParticle(particleType, this);
			}
		}
		else if (m_particle != null)
		{
			m_particle.GetComponent<ParticleSystem>().Stop();
		}

	}

	public void OnPreAddedToSimulation()
	{
		if (m_upgrade != null)
		{
			m_upgrade.OnPreAddedToSimulation();
		}
	}

	/// <summary>
	/// Puts the display into its simulation state through display.OnAddedToSimulation and touches
	/// no other helper.
	/// </summary>
	public void GarrisonDefenderInit()
	{
		display.OnAddedToSimulation();
	}
}
