/*
 * Manages the teardown, display data, rebates and resource queries of an entity by passing each
 * request on to whichever of its optional component fields are present. Every component field may
 * be null, so each method checks a field before calling into it, and absent components simply
 * contribute nothing. Some methods call every present component in turn, such as removal, info-bar
 * filling and collect actions. Others, the single-value getters, return from the first component
 * found in a fixed priority order and fall back to a default. Rebates flow from
 * GiveRebate_Upgrade_SingleAndExpandedSelection through DoRebate, which adds up key and amount, to
 * DoRebateMessage, which posts one summary message.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class EntityController : MonoBehaviour
{
    #region OnRemovedFromSimulation
    /// <summary>
    /// Tears the entity down in a fixed order: the type count and InSimulation flag first, then the
    /// body, tag, selection and display hooks, then every gameplay component that is present.
    /// Nothing here stops a second call, so each call repeats every step, including
    /// RemoveCountByType.
    /// </summary>
    public void OnRemovedFromSimulation()
    {
        RemoveCountByType(entityId);
        // Cleared before any component hook runs, so a hook that reads InSimulation during
        // teardown already sees false.
        InSimulation = false;
				
        if(isobody != null)
		{
			isobody.OnRemovedFromSimulation();
		}
		
        if(m_tag != null)
        {
            m_tag.OnRemovedFromSimulation();
        }
		
        // The selection check comes before DoUnselect, so deselection only happens when this
        // entity is the selected one; an unselected entity leaves the current selection alone.
        if(Main.GetInstance().GameInput.isSelected(this))
		{
			Main.GetInstance().GameInput.DoUnselect();			
		}
		
		if(display != null)
		{
			display.OnRemovedFromSimulation();
		}

        // The health bar's hook is spelled OnRemoveFromSimulation, as is the event harvest's
        // further down, unlike the other components' OnRemovedFromSimulation; renaming either one
        // has to keep that spelling in mind.
        if(m_healthBar != null)
        {
            m_healthBar.OnRemoveFromSimulation();
        }
		
		if(m_overlay != null)
		{
			m_overlay.OnRemovedFromSimulation();
		}

        // SelectedUnitCircle is not held in a field; it is looked up on the GameObject, and the
        // gameObject null test relies on Unity's overloaded null check for destroyed objects.
        if(gameObject != null && GetComponent<SelectedUnitCircle>())
        {
            GetComponent<SelectedUnitCircle>().OnRemovedFromSimulation();
        }

        if(m_building != null)
        {
            m_building.OnRemovedFromSimulation();
        }

        if(m_troopContainer != null)
        {
            m_troopContainer.OnRemovedFromSimulation();
        }

        if(m_troop != null)
        {
            m_troop.OnRemovedFromSimulation();
        }
        if(m_group != null)
        {
            m_group.OnRemovedFromSimulation();
        }
        if(m_ammoBar != null)
        {
            m_ammoBar.OnRemovedFromSimulation();
        }
        if(m_citizenHome != null)
        {
            m_citizenHome.OnRemovedFromSimulation();
        }
        if(m_garrisonedDefender != null)
        {
            m_garrisonedDefender.OnRemovedFromSimulation();
        }
        if(m_spellResearch != null)
        {
            m_spellResearch.OnRemovedFromSimulation();
        }

        if(m_gatherable != null)
        {
            m_gatherable.OnRemovedFromSimulation();
        }

        if(m_terraCottaCamp != null)
        {
            m_terraCottaCamp.OnRemovedFromSimulation();
        }

        if(m_spellMarker != null)
        {
            m_spellMarker.OnRemovedFromSimulation();
        }
        if(m_road != null)
        {
            m_road.OnRemovedFromSimulation();
        }
        if(m_trap != null)
        {
            m_trap.OnRemovedFromSimulation();
        }
        if(m_wonder != null)
        {
            m_wonder.OnRemovedFromSimulation();
        }
        if(m_ninjaCamp != null)
        {
            m_ninjaCamp.OnRemovedFromSimulation();

        }

        if(m_eventBuilding != null)
        {
            m_eventBuilding.OnRemovedFromSimulation();
        }
        if(m_eventGeneralBuilding != null)
        {
            m_eventGeneralBuilding.OnRemovedFromSimulation();
        }
        if(m_eventSpellFactory != null)
        {
            m_eventSpellFactory.OnRemovedFromSimulation();
        }
        if(m_tollCollector != null)
        {
            m_tollCollector.OnRemovedFromSimulation();
        }
        if(m_harvest != null)
        {
            m_harvest.OnRemovedFromSimulation();
        }
        if(m_armory != null)
        {
            m_armory.OnRemovedFromSimulation();
        }
        if(m_university != null)
        {
            m_university.OnRemovedFromSimulation();
        }
        if(m_museum != null)
        {
            m_museum.OnRemovedFromSimulation();
        }
        if(m_serverHarvest != null)
        {
            m_serverHarvest.OnRemovedFromSimulation();
        }
        if(m_emissary != null)
        {
            m_emissary.OnRemovedFromSimulation();
        }
        if(m_eventPresentWorkshop != null)
        {
            m_eventPresentWorkshop.OnRemovedFromSimulation();
        }
        if(m_eventPresentWorkshopV2 != null)
        {
            m_eventPresentWorkshopV2.OnRemovedFromSimulation();
        }
        if(m_leagueBoat != null)
        {
            m_leagueBoat.OnRemovedFromSimulation();
        }
        if(m_port != null)
        {
            m_port.OnRemovedFromSimulation();
        }
        if(m_turtleShip != null)
        {
            m_turtleShip.OnRemovedFromSimulation();
        }
        if(m_library != null)
        {
            m_library.OnRemovedFromSimulation();
        }
        if(m_upgrade != null)
        {
            m_upgrade.OnRemovedFromSimulation();
        }
        if(m_vault != null)
        {
            m_vault.OnRemovedFromSimulation();
        }
        if(m_activation != null)
        {
            m_activation.OnRemovedFromSimulation();
        }

        if(m_generalDefender != null)
        {
            m_generalDefender.OnRemovedFromSimulation();
        }
        if(m_supplyDrop != null)
        {
            m_supplyDrop.OnRemovedFromSimulation();
        }

        // Uses the OnRemoveFromSimulation spelling, the same as the health bar.
        if(m_eventHarvest != null)
        {
            m_eventHarvest.OnRemoveFromSimulation();
        }
        if(m_decoyTrap != null)
        {
            m_decoyTrap.OnRemovedFromSimulation();
        }

        if(m_crownDock != null)
        {
            m_crownDock.OnRemovedFromSimulation();
        }

        if(m_archiveHelper != null)
        {
            m_archiveHelper.OnRemovedFromSimulation();
        }
    }
    #endregion
    //----------------------------------------------------
    //--Util Functions---------------------------------------------
    #region Util Functions

    public Tag GetTagComponent()
    {
        return m_tag;
    }

    public GroupChild GetGroupChild()
    {
        return m_groupChild;
    }
    
    public Overlay GetOverlayComponent()
    {
        return m_overlay;
    }

    /// <summary>
    /// Expects jsonEntity to be a Dictionary&lt;string, object&gt; whose "components" entry is a
    /// Dictionary&lt;string, object&gt;[]. A null argument returns quietly, but any other shape
    /// makes the as-casts yield null and the indexing or foreach throws a NullReferenceException.
    /// </summary>
    public void LoadPersistenceData(object jsonEntity)
    {
        if (jsonEntity == null)
            return;

        var components = (jsonEntity as Dictionary<string,object>)["components"] as Dictionary<string, object>[];
        foreach (var comp in components)
        {
            // Each component record names its kind in "componentType"; kinds with no case below
            // are skipped without notice.
            string type = (string)comp["componentType"];
            switch (type)
            {
                // Both body tags lead to isobody. A tag that differs from what
                // Util.GetCorrectIsoBodyString reports only logs an error, and the data is loaded
                // anyway.
                case "IsoBody":
                case "I2":
                {
                    if (type != Util.GetCorrectIsoBodyString(isobody.ec.pm))
                        Debug.LogError("Mismatched IsoBody Version");
                    isobody.LoadObject(comp["data"]);
                    break;
                }
                case "EntityController":
                    // The entity's own fields come from the "EntityController" record through
                    // LoadObject.
                    LoadObject(comp["data"]);
                    break;

            }
        }
    }

    /// <summary>
    /// Only the upgrade component has non-persistent stats to drop; without it the call does
    /// nothing.
    /// </summary>
    public void RemoveNonPersistentStats()
    {
        if (m_upgrade != null)
            m_upgrade.RemoveNonPersistentStats();
    }

    /// <summary>
    /// val may be negative to lower the count; entities with no huntable component ignore the
    /// change.
    /// </summary>
    public void DeltaCitizensReadyToAttack(int val)
    {
        if(m_huntable != null)
        {
            m_huntable.numCitizensReadyToAttack += val;
        }
    }

    #endregion

    //----------------------------------------------------
    //--Load Persistence Data---------------------------------
    #region Load Persistence Data
    public void LoadUpgradeHelper(object obj)
    {
        // Unlike LoadStatsHelper there is no type check: a non-dictionary obj makes the as-cast
        // null and Count throws. An empty dictionary, or a missing upgrade component, leaves the
        // upgrade state as it is.
        if ((obj as Dictionary<string, object>).Count > 0)
        {
            if(m_upgrade != null)
            {
                m_upgrade.LoadObject(obj);
            }
        }
    }

    public void LoadStatsHelper(object obj)
    {
        // Non-dictionary input returns quietly and an empty dictionary is skipped, so m_stats
        // keeps its current values in both cases; m_stats itself must be set.
        if (!(obj is Dictionary<string, object>))
            return;

        if ((obj as Dictionary<string, object>).Count > 0)
        {
            m_stats.LoadObject(obj);
        }
    }
    #endregion

    //----------------------------------------------------
    //--Info Bar Data------------------------
    #region Info Bar Data

    public void FillInfoBarDataList(List<InfoBarData> infoBarDataList, bool includeBonuses = false, bool simple = false)
    {
        // Every present component is handed the same list in turn, so the call order below sets
        // the order in which components contribute rows. includeBonuses reaches only the building,
        // cannon, AoE damage and troop components, and simple only the boost component.
        if (m_building != null)
        {
            m_building.FillInfoBarDataList(infoBarDataList, includeBonuses);
        }
        if (m_townHall != null)
        {
            m_townHall.FillInfoBarDataList(infoBarDataList);
        }
        
        if(m_activation != null)
        {
            m_activation.FillInfoBarDataList(infoBarDataList);
        }

        if (m_cannon != null)
        {
            m_cannon.FillInfoBarDataList(infoBarDataList, includeBonuses);
        }
        if (m_doDamageAoE != null)
        {
            m_doDamageAoE.FillInfoBarDataList(infoBarDataList, includeBonuses);
        }
        if (m_goldMine != null)
        {
            m_goldMine.FillInfoBarDataList(infoBarDataList);
        }
        if (m_goodyHut != null)
        {
            m_goodyHut.FillInfoBarDataList(infoBarDataList);
        }
        if (m_item != null)
        {
            m_item.FillInfoBarDataList(infoBarDataList);
        }

        // Resource generators
        if (m_harvest != null)
        {
            m_harvest.FillInfoBarDataList(infoBarDataList);
           

        }
        // Resource containers
        else
        {
            if(m_resourceContainer != null)
            {
                m_resourceContainer.FillInfoBarDataList(infoBarDataList);
                
            }
            if (m_serverHarvest != null) 
            {
                m_serverHarvest.FillInfoBarDataList(infoBarDataList);
            }

        }

        if (m_toll != null)
        {
            m_toll.FillInfoBarDataList(infoBarDataList);
        }
        
        
        if (m_troopContainer != null)
        {
            m_troopContainer.FillInfoBarDataList(infoBarDataList);
        }
        if (m_trade != null)
        {
            m_trade.FillInfoBarDataList(infoBarDataList);
        }
		
        if (m_port != null)
        {
            // The port's method is FillInfoBarData rather than FillInfoBarDataList.
            m_port.FillInfoBarData(infoBarDataList);
        }
        if (m_wonder != null)
        {
            m_wonder.FillInfoBarDataList(infoBarDataList);
        }
        if (m_defenderFactory != null)
        {
            m_defenderFactory.FillInfoBarDataList(infoBarDataList);
        }

        if (m_trap != null)
        {
            m_trap.FillInfoBarDataList(infoBarDataList);
        }
        if (m_goodyCamp != null)
        {
            m_goodyCamp.FillInfoBarDataList(infoBarDataList);
        }
        if (m_general != null)
        {
            m_general.FillInfoBarDataList(infoBarDataList);
        }
        if (m_generalDefender != null)
        {
            m_generalDefender.FillInfoBarDataList(infoBarDataList);
        }
        if (m_allianceGate != null)
        {
            m_allianceGate.FillInfoBarDataList(infoBarDataList);
        }
        if (m_spellFactory != null)
        {
            m_spellFactory.FillInfoBarDataList(infoBarDataList);
        }
        if (m_troopSpellContainer != null)
        {
            m_troopSpellContainer.FillInfoBarDataList(infoBarDataList);
        }
        if (m_tradeGoodContainer != null)
        {
            m_tradeGoodContainer.FillInfoBarDataList(infoBarDataList);
        }
        if (m_huntable != null)
        {
            m_huntable.FillInfoBarDataList(infoBarDataList);
        }
        if (m_gatherable != null)
        {
            m_gatherable.FillInfoBarDataList(infoBarDataList);
        }
        if (m_vault != null)
        {
            m_vault.FillInfoBarDataList(infoBarDataList);
        }
        if (m_powerPlant != null)
        {
            m_powerPlant.FillInfoBarDataList(infoBarDataList);
        }
        if (m_eventBuilding != null)
        {
            m_eventBuilding.FillInfoBarDataList(infoBarDataList);
        }
        if (m_boost != null)
        {
            m_boost.FillInfoBarDataList(infoBarDataList, simple);
        }
        if (m_ninjaCamp != null)
        {
            m_ninjaCamp.FillInfoBarDataList(infoBarDataList);
        }

        if (m_eventGeneralBuilding != null)
        {
            m_eventGeneralBuilding.FillInfoBarDataList(infoBarDataList);
        }

        if (m_eventSpellFactory != null)
        {
            m_eventSpellFactory.FillInfoBarDataList(infoBarDataList);
        }
        if (m_eventDonateBuilding != null)
        {
            m_eventDonateBuilding.FillInfoBarDataList(infoBarDataList);
        }
        if (m_embassy != null)
        {
            m_embassy.FillInfoBarDataList(infoBarDataList);
        }
        if (m_coalition != null)
        {
            m_coalition.FillInfoBarDataList(infoBarDataList);
        }
        if (m_troop != null)
        {
            m_troop.FillInfoBarDataList(infoBarDataList, includeBonuses);
        }
        if (m_eventHarvest != null)
        {
            m_eventHarvest.FillInfoBarDataList(infoBarDataList);
        }
        if (m_museum != null)
        {
            m_museum.FillInfoBarDataList(infoBarDataList);
        }
        if (m_partisan != null)
        {
            m_partisan.FillInfoBarDataList(infoBarDataList);
        }
        if (m_bastion != null)
        {
            m_bastion.FillInfoBarDataList(infoBarDataList);
        }
        if (m_troopDamageReductionHelper != null)
        {
            m_troopDamageReductionHelper.FillInfoBarDataList(infoBarDataList);
        }
    }
    #endregion

    //----------------------------------------------------
    //--Util Functions-----------------------------
    #region Util Functions

    public bool IsTowerTroop()
    {
        return Tag.HasTag(this, TagEnum.tower_troop);
    }
    public bool IsTower()
    {
        // An entity counts as a tower when it has either the cannon or the AoE damage component;
        // the tower_troop tag is a separate test in IsTowerTroop.
        return (m_cannon != null || m_doDamageAoE != null);
    }

    /// <summary>
    /// Sets the child flag on both the expand-selection and gate components, skipping whichever is
    /// missing.
    /// </summary>
    public void SetIsExpandSelectionChild(bool value)
    {
        if (m_expandSelection != null)
            m_expandSelection.IsChild = value;
        if (m_gate != null)
            m_gate.IsChild = value;
    }

    public bool IsChildInExpandSelection()
    {
        // Either flag is enough for the entity to count as a child.
        if (m_expandSelection != null && m_expandSelection.IsChild)
            return true;
        if (m_gate != null && m_gate.IsChild)
            return true;

        return false;
    }

    /// <summary>
    /// Only the expand-selection component can make a parent; the gate is not checked here, unlike
    /// in IsChildInExpandSelection.
    /// </summary>
    public bool IsParentInExpandSelection()
    {
        if (m_expandSelection != null && m_expandSelection.GetAllSelected().Count > 0)
            return true;

        return false;
    }

    /// <summary>
    /// Goes through its refusals in order, and the first one that fires returns false: being a
    /// selection child, a gem rebate or CanDoRebate being false, being an event building, or being
    /// a port at level 0. Only after all of them does BUILDING_REBATE_AMOUNT decide. For example, a
    /// level-2 non-event building with a gold rebate that CanDoRebate allows returns true when that
    /// total is 10 and false when it is 0. Entities with no upgrade component skip the rebate-type
    /// check.
    /// </summary>
    public bool IsRebateAvailable()
    {
        if (IsChildInExpandSelection())
            return false;
        if (m_upgrade != null)
        {
            if (m_upgrade.GetRebate().Key == TagEnum.GEMS || !m_upgrade.CanDoRebate())
            {
                return false;
            }
        }
        if (IsEventBuilding())
        {
            return false;
        }
		
		if(m_port != null &&
		   GetLevel() == 0)
		{
			return false;
		}
		
        if(pm.GetTotalStat(TagEnum.BUILDING_REBATE_AMOUNT) > 0)
        {
            return true;
        }
        return false;
    }
	
	
	public bool IsInLowestEntitiesSelection()
    {
        // No expand selection, or an empty lowest-entities list, counts as being in the selection;
        // otherwise the answer is whether this entity is in that list.
        if (m_expandSelection == null || m_expandSelection.GetLowestEntitiesInSelection().Count == 0)
            return true;
        
        return m_expandSelection.GetLowestEntitiesInSelection().Contains(this);
    }

    public void GiveRebate_Upgrade_SingleAndExpandedSelection(bool isUpgrade = true, int numPreviousAdded = 0, bool isLastRoad = false, bool useAlternateResource = false)
    {
        // Two paths: the expanded-selection path covers every lowest entity in the selection, and
        // the single path covers only this entity.
        bool doESUpgrade = m_expandSelection != null;
        bool doUpgrade = m_upgrade != null;

        // Roads never take the expanded-selection path, so for a road only m_upgrade matters.
        if (HasTag(TagEnum.road))
            doESUpgrade = false;

        if (!doUpgrade && !doESUpgrade)
            return;

        // DoRebate overwrites rebate_key with each entity's key and adds up the values, so the
        // message shows the last entity's resource with the combined amount.
        TagEnum rebate_key = TagEnum.DEFAULT;
        int total_value = 0;

        List<EntityController> entities = doESUpgrade ? m_expandSelection.GetLowestEntitiesInSelection() : new List<EntityController>();
        // When the selection list is empty, control falls to the single-entity branch as long as
        // this entity has an upgrade component.
        if (doESUpgrade && entities.Count > 0)
        {
            foreach (EntityController entity in entities)
            {
                if (entity.m_upgrade != null)
                {
                    // The rebate is paid before each upgrade starts. Only this entity goes through
                    // StartUpgrade_WithPay; the other selected entities start through
                    // StartUpgrade.
                    DoRebate(entity, ref rebate_key, ref total_value, isUpgrade, numPreviousAdded, useAlternateResource);
                    if (entity != this)
                        entity.StartUpgrade(false, useAlternateResource);
                    else
                        entity.StartUpgrade_WithPay(false, useAlternateResource);
                }
            }
        }
        else if (doUpgrade)
        {
            // The single path grants the rebate and saves player state but starts no upgrade,
            // unlike the expanded path, which starts one for each entity and saves nothing here.
            DoRebate(this, ref rebate_key, ref total_value, isUpgrade, numPreviousAdded, useAlternateResource);
            Main.GetInstance().SavePlayerState();
        }

        // Wall is tested before road, so an entity with both tags gets the wall messaging. Walls
        // and roads that are placed rather than upgraded only show a message on the last piece,
        // and other pieces show none.
        if (!HasTag(TagEnum.road) && !HasTag(TagEnum.wall))
        {
            DoRebateMessage(rebate_key, total_value);
        }
        else if (HasTag(TagEnum.wall))
        {
            if (isUpgrade)
            {
                DoRebateMessage(rebate_key, total_value, true);
            }
            else if (isLastRoad)
            {
                // The last placed wall's rebate stands for each piece: with total_value 50 and
                // numPreviousAdded 3, the message shows 50 × 4 = 200.
                DoRebateMessage(rebate_key, total_value * (numPreviousAdded + 1));
            }
        }
        else
        {
            // Roads never take the expanded path, so reaching this branch means doUpgrade was true
            // and m_upgrade is set. The flag set by RoadUpgradeStarted is cleared here.
            m_upgrade.isRoadUpgrading = false;
            if (isUpgrade)
            {
                DoRebateMessage(rebate_key, total_value);
            }
            else if (isLastRoad)
            {
                int placedRoadsTotal = 0;
                // Adds the rebate of each placed road by index from 0 to numPreviousAdded
                // inclusive. For example, numPreviousAdded 2 with GetRebate giving 10, 12 and 14
                // shows 36. isUpgrade is false here, so the construction text is used.
                for (int i = 0; i <= numPreviousAdded; i++)
                {
                    KeyValuePair<TagEnum, int> rebate_info = m_upgrade.GetRebate(isUpgrade, i);
                    placedRoadsTotal = placedRoadsTotal + rebate_info.Value;
                }
                DoRebateMessage(rebate_key, placedRoadsTotal, isUpgrade);
            }
        }
    }

    public void RoadUpgradeStarted()
    {
        // m_upgrade is not null-checked; this is only for entities that have an upgrade component.
        m_upgrade.isRoadUpgrading = true;
    }

    /// <summary>
    /// The rebate amount and resource come from ec's upgrade component, but the totals, the
    /// analytics event and the SimAdd all go through this entity's pm and this entity. On the
    /// expanded path, then, every selected entity's rebate is credited through the entity that
    /// started the action.
    /// </summary>
    void DoRebate(EntityController ec, ref TagEnum key, ref int total_value, bool isUpgrade = true, int numPreviousAdded = 0, bool useAlternateResource = false)
    {
        KeyValuePair<TagEnum, int> rebate_info = ec.m_upgrade.GetRebate(isUpgrade, numPreviousAdded, useAlternateResource);
        // The totals are read before SimAdd so that the analytics event records the values from
        // before the rebate.
        int totalPropertiesBefore = pm.GetTotalStat(rebate_info.Key);
        int maxTotalPropertiesBefore = pm.GetTotalMaxStat(rebate_info.Key);
        Analytics.GetEvent<EarnEvent>().Rebate(this, rebate_info.Key, rebate_info.Value, totalPropertiesBefore, maxTotalPropertiesBefore);
		
        pm.SimAdd(rebate_info.Key, rebate_info.Value);
        key = rebate_info.Key;
        total_value = total_value + rebate_info.Value;
    }

    void DoRebateMessage(TagEnum rebate_key, int rebate_value, bool isUpgrade = true)
    {
        // A zero or negative total, for example when no entity had an upgrade component and
        // total_value stayed 0, posts no message.
        if (rebate_value <= 0)
            return;
        // The upgrade text is used only for a built entity (level above 0) with isUpgrade set.
        // Anything else counts as construction.
        string key = GetLevel() > 0 && isUpgrade ? "upgrade_complete_rebate" : "construction_complete_rebate";
        string message = Main.GetInstance().miscMessagesMgr.GetWithLoc(key);
        // The localized text takes three placeholders: the delimited amount, the resource icon
        // markup and the entity's display name.
        GlobalMessage.Add(string.Format(message, NumericFormatter.ToDelimitedString(rebate_value),
                             UIMarkup.GetResourceTextIcon(rebate_key), GetDisplayName()));
    }

    /// <summary>
    /// Starts the same upgrades as the expanded path of
    /// GiveRebate_Upgrade_SingleAndExpandedSelection but grants no rebate. It does nothing when
    /// this entity has no upgrade component, no expand selection or an empty lowest-entities list,
    /// and there is no single-entity fallback.
    /// </summary>
    public void Upgrade_ExpandedSelection(bool useAlternateResource)
    {
        if (m_upgrade == null)
            return;

        if(m_expandSelection != null)
        {
            List<EntityController> entities = m_expandSelection.GetLowestEntitiesInSelection();
            if (entities.Count > 0)
            {
                foreach (EntityController entity in entities)
                {
                    if (entity.m_upgrade != null)
                    {
                        if (entity != this)
                            entity.StartUpgrade(false, useAlternateResource);
                        else
                            entity.StartUpgrade_WithPay(false, useAlternateResource);
                    }
                }
            }
        }
    }
    #endregion

    //----------------------------------------------------
    //--Next Level Data--------------------------------------
    #region Next Level Data
    public void FillNextLevelDataList(List<InfoBarData> infoBarDataList)
    {
        // The order differs from FillInfoBarDataList; the trade rows, for example, come before the
        // troop container rows here.
        if (m_building != null)
        {
            m_building.FillNextLevelDataList(infoBarDataList);
        }
        // A wonder adds its regular info-bar rows, not next-level rows, and returns at once, so
        // after the building rows no other component contributes.
        if (m_wonder != null)
        {
            m_wonder.FillInfoBarDataList(infoBarDataList);
            return;
        }
        if (m_cannon != null)
        {
            m_cannon.FillNextLevelDataList(infoBarDataList);
        }
        if (m_doDamageAoE != null)
        {
            m_doDamageAoE.FillNextLevelDataList(infoBarDataList);
        }

        // Resource generators
        if (m_harvest != null)
        {
            m_harvest.FillNextLevelDataList(infoBarDataList);
        }
        // Resource containers
        else
        {
            if(m_resourceContainer != null)
            {
                m_resourceContainer.FillNextLevelDataList(infoBarDataList);
            }
            if (m_serverHarvest != null)
            {
                m_serverHarvest.FillNextLevelDataList(infoBarDataList);
            }
        }

        if (m_toll != null)
        {
            m_toll.FillNextLevelDataList(infoBarDataList);
        }

        if (m_trade != null)
        {
            m_trade.FillNextLevelDataList(infoBarDataList);
        }
        if (m_troopContainer != null)
        {
            m_troopContainer.FillNextLevelDataList(infoBarDataList);
        }
        if (m_defenderFactory != null)
        {
            m_defenderFactory.FillNextLevelDataList(infoBarDataList);
        }

        if (m_trap != null)
        {
            m_trap.FillNextLevelDataList(infoBarDataList);
        }
        if (m_allianceGate != null)
        {
            m_allianceGate.FillNextLevelDataList(infoBarDataList);
        }
        if (m_vault != null)
        {
            m_vault.FillNextLevelDataList(infoBarDataList);
        }
        if (m_spellFactory != null)
        {
            m_spellFactory.FillNextLevelDataList(infoBarDataList);
        }
        if (m_troopSpellContainer != null)
        {
            m_troopSpellContainer.FillNextLevelDataList(infoBarDataList);
        }
        if (m_tradeGoodContainer != null)
        {
            m_tradeGoodContainer.FillNextLevelDataList(infoBarDataList);
        }
        if (m_embassy != null)
        {
            m_embassy.FillNextLevelDataList(infoBarDataList);
        }
        if (m_activation != null)
        {
            m_activation.FillNextLevelDataList(infoBarDataList);
        }
        if (m_port != null)
        {
            m_port.FillNextLevelDataList(infoBarDataList);
        }
        if (m_troopFactory != null)
        {
            m_troopFactory.FillNextLevelDataList(infoBarDataList);
        }
        if (m_museum != null)
        {
            m_museum.FillNextLevelDataList(infoBarDataList);
        }
        if (m_bastion != null)
        {
            m_bastion.FillNextLevelDataList(infoBarDataList);
        }
    }

    public void OnSoftReset()
    {
        // Only the replace-on-built component reacts to a soft reset.
        if(m_replaceOnBuilt != null)
        {
            m_replaceOnBuilt.OnSoftReset();
        }
    }
    #endregion

    //----------------------------------------------------
    //--Wonder Power List------------------------
    #region Wonder Power List

    public void FillWonderPowerList(List<InfoBarData> infoBarDataList)
    {
        if (m_wonder != null)
        {
            // Fills the same rows the wonder adds in FillInfoBarDataList and
            // FillNextLevelDataList.
            m_wonder.FillInfoBarDataList(infoBarDataList);
        }
    }
    #endregion
	
    //----------------------------------------------------
    //--GetTradeLevelRequirement--------------------------
    #region GetTradeLevelRequirement

    public string GetRecipeDisplayName(string recipeName)
	{
        // The trade component is asked first and the shipment component second; with neither, the
        // result is an empty string.
        if (m_trade != null)
        {
            return m_trade.GetRecipeDisplayName(recipeName);
        }
        if (m_shipment != null)
        {
			  return m_shipment.GetRecipeDisplayName(recipeName);
        }
        return string.Empty;
	}
	
    public int GetTradeLevelRequirement(string recipeName)
    {
        if(m_trade != null)
        {
            return m_trade.GetTradeLevelRequirement(recipeName);
        }
        return 0;
    }

    /// <summary>
    /// Without a trade component this and the next two getters return null, so callers have to
    /// handle null.
    /// </summary>
    public List<RecipeConfig> GetRecipes()
    {
        if(m_trade != null)
        {
            return m_trade.GetRecipes();
        }
        return null;
    }

    public List<TagEnum> GetMercenaryTypes()
    {
        if(m_trade != null)
        {
            return m_trade.GetMercenaryTypes();
        }
        return null;
    }

    public RecipeConfig GetRecipe(string name)
    {
        if(m_trade != null)
        {
            return m_trade.GetRecipe(name);
        }
        return null;
    }

    public void GetAndUpdateCoalitionInputs(Action OnComplete)
    {
        if(m_trade != null)
        {
            // Without a trade component OnComplete is never invoked, so a caller waiting on it
            // will not continue.
            m_trade.GetAndUpdateCoalitionInputs(OnComplete);
        }
    }

    public int GetQueuedMercenaryCount()
    {
        if(m_trade != null)
        {
            return m_trade.GetQueuedMercenaryCount();
        }
        return 0;
    }

    public int GetMercenaryCap()
    {
        // Reads the MERCENARIES total from pm whether or not the entity has a trade component.
        return pm.GetTotalStat(TagEnum.MERCENARIES);
    }
    #endregion

    //----------------------------------------------------
    //--Goldmine/Goody----------------------------
    #region Goldmine/Goody

    public TagEnum GetRewardType()
    {
        // The single-value getters in this region check in a fixed priority, gold mine then goody
        // hut then the others, and return from the first component present. The action methods
        // below instead call every component present.
        if (m_goldMine != null)
        {
            return m_goldMine.GetRewardType();
        }
        if (m_goodyHut != null)
        {
            return m_goodyHut.GetRewardType();
        }
        return TagEnum.NULL;
    }

    public void CancelExplore()
    {
        if (m_goldMine != null)
        {
            // For a gold mine, cancelling exploration means CancelMine.
            m_goldMine.CancelMine();
        }
        if (m_goodyHut != null)
        {
            m_goodyHut.CancelExplore();
        }
        if(m_goodyCamp != null)
        {
            m_goodyCamp.CancelExplore();
        }
    }

    public void FinishCollect()
    {
        if (m_goldMine != null)
        {
            m_goldMine.FinishCollect();
        }
        if (m_goodyHut != null)
        {
            m_goodyHut.FinishCollect();
        }
        if(m_goodyCamp != null)
        {
            m_goodyCamp.FinishCollect();
        }
    }

    public void StartCollect()
    {
        if (m_goldMine != null)
        {
            m_goldMine.StartCollect();
        }
        if (m_goodyHut != null)
        {
            m_goodyHut.StartCollect();
        }
        if (m_goodyCamp != null)
        {
            m_goodyCamp.StartCollect();
        }
    }

    public bool CanCollect()
    {
        if (m_goldMine != null)
        {
            return m_goldMine.CanCollect();
        }
        if (m_goodyHut != null)
        {
            return m_goodyHut.CanCollect();
        }
        if (m_goodyCamp != null)
        {
            return m_goodyCamp.CanCollect();
        }
        return false;
    }

	public int GetMaxUpgradeLevel()
	{
        if (m_upgrade != null)
        {
            return m_upgrade.GetMaxUpgradeLevel();
        }
        // Entities with no upgrade component report 100 as their maximum level.
        return 100;
	}


    /// <summary>
    /// A gold mine reports its maximum uses here; a goody camp is not consulted and gives 0.
    /// </summary>
    public int GetExplorations()
    {
        if (m_goldMine != null)
        {
            return m_goldMine.GetMaxUses();
        }
        if (m_goodyHut != null)
        {
            return m_goodyHut.GetExplorations();
        }
        return 0;
    }

    public bool IsCollecting()
    {
        // Only goody camps can report collecting; every other entity returns false.
        if(m_goodyCamp != null)
        {
            return m_goodyCamp.IsCollecting();
        }
        return false;
    }

    /// <summary>
    /// Reaches further than the other getters and includes huntable and gatherable components, in
    /// the order shown.
    /// </summary>
    public int GetRewardAmount()
    {
        if (m_goldMine != null)
        {
            return m_goldMine.GetRewardAmount();
        }
        if (m_goodyHut != null)
        {
            return m_goodyHut.GetRewardAmount();
        }
        if (m_huntable != null)
        {
            return m_huntable.GetRewardAmount();
        }
        if (m_gatherable != null)
        {
            return m_gatherable.GetRewardAmount();
        }
        if (m_goodyCamp != null)
        {
            return m_goodyCamp.GetRewardAmount();
        }
        return 0;
    }

    public float GetCooldownTime()
    {
        if (m_goldMine != null)
        {
            return m_goldMine.GetCooldownTime();
        }
        if (m_goodyHut != null)
        {
            return m_goodyHut.GetCooldownTime();
        }
        if (m_goodyCamp != null)
        {
            return m_goodyCamp.GetCooldownTime();
        }
        return 0;
    }

    /// <summary>
    /// Returns a double, while GetCooldownTime returns a float, and goody camps are not consulted,
    /// so a camp-only entity gets 0.
    /// </summary>
    public double GetCooldownTimeLeft()
    {
        if (m_goldMine != null)
        {
            return m_goldMine.GetCooldownTimeLeft();
        }
        if (m_goodyHut != null)
        {
            return m_goodyHut.GetCooldownTimeLeft();
        }
        return 0;
    }

    public float GetCollectTime()
    {
        if (m_goldMine != null)
        {
            return m_goldMine.GetCollectTime();
        }
        if (m_goodyHut != null)
        {
            return m_goodyHut.GetCollectTime();
        }
        if (m_goodyCamp != null)
        {
            return m_goodyCamp.GetCollectTime();
        }
        return 0;
    }
    #endregion

    //----------------------------------------------------
    //--Resource generators and containers------------------------------------------
    #region Resource Generators and Containers

    public List<TagEnum> GetResourceTypes()
    {
        if(m_resourceContainer != null)
        {
            return m_resourceContainer.GetResourceTypes();
        }
        // Returns a new empty list rather than null when there is no resource container.
        return new List<TagEnum>();
    }

    public bool HasResourceType(TagEnum type)
    {
        // Not null-checked: callers must make sure IsResourceContainer is true first.
        return m_resourceContainer.HasResourceType(type);
    }
    
    /// <summary>
    /// These four resource methods act on m_stats directly, whether or not a container or harvest
    /// component exists.
    /// </summary>
    public void AddResource(TagEnum type, int amount)
    {
        m_stats.Add(type, amount);
    }
    public void SetResource(TagEnum type, int amount)
    {
        m_stats.Set(type, amount);
    }
    public void RemoveResource(TagEnum type, int amount)
    {
        m_stats.Remove(type, amount);
    }
    public int GetResourceAvailable(TagEnum type)
    {
        return m_stats.Get(type);
    }

    public bool IsResourceGenerator()
    {
        return (m_harvest != null);
    }

    public bool IsResourceContainer()
    {
        return (m_resourceContainer != null);
    }

    /// <summary>
    /// The lootable initializers do nothing when the matching container, generator or trade-good
    /// component is missing.
    /// </summary>
    public void InitLootableContainerFood(int amount)
    {
        if (m_resourceContainer != null)
        {
            m_resourceContainer.InitLootableFood(amount);
        }
    }
    public void InitLootableContainerGold(int amount)
    {
        if (m_resourceContainer != null)
        {
            m_resourceContainer.InitLootableGold(amount);
        }
    }
    public void InitLootableContainerOil(int amount)
    {
        if (m_resourceContainer != null)
        {
            m_resourceContainer.InitLootableOil(amount);
        }
    }

    public void InitLootableGeneratorFood(int amount)
    {
        if(m_harvest != null)
        {
            m_harvest.InitLootableFood(amount);
        }
    }
    public void InitLootableGeneratorGold(int amount)
    {
        if (m_harvest != null)
        {
            m_harvest.InitLootableGold(amount);
        }
    }
    public void InitLootableGeneratorOil(int amount)
    {
        if (m_harvest != null)
        {
            m_harvest.InitLootableOil(amount);
        }
    }
    public void InitLootableTradeGoodContainer(TagEnum key)
    {
        if(m_tradeGoodContainer != null)
        {
            m_tradeGoodContainer.InitLootableTradeGoodContainer(key);
        }
    }

    /// <summary>
    /// A harvest component comes first; if a caravan is also present, the caravan's figure replaces
    /// the harvest's. Next comes the resource container, then caravan loot, and otherwise 0.
    /// </summary>
    public int GetAvailableBattleResources(TagEnum type)
    {
        if (m_harvest != null)
        {
            if(m_caravan != null)
            {
                return m_caravan.GetAvailableBattleResources(type);
            }
            return m_harvest.GetAvailableBattleResources(type);
        }
        else if (m_resourceContainer != null)
        {
            return m_resourceContainer.GetAvailableBattleResources(type);

        }
        else if(m_caravanLoot != null)
        {
            return m_caravanLoot.GetAvailableBattleResources(type);
        }
        return 0;
    }
    public int GetFoodAvailableInGenerator()
    {
        if (m_harvest != null)
        {
            // Food counts for a harvest of type FOOD or food_mine; the gold and oil getters below
            // pair GOLD with caravan and OIL with oil_mine the same way. The food and oil caps
            // return float and the gold cap returns int.
            if (m_harvest.GetHarvestResourceType() == TagEnum.FOOD || m_harvest.GetHarvestResourceType() == TagEnum.food_mine)
                return m_harvest.GetHarvestResourceAvailable();
        }
        return 0;
    }
    public float GetGeneratorFoodCap()
    {
        if (m_harvest != null)
        {
            if (m_harvest.GetHarvestResourceType() == TagEnum.FOOD || m_harvest.GetHarvestResourceType() == TagEnum.food_mine)
                return m_harvest.GetMaxResourceAmount();
        }
        return 0;
    }
    public int GetGoldAvailableInGenerator()
    {
        if (m_harvest != null)
        {
            if (m_harvest.GetHarvestResourceType() == TagEnum.GOLD || m_harvest.GetHarvestResourceType() == TagEnum.caravan)
                return m_harvest.GetHarvestResourceAvailable();
        }
        return 0;
    }
    public int GetGeneratorGoldCap()
    {
        if (m_harvest != null)
        {
            if (m_harvest.GetHarvestResourceType() == TagEnum.GOLD || m_harvest.GetHarvestResourceType() == TagEnum.caravan)
                return m_harvest.GetMaxResourceAmount();
        }
        return 0;
    }
    public int GetOilAvailableInGenerator()
    {
        if (m_harvest != null)
        {
            if (m_harvest.GetHarvestResourceType() == TagEnum.OIL || m_harvest.GetHarvestResourceType() == TagEnum.oil_mine)
                return m_harvest.GetHarvestResourceAvailable();
        }
        return 0;
    }
    public float GetGeneratorOilCap()
    {
        if (m_harvest != null)
        {
            if (m_harvest.GetHarvestResourceType() == TagEnum.OIL || m_harvest.GetHarvestResourceType() == TagEnum.oil_mine)
                return m_harvest.GetMaxResourceAmount();
        }
        return 0;
    }

    public int GetFragmentAvailable()
    {
        if (m_serverHarvest != null)
        {
            // Fragments come only from the server harvest, when its type is MYSTERIOUS_FRAGMENT or
            // museum.
            if (m_serverHarvest.GetHarvestResourceType() == TagEnum.MYSTERIOUS_FRAGMENT 
                || m_serverHarvest.GetHarvestResourceType() == TagEnum.museum)
                return m_serverHarvest.GetHarvestResourceAvailable();
        }
        return 0;
    }

    public int GetFragmentCap()
    {
        if (m_serverHarvest != null)
        {
            if (m_serverHarvest.GetHarvestResourceType() == TagEnum.MYSTERIOUS_FRAGMENT 
                || m_serverHarvest.GetHarvestResourceType() == TagEnum.museum)
                return m_serverHarvest.GetMaxResourceAmount();
        }
        return 0;
    }
    public double GetTimeUntilCap()
    {
        // A harvest of one of these six types answers first. A harvest of any other type falls
        // through to the server harvest, whose type is not checked, and -1 means neither applies.
        if (m_harvest != null && (m_harvest.GetHarvestResourceType() == TagEnum.food_mine 
            || m_harvest.GetHarvestResourceType() == TagEnum.caravan 
            || m_harvest.GetHarvestResourceType() == TagEnum.oil_mine 
            ||  m_harvest.GetHarvestResourceType() == TagEnum.GOLD
            ||  m_harvest.GetHarvestResourceType() == TagEnum.FOOD 
            ||  m_harvest.GetHarvestResourceType() == TagEnum.OIL ))
        {
            return m_harvest.GetTimeUntilCap();
        }
        if(m_serverHarvest != null)
        {
            return m_serverHarvest.GetTimeUntilCap();
        }
        return -1;
    }
    public int GetGoldAvailableInContainer()
    {
        // The container getters read m_stats through GetResourceAvailable, not the container
        // component, so they return the stat value for any entity.
        return GetGoldAvailable();
    }
    public int GetFoodAvailableInContainer()
    {
        return GetFoodAvailable();
    }
    public int GetOilAvailableInContainer()
    {
        return GetOilAvailable();
    }

    public int GetAvailableBattleRoadResources(TagEnum type)
    {
        // Road loot is separate from GetAvailableBattleResources; only entities with a road-loot
        // component report a non-zero amount.
        if(m_roadLoot != null)
        {
            return m_roadLoot.GetAvailableBattleResources(type);
        }
        return 0;
        
    }

    public StatsHelper2 GetMaxStats()
    {
        return m_maxStats;
    }
    public StatsHelper2 GetStats()
    {
        return m_stats;
    }
    #endregion

    //----------------------------------------------------
    //--Simulation Resource Data----------------------
    #region Simulation Resource Data
    public int GetGoldAvailable()
    {
        // These read m_stats by resource key through GetResourceAvailable.
        return GetResourceAvailable(TagEnum.GOLD);
    }
    public int GetFoodAvailable()
    {
        return GetResourceAvailable(TagEnum.FOOD);
    }
    public int GetOilAvailable()
    {
        return GetResourceAvailable(TagEnum.OIL);
    }
    #endregion
}
