/*
 * Gives EntityController one front for finishing timed jobs early, applying speed-up consumables,
 * and reading or changing research, expeditions, groups, troops and spells. It does this by
 * forwarding each call to whichever optional component helper the entity holds. Most members test
 * their helper field for null and fall back to a neutral result such as false, 0, -1, null or an
 * empty list, so callers can query any entity without first checking its kind. The buy-through
 * entry points choose between time-warp handling, a gem-priced confirmation popup, or an immediate
 * finish; only the popup path defers the work into a callback. FinalFactoryCall assigns
 * identifiers, drawing from the player's pool at home and from running counters elsewhere.
 */
#pragma warning disable 0219
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using ExitGames.Diagnostics.Configuration;
using Loading;
using Server;

public partial class EntityController : MonoBehaviour {

	/// <summary>
	/// In time-warp mode, a job that passes IsFreeUnderFive, or any job while the rails manager is
	/// enabled, is finished directly; otherwise the game clock is warped forward by the job's
	/// remaining time instead. Outside time-warp, the finish waits on a yes/no popup only when the
	/// initial FTUE stat is positive and the buy-through cost is above zero, and the callback runs
	/// only after the player confirms. In every other case the job finishes at once.
	/// </summary>
	public void DoBuyThroughWithCallback(string title, string body, System.Action callback) {
		if (GlobalVars.timeWarpMode) {
			if (IsFreeUnderFive() || RailsMgr.Instance.IsEnabled()) {
				_DoBuyThrough();
			} else {
				Main.GetInstance().TimeWarp(GetJobTimeLeft());
			}
		} else if (pm.GetTotalStat(TagEnum.STAT_FTUE_INITIAL_FINISHED) > 0 && GetJobBuyThroughCost(0) > 0) {
			// The popup gets the remaining time less one as a float; for example, 120 seconds left
			// is passed as 119.
			WinMgr.GetInstance().ShowYesNoPopup(title, body, true, (float)GetJobTimeLeft() - 1, () =>
			{
				_DoBuyThrough();
				if (callback != null) {
					callback();
				}
			});
		} else {
			_DoBuyThrough();
		}
		// Runs on every branch, including the popup branch, so the selection is cleared as soon as
		// the popup has been requested.
		Main.GetInstance().inputHandler.DoUnselect(false);
	}

	/// <summary>
	/// Uses the same routing as DoBuyThroughWithCallback but finishes only the armory slot picked
	/// by firstSlot. Here the callback also runs after a finish that needs no popup. The time-warp
	/// branches do not invoke the callback at all.
	/// </summary>
	public void DoBuyThroughArmoryWithCallback(string title, string body, bool firstSlot, System.Action callback) {
		if (GlobalVars.timeWarpMode) {
			if (IsFreeUnderFive() || RailsMgr.Instance.IsEnabled()) {
				_DoBuyThroughArmory(firstSlot);
			} else {
				Main.GetInstance().TimeWarp(GetJobTimeLeft());
			}
		} else if (pm.GetTotalStat(TagEnum.STAT_FTUE_INITIAL_FINISHED) > 0 && GetJobBuyThroughCost(0) > 0) {
			WinMgr.GetInstance().ShowYesNoPopup(title, body, true, (float)GetJobTimeLeft() - 1, () =>
			{
				_DoBuyThroughArmory(firstSlot);
				if (callback != null) {
					callback();
				}
			});
		} else {
			_DoBuyThroughArmory(firstSlot);
			if (callback != null) {
				callback();
			}
		}
		Main.GetInstance().inputHandler.DoUnselect(false);
	}

	/// <summary>
	/// Returns null rather than an empty list when the entity has no university; the library and
	/// armory getters below follow the same rule.
	/// </summary>
	public List<int> GetCurrentSkillsBeingResearched() {
		if (m_university != null) {
			return m_university.GetCurrentSkillsBeingResearched();
		}
		return null;
	}

	public List<LibraryTech> GetResearchingLibraryTechs () {
		if (m_library != null) {
			return m_library.GetResearchingLibraryTechs ();
		}
		return null;
	}

	public List<TagEnum> GetResearchingArmoryTags()
	{
		if (m_armory != null)
		{
			return m_armory.GetResearchingArmoryTags();
		}
		return null;
	}

	/// <summary>
	/// Finishes every university research at once. The popup body shows the combined gem cost with
	/// digit delimiters and a gem icon, and m_university.DoBuyThroughAll is handed straight to the
	/// popup as its confirm action. An entity without a university only has its selection cleared.
	/// </summary>
	public void DoBuyThroughAll() {
		if (m_university != null) {
			if (pm.GetTotalStat(TagEnum.STAT_FTUE_INITIAL_FINISHED) > 0 && GetAllJobBuyThroughCost() > 0) {
				string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_finish_now");
				string body = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_finish_task"), NumericFormatter.ToDelimitedString(GetAllJobBuyThroughCost()), UIMarkup.GetResourceTextIcon(TagEnum.GEMS));
				WinMgr.GetInstance().ShowYesNoPopup(title, body, true, (float)GetJobTimeLeftAll() - 1, m_university.DoBuyThroughAll);
			} else {
				m_university.DoBuyThroughAll();
			}
		}
		Main.GetInstance().inputHandler.DoUnselect(false);
	}

