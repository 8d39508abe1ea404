/*
 * Forwards entity lifecycle, job-timer, level-up, resource and display calls from the entity
 * controller to its optional component fields, and skips any component that is null.
 * OnAddedToSimulation and LevelUp fan out to every component present in a fixed order. The timer,
 * cost and display queries instead return the answer of the first component that matches, so the
 * order of their checks decides the result. LevelUp calls m_upgrade.LevelUp first and only then
 * refreshes the other components. For a town hall above level 1 it also runs the age-up sequence
 * in DoTownHallLevelUp. The PSC methods clamp stat changes against what is stored and against
 * capacity, and return whatever could not be applied.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;
using System.Reflection.Emit;
using System.Linq;
using com.adjust.sdk;

public partial class EntityController : MonoBehaviour
{  
	/// <summary>
	/// debugC takes the counter's value before the increment, so each entity records the value
	/// count held when it was added. After that the per-type count is bumped and InSimulation is
	/// set, and only then are the component hooks called in the order below.
	/// </summary>
	public void OnAddedToSimulation() {
		debugC = count;
		count++;
		AddCountByType(entityId);
		InSimulation = true;
		//states
		isobody.OnAddedToSimulation ();
		m_tag.OnAddedToSimulation();
		display.OnAddedToSimulation();
		if (m_upgrade != null) {
			m_upgrade.OnAddedToSimulation();
		}
		if (m_decoration != null) {
			m_decoration.OnAddedToSimulation();
		}
		if (m_fauna != null) {
			m_fauna.OnAddedToSimulation();
		}
		if (m_gate != null) {
			m_gate.OnAddedToSimulation();
		}
		if (m_wall != null) {
			m_wall.OnAddedToSimulation();
		}
		if (m_ageDisplay != null) {
			m_ageDisplay.OnAddedToSimulation();
		}
		if (m_wonder != null) {
			m_wonder.OnAddedToSimulation();		
		}	
		if (m_defenderFactory != null) {
			m_defenderFactory.OnAddedToSimulation();		
		}
		if (m_building != null) {
			m_building.OnAddedToSimulation();		
		}		
		if (m_allianceGate != null) {
			m_allianceGate.OnAddedToSimulation();		
		}
		if (m_embassy != null) {
			m_embassy.OnAddedToSimulation();		
		}
		if (m_road != null) {
			m_road.OnAddedToSimulation();		
		}
		if (m_debris != null) {
			m_debris.OnAddedToSimulation();		
		}
		if (m_garrisonedDefender != null) {
			m_garrisonedDefender.OnAddedToSimulation();
		}
		if (m_goldMine != null) {
			m_goldMine.OnAddedToSimulation();
		}
		if (m_goodyHut != null) {
			m_goodyHut.OnAddedToSimulation();
		}
		if (m_goodyCamp != null) {
			m_goodyCamp.OnAddedToSimulation();		
		}
		if (m_huntable != null) {
			m_huntable.OnAddedToSimulation();		
		}
		if (m_troop != null) {
			m_troop.OnAddedToSimulation();		
		}
		if (m_gatherable != null) {
			m_gatherable.OnAddedToSimulation();		
		}
		if (m_citizenHome != null) {
			m_citizenHome.OnAddedToSimulation();		
		}
		if (m_replaceOnBuilt != null) {
			m_replaceOnBuilt.OnAddedToSimulation();		
		}		
		if (m_ammoBar != null) {
			m_ammoBar.OnAddedToSimulation();		
		}
		if (m_tollCollector != null) {
			m_tollCollector.OnAddedToSimulation();		
		}
		if (m_rotatingShooter != null) {
			m_rotatingShooter.OnAddedToSimulation();		
		}
		if (m_trap != null) {
			m_trap.OnAddedToSimulation();		
		}
		if (m_cannon != null) {
			m_cannon.OnAddedToSimulation();		
		}		
		if (m_doDamageAoE != null) {
			m_doDamageAoE.OnAddedToSimulation();		
		}	
		if (m_boost != null) {
			m_boost.OnAddedToSimulation();		
		}
		if (m_caravanLoot != null) {
			m_caravanLoot.OnAddedToSimulation();		
		}
		if (m_troopCamp != null) {
			m_troopCamp.OnAddedToSimulation();
		}
		if (m_donatedTroopsMarker != null) {
			m_donatedTroopsMarker.OnAddedToSimulation();
		}
		if (m_mercenaryArmyMarker != null) {
			m_mercenaryArmyMarker.OnAddedToSimulation();		
		}
        if (m_terraCottaArmyMarker != null)
        {
            m_terraCottaArmyMarker.OnAddedToSimulation();
        }
        if (m_summonArmyMarker != null) {
            m_summonArmyMarker.OnAddedToSimulation();
        }
        if (m_general != null) {
			m_general.OnAddedToSimulation();		
		}
		if (m_generalDefender != null) {
			m_generalDefender.OnAddedToSimulation();		
		}	
		if (m_spellMarker != null) {
			m_spellMarker.OnAddedToSimulation();		
		}	
		if (m_donatedDefenders != null) {
			m_donatedDefenders.OnAddedToSimulation();		
		}	
		if (m_heal != null) {
			m_heal.OnAddedToSimulation();
		}	
		if (m_leagueBoat != null) {
			m_leagueBoat.OnAddedToSimulation();	
		}	
		if (m_leagueDock != null) {
			m_leagueDock.OnAddedToSimulation();
		}	
		if (m_turtleShip != null) {
			m_turtleShip.OnAddedToSimulation();		
		}	
		if (m_university != null) {
			m_university.OnAddedToSimulation();		
		}	
		if (m_museum != null) {
			m_museum.OnAddedToSimulation();		
		}
		if (m_expeditionBoat != null) {
			m_expeditionBoat.OnAddedToSimulation();
		}	
		if (m_crownPassBoat != null) {
			m_crownPassBoat.OnAddedToSimulation();
		}
		if (m_crownPassBoatContainer != null) {
			m_crownPassBoatContainer.OnAddedToSimulation();
		}
		if (m_hiddenObject != null) {
			m_hiddenObject.OnAddedToSimulation();
		}	
		if (m_mongolGeneral != null) {
			m_mongolGeneral.OnAddedToSimulation();		
		}
		if (m_troopZone != null) {
			m_troopZone.OnAddedToSimulation();
		}
		if (m_emissary != null) {
			m_emissary.OnAddedToSimulation();
		}
		if (m_ninjaCamp != null) {
			m_ninjaCamp.OnAddedToSimulation();
		}	

		if (m_eventGeneralBuilding != null) {
			m_eventGeneralBuilding.OnAddedToSimulation();
		}	
		if (m_eventPresentWorkshop != null) {
			m_eventPresentWorkshop.OnAddedToSimulation();
		}	
		if (m_eventPresentWorkshopV2 != null) {
			m_eventPresentWorkshopV2.OnAddedToSimulation();
		}	
		if (m_eventSpellFactory != null) {
			m_eventSpellFactory.OnAddedToSimulation();
		}	
		if (m_eventHarvest != null) {
			m_eventHarvest.OnAddedToSimulation();
		}
		if (m_library != null)
		{
			m_library.OnAddedToSimulation();
		}
		if (m_trade != null)
		{
			m_trade.OnAddedToSimulation();
		}	
		if (m_decoyTroopHelper != null)
		{
			m_decoyTroopHelper.OnAddedToSimulation();
		}
		if (m_activation != null)
		{
			m_activation.OnAddedToSimulation();
		}
		if (m_troopSpellContainer != null)
		{
			m_troopSpellContainer.OnAddedToSimulation();
		}
		if (m_travelingMerchant != null)
		{
			m_travelingMerchant.OnAddedToSimulation();
		}
		if (m_threat != null) {
			m_threat.OnAddedToSimulation ();
		}
		if (m_supplyDrop != null) {
			m_supplyDrop.OnAddedToSimulation();
		}
		if (m_decoyTrap != null) {
			m_decoyTrap.OnAddToSimulation();
		}
		if (m_crownDock != null) {
			m_crownDock.OnAddedToSimulation();
		}

		// Gold mines get the market glow only when added while the game is in attack state. In
		// other states this particle is never started from here.
		if (entityId == TagEnum.gold_mine && Main.GetInstance().IsInAttackState()) {
			PlayParticle(TagEnum.market_glow);
		}
		if (entityId == TagEnum.caravan_loot) {
			SetEntityColor(GlobalVars.BadGuyColor);
		}
		// The implicit bool test on the Unity object is false when the graphic is unassigned. The
		// radius scale is range divided by 3.5: a range of 7 gives x and y scale 2, and z stays 1.
		if (m_rangeRadiusGraphic) {
			m_rangeRadiusGraphic.transform.localScale = new Vector3(GetRange()/3.5f, GetRange()/3.5f, 1);
		}
	}

	/// <summary>
	/// This is a separate second pass after the add hooks, and only the building component takes
	/// part in it.
	/// </summary>
	public void OnPostAddedToSimulation() {
		if (m_building != null) {
			m_building.OnPostAddedToSimulation();		
		}
	}

	public void DoDamageEffect(float damageAmount) {		
		if (m_harvest != null) {
			m_harvest.DoDamageEffect(damageAmount);
		}

	}
	
	/// <summary>
	/// Only expansions have a job start time. Every other entity reports 0.
	/// </summary>
	public double GetJobStartTime() {
		if (m_expansion != null) {
			return m_expansion.GetJobStartTime();
		}
		return 0;
	}

	public double GetJobTimeLeftAll() {
		if (m_university != null) {
			return m_university.GetResearchTimeLeftAll();
		}

		return 0;
	}

	/// <summary>
	/// The first branch that matches wins, so the order of these checks decides what is reported.
	/// For example, a troop factory that is not upgrading returns its queue time even though it
	/// also has m_upgrade. While it is upgrading, it falls through to the m_upgrade branch. If
	/// nothing matches, the result is 0.
	/// </summary>
	public double GetJobTimeLeft() {
		if (m_troopFactory != null && !IsUpgrading()) {
			return m_troopFactory.GetRemainingTimeInQueuesTilCapacity();
		}

		if (m_armory != null && IsResearching()) {
			return m_armory.GetResearchTimeLeft();
		}

		if (m_university != null && IsResearching()) {
			return m_university.GetResearchTimeLeft();
		}

		if (m_spellResearch != null && IsResearching())
		{
			return m_spellResearch.GetResearchTimeLeft();
		}
		
		if (m_spellFactory != null && !IsUpgrading())
		{
			return m_spellFactory.GetRemainingTimeInQueuesTilCapacity();
		}

		if (m_library != null && !IsUpgrading()) {
			return m_library.GetResearchTimeLeft();
		}

		if (m_port != null && !IsUpgrading()) {
			return m_port.GetExpeditionTimeLeft();
		}

		// Event spell factories and crown docks return here whether or not they are upgrading, so
		// the m_upgrade timer below is never reached for them.
		if (m_eventSpellFactory != null) {
			return m_eventSpellFactory.GetRegenTimeLeft();
		}

		if (m_crownDock != null)
		{
			return m_crownDock.GetTimeUntilNextClaim();
		}

		// Entities with m_eventBuilding skip the upgrade timer and fall through to the later
		// component checks.
		if (m_upgrade != null && m_eventBuilding == null) {
			return m_upgrade.GetJobTimeLeft();
		} else if (m_debris != null) {
			return m_debris.GetJobTimeLeft();
		} else if (m_expansion != null) {
			return m_expansion.GetJobTimeLeft();
		} else if (m_goldMine != null) {
			return m_goldMine.GetJobTimeLeft();
		} else if (m_goodyHut != null) {
			return m_goodyHut.GetJobTimeLeft();
		} else if (m_goodyCamp != null) {
			return m_goodyCamp.GetJobTimeLeft();
		} else if (m_huntable != null) {
			return m_huntable.GetJobTimeLeft();
		} else if (m_wonder != null) {
			return m_wonder.GetJobTimeLeft();
		} else if (m_gatherable != null) {
			return m_gatherable.GetJobTimeLeft();
		} else if (m_citizen != null && m_citizen.Target != null) {
			return m_citizen.Target.GetJobTimeLeft();
		}

		return 0;
	}
	
	/// <summary>
	/// Only the first present component among upgrade, wonder, expansion and armory is asked, so an
	/// entity with m_upgrade never consults the others.
	/// </summary>
	public bool HasTimeScale(){
		if (m_upgrade != null) {
			return m_upgrade.HasTimeScale();
		} else if (m_wonder != null) {
			return m_wonder.HasTimeScale();
		} else if (m_expansion != null) {
			return m_expansion.HasTimeScale();
		} else if (m_armory != null) {
			return m_armory.HasTimeScale();
		}
		return false;
	}

	public bool HasArmoryTimeScale(TagEnum type) {
		if (m_armory != null)
		{
			return m_armory.HasTimeScale(type);
		}
		return false;
	}

	public bool HasArmoryTimeScale(bool firstSlot) {
		if (m_armory != null)
		{
			return m_armory.HasTimeScale(firstSlot);
		}
		return false;
	}

	/// <summary>
	/// Gives the per-slot armory research time. It is 0 unless an armory is present and
	/// IsResearching is true.
	/// </summary>
	public double GetJobTimeLeftArmory(bool firstSlot) {
		if (m_armory != null && IsResearching())
		{
			return m_armory.GetResearchTimeLeft(firstSlot);
		}
		return 0;
	}

	/// <summary>
	/// Same slot lookup for the library, gated on IsResearching in the same way.
	/// </summary>
	public double GetJobTimeLeftLibrary(bool firstSlot) {
		if (m_library != null && IsResearching())
		{
			return m_library.GetResearchTimeLeft(firstSlot);
		}
		return 0;
	}

	/// <summary>
	/// Only huntables have a harvest timer. Every other entity reports 0.
	/// </summary>
	public double GetHarvestTimeLeft() {
		if (m_huntable != null)
			return m_huntable.GetHarvestTimeLeft();
		return 0;
	}

	/// <summary>
	/// Applies the same delta to each of upgrade, wonder and expansion that is present. A negative
	/// delta shortens the remaining time, as ApplyAllianceHelpSpeedup uses it.
	/// </summary>
	public void UpdateJobTime(double delta) {
		if (m_upgrade != null) {
			m_upgrade.UpdateJobTime(delta);
		}
		if (m_wonder != null) {
			m_wonder.UpdateJobTime(delta);
		}
		if (m_expansion != null) {
			m_expansion.UpdateJobTime(delta);
		}
	}

	/// <summary>
	/// Passes the same visibility flag to every harvest-style component present, so several of them
	/// can be toggled by one call.
	/// </summary>
	public void SetHideGuitarPick(bool yesno) {
		if (m_tollCollector != null) {
			m_tollCollector.SetHideGuitarPick(yesno);
		}
		if (m_harvest != null) {
			m_harvest.SetHideGuitarPick(yesno);
		}
		if (m_serverHarvest != null) {
			m_serverHarvest.SetHideGuitarPick(yesno);
		}
		if (m_museum != null) {
			m_museum.SetHideGuitarPick(yesno);
		}
		if (m_vault != null) {
			m_vault.SetHideGuitarPick(yesno);
		}
	}

	/// <summary>
	/// The museum's presence only gates the check. The artifact count itself is read from pm.sm,
	/// not from the museum component.
	/// </summary>
	public bool HasUpgradedArtifacts()
	{
		if (m_museum != null) {
			return pm.sm.GetUpgradedArtifacts().Count > 0;
		}
		return false;
	}

	/// <summary>
	/// The speedup is a fraction of the whole job, not of the time left. With a percentage of 0.1
	/// and a total job time of 3600, updateTime is 360, and UpdateJobTime(-360) takes 360 off each
	/// present timer. Nothing happens unless IsUpgrading is true.
	/// </summary>
	public void ApplyAllianceHelpSpeedup() {
		if (IsUpgrading()) {
			double updateTime = GlobalVars.AllianceSpeedUpPercentage * GetJobTimeTotal();
			UpdateJobTime(-updateTime);
		}
	}

	/// <summary>
	/// The tend methods do nothing without m_tend, and GetNumTends then reports 0.
	/// </summary>
	public void ResetTends() {
		if (m_tend != null) {
			m_tend.ResetTends();
		}
	}

	public int GetNumTends() {
		if (m_tend != null) {
			return m_tend.GetNumTends();
		}
		return 0;
	}

	public void AddTend() {
		if (m_tend != null) {
			m_tend.AddTend();
		}
	}


	/// <summary>
	/// Reached from LevelUp after m_upgrade.LevelUp has run, so m_upgrade.level is read here
	/// without a null check. The method updates player attributes, effects, the shield, rails,
	/// analytics and notifications for the reached age.
	/// </summary>
	private void DoTownHallLevelUp() {
		// The music fades back in only from the age-up clip's completion callback. With sound off,
		// neither fade runs, so the music is never left faded out.
		if (AudioMgr.SoundEnabled) {
			AudioMgr.FadeOutMusic();
			AudioMgr.Play(TagEnum.age_up, delegate() {
				AudioMgr.FadeInMusic();
			});
		}

		string ageValue = m_upgrade.level.ToString();
		// The age is stored as a string under the "AGE" player attribute.
		pm.attribs.attribs["AGE"] = ageValue;

		GlobalMessage.AgeUp(m_upgrade.level);

		Main.GetInstance().RefreshNationSpecificDisplays();

		// Every entity in the simulation, not just this town hall, drops its cached values after
		// the age changes.
		foreach (EntityController other in Main.GetInstance().GetObjectsInSimulation()) {
			other.InvalidateCaches();
		}

		// Each citizen plays the celebrate animation with a time of 5, and one celebrate sound is
		// triggered per citizen.
		List<EntityController> citizens = Main.GetInstance().tagQuery.Get(TagEnum.citizen);
		foreach (EntityController c in citizens) {
			c.DoInteruptingAnimation(TagEnum.celebrate, 5);
			AudioMgr.Play(TagEnum.citizen, AudioClipAction.Celebrate);
		}
		ParticleEffectsMgr.instance.Play(TagEnum.ageUp, this);
		ParticleEffectsMgr.instance.Play(TagEnum.fireworks, this);
		AudioMgr.Play(TagEnum.fireworks);

		// Every citizen home also gets the age-up and fireworks particles, in addition to the town
		// hall itself.
		List<EntityController> citizenHomes = Main.GetInstance().tagQuery.Get(TagEnum.citizen_home);
		foreach (EntityController ch in citizenHomes) {
			ParticleEffectsMgr.instance.Play(TagEnum.ageUp, ch);
			ParticleEffectsMgr.instance.Play(TagEnum.fireworks, ch);
		}

		// Age 3 starts the new-player shield. The end time is the unwarped current time plus the
		// treaty length: a current time of 1000 and a length of 259200 give 260200. The same value
		// is saved through PlayerStatusQuery and pushed to the HUD.
		if (m_upgrade.level == 3) {
			// set shield
			PlayerStatusModel psModel = Main.GetInstance().player.GetPlayerStatusModel();
			double treatyTime = PeaceTreatyConfig.Get(TagEnum.treaty_new_player).GetTreatyLength(pm);
			double endTime = Main.getUnwarpedTime() + treatyTime;
			psModel.shieldEndTime = endTime;
			PlayerStatusQuery.Update(psModel);
			Analytics.Platform.ShieldEvent("on", "initial", treatyTime, null);
			Main.GetInstance().ResetLeagueSprite();

			HudWinController hudWin = WinMgr.GetInstance().hudWin;
			hudWin.SetShieldEndTime(psModel.shieldEndTime);
			hudWin.UpdateButtons();

			// The peace treaty rail starts only when no rail is currently running.
			if (RailsMgr.Instance.RailId == null) {
				RailsMgr.Instance.Go("peace_treaty");
			}
			// The map editor FTUE is scheduled through this flag whether or not the rail started.
			m_scheduleMapEditorFTUE = true;
			Main.GetInstance().EnsureIndustrialBlessing();
			Main.GetInstance().CheckDockOnBlob();
			Adjust.trackEvent(new AdjustEvent("ADJUST_EVENT_TOKEN_AGE_3")); // Age up 3 (Adjust)
		}

		// At age 4 only the HUD buttons are refreshed here. The age-4 tracking event is sent
		// further down.
		if (m_upgrade.level == 4) {
			WinMgr.GetInstance().hudWin.UpdateButtons();
		}

		// At the nation-change age, the revolution rail starts at once only if no rail is running
		// and there is no age-up deal config. Otherwise it is deferred through
		// m_scheduleRevolutionFTUE.
		if (m_upgrade.level == GlobalVars.NATION_CHANGE_AGE) {
			if (RailsMgr.Instance.RailId == null && Main.gameConfig.ageUpDealConfig == null) {
				RailsMgr.Instance.Go("revolution_button");
			}
			else {
				m_scheduleRevolutionFTUE = true;
			}
		}

		pm.EnableAllStoreNotifications();

		// The lifetime age_up stat is set to the current level rather than incremented, so it
		// always equals the age reached.
		QuestMgr.SetLifetimeStat(TagEnum.age_up, GetLevel());
		Analytics.Platform.UserEvent(TagEnum.event_ageup);
		SocialNetworkMgr.instance.LogEventFacebook(TagEnum.event_ageup.ToString(), GetLevel());

		// The unseen battle notification count is raised only when it is at zero or below.
		// Repeated age-ups during the event therefore do not stack it.
		if (GlobalVars.CTW_EVENTS_ENABLED && GlobalVars.CTW_EVENT_ACTIVE && 
				Main.GetInstance().campaignMgr.GetCTWEventMgr().DoesPlayerMeetAgeRequirement(this.pm) && this.pm.GetUnseenBattleNotifs() <= 0) {
			this.pm.IncrementUnseenBattleNotifs();
		}

		// The rerate prompt is requested on every age-up past age 4.
		if (m_upgrade.level > 4) {
			Main.GetInstance().RerateApp();
		}

		#region Age up ADJUST!!!!!

		// Only the listed ages send a tracking event in this region. Age 3 sends its event in the
		// shield block above, and any other age sends none.
		if (m_upgrade.level == 7) { // Age up 7 (Adjust)
			Adjust.trackEvent(new AdjustEvent("ADJUST_EVENT_TOKEN_AGE_7"));
		}
		if (m_upgrade.level == 8) { // Age up 8 (Adjust)
			Adjust.trackEvent(new AdjustEvent("ADJUST_EVENT_TOKEN_AGE_8"));
		}
		if (m_upgrade.level == 11) { // Age up 11 (Adjust)
			Adjust.trackEvent(new AdjustEvent("ADJUST_EVENT_TOKEN_AGE_11"));
		}
		if (m_upgrade.level == 4) { // Age up 4 (Adjust)
			Adjust.trackEvent(new AdjustEvent("ADJUST_EVENT_TOKEN_AGE_4"));
		}
		if (m_upgrade.level == 5) { // Age up 5 (Adjust)
			Adjust.trackEvent(new AdjustEvent("ADJUST_EVENT_TOKEN_AGE_5"));
		}
		if (m_upgrade.level == 6) { // Age up 6 (Adjust)
			Adjust.trackEvent(new AdjustEvent("ADJUST_EVENT_TOKEN_AGE_6"));
		}
		if (m_upgrade.level == 9) { // Age up 9 (Adjust)
			Adjust.trackEvent(new AdjustEvent("ADJUST_EVENT_TOKEN_AGE_9"));
		}
		if (m_upgrade.level == 10) { // Age up 10 (Adjust)
			Adjust.trackEvent(new AdjustEvent("ADJUST_EVENT_TOKEN_AGE_10"));
		}
		if (m_upgrade.level == 12) { // Age up 12 (Adjust)
			Adjust.trackEvent(new AdjustEvent("ADJUST_EVENT_TOKEN_AGE_12"));
		}
		if (m_upgrade.level == 13) { // Age up 13 (Adjust)
			Adjust.trackEvent(new AdjustEvent("ADJUST_EVENT_TOKEN_AGE_13"));
		}
		#endregion
	}

	/// <summary>
	/// Does nothing for entities without a trap.
	/// </summary>
	public void RecalculateRearmCost() {
		if (m_trap != null) {
			m_trap.RecalculateRearmCost();
		}	
	}

	/// <summary>
	/// Sets the attackMode field and passes the flag on to the troop.
	/// </summary>
	public void SetAttackMode(bool onOff) {
		attackMode = onOff;
		if (m_troop != null) {
			m_troop.SetAttackMode(onOff);
		}
	}
	
	/// <summary>
	/// Unlike SetAttackMode, this keeps no flag on the controller. It only forwards to the troop,
	/// if one exists.
	/// </summary>
	public void SetHomeMode(bool onOff) {
		if (m_troop != null) {
			m_troop.SetHomeMode(onOff);
		}
	}
	
	/// <summary>
	/// Sets only the controller's flag. The troop component is not told, unlike with SetAttackMode.
	/// </summary>
	public void OnAttackModeInit() {
		attackMode = true;
	}

	public void SetCanSurvive(bool canSurvive) {
		if (m_troop != null) {
			m_troop.SetCanSurvive(canSurvive);
		}
	}

	/// <summary>
	/// Entities without a troop report that they cannot survive.
	/// </summary>
	public bool CanSurvive() {
		if (m_troop != null) {
			return m_troop.CanSurvive();
		}
		return false;
	}

	/// <summary>
	/// </summary>
	/// <param name="instantUpgrade">Instant upgrade.</param>
	/// <param name="useAlternateResource">Pays alternate resource cost.</param>
	/// <param name="doRebate">Rebate resources that were not spent (like when using cheat leveling).</param>
	/// <param name="ignoreSelection">Calls select on itself. Used when upgrading units in training for queue buildings.</param>
	/// <param name="savePlayerState">If set to <c>true</c> save player state.</param>
	public void LevelUp(bool instantUpgrade = false, bool useAlternateResource = false, bool doRebate = true, bool ignoreSelection = false, bool savePlayerState = true) {
		if (m_upgrade != null) {
			m_upgrade.LevelUp(useAlternateResource, doRebate, ignoreSelection);
		}
		if (m_gate != null) {
			m_gate.LevelUp();
		}
		if (m_wall != null) {
			m_wall.LevelUp();
		}
		// The building's health is refilled on every level-up.
		if (m_building != null) {
			m_building.FillHealth();
		}
		if (m_garrisonedDefender != null) {
			m_garrisonedDefender.OnLevelUp();
		}
		if (m_road != null) {
			m_road.OnLevelUp();
		}
		if (m_harvest != null) {
			m_harvest.ResetHarvestTime();
		}
		if (m_serverHarvest != null)
		{
			m_serverHarvest.OnLevelUp();
		}
		if (m_museum != null)
		{
			m_museum.OnLevelUp();
		}
		// m_selectedInfo is used without a null check. Selecting again while already selected
		// refreshes the selection UI for the new level, including the expand selection if present.
		if (m_selectedInfo.IsSelected()) {
			m_selectedInfo.Select();
			if ( m_expandSelection != null) {
				m_expandSelection.Select();			
			}
		}
		if (m_embassy != null) {
			m_embassy.OnLevelUp();		
		}
		if (m_port != null) {
			m_port.OnLevelUp(instantUpgrade);
		}
		// The GetLevel() > 1 guard keeps a level-1 town hall out of the age-up sequence.
		if (m_tag.HasTag(TagEnum.town_hall) && GetLevel() > 1)
		{
			DoTownHallLevelUp();
		}
		if (m_trap != null) {
			m_trap.RecalculateAllRearmCost();
		}
		if (m_troopSpellContainer != null)
		{
			m_troopSpellContainer.OnLevelUp();
		}
		// The special-deal refresh and the FTUE and rail handling happen only at a peaceful home.
		// Elsewhere the level-up ends after the component updates above.
		if (Main.GetInstance().IsAtPeacefulHome()) {
			SpecialDealMgr.instance.refreshSpecialDealsFlag = true;
			if (!RailsMgr.Instance.IsEnabled())
			{
                //because we always put "go here" rail on building buttons so when the rails is disabled, clear it
                bool hideArrow = false;
	            //Start Special Level Ups
	            if (GetLevel() == 1 && Main.GetInstance().GetNumInSimulationAndQueue(entityId) == 1) {
					ReadyFTUE ();
	            }
	            if (m_ftue != null) {
	                // A level FTUE plays only if the config lists the new level and no other
	                // entity with the same id is already at that level or higher. For example,
	                // with two of a building and one already at 3, raising the other to 3 shows
	                // nothing, while reaching 4 does, if 4 is listed.
	                if (m_ftue.Config().levelFtues.ContainsKey(GetLevel()) )
	                {
	                    bool hasAnotherInSim = false;
	                    foreach (EntityController g in Main.GetInstance().tagQuery.Get(entityId))
	                    {
	                        if (g != this && g.GetLevel() >= GetLevel())
	                        {
	                            hasAnotherInSim = true;
	                        }
	                    }
	                    if (!hasAnotherInSim) {
							ReadyFTUE ();
						}
	                }
	            }
				if (m_tag.HasTag(TagEnum.road)) {
					if (GetLevel() == 1) {
						// The road rail starts only when a level-1 road is built and the lifetime
						// purchase_road stat is exactly 10.
						if (pm.GetLifetimeQuestStat(TagEnum.purchase_road) == 10) {
							RailsMgr.Instance.Go("road");
							hideArrow = true;
						}
					}
				}
			    // The achieve-goals window is hidden only when the road rail was just started.
			    if (hideArrow && WinMgr.GetInstance().IsAchieveGoalsWinActive()) {
			        WinMgr.GetInstance().HideAchieveGoalsWin();
			    }
            }
			
			// The first command post reaching level 1 opts the player into world war combat on the
			// server. The callback then sets the local preference and sends the opt-in analytics
			// event.
			if (entityId == TagEnum.command_post) {
				if (GetLevel() == 1) {
					if (Main.GetInstance().tagQuery.Get(entityId).Count == 1) {
						Main.GetInstance().GetServer().SetWorldWarCombatantPreference(pm.GetClanId2(), pm.GetPlayerID().id, true, (success) => {
							pm.SetWorldWarPreference(true);
							Analytics.GetEvent<WarUserEvent>().PlayerOptIn();
						});
					}
				}
			}

            // The player model is saved only at a peaceful home and only when the caller asks for
            // it.
            if (savePlayerState)
            {
                Main.GetInstance().SavePlayerModel();
            }
            
        }
    }

	public void SetNonPersistentItemStats(int level) {
		if (m_upgrade != null) {
			m_upgrade.SetNonPersistentItemStats(level);
		}
	}

	/// <summary>
	/// The upgrade getters below return 0 or TagEnum.NULL for entities without m_upgrade.
	/// </summary>
	public float GetUpgradeTime() {
		if (m_upgrade != null) {
			return m_upgrade.GetUpgradeTime();
		}
		return 0;
	}
	
	public TagEnum GetUpgradeType() {
		if (m_upgrade != null) {
			return m_upgrade.GetUpgradeType();
		}
		return TagEnum.NULL;
	}
	
	public int GetUpgradeAmount() {
		if (m_upgrade != null) {
			return m_upgrade.GetUpgradeAmount();
		}
		return 0;
	}

	/// <summary>
	/// Get the resource cost with no discounts, etc. It is the "non-rebated" cost.
	/// </summary>
	public int GetOriginalCostAmount() {
		if (m_upgrade != null) {
			return m_upgrade.GetOriginalUpgradeAmount();
		}
		if (m_expansion != null) {
			return m_expansion.GetOriginalRampingCostAmount();
		}
		if (m_wonder != null) {
			return m_wonder.GetOriginalContributionAmount();
		}
		return 0;
	}

	/// <summary>
	/// Uses the same upgrade, expansion, wonder priority as GetOriginalCostAmount, so the discount
	/// always describes the same cost source.
	/// </summary>
	public int GetPercentDiscount() {
		if (m_upgrade != null) {
			return m_upgrade.GetUpgradePercentDiscount();
		}
		if (m_expansion != null) {
			return m_expansion.GetRampingCostPercentDiscount();
		}
		if (m_wonder != null) {
			return m_wonder.GetContributionPercentDiscount();
		}
		return 0;
	}
	
	public TagEnum GetAlternateUpgradeType() {
		if (m_upgrade != null) {
			return m_upgrade.GetAlternateUpgradeType();
		}
		return TagEnum.NULL;
	}
	
	public int GetAlternateUpgradeAmount() {
		if (m_upgrade != null) {
			return m_upgrade.GetAlternateUpgradeAmount();
		}
		return 0;
	}
	
	public int GetOriginalAlternateUpgradeAmount() {
		if (m_upgrade != null) {
			return m_upgrade.GetOriginalAlternateUpgradeAmount();			
		}
		return 0;
	}

	public int GetAlternatePercentDiscount() {
		if (m_upgrade != null) {
			return m_upgrade.GetAlternatePercentDiscount();
		}
		return 0;
	}

	/// <summary>
	/// Removes at most what is stored and returns the shortfall: with 30 available and 50
	/// requested, 30 are removed and 20 returned. The guard also returns 0, which looks the same as
	/// a full removal.
	/// </summary>
	public int PSCRemove(TagEnum statName, int amount) {
		if (m_upgrade == null && m_wonder == null) {
			Debug.Log("Trying to resource edit non upgrade/wonder");
			return 0;
		}
		int avail = m_stats.Get(statName);
		int amtToRemove = Mathf.Min(avail, amount);
		int leftOver = amount - amtToRemove;
		m_stats.Remove(statName, amtToRemove);
		return leftOver;
	}

	/// <summary>
	/// Adds only up to capacity and returns the overflow: with 80 available, a max of 100 and 50
	/// requested, 20 are added and 30 returned. Availability comes from GetResourceAvailable here,
	/// while PSCRemove reads m_stats directly.
	/// </summary>
	public int PSCAdd(TagEnum statName, int amount) {
		if (m_upgrade == null && m_wonder == null) {
			Debug.Log("Trying to resource edit non upgrade/wonder");
			return 0;
		}
		int avail = GetResourceAvailable(statName);
		int max = GetMaxResource(statName);
		int amtToAdd = Mathf.Min(amount, max - avail);
		int leftOver = amount - amtToAdd;
		m_stats.Add(statName, amtToAdd);
		return leftOver;
	}

	public int PSCGet(TagEnum statName) {
		if (m_upgrade == null && m_wonder == null) {
			Debug.Log("Trying to resource edit non upgrade/wonder");
			return 0;
		}
		return m_stats.Get(statName);
	}

	/// <summary>
	/// Sums the damage of every damage-dealing component present, so an entity with several such
	/// components reports their combined total.
	/// </summary>
	public float GetTotalDamageDealt() {
		float dmgDeal = 0;
		if (m_troop != null) {
			dmgDeal += m_troop.GetTotalDamageDealt();
		}
		if (m_cannon != null) {
			dmgDeal += m_cannon.GetTotalDamageDealt();
		}
		if (m_doDamageAoE != null) {
			dmgDeal += m_doDamageAoE.GetTotalDamageDealt();
			}
		if (m_defenderFactory != null)
		{
			dmgDeal += m_defenderFactory.GetTotalDamageDealt();
		}
		if (m_general != null) {
			dmgDeal += m_general.GetTotalDamageDealt();
		}
		if (m_generalDefender != null)
		{
			dmgDeal += m_generalDefender.GetTotalDamageDealt();
		}
		if (m_donatedDefenders != null)
		{
			dmgDeal += m_donatedDefenders.GetTotalDamageDealt();
		}
		if (m_trap != null) {
			dmgDeal += m_trap.GetTotalDamageDealt();
		}
		if (m_mongolGeneral != null) {
			dmgDeal += m_mongolGeneral.GetTotalDamageDealt();
		}

		return dmgDeal;
	}

	/// <summary>
	/// Counts cannon, area and trap damage only. Together with GetDefenderDamageDealt, it covers
	/// exactly the components summed in GetTotalDamageDealt, with none counted twice.
	/// </summary>
	public float GetBuildingDamageDealt() {
		float dmgDeal = 0;
		if (m_cannon != null) {
			dmgDeal += m_cannon.GetTotalDamageDealt();
		}
		if (m_doDamageAoE != null) {
			dmgDeal += m_doDamageAoE.GetTotalDamageDealt();
		}
		if (m_trap != null) {
			dmgDeal += m_trap.GetTotalDamageDealt();
		}
		return dmgDeal;
	}

	/// <summary>
	/// Counts troop, defender and general damage only, which is the part of the total not counted
	/// as building damage.
	/// </summary>
	public float GetDefenderDamageDealt() {
		float dmgDeal = 0;
		if (m_troop != null) {
			dmgDeal += m_troop.GetTotalDamageDealt();
		}
		if (m_defenderFactory != null)
		{
			dmgDeal += m_defenderFactory.GetTotalDamageDealt();
		}
		if (m_general != null) {
			dmgDeal += m_general.GetTotalDamageDealt();
		}
		if (m_generalDefender != null)
		{
			dmgDeal += m_generalDefender.GetTotalDamageDealt();
		}
		if (m_donatedDefenders != null)
		{
			dmgDeal += m_donatedDefenders.GetTotalDamageDealt();
		}
		if (m_mongolGeneral != null) {
			dmgDeal += m_mongolGeneral.GetTotalDamageDealt();
		}
		return dmgDeal;
	}

	public void DoInteruptingAnimation(TagEnum action, float time) {
		display.DoInteruptingAnimation(action, time);
	}

	public void DoInteruptingAnimation_FreezeAtEnd(TagEnum action, float time) {
		display.DoInteruptingAnimation_FreezeAtEnd(action, time);
	}

	public TagEnum GetLastDisplayStateAction() {
		return display.GetLastAction();
	}

	public void CancelInterruptingAnimation_EndWithCurrentAction() {
		display.CancelInterruptingAnimation_EndWithCurrentAction();
	}

	/// <summary>
	/// A NULL rotation becomes TagEnum.n. The action is stored in currentDisplayAction so
	/// UpdateDisplayState can reapply it later, and only rotating shooters use the rotation.
	/// </summary>
	public void ChangeDisplayState(TagEnum action, TagEnum rotation = TagEnum.NULL) {
		if (rotation == TagEnum.NULL) {
			rotation = TagEnum.n;
		}
		currentDisplayAction = action;

		UpdateDisplayState();
		
		if (m_rotatingShooter != null) {
			display.ChangeRotatingShooterDisplayState(action, rotation);
		}
	}
	
	
	/// <summary>
	/// The first matching component picks the display routine, so fauna take precedence over
	/// troops, and boats over tower troops. A troop carrying the troop tag uses the troop routine,
	/// and otherwise the defender routine. If nothing matches, the display is left unchanged.
	/// </summary>
	public void UpdateDisplayState()
	{
		using (new ScopeProfiler("EntityController.UpdateDisplayState"))
		{
		TagEnum action = currentDisplayAction;
	    
		if (m_fauna != null) {
			display.ChangeFaunaDisplayState(action);
		} else if (m_troop != null) {
			if (HasTag(TagEnum.troop)) {
				display.ChangeTroopDisplayState(action);
			} else {
				display.ChangeDefenderDisplayState(action);
			}
		} else if (m_caravan != null) {
			display.ChangeCaravanDisplayState(action);
		} else if (m_citizen != null) {
			display.ChangeCitizenDisplayState(action);
		} else if (m_emissary != null) {
			display.ChangeEmissaryDisplayState(action);
		} else if (m_leagueBoat != null) {
			display.ChangeLeagueBoatDisplayState(action);
		} else if (m_expeditionBoat != null) {
			display.ChangeExpeditionBoatDisplayState(action);
		} else if (m_crownPassBoat != null) {
			display.ChangeCrownPassBoatDisplayState(action);
		} else if (m_emissaryGuard != null) {
			display.ChangeEmissaryGuardDisplayState(action);
		} else if (IsTowerTroop()) {
			display.ChangeTowerTroopDisplayState(action);
		} else if (m_turtleShip != null) {
			display.ChangeTurtleShipDisplayState(action);
		}
		}
	}

	/// <summary>
	/// Entities that are not citizens report Male as a default.
	/// </summary>
	public TagEnum GetGender() {
		if (m_citizen != null) {
			return m_citizen.GetGender();
		} else {
			return TagEnum.Male;
		}
	}
}
