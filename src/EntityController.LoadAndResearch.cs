/*
 * Restores a map object's saved state and answers gameplay queries by forwarding them to whichever
 * optional role helpers the object holds. LoadObject reads a string-keyed dictionary, sets the id,
 * registers the object, then hands each keyed section to its helper in a fixed sequence. Each
 * query method checks its helper for null and otherwise returns a fixed fallback: false, 0, -1,
 * 0f, 0.0, TagEnum.NULL, null, an empty string or an empty collection. Where several roles could
 * answer, the first present role in a fixed order decides. The DoBuyThrough variants finish a job,
 * advance the clock, or ask for confirmation in a popup, and then clear the selection.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class EntityController : MonoBehaviour
{
		/// <summary>
		/// This restores saved state from a server dictionary. The object is registered with pm
		/// before any helper loads, and whether or not the uniqueId parse succeeds. Keys with no
		/// matching entry are ignored. A non-dictionary argument fails at the first ContainsKey.
		/// </summary>
		public void LoadObject(object obj)
		{
			Dictionary<string, object> data = obj as Dictionary<string, object>;
			if (data.ContainsKey("uniqueId"))
			{
				string legacyId = data["uniqueId"] as string;
				// A non-string value is taken as the current numeric id and cast directly to int.
				// Legacy ids are strings such as "unique_id_42" or "counter42", and both become 42
				// once the prefixes are stripped.
				if (legacyId == null)
				{
					this.uniqueId = (int)data["uniqueId"];
				}
				else
				{
					DBG.Log("This map needs to be resaved, has legacy unique id references");
					legacyId = legacyId.Replace("counter", string.Empty).Replace("unique_id_", string.Empty);
					try
					{
						this.uniqueId = int.Parse(legacyId);
					}
					catch (Exception ex)
					{
						// If the stripped remainder is not a plain integer, for example "abc",
						// int.Parse throws and the error is logged. uniqueId then keeps the value
						// it had before, and loading continues with registration and the helpers.
						DBG.Log("Error parsing legacy unique id: " + ex.ToString());
					}
				}
			}
			// Registration comes after the id assignment, so when the key is present the object
			// passed here already carries the loaded uniqueId. Without the key, the id it had
			// before is used.
			this.pm.RegisterObject(this);
			if (data.ContainsKey("statsHelper"))
			{
				Dictionary<string, object> statsData = data["statsHelper"] as Dictionary<string, object>;
				// An empty stats dictionary is skipped, so current and max stats are left as they
				// were and are not reset from nothing. Both are loaded from the same statsHelper
				// entry.
				if (statsData.Count > 0)
				{
					this.m_stats.LoadObject(data["statsHelper"]);
					this.m_maxStats.LoadObject_MaxStats(data["statsHelper"]);
				}
			}
			// Only some helpers are null-checked before loading. For the rest, the presence of the
			// saved key is assumed to mean the component exists.
			if (this.m_upgrade != null && data.ContainsKey("upgradeHelper"))
			{
				// No helper load is wrapped in try. If one helper throws, the method stops, and
				// every helper later in this sequence stays unloaded. The order of these blocks
				// therefore decides which state survives a bad entry.
				this.m_upgrade.LoadObject(data["upgradeHelper"]);
			}
			if (data.ContainsKey("nationSelecterHelper"))
			{
				this.m_nationSelecter.LoadObject(data["nationSelecterHelper"]);
			}
			if (data.ContainsKey("debrisHelper"))
			{
				this.m_debris.LoadObject(data["debrisHelper"]);
			}
			if (data.ContainsKey("expansionHelper"))
			{
				this.m_expansion.LoadObject(data["expansionHelper"]);
			}
			if (this.m_goldMine != null && data.ContainsKey("goldMineHelper"))
			{
				this.m_goldMine.LoadObject(data["goldMineHelper"]);
			}
			if (data.ContainsKey("goodyHutHelper"))
			{
				this.m_goodyHut.LoadObject(data["goodyHutHelper"]);
			}
			if (data.ContainsKey("goodyCampHelper"))
			{
				this.m_goodyCamp.LoadObject(data["goodyCampHelper"]);
			}
			if (data.ContainsKey("huntableHelper"))
			{
				this.m_huntable.LoadObject(data["huntableHelper"]);
			}
			if (this.m_armory != null && data.ContainsKey("armoryHelper"))
			{
				this.m_armory.LoadObject(data["armoryHelper"]);
			}
			if (this.m_harvest != null && data.ContainsKey("harvestHelper"))
			{
				this.m_harvest.LoadObject(data["harvestHelper"]);
			}
			if (data.ContainsKey("libraryHelper"))
			{
				this.m_library.LoadObject(data["libraryHelper"]);
			}
			if (data.ContainsKey("eventBuildingHelper"))
			{
				this.m_eventBuilding.LoadObject(data["eventBuildingHelper"]);
			}
			if (this.m_troopContainer != null && data.ContainsKey("troopContainerHelper"))
			{
				this.m_troopContainer.LoadObject(data["troopContainerHelper"]);
			}
			if (this.m_troopFactory != null && data.ContainsKey("troopFactoryHelper"))
			{
				this.m_troopFactory.LoadObject(data["troopFactoryHelper"]);
			}
			if (data.ContainsKey("gatherableHelper"))
			{
				this.m_gatherable.LoadObject(data["gatherableHelper"]);
			}
			if (data.ContainsKey("replaceOnBuiltHelper"))
			{
				this.m_replaceOnBuilt.LoadObject(data["replaceOnBuiltHelper"]);
			}
			if (data.ContainsKey("huntableSpawnerHelper"))
			{
				this.m_huntableSpawner.LoadObject(data["huntableSpawnerHelper"]);
			}
			if (data.ContainsKey("debrisSpawnerHelper"))
			{
				this.m_debrisSpawner.LoadObject(data["debrisSpawnerHelper"]);
			}
			if (data.ContainsKey("goodySpawnerHelper"))
			{
				this.m_goodySpawner.LoadObject(data["goodySpawnerHelper"]);
			}
			if (data.ContainsKey("wonderHelper"))
			{
				this.m_wonder.LoadObject(data["wonderHelper"]);
			}
			if (data.ContainsKey("tilesetHelper"))
			{
				this.m_tileset.LoadObject(data["tilesetHelper"]);
			}
			if (this.m_trade != null && data.ContainsKey("tradeHelper"))
			{
				this.m_trade.LoadObject(data["tradeHelper"]);
			}
			if (data.ContainsKey("emissaryHelper"))
			{
				this.m_emissary.LoadObject(data["emissaryHelper"]);
			}
			if (this.m_spellResearch != null && data.ContainsKey("spellResearchHelper"))
			{
				this.m_spellResearch.LoadObject(data["spellResearchHelper"]);
			}
			if (data.ContainsKey("trapHelper"))
			{
				this.m_trap.LoadObject(data["trapHelper"]);
			}
			if (this.m_tend != null && data.ContainsKey("tendHelper"))
			{
				this.m_tend.LoadObject(data["tendHelper"]);
			}
			if (data.ContainsKey("boostHelper"))
			{
				this.m_boost.LoadObject(data["boostHelper"]);
			}
			if (this.m_spellFactory != null && data.ContainsKey("spellFactoryHelper"))
			{
				this.m_spellFactory.LoadObject(data["spellFactoryHelper"]);
			}
			if (this.m_ftue != null && data.ContainsKey("ftueHelper"))
			{
				this.m_ftue.LoadObject(data["ftueHelper"]);
			}
			if (data.ContainsKey("vaultHelper"))
			{
				this.m_vault.LoadObject(data["vaultHelper"]);
			}
			if (data.ContainsKey("generalHelper"))
			{
				this.m_general.LoadObject(data["generalHelper"]);
			}
			if (data.ContainsKey("generalDefenderHelper"))
			{
				this.m_generalDefender.LoadObject(data["generalDefenderHelper"]);
			}
			if (data.ContainsKey("townhallHelper"))
			{
				// Key names do not always match field names. "townhallHelper" loads m_townHall,
				// "eventGeneralHelper" loads m_eventGeneralBuilding, and "rotatableHelper" loads
				// m_rotatableHelper. Renaming either side silently drops that state, because an
				// unmatched key is ignored.
				this.m_townHall.LoadObject(data["townhallHelper"]);
			}
			if (this.m_leagueBoat != null && data.ContainsKey("leagueBoatHelper"))
			{
				this.m_leagueBoat.LoadObject(data["leagueBoatHelper"]);
			}
			if (data.ContainsKey("mongolGeneralHelper"))
			{
				this.m_mongolGeneral.LoadObject(data["mongolGeneralHelper"]);
			}
			if (this.m_treaty != null && data.ContainsKey("treatyHelper"))
			{
				this.m_treaty.LoadObject(data["treatyHelper"]);
			}
			if (data.ContainsKey("powerPlantHelper"))
			{
				this.m_powerPlant.LoadObject(data["powerPlantHelper"]);
			}
			if (data.ContainsKey("activationHelper"))
			{
				this.m_activation.LoadObject(data["activationHelper"]);
			}
			if (data.ContainsKey("eventGeneralHelper"))
			{
				this.m_eventGeneralBuilding.LoadObject(data["eventGeneralHelper"]);
			}
			if (data.ContainsKey("eventPresentWorkshopHelper"))
			{
				this.m_eventPresentWorkshop.LoadObject(data["eventPresentWorkshopHelper"]);
			}
			// The V1 and V2 workshop keys are checked independently, so a save holding both loads
			// both helpers.
			if (data.ContainsKey("eventPresentWorkshopV2Helper"))
			{
				this.m_eventPresentWorkshopV2.LoadObject(data["eventPresentWorkshopV2Helper"]);
			}
			if (data.ContainsKey("eventSpellFactoryHelper"))
			{
				this.m_eventSpellFactory.LoadObject(data["eventSpellFactoryHelper"]);
			}
			if (data.ContainsKey("universityHelper"))
			{
				this.m_university.LoadObject(data["universityHelper"]);
			}
			if (data.ContainsKey("portHelper"))
			{
				this.m_port.LoadObject(data["portHelper"]);
			}
			if (this.m_expeditionBoat != null && data.ContainsKey("expeditionBoatHelper"))
			{
				this.m_expeditionBoat.LoadObject(data["expeditionBoatHelper"]);
			}
			if (data.ContainsKey("supplyDropHelper"))
			{
				this.m_supplyDrop.LoadObject(data["supplyDropHelper"]);
			}
			if (data.ContainsKey("eventHarvestHelper"))
			{
				this.m_eventHarvest.LoadObject(data["eventHarvestHelper"]);
			}
			if (data.ContainsKey("rotatableHelper"))
			{
				this.m_rotatableHelper.LoadObject(data["rotatableHelper"]);
			}
		}

		/// <summary>
		/// This is false when the object has no huntable role.
		/// </summary>
		public bool EveryoneReadyToAttack()
		{
			return this.m_huntable != null && this.m_huntable.EveryoneReadyToAttack();
		}

		/// <summary>
		/// Only the huntable role can die here. Objects without it ignore the call.
		/// </summary>
		public void Die()
		{
			if (this.m_huntable != null)
			{
				this.m_huntable.Die();
			}
		}

		/// <summary>
		/// Flee goes through m_fauna, a role that LoadObject never restores from saved data.
		/// </summary>
		public void Flee()
		{
			if (this.m_fauna != null)
			{
				this.m_fauna.Flee();
			}
		}

		/// <summary>
		/// An object with neither role gets null. A castle with an armory but no troop factory also
		/// gets null, because the castle tag skips the armory branch.
		/// </summary>
		public List<TagEnum> GetTroopTypes()
		{
			// A castle can carry an armory role, but its troop types come from the troop factory
			// branch instead.
			if (this.m_armory != null && !this.GetTagComponent().HasTag(TagEnum.castle))
			{
				return this.m_armory.GetTroopTypes();
			}
			if (this.m_troopFactory != null)
			{
				return this.m_troopFactory.GetTroopTypes();
			}
			// Callers must check for null here, unlike GetActiveCoalitions, which returns an empty
			// list.
			return null;
		}

		/// <summary>
		/// The spell factory wins over the armory when an object has both.
		/// </summary>
		public List<TagEnum> GetSpellTypes()
		{
			// Each branch returns the first present role's list, so an object with both roles
			// never exposes the armory's spells.
			if (this.m_spellFactory != null)
			{
				return this.m_spellFactory.GetSpellTypes();
			}
			if (this.m_armory != null)
			{
				return this.m_armory.GetSpellTypes();
			}
			return null;
		}

		/// <summary>
		/// This method and the three after it read from the armory alone. Any object without an
		/// armory, including a troop factory, gets null.
		/// </summary>
		public List<TagEnum> GetGeneralTypes()
		{
			if (this.m_armory != null)
			{
				return this.m_armory.GetGeneralTypes();
			}
			return null;
		}

		public List<TagEnum> GetFactoryTypes()
		{
			if (this.m_armory != null)
			{
				return this.m_armory.GetFactoryTypes();
			}
			return null;
		}

		public List<TagEnum> GetAircraftTypes()
		{
			if (this.m_armory != null)
			{
				return this.m_armory.GetAircraftTypes();
			}
			return null;
		}

		public List<TagEnum> GetCoalitionTypes()
		{
			if (this.m_armory != null)
			{
				return this.m_armory.GetCoalitionTypes();
			}
			return null;
		}

		/// <summary>
		/// The coalitions window opens only from a trade role. On other objects the call, and its
		/// fromBattlePrep flag, is ignored.
		/// </summary>
		public void OpenCoalitionsWin(bool fromBattlePrep = false)
		{
			if (this.m_trade != null)
			{
				this.m_trade.OpenCoalitionsWin(fromBattlePrep);
			}
		}

		/// <summary>
		/// The first role present decides the answer, in the order armory, library, spell research,
		/// university. A later role is never consulted once an earlier one exists.
		/// </summary>
		public bool IsResearching()
		{
			if (this.m_armory != null)
			{
				return this.m_armory.IsResearching();
			}
			if (this.m_library != null)
			{
				return this.m_library.IsResearching();
			}
			if (this.m_spellResearch != null)
			{
				return this.m_spellResearch.IsResearching();
			}
			// With none of the four roles present, the result is false.
			return this.m_university != null && this.m_university.IsResearching();
		}

		/// <summary>
		/// Unlike IsResearching, this asks the armory alone and for one slot. A library-only object
		/// returns false even while it researches.
		/// </summary>
		public bool IsArmoryResearching(bool firstSlot)
		{
			return this.m_armory != null && this.m_armory.IsResearching(firstSlot);
		}

		public bool IsLibraryResearching(bool firstSlot)
		{
			return this.m_library != null && this.m_library.IsResearching(firstSlot);
		}

		/// <summary>
		/// A return of -1 means the object has no armory, which keeps it apart from any real
		/// result.
		/// </summary>
		public int CanBuySecondArmorySlot()
		{
			if (this.m_armory != null)
			{
				return this.m_armory.CanBuySecondArmorySlot();
			}
			return -1;
		}

		/// <summary>
		/// A return of -1 means the object has no library.
		/// </summary>
		public int CanBuySecondLibrarySlot()
		{
			if (this.m_library != null)
			{
				return this.m_library.CanBuySecondSlot();
			}
			return -1;
		}

		/// <summary>
		/// The cost uses -1 as its no-armory value, matching CanBuySecondArmorySlot. A caller must
		/// test for -1 before showing or charging it.
		/// </summary>
		public int GetSecondArmorySlotCost()
		{
			if (this.m_armory != null)
			{
				return this.m_armory.GetSecondArmorySlotCost();
			}
			return -1;
		}

		public int GetSecondLibrarySlotCost()
		{
			if (this.m_library != null)
			{
				return this.m_library.GetSecondSlotCost();
			}
			return -1;
		}

		/// <summary>
		/// TagEnum.NULL marks the no-armory case for the cost currency, just as -1 does for the
		/// amount.
		/// </summary>
		public TagEnum GetSecondArmorySlotCostType()
		{
			if (this.m_armory != null)
			{
				return this.m_armory.GetSecondArmorySlotCostType();
			}
			return TagEnum.NULL;
		}

		public TagEnum GetSecondLibrarySlotCostType()
		{
			if (this.m_library != null)
			{
				return this.m_library.GetSecondSlotCostType();
			}
			return TagEnum.NULL;
		}

		/// <summary>
		/// Buying the slot on an object without an armory does nothing and raises no error, so the
		/// caller gets no sign the purchase failed.
		/// </summary>
		public void DoBuySecondArmorySlot()
		{
			if (this.m_armory != null)
			{
				this.m_armory.DoBuySecondArmorySlot();
			}
		}

		/// <summary>
		/// The library helper names its members without the word Armory, such as DoBuySecondSlot,
		/// though the wrapper names mirror the armory ones.
		/// </summary>
		public void DoBuySecondLibrarySlot()
		{
			if (this.m_library != null)
			{
				this.m_library.DoBuySecondSlot();
			}
		}

		public bool HasSecondArmorySlotUnlocked()
		{
			return this.m_armory != null && this.m_armory.HasSecondSlotUnlocked();
		}

		public bool HasSecondLibrarySlotUnlocked()
		{
			return this.m_library != null && this.m_library.HasSecondSlotUnlocked();
		}

		/// <summary>
		/// Only the armory tracks which slot an item occupies. Library objects always answer false.
		/// </summary>
		public bool IsResearchItemFirstSlot(TagEnum item)
		{
			return this.m_armory != null && this.m_armory.IsResearchItemFirstSlot(item);
		}

		/// <summary>
		/// If an armory exists, its answer is final, even when a library is also present.
		/// </summary>
		public bool HasOpenResearchSlot()
		{
			if (this.m_armory != null)
			{
				return this.m_armory.HasOpenResearchSlot();
			}
			return this.m_library != null && this.m_library.HasOpenResearchSlot();
		}

		/// <summary>
		/// Without spell research the cost is 0, which a caller cannot tell apart from a free
		/// buy-through. Pair it with CanResearchBuyThrough.
		/// </summary>
		public int GetResearchBuyThroughCost()
		{
			if (this.m_spellResearch != null)
			{
				return this.m_spellResearch.GetResearchBuyThroughCost();
			}
			return 0;
		}

		public bool CanResearchBuyThrough()
		{
			return this.m_spellResearch != null && this.m_spellResearch.CanResearchBuyThrough();
		}

		public void DoResearchBuyThrough()
		{
			if (this.m_spellResearch != null)
			{
				this.m_spellResearch.DoResearchBuyThrough();
			}
		}

		public TagEnum GetSpellBeingResearched()
		{
			if (this.m_spellResearch != null)
			{
				return this.m_spellResearch.GetSpellBeingResearched();
			}
			return TagEnum.NULL;
		}

		/// <summary>
		/// Flags are null without an embassy, whereas the active-coalition getters below return
		/// empty collections.
		/// </summary>
		public List<EntityController> GetFlags()
		{
			if (this.m_embassy != null)
			{
				return this.m_embassy.GetFlags();
			}
			return null;
		}

		public void RefreshFlags()
		{
			if (this.m_embassy != null)
			{
				this.m_embassy.RefreshFlags();
			}
		}

		/// <summary>
		/// The coalition changes in this and the following methods all silently do nothing on
		/// objects without an embassy.
		/// </summary>
		public void RemoveCoalition(TagEnum coalition)
		{
			if (this.m_embassy != null)
			{
				this.m_embassy.RemoveCoalition(coalition);
			}
		}

		public bool HasCoalition(TagEnum coalition)
		{
			return this.m_embassy != null && this.m_embassy.HasCoalition(coalition);
		}

		public void AddCoalition(TagEnum coalition, int level)
		{
			if (this.m_embassy != null)
			{
				this.m_embassy.AddCoalition(coalition, level);
			}
		}

		public void UpdateCoalition(TagEnum coalition, int oldLevel, int newLevel)
		{
			if (this.m_embassy != null)
			{
				this.m_embassy.UpdateCoalition(coalition, oldLevel, newLevel);
			}
		}

		public void ClearCoalitions()
		{
			if (this.m_embassy != null)
			{
				this.m_embassy.ClearCoalitions();
			}
		}

		/// <summary>
		/// For an object without an embassy both counts are 0, so a test such as num &lt; max is
		/// false and no coalition can be added.
		/// </summary>
		public int GetMaxActiveCoalitions()
		{
			if (this.m_embassy != null)
			{
				return this.m_embassy.GetMaxActiveCoalitions();
			}
			return 0;
		}

		public int GetNumActiveCoalitions()
		{
			if (this.m_embassy != null)
			{
				return this.m_embassy.GetNumActiveCoalitions();
			}
			return 0;
		}

		public List<TagEnum> GetActiveCoalitions()
		{
			if (this.m_embassy != null)
			{
				return this.m_embassy.GetActiveCoalitions();
			}
			// An empty collection is returned rather than null, so callers can iterate without a
			// check.
			return new List<TagEnum>();
		}

		/// <summary>
		/// As with GetActiveCoalitions, the fallback is a new empty dictionary on each call, not a
		/// shared instance.
		/// </summary>
		public Dictionary<TagEnum, int> GetActiveCoalitionsAndLevels()
		{
			if (this.m_embassy != null)
			{
				return this.m_embassy.GetActiveCoalitionsAndLevels();
			}
			return new Dictionary<TagEnum, int>();
		}

		/// <summary>
		/// The delivery is started on both the trade role and the shipment role when both exist.
		/// The extra flags reach only the trade role.
		/// </summary>
		public void StartRecipeDelivery(string recipeName, bool isEventReward = false, bool isTempleBattlePrep = false)
		{
			if (this.m_trade != null)
			{
				this.m_trade.StartRecipeDelivery(recipeName, isEventReward, isTempleBattlePrep);
			}
			if (this.m_shipment != null)
			{
				this.m_shipment.StartRecipeDelivery(recipeName);
			}
		}

		/// <summary>
		/// Unlike StartRecipeDelivery, a free mercenary goes only through the trade role, never
		/// through shipment.
		/// </summary>
		public void DeliverFreeMercenary(string recipeName)
		{
			if (this.m_trade != null)
			{
				this.m_trade.DeliverFreeMercenary(recipeName);
			}
		}

		/// <summary>
		/// CanCreateRecipe and the recipe checks below are false without a trade role. Shipment is
		/// not consulted, so a caller that requires all of them rejects every recipe on a
		/// shipment-only object.
		/// </summary>
		public bool CanCreateRecipe(string recipeName)
		{
			return this.m_trade != null && this.m_trade.CanCreateRecipe(recipeName);
		}

		public bool RecipeHasCrownCost(string recipeName)
		{
			return this.m_trade != null && this.m_trade.RecipeHasCrownCost(recipeName);
		}

		/// <summary>
		/// A crown cost of 0 is returned both for a free recipe and for an object without trade.
		/// RecipeHasCrownCost separates the two.
		/// </summary>
		public int GetRecipeCrownCost(string recipeName)
		{
			if (this.m_trade != null)
			{
				return this.m_trade.GetRecipeCrownCost(recipeName);
			}
			return 0;
		}

		/// <summary>
		/// Trade takes priority, and shipment is asked only when there is no trade role.
		/// </summary>
		public bool RecipeComponentCheck(string recipeName)
		{
			if (this.m_trade != null)
			{
				return this.m_trade.RecipeComponentCheck(recipeName);
			}
			return this.m_shipment != null && this.m_shipment.RecipeComponentCheck(recipeName);
		}

		/// <summary>
		/// The same trade-then-shipment order as RecipeComponentCheck applies, so the missing list
		/// matches the check that failed. When neither role exists the result is null, not empty.
		/// </summary>
		public List<KeyValuePair<TagEnum, int>> GetMissingComponents(string recipe)
		{
			if (this.m_trade != null)
			{
				return this.m_trade.GetMissingComponents(recipe);
			}
			if (this.m_shipment != null)
			{
				return this.m_shipment.GetMissingComponents(recipe);
			}
			return null;
		}

		public bool MercenaryCapCheck(string recipeName)
		{
			return this.m_trade != null && this.m_trade.MercenaryCapCheck(recipeName);
		}

		public bool MaxLevelCheck(string recipeName)
		{
			return this.m_trade != null && this.m_trade.MaxLevelCheck(recipeName);
		}

		public bool MinLevelCheck(string recipeName)
		{
			return this.m_trade != null && this.m_trade.MinLevelCheck(recipeName);
		}

		/// <summary>
		/// Mercenary info comes from the goody camp role, not from trade, though the recipe methods
		/// around it use trade.
		/// </summary>
		public void ShowMercInfo()
		{
			if (this.m_goodyCamp != null)
			{
				this.m_goodyCamp.ShowMercInfo();
			}
		}

		public bool BoostCountCheck(string recipeName)
		{
			return this.m_trade != null && this.m_trade.BoostCountCheck(recipeName);
		}

		public bool CoalitionCountCheck(string recipeName)
		{
			return this.m_trade != null && this.m_trade.CoalitionCountCheck(recipeName);
		}

		public bool CoalitionCapCheck(string recipeName)
		{
			return this.m_trade != null && this.m_trade.CoalitionCapCheck(recipeName);
		}

		/// <summary>
		/// This getter and the two after it return TagEnum.NULL when the object has no trade role.
		/// </summary>
		public TagEnum GetMercenaryName(string recipeName)
		{
			if (this.m_trade != null)
			{
				return this.m_trade.GetMercenaryName(recipeName);
			}
			return TagEnum.NULL;
		}

		public TagEnum GetRecipeType(string recipeName)
		{
			if (this.m_trade != null)
			{
				return this.m_trade.GetRecipeType(recipeName);
			}
			return TagEnum.NULL;
		}

		public TagEnum GetRecipeOutput(string recipeName)
		{
			if (this.m_trade != null)
			{
				return this.m_trade.GetRecipeOutput(recipeName);
			}
			return TagEnum.NULL;
		}

		/// <summary>
		/// The mercenary recipe is looked up by tag rather than by recipe name, and it is null
		/// without a trade role.
		/// </summary>
		public RecipeConfig GetMercenaryRecipe(TagEnum key)
		{
			if (this.m_trade != null)
			{
				return this.m_trade.GetMercenaryRecipe(key);
			}
			return null;
		}

		/// <summary>
		/// Roles are checked in the same priority order as IsResearching. A value of 0 means the
		/// object has no research role.
		/// </summary>
		public float GetResearchTimeLeft()
		{
			if (this.m_armory != null)
			{
				return this.m_armory.GetResearchTimeLeft();
			}
			if (this.m_library != null)
			{
				return this.m_library.GetResearchTimeLeft();
			}
			if (this.m_spellResearch != null)
			{
				return this.m_spellResearch.GetResearchTimeLeft();
			}
			if (this.m_university != null)
			{
				return this.m_university.GetResearchTimeLeft();
			}
			return 0f;
		}

		/// <summary>
		/// This overload takes an item tag, and the bool overload further on takes a slot. Both
		/// return 0f without an armory.
		/// </summary>
		public float GetArmoryResearchTimeLeft(TagEnum tag)
		{
			if (this.m_armory != null)
			{
				return this.m_armory.GetResearchTimeLeft(tag);
			}
			return 0f;
		}

		/// <summary>
		/// The library overloads take a tech or a slot. Neither falls back to other roles.
		/// </summary>
		public float GetLibraryResearchTimeLeft(LibraryTech tech)
		{
			if (this.m_library != null)
			{
				return this.m_library.GetResearchTimeLeft(tech);
			}
			return 0f;
		}

		public float GetArmoryResearchTimeLeft(bool firstSlot)
		{
			if (this.m_armory != null)
			{
				return this.m_armory.GetResearchTimeLeft(firstSlot);
			}
			return 0f;
		}

		public float GetLibraryResearchTimeLeft(bool firstSlot)
		{
			if (this.m_library != null)
			{
				return this.m_library.GetResearchTimeLeft(firstSlot);
			}
			return 0f;
		}

		/// <summary>
		/// Total time comes from the university's GetResearchTimeWithBonus, while the next method
		/// asks its GetResearchTimeLeft. Both return 0.0 without a university.
		/// </summary>
		public double GetMasteryResearchTime(MasterySkillConfig config)
		{
			if (this.m_university != null)
			{
				return this.m_university.GetResearchTimeWithBonus(config);
			}
			return 0.0;
		}

		public double GetMasteryResearchTimeLeft(MasterySkillConfig config)
		{
			if (this.m_university != null)
			{
				return this.m_university.GetResearchTimeLeft(config);
			}
			return 0.0;
		}

		/// <summary>
		/// This asks the armory alone, so an item being researched in a library or in spell
		/// research returns false here.
		/// </summary>
		public bool IsItemBeingResearched(TagEnum item)
		{
			return this.m_armory != null && this.m_armory.IsItemBeingResearched(item);
		}

		public TagEnum GetItemBeingResearched(bool firstSlot)
		{
			if (this.m_armory != null)
			{
				return this.m_armory.GetItemBeingResearched(firstSlot);
			}
			return TagEnum.NULL;
		}

		/// <summary>
		/// The armory is tried before the library. firstSlot defaults to true, so a call with no
		/// argument names the first slot's item.
		/// </summary>
		public string GetItemBeingResearchedDisplayName(bool firstSlot = true)
		{
			if (this.m_armory != null)
			{
				return this.m_armory.GetItemBeingResearchedDisplayName(firstSlot);
			}
			if (this.m_library != null)
			{
				return this.m_library.GetTechBeingResearchedDisplayName(firstSlot);
			}
			return string.Empty;
		}

		/// <summary>
		/// These classifiers all ask the armory. On any object without an armory every type reads
		/// as not a troop, spell, coalition, general, factory or aircraft.
		/// </summary>
		public bool IsTroop(TagEnum type)
		{
			return this.m_armory != null && this.m_armory.IsTroop(type);
		}

		public bool IsSpell(TagEnum type)
		{
			return this.m_armory != null && this.m_armory.IsSpell(type);
		}

		public bool IsCoalition(TagEnum type)
		{
			return this.m_armory != null && this.m_armory.IsCoalition(type);
		}

		public bool IsGeneral(TagEnum type)
		{
			return this.m_armory != null && this.m_armory.IsGeneral(type);
		}

		public bool IsFactory(TagEnum type)
		{
			return this.m_armory != null && this.m_armory.IsFactory(type);
		}

		public bool IsAircraft(TagEnum type)
		{
			return this.m_armory != null && this.m_armory.IsAircraft(type);
		}

		/// <summary>
		/// These unit flags return fields set elsewhere. LoadObject does not set them.
		/// </summary>
		public bool IsAirUnit()
		{
			return this.m_isAirUnit;
		}

		public bool IsSingleBattleTypeUnit()
		{
			return this.m_isSingleBattleUnit;
		}

		public bool IsFighterTypeUnit()
		{
			return this.m_isAirFighterUnit;
		}

		public bool IsBomberTypeUnit()
		{
			return this.m_isBomberUnit;
		}

		public bool IsTransportTypeUnit()
		{
			return this.m_isTransportUnit;
		}

		/// <summary>
		/// Helicopter support and gate sneaking come from the troop role and are false for
		/// non-troop objects.
		/// </summary>
		public bool IsSupportHelicopter()
		{
			return this.m_troop != null && this.m_troop.IsSupportHelicopter();
		}

		public bool IsHiddenInAttackHistory()
		{
			return this.m_isHiddenInAttackHistory;
		}

		public bool DoesSneakThroughGates()
		{
			return this.m_troop != null && this.m_troop.DoesSneakThroughGates();
		}

		/// <summary>
		/// An object counts as vulnerable while its body's z position is -3 or higher.
		/// </summary>
		public bool IsVulnerable()
		{
			return this.isobody.position.z >= -3f;
		}

		/// <summary>
		/// The slot overload falls back from armory to library. The item overload below skips the
		/// library and falls back to spell research instead.
		/// </summary>
		public double GetResearchTime(bool firstSlot)
		{
			if (this.m_armory != null)
			{
				return this.m_armory.GetResearchTime(firstSlot);
			}
			if (this.m_library != null)
			{
				return this.m_library.GetResearchTime(firstSlot);
			}
			return 0.0;
		}

		/// <summary>
		/// Spell research reports one research time for whatever it holds, so the item argument
		/// does not affect its result.
		/// </summary>
		public double GetResearchTime(TagEnum item)
		{
			if (this.m_armory != null)
			{
				return this.m_armory.GetResearchTime(item);
			}
			if (this.m_spellResearch != null)
			{
				return this.m_spellResearch.GetResearchTime();
			}
			return 0.0;
		}

		/// <summary>
		/// Only spell research can refuse a start here. StartResearch also starts armory research,
		/// which this check never consults.
		/// </summary>
		public bool CanStartResearch(TagEnum troopType)
		{
			return this.m_spellResearch != null && this.m_spellResearch.CanStartResearch(troopType);
		}

		/// <summary>
		/// Instant research exists only on the armory. Spell research is not started by this call.
		/// </summary>
		public void StartInstantResearch(TagEnum troopType)
		{
			if (this.m_armory != null)
			{
				this.m_armory.StartInstantResearch(troopType);
			}
		}

		/// <summary>
		/// Both the armory and spell research are started when both exist. The armory start is
		/// never instant.
		/// </summary>
		public void StartResearch(TagEnum troopType)
		{
			if (this.m_armory != null)
			{
				this.m_armory.StartResearch(troopType, false);
			}
			if (this.m_spellResearch != null)
			{
				this.m_spellResearch.StartResearch(troopType);
			}
		}

		/// <summary>
		/// In time-warp mode an upgrade, a missing troop factory, or a factory that allows it all
		/// count as buyable. Outside that mode, an upgrade decides through wonder, upgrade or
		/// expansion, in that order, before any job role is checked.
		/// </summary>
		public bool CanBuyThrough()
		{
			// In time-warp mode the result is true for any object without a troop factory. For
			// example, a library that is not upgrading gets true from the second term, without its
			// own check.
			if (GlobalVars.timeWarpMode)
			{
				return this.IsUpgrading() || this.m_troopFactory == null || this.m_troopFactory.CanBuyThrough();
			}
			// While upgrading, the first present role of wonder, upgrade and expansion decides,
			// and no research or factory role is asked. With none of them the result is false.
			if (this.IsUpgrading())
			{
				if (this.m_wonder != null)
				{
					return this.m_wonder.CanBuyThrough();
				}
				if (this.m_upgrade != null)
				{
					return this.m_upgrade.CanBuyThrough();
				}
				if (this.m_expansion != null)
				{
					return this.m_expansion.CanBuyThrough();
				}
				return false;
			}
			// An armory that is idle does not answer. The check falls through, so an armory object
			// can still be answered by a later role it holds.
			if (this.m_armory != null && this.m_armory.IsResearching())
			{
				return this.m_armory.CanBuyThrough();
			}
			if (this.m_university != null && this.m_university.IsResearching())
			{
				return this.m_university.CanBuyThrough();
			}
			// A library answers whether or not it is researching, so the roles after it are never
			// reached for library objects.
			if (this.m_library != null)
			{
				return this.m_library.CanBuyThrough();
			}
			// The port answers only during an expedition. Otherwise the later roles are tried.
			if (this.m_port != null && this.m_port.IsOnExpedition())
			{
				return this.m_port.CanBuyThrough();
			}
			if (this.m_troopFactory != null)
			{
				return this.m_troopFactory.CanBuyThrough();
			}
			if (this.m_spellFactory != null)
			{
				return this.m_spellFactory.CanBuyThrough();
			}
			if (this.m_eventSpellFactory != null)
			{
				return this.m_eventSpellFactory.CanBuyThrough();
			}
			if (this.m_debris != null)
			{
				return this.m_debris.CanBuyThrough();
			}
			if (this.m_goldMine != null)
			{
				return this.m_goldMine.CanBuyThrough();
			}
			if (this.m_goodyHut != null)
			{
				return this.m_goodyHut.CanBuyThrough();
			}
			if (this.m_goodyCamp != null)
			{
				return this.m_goodyCamp.CanBuyThrough();
			}
			if (this.m_huntable != null)
			{
				return this.m_huntable.CanBuyThrough();
			}
			return this.m_gatherable != null && this.m_gatherable.CanBuyThrough();
		}

		public bool CanBuyThroughArmoryAll()
		{
			// All four conditions must hold: not upgrading, an armory exists, it is researching,
			// and the armory allows buying through all slots at once.
			return !this.IsUpgrading() && this.m_armory != null && this.m_armory.IsResearching() && this.m_armory.CanBuyThroughAll();
		}

		public bool CanBuyThroughArmory(bool firstSlot)
		{
			return !this.IsUpgrading() && this.m_armory != null && this.m_armory.IsResearching() && this.m_armory.CanBuyThrough(firstSlot);
		}

		public bool CanBuyThroughArmoryItem(TagEnum item)
		{
			if (this.IsUpgrading() || this.m_armory == null)
			{
				return false;
			}
			// When the armory is not researching, the item counts as buyable only once research
			// has finished.
			if (this.m_armory.IsResearching())
			{
				return this.m_armory.CanBuyThrough(item);
			}
			return this.m_armory.IsFinishedResearching();
		}

		public bool CanBuyThroughLibrary(bool firstSlot)
		{
			return !this.IsUpgrading() && this.m_library != null && this.m_library.IsResearching() && this.m_library.CanBuyThrough(firstSlot);
		}

		/// <summary>
		/// The university variants check neither IsUpgrading nor IsResearching, unlike the armory
		/// and library variants above.
		/// </summary>
		public bool CanBuyThroughByMaster(int masterId)
		{
			return this.m_university != null && this.m_university.CanBuyThrough(masterId);
		}

		public bool CanBuyThroughAll()
		{
			return this.m_university != null && this.m_university.CanBuyThroughAll();
		}

		/// <summary>
		/// Gatherable and event spell factory objects price the job at index 0. If no branch
		/// matches, the cost is 0.
		/// </summary>
		public int GetBuyThroughCost()
		{
			// The order here differs from CanBuyThrough. There is no upgrade, university or port
			// branch, so a cost can be non-zero for a job that CanBuyThrough answered through
			// another role.
			if (this.m_armory != null && this.m_armory.IsResearching())
			{
				return this.m_armory.GetBuyThroughCost();
			}
			if (this.m_library != null)
			{
				return this.m_library.GetBuyThroughCost();
			}
			if (this.m_troopFactory != null)
			{
				return this.m_troopFactory.GetBuyThroughCost();
			}
			if (this.m_spellFactory != null)
			{
				return this.m_spellFactory.GetBuyThroughCost();
			}
			if (this.m_gatherable != null)
			{
				return this.GetJobBuyThroughCost(0);
			}
			if (this.m_eventSpellFactory != null)
			{
				return this.GetJobBuyThroughCost(0);
			}
			return 0;
		}

		/// <summary>
		/// An idle armory costs 0 for either slot. The same holds for the library and university
		/// variants below.
		/// </summary>
		public int GetArmoryBuyThroughCost(bool firstSlot)
		{
			if (this.m_armory != null && this.m_armory.IsResearching())
			{
				return this.m_armory.GetBuyThroughCost(firstSlot);
			}
			return 0;
		}

		public int GetLibraryBuyThroughCost(bool firstSlot)
		{
			if (this.m_library != null && this.m_library.IsResearching())
			{
				return this.m_library.GetBuyThroughCost(firstSlot);
			}
			return 0;
		}

		public int GetBuyThroughCost(MasterySkillConfig config)
		{
			if (this.m_university != null && this.m_university.IsResearching())
			{
				// The university is asked for this config's cost with its second argument set to
				// false.
				return this.m_university.GetBuyThroughCost(config, false);
			}
			return 0;
		}

		/// <summary>
		/// Tag checks go straight to the tag component. GetTroopTypes reads the castle tag the same
		/// way.
		/// </summary>
		public bool HasTag(TagEnum tag)
		{
			return this.GetTagComponent().HasTag(tag);
		}

		public void DoBuyThrough()
		{
			if (GlobalVars.timeWarpMode)
			{
				// In time-warp mode gems are never charged. Jobs that are free (under five) or run
				// while rails are enabled finish at once. Any other job jumps the clock forward by
				// its remaining time instead.
				if (this.IsFreeUnderFive() || RailsMgr.Instance.IsEnabled())
				{
					this._DoBuyThrough();
				}
				else
				{
					// In this branch the buy-through itself is never called. The clock advances by
					// the job's remaining time, and the job is left to finish on its own.
					Main.GetInstance().TimeWarp(this.GetJobTimeLeft());
				}
			}
			else if (this.pm.GetTotalStat(TagEnum.STAT_FTUE_INITIAL_FINISHED) > 0 && this.GetJobBuyThroughCost(0) > 0)
			{
				// The popup runs only after the stat STAT_FTUE_INITIAL_FINISHED is above 0 and the
				// job has a positive cost at index 0. Before that, or when the cost is 0, the job
				// finishes at once through the final else.
				string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_finish_now");
				// The cost is read again here for the message and shown in delimited form with a
				// gem icon.
				string body = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_finish_task"), NumericFormatter.ToDelimitedString(this.GetJobBuyThroughCost(0)), UIMarkup.GetResourceTextIcon(TagEnum.GEMS));
				// The popup is given the job's time left minus one second, so it expires just
				// before the task would finish on its own and the player is not charged gems for a
				// job that is already done.
				WinMgr.GetInstance().ShowYesNoPopup(title, body, true, (float)(this.GetJobTimeLeft() - 1.0), delegate
				{
					// This callback runs only when the player picks yes, and it may run after the
					// selection has already been cleared below.
					this._DoBuyThrough();
				});
			}
			else
			{
				this._DoBuyThrough();
			}
			// Unselect runs on every path, including the one that only opens the popup. The
			// selection is therefore cleared before the player answers, and clearing it does not
			// wait on the callback.
			Main.GetInstance().inputHandler.DoUnselect(false);
		}

		/// <summary>
		/// This follows the same three paths as DoBuyThrough, with one difference. The popup is
		/// gated on the cost at index 0, but the price shown is the armory slot's cost for
		/// firstSlot.
		/// </summary>
		public void DoBuyThroughArmory(bool firstSlot)
		{
			if (GlobalVars.timeWarpMode)
			{
				if (this.IsFreeUnderFive() || RailsMgr.Instance.IsEnabled())
				{
					this._DoBuyThroughArmory(firstSlot);
				}
				else
				{
					// The warp uses the general job time left, not a time specific to the chosen
					// slot.
					Main.GetInstance().TimeWarp(this.GetJobTimeLeft());
				}
			}
			else if (this.pm.GetTotalStat(TagEnum.STAT_FTUE_INITIAL_FINISHED) > 0 && this.GetJobBuyThroughCost(0) > 0)
			{
				string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_finish_now");
				string body = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_finish_task"), NumericFormatter.ToDelimitedString(this.GetJobBuyThroughCostArmory(firstSlot)), UIMarkup.GetResourceTextIcon(TagEnum.GEMS));
				WinMgr.GetInstance().ShowYesNoPopup(title, body, true, (float)(this.GetJobTimeLeft() - 1.0), delegate
				{
					// firstSlot is captured by the lambda, so the slot chosen when the popup
					// opened is the one bought on confirmation.
					this._DoBuyThroughArmory(firstSlot);
				});
			}
			else
			{
				this._DoBuyThroughArmory(firstSlot);
			}
			Main.GetInstance().inputHandler.DoUnselect(false);
		}

		/// <summary>
		/// This mirrors the armory variant for the library. The shown price comes from the library
		/// cost for firstSlot, while the gate and the warp time use the general job values.
		/// </summary>
		public void DoBuyThroughLibrary(bool firstSlot)
		{
			if (GlobalVars.timeWarpMode)
			{
				if (this.IsFreeUnderFive() || RailsMgr.Instance.IsEnabled())
				{
					this._DoBuyThroughLibrary(firstSlot);
				}
				else
				{
					Main.GetInstance().TimeWarp(this.GetJobTimeLeft());
				}
			}
			else if (this.pm.GetTotalStat(TagEnum.STAT_FTUE_INITIAL_FINISHED) > 0 && this.GetJobBuyThroughCost(0) > 0)
			{
				string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_finish_now");
				string body = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_finish_task"), NumericFormatter.ToDelimitedString(this.GetJobBuyThroughCostLibrary(firstSlot)), UIMarkup.GetResourceTextIcon(TagEnum.GEMS));
				WinMgr.GetInstance().ShowYesNoPopup(title, body, true, (float)(this.GetJobTimeLeft() - 1.0), delegate
				{
					this._DoBuyThroughLibrary(firstSlot);
				});
			}
			else
			{
				this._DoBuyThroughLibrary(firstSlot);
			}
			// As in the other variants, the selection is cleared on every path, right after the
			// popup opens and before the player answers.
			Main.GetInstance().inputHandler.DoUnselect(false);
		}
}