	/// <summary>
	/// A result of zero means either no university or nothing to pay, and DoBuyThroughAll treats it
	/// as needing no popup.
	/// </summary>
	public int GetAllJobBuyThroughCost() {
		if (m_university != null) {
			return m_university.GetBuyThroughCostAll();
		}
		return 0;
	}

	public int GetAllCivilianCost() {
		if (m_university != null) {
			return m_university.GetAllCivilianCost();
		}
		return 0;
	}

	/// <summary>
	/// Finishes the research of a single master. The popup appears only when FTUE is finished, this
	/// master's cost is positive and shouldShowPopup is true, so passing false finishes even a paid
	/// job without confirmation. Unlike the other entry points, this one leaves the current
	/// selection untouched.
	/// </summary>
	public void DoBuyThroughByMaster(int masterId, bool shouldShowPopup = true) {
		if (m_university != null) {
			if (pm.GetTotalStat(TagEnum.STAT_FTUE_INITIAL_FINISHED) > 0 && GetUniversityBuyThroughCostByMaster(masterId) > 0 && shouldShowPopup) {
				string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_finish_now");
				string body = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_finish_task"), NumericFormatter.ToDelimitedString(GetUniversityBuyThroughCostByMaster(masterId)), UIMarkup.GetResourceTextIcon(TagEnum.GEMS));
				// The confirm action captures masterId, so the finish targets the master chosen
				// when the popup opened.
				WinMgr.GetInstance().ShowYesNoPopup(title, body, true, (float)GetUniversityJobTimeLeftByMaster(masterId) - 1, () =>
						{
							m_university.DoBuyThroughSingle(masterId);
						});
			} else {
				m_university.DoBuyThroughSingle(masterId);
			}
		}
	}

	public int GetUniversityBuyThroughCostByMaster(int masterId) {
		if (m_university != null) {
			return m_university.GetBuyThroughCostByMaster(masterId);
		}
		return 0;
	}

	/// <summary>
	/// Returns 0 when there is no university, which callers cannot tell apart from a finished
	/// research.
	/// </summary>
	public double GetUniversityJobTimeLeftByMaster(int masterId) {
		if (m_university != null) {
			return m_university.GetResearchTimeLeftByMaster(masterId);
		}

		return 0;
	}

	/// <summary>
	/// A uniqueId of -1 marks an entity with no id yet, and an id already set is kept. At the
	/// peaceful home, a fresh id comes from the player's pool. Elsewhere, m_awayUniqueId is
	/// post-incremented: if the counter holds 7, the entity takes 7 and the counter moves to 8.
	/// </summary>
	public void FinalFactoryCall() {
		if (Main.GetInstance().IsAtPeacefulHome() && uniqueId == -1) {
			uniqueId = pm.GetNewUniqueId();
		} else if (uniqueId == -1) {
			uniqueId = m_awayUniqueId++;
		}

		// Away from home, every entity except the expansion quadrant receives the next sequential
		// battleId. When battle or replay logging is on, that id is recorded as the entity enum's
		// text directly followed by the number, with no separator.
		if (!Main.GetInstance().IsAtPeacefulHome() && entityId != TagEnum.expansion_quadrant) {
			battleId = m_battleId++;
			if (Main.GetInstance().ShouldBattleLogData() || Main.GetInstance().ShouldReplayLogData()) {
				Main.GetInstance().replayTester.RecordReplayCall("battleIds", entityId + "" + battleId);
			}
		}

		// The upgrade helper's FinalFactory runs last, after both identifiers are settled.
		if (m_upgrade != null) {
			m_upgrade.FinalFactory();
		}
	}

	/// <summary>
	/// Skips confirmation and time-warp handling entirely. An entity with a university that is not
	/// upgrading finishes through DoBuyThroughByCitizens; an upgrading entity, or one with no
	/// university, goes through _DoBuyThrough.
	/// </summary>
	public void ForceBuyThrough() {
		if (m_university != null && !IsUpgrading()) {
			m_university.DoBuyThroughByCitizens();
		} else {
			_DoBuyThrough();
		}
	}

	public TroopFactoryHelper GetTroopFactoryHelper() {
		return m_troopFactory;
	}

	public SpellFactoryHelper GetSpellFactoryHelper() {
		return m_spellFactory;
	}

	/// <summary>
	/// Returns false for any entity without a troop factory.
	/// </summary>
	public bool CanHoldTroop(TagEnum type) {
		if (m_troopFactory != null) {
			return m_troopFactory.CanHoldTroop(type);
		}
		return false;
	}

	public void AddTroopTrainLifetimeStats(TagEnum type) {
		if (m_troopFactory != null) {
			m_troopFactory.AddTroopTrainLifetimeStats(type);
		}
	}

	/// <summary>
	/// Plays the buy-through sound before finishing anything. While upgrading, only the upgrade,
	/// wonder and expansion helpers are finished, and the show-me window's speed-up panel is
	/// refreshed if that window is open and its speed-up object is active.
	/// </summary>
	private void _DoBuyThrough() {
		AudioMgr.Play(TagEnum.buy_through);
		if (IsUpgrading()) {
			if (m_upgrade != null) {
				m_upgrade.DoJobBuyThrough();
			}
			if (m_wonder != null) {
				m_wonder.DoJobBuyThrough();
			}
			if (m_expansion != null) {
				m_expansion.DoJobBuyThrough();
			}
			if (WinMgr.GetInstance().IsShowMeActive() && WinMgr.GetInstance().showMeWin.speedUpActive.activeSelf) {
				WinMgr.GetInstance().showMeWin.UpdateSpeedUp(true, true);
			}
		} else {
			// When not upgrading, each present helper is finished in turn. Armory and university
			// are finished only while researching; the rest are finished unconditionally, so an
			// entity carrying several helpers completes all of their jobs in one call.
			if (m_armory != null && m_armory.IsResearching()) {
				m_armory.DoBuyThrough();
			} if (m_university != null && m_university.IsResearching()) {
				m_university.DoBuyThrough();
			}
			if (m_library != null) {
				m_library.DoBuyThrough(); 
			} if (m_troopFactory != null) {
				m_troopFactory.DoBuyThrough(string.Empty);
			} if (m_spellFactory != null) {
				m_spellFactory.DoBuyThrough(string.Empty);
			} if (m_fauna != null) {
				m_fauna.DoBuyThrough();
			} if (m_port != null) {
				m_port.DoBuyThrough();
			} if (m_debris != null) {
				m_debris.DoJobBuyThrough();
			} if (m_goldMine != null) {
				m_goldMine.DoJobBuyThrough();
			} if (m_goodyHut != null) {
				m_goodyHut.DoJobBuyThrough();
			} if (m_goodyCamp != null) {
				m_goodyCamp.DoJobBuyThrough();
			} if (m_huntable != null) {
				m_huntable.DoJobBuyThrough();
			} if (m_gatherable != null) {
				m_gatherable.DoJobBuyThrough();
			} if (m_eventSpellFactory != null) {
				m_eventSpellFactory.DoJobBuyThrough();
			}
		}
	}

	/// <summary>
	/// Does nothing while upgrading. Unlike _DoBuyThrough, it also acts when the armory has
	/// finished researching, and it targets only the slot chosen by firstSlot. No sound is played
	/// here.
	/// </summary>
	private void _DoBuyThroughArmory(bool firstSlot) {
		if (!IsUpgrading()) {
			if (m_armory != null) {
				if (m_armory.IsResearching() || m_armory.IsFinishedResearching()) {
					m_armory.DoBuyThrough(firstSlot);
				}
			}
		}
	}

	/// <summary>
	/// Library counterpart of _DoBuyThroughArmory; it acts only when the entity is not upgrading
	/// and the library is researching.
	/// </summary>
	private void _DoBuyThroughLibrary(bool firstSlot) {
		if (!IsUpgrading() && m_library != null && m_library.IsResearching()) {
			m_library.DoBuyThrough(firstSlot);
		}
	}

	/// <summary>
	/// The caller supplies the gem cost. A positive cost asks for confirmation and routes to
	/// _DoTrainingBuyThrough, which also refreshes the general UI; zero or less finishes training
	/// immediately without that refresh. Expects an entity with a troop factory, since
	/// m_troopFactory is used without a null test.
	/// </summary>
	public void DoTrainingBuyThrough(int buyoutCost) {
		if (buyoutCost > 0) {
			string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_finish_now");
			string body = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_finish_task"), NumericFormatter.ToDelimitedString(buyoutCost), UIMarkup.GetResourceTextIcon(TagEnum.GEMS));
			// The popup timing comes from GetResearchTimeLeft, less one.
			WinMgr.GetInstance().ShowYesNoPopup(title, body, true, GetResearchTimeLeft() - 1, _DoTrainingBuyThrough);
		} else {
			m_troopFactory.DoBuyThrough(string.Empty);
		}
	}

	private void _DoTrainingBuyThrough() {
		m_troopFactory.DoBuyThrough(string.Empty);
		WinMgr.GetInstance().UpdateGeneralUI();
	}

	/// <summary>
	/// Armory version of DoTrainingBuyThrough with the same split: a positive cost confirms first
	/// and refreshes the UI afterwards, otherwise it finishes directly. Expects an entity with an
	/// armory, since m_armory is used without a null test.
	/// </summary>
	public void DoResearchBuyThrough(int buyoutCost, System.Action noCallback = null) {
		if (buyoutCost > 0) {
			string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_finish_now");
			string body = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_finish_task"), NumericFormatter.ToDelimitedString(buyoutCost), UIMarkup.GetResourceTextIcon(TagEnum.GEMS));
			WinMgr.GetInstance().ShowYesNoPopup(title, body, true, GetResearchTimeLeft() - 1, _DoResearchBuyThrough);
		} else {
            m_armory.DoBuyThrough();
		}
	}

	private void _DoResearchBuyThrough() {
        m_armory.DoBuyThrough();
		WinMgr.GetInstance().UpdateGeneralUI();
	}

	/// <summary>
	/// Uses the same upgrading split as _DoBuyThrough, but calls the helpers' free variants on
	/// fewer helpers. While upgrading it handles the upgrade helper (passing doRebate) and the
	/// expansion helper. Otherwise it handles debris, gold mine, goody hut, huntable and
	/// gatherable. Research, factory, port and wonder jobs are not touched, and the sound plays
	/// either way.
	/// </summary>
	public void DoFreeBuyThrough(bool doRebate = true) {
		AudioMgr.Play(TagEnum.buy_through);
		if (IsUpgrading()) {
			if (m_upgrade != null) {
				m_upgrade.DoFreeBuyThrough(doRebate);
			}
			if (m_expansion != null) {
				m_expansion.DoFreeBuyThrough();
			}
		} else {
			if (m_debris != null) {
				m_debris.DoFreeBuyThrough();
			} if (m_goldMine != null) {
				m_goldMine.DoFreeBuyThrough();
			} if (m_goodyHut != null) {
				m_goodyHut.DoFreeBuyThrough();
			} if (m_huntable != null) {
				m_huntable.DoFreeBuyThrough();
			} if (m_gatherable != null) {
				m_gatherable.DoFreeBuyThrough();
			}
		}
	}

	/// <summary>
	/// Consumables reach only upgrade-type jobs. When the entity is not upgrading, the call is
	/// dropped and onComplete is not run from here. Each present helper among upgrade, wonder and
	/// expansion receives the same dictionary and callback.
	/// </summary>
	public void ApplySpeedUp(Dictionary<Consumable, int> consumables, System.Action onComplete) {
		if (IsUpgrading()) {
			if (m_upgrade != null) {
				m_upgrade.ApplySpeedUp(consumables, onComplete);
			}
			if (m_wonder != null) {
				m_wonder.ApplySpeedUp(consumables, onComplete);
			}
            if (m_expansion != null)
            {
                m_expansion.ApplySpeedUp(consumables, onComplete);
            }
        }
	}

	/// <summary>
	/// Forwards without an IsUpgrading check, unlike ApplySpeedUp, and leaves success and failure
	/// reporting to the upgrade helper's callbacks.
	/// </summary>
	public void ApplyUpgradeManual(Dictionary<Consumable, int> consumables, System.Action<int> onComplete,System.Action onFailure)
	{
		if (m_upgrade != null)
		{
			m_upgrade.ApplyUpgradeManual(consumables,onComplete,onFailure);
		}
	}

	/// <summary>
	/// Applies only when the expedition at expeditionIdx is active; otherwise nothing happens and
	/// onComplete is not run from here.
	/// </summary>
	public void ApplySpeedUpExpedition(Dictionary<Consumable, int> consumables, int expeditionIdx, System.Action onComplete) {
		if (m_port != null && m_port.IsExpeditionActive(expeditionIdx)) {
			m_port.ApplySpeedUp(consumables, expeditionIdx, onComplete);
		}
	}

	public void ApplySpeedUpResearch(Dictionary<Consumable, int> consumables, TagEnum tag, System.Action onComplete) {
		// The consumables are spent only if this armory is researching the given tag.
		if (m_armory != null && m_armory.IsItemBeingResearched(tag)) {
			m_armory.ApplySpeedUpResearch(consumables, tag, onComplete);
		}
	}

	/// <summary>
	/// Checks both library slots, first slot then second, and applies the consumables to whichever
	/// slot's tech id equals techId. If both slots hold that id, both receive the consumables and
	/// the callback.
	/// </summary>
	public void ApplySpeedUpResearch (Dictionary<Consumable, int> consumables, string techId, System.Action onComplete) {
		if (m_library != null) {
			LibraryTech tech = m_library.GetTechBeingResearched (true);
			if (tech != null && techId == tech.id) {
				m_library.ApplySpeedUpResearch (consumables, true, onComplete);
			}
			tech = m_library.GetTechBeingResearched (false);
			if (tech != null && techId == tech.id) {
				m_library.ApplySpeedUpResearch (consumables, false, onComplete);
			}
		}
	}

	/// <summary>
	/// IsResearchingSkill confirms that this exact skill is the one in progress for its master
	/// before anything is spent.
	/// </summary>
	public void ApplySpeedUpResearch(Dictionary<Consumable, int> consumables, MasterySkillConfig config, System.Action onComplete) {
		if (m_university != null && IsResearchingSkill(config)) {
			m_university.ApplySpeedUpResearch(consumables, config, onComplete);
		}
	}

	/// <summary>
	/// Reports only the first present helper in the order upgrade, wonder, expansion, so an entity
	/// with an upgrade helper never consults the other two.
	/// </summary>
	public bool IsSpeedUpInFlight() {
		if (m_upgrade != null) {
			return m_upgrade.IsSpeedUpInFlight();
		}
		if (m_wonder != null) {
			return m_wonder.IsSpeedUpInFlight();
		}
		if (m_expansion != null) {
			return m_expansion.IsSpeedUpInFlight();
		}
		return false;
	}

	public bool IsUpgradeManualInFlight()
	{
		if (m_upgrade != null)
		{
			return m_upgrade.IsUpgradeManualInFlight();
		}
		return false;
	}

	public bool IsUpgradeManualInFlightForSelection()
	{
		if (m_expandSelection != null)
		{
			return m_expandSelection.IsUpgradeManualInFlightForSelection();
		}
		return false;
	}

	/// <summary>
	/// The armory takes precedence: if one is present, the library is never asked. The slot
	/// overload below follows the same order.
	/// </summary>
	public bool IsSpeedUpInFlightResearch() {
		if (m_armory != null) {
			return m_armory.IsSpeedUpInFlight();
		} if (m_library != null) {
			return m_library.IsSpeedUpInFlight();
		}
		return false;
	}

	public bool IsSpeedUpInFlightResearch(bool firstSlot) {
		if (m_armory != null) {
			return m_armory.IsSpeedUpInFlight(firstSlot);
		} if (m_library != null) {
			return m_library.IsSpeedUpInFlight(firstSlot);
		}
		return false;
	}

	public bool IsSpeedUpInFlightResearch(TagEnum tag) {
		if (m_armory != null) {
			return m_armory.IsSpeedUpInFlight(tag);
		}
		return false;
	}

	public bool IsSpeedUpInFlightResearch (LibraryTech tech) {
		if (m_library != null) {
			return m_library.IsSpeedUpInFlight (tech);
		}
		return false;
	}

	public bool IsSpeedUpInFlightMastery(MasterySkillConfig config) {
		if (m_university != null) {
			return m_university.IsSpeedUpInFlight(config);
		}
		return false;
	}

	public void ScaleTrainingTime() {
		if (m_troopFactory != null) {
			m_troopFactory.ScaleTrainingTime();
		}
	}

	public LibraryTech GetTechBeingResearched() {
		if (m_library != null) {
			return m_library.GetTechBeingResearched();
		}
		return null;
	}

	public LibraryTech GetTechBeingResearched (bool firstSlot) {
		if (m_library != null) {
			return m_library.GetTechBeingResearched (firstSlot);
		}
		return null;
	}

	public bool CanStartLibraryResearch(TechConfig tech) {
		if (m_library != null) {
			return m_library.CanStartLibraryResearch(tech);
		}
		return false;
	}

	public HashSet<string> GetResearchedTechs() {
		if (m_library != null) {
			return m_library.GetResearchedTechs();
		}
		return null;
	}

    public bool HasResearchedTech(TechConfig tech)
    {
        if (m_library != null)
        {
            return m_library.HasResearchedTech(tech);
        }
        return false;
    }

    public bool HasResearchedTech(string tech) {
		if (m_library != null) {
			return m_library.HasResearchedTech(tech);
		}
		return false;
	}

	public List<string> GetSpoilsOfWarTechs () {
		if (m_library != null) {
			return m_library.GetSpoilsOfWarTechs ();
		}
		return new List<string> ();
	}

	public void RemoveTech(string techName) {
		if (m_library != null) {
			m_library.RemoveTech(techName);
		}
	}

	public void StartLibraryResearch(TechConfig tech, TechConfig levelOneTech) {
		if (m_library != null) {
			m_library.StartLibraryResearch(tech, levelOneTech);
		}
	}

	public void InstantResearch(TechConfig tech) {
		if (m_library != null) {
			m_library.InstantResearch(tech);
		}
	}

	public int GetNumCurrentSkillsBeingResearched() {
		if (m_university != null) {
			return m_university.GetNumCurrentResearch();
		}
		return 0;
	}

	public bool CanResearchWithoutCheckingResource(MasterySkillConfig config) {
		if (m_university != null) {
			return m_university.CanResearchWithoutCheckingResource(config);
		}
		return false;
	}

	public void StartMasterySkillResearch(MasterySkillConfig config) {
		if (m_university != null) {
			m_university.StartMasterySkillResearch(config, false);
		}
	}

	public bool HasResearchedMasterySkill(MasterySkillConfig config) {
		if (m_university != null) {
			return m_university.HasResearchedMasterySkill(config);
		}
		return false;
	}

	public bool HasCompletedMasterySkill(MasterySkillConfig config) {
		if (m_university != null) {
			return m_university.HasCompletedMasterySkill(config);
		}
		return false;
	}

	public bool HasCompletedSkillTree(int masterId) {
		if (m_university != null) {
			return m_university.HasCompletedSkillTree(masterId);
		}
		return false;
	}

	public int GetResearchedMasterySkillLevel(MasterySkillConfig config) {
		if (m_university != null) {
			return m_university.GetResearchedMasterySkillLevel(config);
		}
		return 0;
	}

	public bool CheckMasterySkillRequirement(MasterySkillConfig config) {
		if (m_university != null) {
			return m_university.CheckMasterySkillRequirement(config);
		}
		return false;
	}

	public bool CheckMasterySkillRequirement(MasterySkillConfig config, ref string output) {
		if (m_university != null) {
			return m_university.CheckMasterySkillRequirement(config, ref output);
		}
		return false;
	}

	public MasterySkillConfig GetShortestResearchSkill() {
		if (m_university != null) {
			return m_university.GetShortestResearchSkill();
		}
		return null;
	}

	public MasterySkillConfig GetCurrentResearchByMaster(int masterId) {
		if (m_university != null) {
			return m_university.GetCurrentResearchByMaster(masterId);
		}
		return null;
	}

	/// <summary>
	/// True only when the skill in progress for config.masterId has the same id as config. config
	/// must be non-null, since its masterId is read once a university exists.
	/// </summary>
	public bool IsResearchingSkill(MasterySkillConfig config) {
		if (m_university != null) {
			MasterySkillConfig cfg = GetCurrentResearchByMaster(config.masterId);
			if (cfg != null && cfg.id == config.id) {
				return true;
			}
		}
		return false;
	}

	public bool IsResearchingUniversityMaster(int masterId) {
		if (m_university != null) {
			return m_university.IsResearchingUniversityMaster(masterId);
		}
		return false;
	}

	/// <summary>
	/// Passes the university's totalMasterSkills field by reference, so the stat manager can read
	/// and update it in place.
	/// </summary>
	public void UpdateLeaderResearchedCount() {
		if (m_university != null) {
			pm.sm.UpdateCurTotalMasterResearchedLevels(ref m_university.totalMasterSkills);
		}
	}

	public void SetCurMasterySkillCountByMaster(int count, int masterId) {
		if (m_university != null) {
			m_university.SetCurMasterySkillCountByMaster(count, masterId);
		}
	}

	public void SetMaxMasterySkillCountByMaster(int count, int masterId) {
		if (m_university != null) {
			m_university.SetMaxMasterySkillCountByMaster(count, masterId);
		}
	}

	public int GetCurMasterySkillCountByMaster(int masterId) {
		if (m_university != null) {
			return m_university.GetCurMasterySkillCountByMaster(masterId);
		}
		return 0;
	}

	public int GetMaxMasterySkillCountByMaster(int masterId) {
		if (m_university != null) {
			return m_university.GetMaxMasterySkillCountByMaster(masterId);
		}
		return 0;
	}

	/// <summary>
	/// Requires exact equality with config.maxLevel; for example, level 5 against a max of 5 is
	/// true, and level 4 is false.
	/// </summary>
	public bool MasterySkillAtMaxLevel(MasterySkillConfig config) {
		if (m_university != null) {
			return m_university.GetResearchedMasterySkillLevel(config) == config.maxLevel;
		}
		return false;
	}

	public void StartInstantMasterySkillResearch(MasterySkillConfig config) {
		if (m_university != null) {
			m_university.InstantResearch(config);
		}
	}

	public void GetMasterySkillRequirementDataList(MasterySkillConfig config, List<InfoBarData> infoBarDataList) {
		if (m_university != null) {
			m_university.GetMasterySkillRequirementDataList(config, infoBarDataList);
		}
	}

	public void StartExpedition(int idx) {
		if (m_port != null) {
			m_port.StartExpedition(idx);
		}
	}

	public void ClaimExpedition(int idx, bool instantFinish) {
		if (m_port != null) {
			m_port.ClaimExpedition(idx, instantFinish);
		}
	}

	/// <summary>
	/// Departs both the expedition boat and the crown-pass boat when both are present.
	/// </summary>
	public void StartDepart() {
		if (m_expeditionBoat != null) {
			m_expeditionBoat.Depart();
		}
		if (m_crownPassBoat != null) {
			m_crownPassBoat.Depart();
		}
	}

	/// <summary>
	/// Notifies both the port and the crown dock when present.
	/// </summary>
	public void OnBoatIsAtDock() {
		if (m_port != null) {
			m_port.OnBoatIsAtDock();
		}
		if (m_crownDock != null) {
			m_crownDock.OnBoatIsAtDock();
		}
	}

	public void DismissGuitarPick() {
		if (m_port != null) {
			m_port.DismissGuitarPick();
		}
	}

	public bool IsOnExpedition() {
		if (m_port != null) {
			return m_port.IsOnExpedition();
		}
		return false;
	}

	public int GetBuyThroughExpeditionCost(int idx) {
		if (m_port != null) {
			return m_port.GetBuyThroughCost(idx);
		}
		return 0;
	}

	public int GetForceCycleCost(int idx)
	{
		if (m_port != null)
		{
			return m_port.GetForceCycleCost(idx);
		}
		return 0;
	}

	public double GetUnavailableExpeditionTime() {
		if (m_port != null) {
			return m_port.GetUnavailableExpeditionTime();
		}
		return 0;
	}

	public int GetUnavailableExpeditionCost() {
		if (m_port != null) {
			return m_port.GetUnavailableExpeditionCost();
		}
		return 0;
	}

	public bool CanBuyThroughExpedition(int idx) {
		if (m_port != null) {
			return m_port.CanBuyThrough(idx);
		}
		return false;
	}

	public bool CanForceCycleExpedition(int idx)
	{
		if (m_port != null)
		{
			return m_port.CanForceCycle(idx);
		}
		return false;
	}

	public bool CanActivateUnavailableExpedition() {
		if (m_port != null) {
			return m_port.CanActivateUnavailableExpedition();
		}
		return false;
	}

	public void DoBuyThroughExpedition(int idx) {
		if (m_port != null) {
			m_port.DoBuyThrough(idx);
		}
	}

	public void DoForceCycleExpedition(int idx)
	{
		if (m_port != null)
		{
			m_port.ForceCycle(idx);
		}
	}

	public void ActivateUnavailableExpeditionSlot(int idx) {
		if (m_port != null) {
			m_port.ActivateUnavailableExpeditionSlot(idx);
		}
	}

	/// <summary>
	/// Returns -1 without a port, so callers must treat it as an invalid index.
	/// </summary>
	public int GetShortestExpedition() {
		if (m_port != null) {
			return m_port.GetShortestExpeditionIdx();
		}
		return -1;
	}

	public double GetExpeditionTime(int idx) {
		if (m_port != null) {
			return m_port.GetExpeditionTime(idx);
		}
		return 0;
	}

	public double GetExpeditionTimeLeft(int idx) {
		if (m_port != null) {
			return m_port.GetExpeditionTimeLeft(idx);
		}
		return 0;
	}

	public double GetExpeditionTimeLeftAll() {
		if (m_port != null) {
			return m_port.GetExpeditionTimeLeftAll();
		}
		return 0;
	}

	public void ReleaseGroupChildren() {
		if (m_group != null) {
			m_group.ReleaseChildren();
		}
	}

	public void AddBlips(ref GameObjectGroup gog) {
		if (m_group != null) {
			m_group.AddBlips(ref gog);
		}
	}

	/// <summary>
	/// Falls back to a new empty list, unlike GetGroupPositions, which returns null when there is
	/// no group.
	/// </summary>
	public List<EntityController> GetGroupObjects() {
		if (m_group != null) {
			return m_group.GetGroupObjects();
		}
		return new List<EntityController>();
	}

	public void ShowGroupObjects(string groupId) {
		if (m_group != null) {
			m_group.ShowGroupObjects(groupId);
		}
	}

	public void HideGroupObjects(string groupId) {
		if (m_group != null) {
			m_group.HideGroupObjects(groupId);
		}
	}

	public Dictionary<EntityController, Vector3> GetGroupPositions() {
		if (m_group != null) {
			return m_group.GetGroupPositions();
		}
		return null;
	}

	/// <summary>
	/// Also moves the expansion display, which is independent of the group helper.
	/// </summary>
	public void UpdateGroupPositions() {
		if (m_group != null) {
			m_group.UpdateDisplay();
		}
		if (m_expansionDisplay != null) {
			m_expansionDisplay.UpdatePosition();
		}
	}

	public void ChangeGateDisplaysToOpen() {
		if (m_group != null) {
			m_group.ChangeGateDisplaysToOpen();
		}
	}

	public void ChangeGateDisplaysToClose() {
		if (m_group != null) {
			m_group.ChangeGateDisplaysToClose();
		}
	}

	public bool HasGroupId(string groupId) {
		if (m_group != null) {
			return m_group.HasGroupId(groupId);
		}
		return false;
	}

	public void AddTroop(TagEnum type) {
		if (m_troopContainer != null) {
			m_troopContainer.AddTroop(type);
		}
	}

	public bool HasActivation() {
		return m_activation != null;
	}

	public int GetFillLevel() {
		if (m_activation != null) {
			return m_activation.GetFillLevel();
		}
		return 0;
	}

	public void ChargeUse() {
		if (m_activation != null) {
			m_activation.ChargeUse();
		}
	}

	public void ChargeBattleUse() {
		if (m_activation != null) {
			m_activation.ChargeBattleUse();
		}
	}

	public int GetBattleFill() {
		if (m_activation != null) {
			return m_activation.GetBattleFill();
		}
		return 0;
	}

	/// <summary>
	/// A donated troop is removed from the container and also passed to the troop camp's donation
	/// handling when each exists.
	/// </summary>
	public void DoTroopDonation(TagEnum troopType) {
		if (m_troopContainer != null) {
			m_troopContainer.RemoveTroop(troopType);
		} if (m_troopCamp != null) {
			m_troopCamp.DonateTroop(troopType);
		}
	}

    public void DoTroopSpellDonation(TagEnum spellType)
    {
        if (m_troopSpellContainer != null)
        {
            m_troopSpellContainer.DonateTroopSpell(spellType);
        }
    }

	/// <summary>
	/// Asks the first present source in the order donated defenders, general, general defender,
	/// defender factory, event general building. Later sources are ignored, and an empty list is
	/// returned when none exist.
	/// </summary>
	public List<TroopModel> GetUnspawnedDefenders() {
		if (m_donatedDefenders != null) {
			return m_donatedDefenders.GetUnspawnedDefenders();
		}
		if (m_general != null) {
			return m_general.GetUnspawnedDefenders();
		}
        if (m_generalDefender != null)
        {
            return m_generalDefender.GetUnspawnedDefenders();
        }
        if (m_defenderFactory != null) {
			return m_defenderFactory.GetUnspawnedDefenders();
		}
		if (m_eventGeneralBuilding != null) {
			return m_eventGeneralBuilding.GetUnspawnedDefenders();
		}
		return new List<TroopModel>();
	}

	public bool HasTroop(TagEnum type) {
		if (m_troopContainer != null) {
			return m_troopContainer.HasTroop(type);
		}
		return false;
	}

	/// <summary>
	/// The troop camp removal is skipped when the entity also has a general, which is deactivated
	/// instead. The container, general defender and garrisoned defender are each handled
	/// independently, so several may act in one call.
	/// </summary>
	public void RemoveTroop(TagEnum type) {
		if (m_troopContainer != null) {
			m_troopContainer.RemoveTroop(type);
		} if (m_troopCamp != null && m_general == null) {
			m_troopCamp.RemoveTroop(type);
		} if (m_general != null) {
			m_general.DeactivateGeneral(type);
		} if (m_generalDefender != null) {
			m_generalDefender.DeactivateGeneral(type);
		} if(m_garrisonedDefender != null) {
			m_garrisonedDefender.RemoveGeneral(type);
		}
	}

	/// <summary>
	/// Refreshes levels on both the garrisoned and the standalone general defender when present.
	/// </summary>
	public void UpdateGeneralLevels() {
		if(m_garrisonedDefender != null) {
			m_garrisonedDefender.UpdateGeneralLevels();
		} if(m_generalDefender != null) {
			m_generalDefender.UpdateGeneralLevels();
		}
	}

	/// <summary>
	/// Clears a whole troop type from the container and the camp, unlike RemoveTroop, which takes a
	/// single troop.
	/// </summary>
	public void RemoveTroopType(TagEnum type) {
		if (m_troopContainer != null) {
			m_troopContainer.RemoveTroopType(type);
		} if (m_troopCamp != null) {
			m_troopCamp.RemoveTroopType(type);
		}
	}

	public List<EntityController> GetTroops() {
		if (m_troopCamp != null) {
			return m_troopCamp.GetTroops();
		}
		return null;
	}

	public List<TagEnum> GetTroopsByTagEnum() {
		if (m_troopContainer != null) {
			return m_troopContainer.GetTroopsByTagEnum();
		} return null;
	}

	/// <summary>
	/// Empties the container, the camp and any garrison together. RemoveAllTroopFromSimulation
	/// below touches only the camp.
	/// </summary>
	public void RemoveAllTroops() {
		if (m_troopContainer != null) {
			m_troopContainer.RemoveAllTroops();
		} if (m_troopCamp != null) {
			m_troopCamp.RemoveAllTroops();
		} if(m_garrisonedDefender != null) {
			m_garrisonedDefender.RemoveAllTroops();
		}
	}

	public void RemoveAllGarrisonedDefenders() {
		if(m_garrisonedDefender != null) {
			m_garrisonedDefender.RemoveAllTroops();
		}
	}

	/// <summary>
	/// Leaves the container and garrisoned defenders intact.
	/// </summary>
	public void RemoveAllTroopFromSimulation() {
		if (m_troopCamp != null) {
			m_troopCamp.RemoveAllTroops();
		}
	}

	public void RemoveGarrisonedGeneral(TagEnum key) {
		if(m_garrisonedDefender != null) {
			m_garrisonedDefender.RemoveGeneral(key);
		}
	}

	public int GetTroopCount() {
		if (m_troopContainer != null) {
			return m_troopContainer.GetTroopCount();
		} return 0;
	}

	public int GetTroopCount(TagEnum type) {
		if (m_troopContainer != null) {
			return m_troopContainer.GetTroopCount(type);
		}
		return 0;
	}

	public int GetTroopPopulation() {
		if (m_troopContainer != null) {
			return m_troopContainer.GetTroopPopulation();
		}
		return 0;
	}

	/// <summary>
	/// The troop container takes precedence; a wonder supplies capacity only when there is no
	/// container.
	/// </summary>
	public int GetTroopCapacity() {
		if (m_troopContainer != null) {
			return m_troopContainer.GetTroopCapacity();
		} else if (m_wonder != null) {
			return m_wonder.GetTroopCapacity();
		}
		return 0;
	}

	public int GetAvailableCountByTroopSpell(TagEnum spellType)
	{
		if (m_troopSpellContainer != null)
		{
			return m_troopSpellContainer.GetAvailableCountByTroopSpell(spellType);
		}

		return 0;
	}

    public void SortTroopSpellBuckets(int sortType, bool ascending)
    {
        if(m_troopSpellContainer != null)
        {
            m_troopSpellContainer.SortSpellBuckets(sortType, ascending);
        }
    }

	public int GetTroopSpellCapacity()
	{
		if (m_troopSpellContainer != null)
		{
			return m_troopSpellContainer.GetTroopSpellCapacity();
		}
		return 0;
	}

	/// <summary>
	/// Returns false without a container, so an entity that holds no troops never counts as full.
	/// </summary>
	public bool IsAtTroopCapacity() {
		if (m_troopContainer != null) {
			return m_troopContainer.IsAtTroopCapacity();
		}
		return false;
	}

	/// <summary>
	/// The spell factory takes precedence; the troop-spell container is consulted only when there
	/// is no factory.
	/// </summary>
	public bool IsAtSpellCapacity() {
		if (m_spellFactory != null) {
			return m_spellFactory.IsAtSpellCapacity();
		}
		if (m_troopSpellContainer != null)
		{
			return m_troopSpellContainer.IsAtTroopSpellCapacity();
		}
		return false;
	}
}
