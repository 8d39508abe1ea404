/*
 * Runs one simulation step for a single entity by calling the per-tick method of each optional
 * helper component the entity has, in one fixed order. Helpers that are null are skipped, so the
 * set of helpers attached decides what this entity does in a tick. Each helper call runs inside
 * its own named ScopeProfiler, nested in an outer "EntitySimTick" scope. Two helpers also require
 * attackMode. After all helpers, a queued bubble text message is shown once and cleared. Small
 * wrappers at the end pass calls through to the huntable spawner helper and do nothing, or return
 * 0, when it is absent.
 */
using UnityEngine;
using UnityEngine.UI;

// This class is responsible for running the main simulation for any non-autonomous object (building, 
// troop, person, tree, etc).
public partial class EntityController : MonoBehaviour {

    /// <summary>
    /// Entry point for one simulation step. The forceSimulation argument lets a caller run the step
    /// while InSimulation is false, but it cannot override an animation interrupt. The method
    /// returns nothing, so its whole effect is the state changes made by the helper calls and the
    /// bubble text firing below.
    /// </summary>
    public void SimTick( bool forceSimulation = false) {

        // Two separate gates. An animation interrupt always stops the step. For example,
        // isInAnimationInterrupt true with forceSimulation true still returns here. InSimulation
        // only stops it when forceSimulation is false: InSimulation false with forceSimulation
        // true continues, while InSimulation false with forceSimulation false returns. The return
        // happens before any profiler scope is opened, so skipped ticks leave no profiler entries.
        if (isInAnimationInterrupt || (!InSimulation && !forceSimulation)) {
            return;
        }

        // Application.isEditor is read once per tick and the same value is passed as the fourth
        // argument to every ScopeProfiler below. Each scope therefore sees one consistent value,
        // and the property is not queried dozens of times per entity per step.
        bool isEditor = Application.isEditor;

#region SimTick
        // The outer scope wraps every helper call and the bubble text step. Because it is a using
        // block, its ScopeProfiler is disposed when the block exits, including when a helper
        // throws. Each nested using is disposed before this outer one. The three logging flags are
        // combined with bitwise OR and written out again at every scope, so changing the flag set
        // means editing each call.
        using (new ScopeProfiler("EntitySimTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
            // Each block below follows the same rule: a null field means the entity has no such
            // behaviour, and the null check skips both the profiler scope and the call. Calls run
            // top to bottom, so a helper later in the list sees any state an earlier helper
            // changed in this same tick. Reordering blocks can change results. The upgrade helper
            // runs first of all.
            if (m_upgrade != null) {
                using (new ScopeProfiler("UpgradeTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_upgrade.FixedUpdate();
                }
            }
            // The building helper runs after the upgrade helper in the same step. If both are
            // attached, the building sees whatever the upgrade tick changed.
            if (m_building != null) {
                using (new ScopeProfiler("BuildingTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_building.FixedUpdate();
                }
            }
            // The caravan helper is ticked before the caravan loot helper. When both are attached
            // to one entity, the loot helper sees the caravan's state as already updated for this
            // tick.
            if (m_caravan != null) {
                using (new ScopeProfiler("CaravanTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_caravan.FixedUpdate();
                }
            }
            if (m_caravanLoot != null) {
                using (new ScopeProfiler("CaravanLootTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_caravanLoot.FixedUpdate();
                }
            }
            // The citizen helper runs immediately before the citizen home helper. The relative
            // order of these two blocks decides which one observes the other's updates first
            // within a step.
            if (m_citizen != null) {
                using (new ScopeProfiler("CitizenTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_citizen.FixedUpdate();
                }
            }
            if (m_citizenHome != null) {
                using (new ScopeProfiler("CitizenHomeTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_citizenHome.FixedUpdate();
                }
            }
            if (m_debris != null) {
                using (new ScopeProfiler("DebrisTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_debris.FixedUpdate();
                }
            }
            if (m_cannon != null) {
                using (new ScopeProfiler("CannonTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_cannon.FixedUpdate();
                }
            }
            // Unlike most helpers, the area damage helper needs two conditions: it must be
            // attached and attackMode must be true. When attackMode is false it is skipped
            // entirely, with no profiler scope, even though the component exists. Any state it
            // keeps is then left untouched until attack mode is on again.
            if (m_doDamageAoE != null && attackMode) {
                using (new ScopeProfiler("DamageAoETick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_doDamageAoE.FixedUpdate();
                }
            }
            // The rotating shooter is ticked after the cannon and the area damage helper. Effects
            // from those two helpers in this tick are therefore already applied when it runs.
            if (m_rotatingShooter != null) {
                using (new ScopeProfiler("RotatingShooterTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_rotatingShooter.FixedUpdate();
                }
            }
            if (m_expansion != null) {
                using (new ScopeProfiler("ExpansionTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_expansion.FixedUpdate();
                }
            }
            if (m_goldMine != null) {
                using (new ScopeProfiler("GoldMineTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_goldMine.FixedUpdate();
                }
            }
            if (m_goodyHut != null) {
                using (new ScopeProfiler("GoodyHutTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_goodyHut.FixedUpdate();
                }
            }
            if (m_goodyCamp != null) {
                using (new ScopeProfiler("GoodyCampTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_goodyCamp.FixedUpdate();
                }
            }
            // The huntable helper ticks here, well before the huntable spawner block further down.
            // An animal handled by this entity's huntable helper is processed before any spawner
            // logic on the same entity runs in this step.
            if (m_huntable != null) {
                using (new ScopeProfiler("HuntableTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_huntable.FixedUpdate();
                }
            }
            if (m_wonder != null) {
                using (new ScopeProfiler("WonderTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_wonder.FixedUpdate();
                }
            }
            // Traps tick before troops. On an entity carrying both helpers, the trap's changes in
            // this step are visible to the troop tick that follows.
            if (m_trap != null) {
                using (new ScopeProfiler("TrapTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_trap.FixedUpdate();
                }
            }

            // The troop helper sits between the trap block and the armory block. Moving it changes
            // which of those helpers see its per-tick updates in the same step.
            if (m_troop != null) {
                using (new ScopeProfiler("TroopTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_troop.FixedUpdate();
                }
            }

            if (m_armory != null) {
                using (new ScopeProfiler("ArmoryTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_armory.FixedUpdate();
                }
            }
            if (m_university != null) {
                using (new ScopeProfiler("UniversityTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_university.FixedUpdate();
                }
            }
            if (m_museum != null) {
                using (new ScopeProfiler("MuseumTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_museum.FixedUpdate();
                }
            }

            // The server harvest helper is ticked before the plain harvest helper. If an entity
            // has both, the harvest helper always sees the server harvest helper's updates from
            // this tick.
            if (m_serverHarvest != null) {
                using (new ScopeProfiler("ServerHarvestTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_serverHarvest.FixedUpdate();
                }
            }

            if (m_harvest != null) {
                using (new ScopeProfiler("HarvestTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_harvest.FixedUpdate();
                }
            }
            if (m_library != null) {
                using (new ScopeProfiler("LibraryTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_library.FixedUpdate();
                }
            }
            if (m_road != null) {
                using (new ScopeProfiler("RoadTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_road.FixedUpdate();
                }
            }
            if (m_wall != null) {
                using (new ScopeProfiler("WallTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_wall.FixedUpdate();
                }
            }
            // The gate helper runs after the wall helper and well before the gate control helper
            // further down. An entity carrying all three is updated in that order each tick.
            if (m_gate != null) {
                using (new ScopeProfiler("GateTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_gate.FixedUpdate();
                }
            }
            if (m_gatherable != null) {
                using (new ScopeProfiler("GatherableTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_gatherable.FixedUpdate();
                }
            }
            if (m_fauna != null) {
                using (new ScopeProfiler("FaunaTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_fauna.FixedUpdate();
                }
            }
            // The troop factory, troop camp and spell factory helpers run consecutively, in that
            // order. A change made by one is visible to the next within the same step.
            if (m_troopFactory != null) {
                using (new ScopeProfiler("TroopFactoryTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_troopFactory.FixedUpdate();
                }
            }
            if (m_troopCamp != null) {
                using (new ScopeProfiler("TroopCampTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_troopCamp.FixedUpdate();
                }
            }
            if (m_spellFactory != null) {
                using (new ScopeProfiler("SpellFactoryTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_spellFactory.FixedUpdate();
                }
            }

            // The troop spell container is ticked after all three factory and camp helpers above.
            // On an entity that has several of them, it sees their updates from this step.
            if (m_troopSpellContainer != null) {
                using (new ScopeProfiler("TroopSpellContainerTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_troopSpellContainer.FixedUpdate();
                }
            }
            // The defender factory is the second helper gated on attackMode. It must be attached
            // and attackMode must be true for its tick to run. Otherwise both its profiler scope
            // and its FixedUpdate are skipped for this step.
            if (m_defenderFactory != null && attackMode) {
                using (new ScopeProfiler("DefenderFactoryTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_defenderFactory.FixedUpdate();
                }
            }
            // The garrisoned defender is not gated on attackMode. It ticks whenever it is
            // attached, even when the defender factory above is being skipped.
            if (m_garrisonedDefender != null) {
                using (new ScopeProfiler("GarrisonedDefenderTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_garrisonedDefender.FixedUpdate();
                }
            }
            if (m_nationSelecter != null) {
                using (new ScopeProfiler("NationSelecterTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_nationSelecter.FixedUpdate();
                }
            }
            if (m_replaceOnBuilt != null) {
                using (new ScopeProfiler("ReplaceOnBuiltTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_replaceOnBuilt.FixedUpdate();
                }
            }
            // The three spawner helpers (huntable, debris, goody) run back to back in this order.
            // Each is independent of the others' null state, so an entity may carry any subset and
            // only those run.
            if (m_huntableSpawner != null) {
                using (new ScopeProfiler("HuntableSpawnerTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_huntableSpawner.FixedUpdate();
                }
            }
            if (m_debrisSpawner != null) {
                using (new ScopeProfiler("DebrisSpawnerTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_debrisSpawner.FixedUpdate();
                }
            }
            if (m_goodySpawner != null) {
                using (new ScopeProfiler("GoodySpawnerTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_goodySpawner.FixedUpdate();
                }
            }
            if (m_tollCollector != null) {
                using (new ScopeProfiler("TollCollectorTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_tollCollector.FixedUpdate();
                }
            }
            if (m_trade != null) {
                using (new ScopeProfiler("TradeTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_trade.FixedUpdate();
                }
            }
            // The emissary helper runs before the emissary guard helper. On an entity carrying
            // both, the guard sees the emissary's updates for this tick.
            if (m_emissary != null) {
                using (new ScopeProfiler("EmissaryTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_emissary.FixedUpdate();
                }
            }

            if (m_emissaryGuard != null) {
                using (new ScopeProfiler("EmissaryGuardTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_emissaryGuard.FixedUpdate();
                }
            }
            // The four army marker helpers are invoked through OnFixedUpdate rather than
            // FixedUpdate. When adding or moving a marker block, keep the method name that helper
            // type exposes.
            if (m_donatedTroopsMarker != null) {
                using (new ScopeProfiler("DonatedTroopsMarkerTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_donatedTroopsMarker.OnFixedUpdate();
                }
            }
            if (m_mercenaryArmyMarker != null) {
                using (new ScopeProfiler("MercenaryArmyMarkerTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_mercenaryArmyMarker.OnFixedUpdate();
                }
            }
            if (m_terraCottaArmyMarker != null) {
                using (new ScopeProfiler("TerraCottaArmyMarkerTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_terraCottaArmyMarker.OnFixedUpdate();
                }
            }
            if (m_summonArmyMarker != null) {
                using (new ScopeProfiler("SummonArmyMarkerTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_summonArmyMarker.OnFixedUpdate();
                }
            }
            if (m_spellResearch != null) {
                using (new ScopeProfiler("SpellResearchTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_spellResearch.FixedUpdate();
                }
            }
            // The boost helper runs after spell research and before reinforcements. An entity
            // carrying these helpers has them updated in that fixed sequence each step.
            if (m_boost != null) {
                using (new ScopeProfiler("BoostTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_boost.FixedUpdate();
                }
            }
            if (m_reinforcements != null) {
                using (new ScopeProfiler("ReinforcementsTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_reinforcements.FixedUpdate();
                }
            }
            if (m_ftue != null) {
                using (new ScopeProfiler("FtueTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_ftue.FixedUpdate();
                }
            }

            if (m_roadUpgrade != null) {
                using (new ScopeProfiler("RoadUpgradeTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_roadUpgrade.FixedUpdate();
                }
            }
            if (m_shipment != null) {
                using (new ScopeProfiler("ShipmentTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_shipment.FixedUpdate();
                }
            }
            // The general helper is ticked before the general defender helper. An entity with both
            // sees the general's per-tick changes applied first.
            if (m_general != null) {
                using (new ScopeProfiler("GeneralTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_general.FixedUpdate();
                }
            }
            if (m_generalDefender != null) {
                using (new ScopeProfiler("GeneralDefenderTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_generalDefender.FixedUpdate();
                }
            }

            if (m_spellMarker != null) {
                using (new ScopeProfiler("SpellMarkerTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_spellMarker.FixedUpdate();
                }
            }

            // The donated defenders helper, unlike the defender factory above, has no attackMode
            // condition. It runs whenever the field is non-null.
            if (m_donatedDefenders != null) {
                using (new ScopeProfiler("DonatedDefendersTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_donatedDefenders.FixedUpdate();
                }
            }
            if (m_townHall != null) {
                using (new ScopeProfiler("TownHallTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_townHall.FixedUpdate();
                }
            }
            // Heal ticks before damage. On an entity with both helpers, healing applied in this
            // step comes before damage applied in the same step, and swapping the blocks reverses
            // that order.
            if (m_heal != null) {
                using (new ScopeProfiler("HealTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_heal.FixedUpdate();
                }
            }
            if (m_damage != null) {
                using (new ScopeProfiler("DamageTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_damage.FixedUpdate();
                }
            }
            if (m_leagueBoat != null) {
                using (new ScopeProfiler("LeagueBoatTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_leagueBoat.FixedUpdate();
                }
            }
            if (m_port != null) {
                using (new ScopeProfiler("PortTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_port.FixedUpdate();
                }
            }
            if (m_expeditionBoat != null) {
                using (new ScopeProfiler("ExpeditionBoatTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_expeditionBoat.FixedUpdate();
                }
            }
            // The crown pass boat ticks immediately before its container helper. If an entity
            // holds both, the container sees the boat's state as already advanced for this tick.
            if (m_crownPassBoat != null) {
                using (new ScopeProfiler("CrownPassBoatTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_crownPassBoat.FixedUpdate();
                }
            }
            if (m_crownPassBoatContainer != null) {
                using (new ScopeProfiler("CrownPassBoatContainerTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_crownPassBoatContainer.FixedUpdate();
                }
            }
            if (m_mongolGeneral != null) {
                using (new ScopeProfiler("MongolGeneralTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_mongolGeneral.FixedUpdate();
                }
            }
            if (m_vault != null) {
                using (new ScopeProfiler("VaultTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_vault.FixedUpdate();
                }
            }

            if (m_gateControlHelper != null) {
                using (new ScopeProfiler("GateControlHelperTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_gateControlHelper.FixedUpdate();
                }
            }
            if (m_ninjaCamp != null) {
                using (new ScopeProfiler("NinjaCampTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_ninjaCamp.FixedUpdate();
                }
            }

            if (m_eventBuilding != null) {
                using (new ScopeProfiler("EventBuildingTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_eventBuilding.FixedUpdate();
                }
            }
            if (m_eventGeneralBuilding != null) {
                using (new ScopeProfiler("EventGeneralBuildingTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_eventGeneralBuilding.FixedUpdate();
                }
            }

            // The original and V2 present workshop helpers are separate fields with separate
            // profiler labels. If both are set, both run, the original first.
            if (m_eventPresentWorkshop != null) {
                using (new ScopeProfiler("EventPresentWorkshopTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_eventPresentWorkshop.FixedUpdate();
                }
            }

            if (m_eventPresentWorkshopV2 != null) {
                using (new ScopeProfiler("EventPresentWorkshopV2Tick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_eventPresentWorkshopV2.FixedUpdate();
                }
            }

            if (m_eventSpellFactory != null) {
                using (new ScopeProfiler("EventSpellFactoryTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_eventSpellFactory.FixedUpdate();
                }
            }

            // The health bar is another helper called through OnFixedUpdate. It runs after the
            // heal and damage helpers, so on an entity with those helpers it observes health
            // changed earlier in this same step.
            if (m_healthBar != null) {
                using (new ScopeProfiler("HealthBarTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_healthBar.OnFixedUpdate();
                }
            }


            // The activation helper ticks late in the sequence, after nearly all behaviour
            // helpers. State it reads from those helpers already reflects this step.
            if (m_activation != null) {
                using (new ScopeProfiler("ActivationTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_activation.FixedUpdate();
                }
            }

            if (m_partisan != null) {
                using (new ScopeProfiler("PartisanTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_partisan.FixedUpdate();
                }
            }

            if (m_travelingMerchant != null) {
                using (new ScopeProfiler("TravelingMerchantTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_travelingMerchant.FixedUpdate();
                }
            }

            if (m_travelingMerchantDebris != null) {
                using (new ScopeProfiler("TravelingMerchantDebrisTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_travelingMerchantDebris.FixedUpdate();
                }
            }

            // Profiler labels are fixed string literals and do not always match the field name.
            // Here "ThreatHelperTick" is used for m_threat. Renaming a field leaves its profiler
            // label unchanged, and the reverse is also true.
            if (m_threat != null) {
                using (new ScopeProfiler("ThreatHelperTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_threat.FixedUpdate();
                }
            }

            // The supply drop spawner is ticked before the supply drop helper. On an entity with
            // both, the drop helper sees any spawner changes from this tick.
            if (m_supplyDropSpawner != null) {
                using (new ScopeProfiler("SupplyDropSpawnerHelperTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_supplyDropSpawner.FixedUpdate();
                }
            }

            if (m_supplyDrop != null) {
                using (new ScopeProfiler("SupplyDropHelperTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_supplyDrop.FixedUpdate();
                }
            }

            if (m_eventHarvest != null) {
                using (new ScopeProfiler("EventHarvestHelperTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_eventHarvest.FixedUpdate();
                }
            }

            if (m_decoyTrap != null) {
                using (new ScopeProfiler("DecoyTrapHelperTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_decoyTrap.FixedUpdate();
                }
            }

            if (m_crownDock != null) {
                using (new ScopeProfiler("CrownDockHelperTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_crownDock.FixedUpdate();
                }
            }

            if (m_turtleShip != null) {
                using (new ScopeProfiler("TurtleShipTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_turtleShip.FixedUpdate();
                }
            }

            // Another label that differs from its field: "ArchiveTick" is used for
            // m_archiveHelper. Searches through profiler output need the label, not the field
            // name.
            if (m_archiveHelper != null) {
                using (new ScopeProfiler("ArchiveTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_archiveHelper.FixedUpdate();
                }
            }

            // The group helper is the last component ticked. Every other attached helper has
            // already run this step when it executes.
            if (m_group != null) {
                using (new ScopeProfiler("GroupTick", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    m_group.FixedUpdate();
                }
            }

            // The bubble text step runs after every helper. A message and flag set before this
            // point in the tick are shown in the same tick, and a flag set after it waits for the
            // next SimTick that passes the guard. Skipped ticks, such as during an animation
            // interrupt, hold the pending message until simulation resumes.
            if (m_fireBubbleText) {
                using (new ScopeProfiler("FireBubbleText", ProfileCategory.GamePlay, isEditor, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud)) {
                    // Both flags are reset before BubbleText.Fire is called. If Fire throws,
                    // m_fireBubbleText is already false, so the same message is not retried every
                    // following tick. m_multiLines is reset together with it, so the next queued
                    // message starts from false unless it is set again.
                    m_fireBubbleText = false;
                    m_multiLines = false;
                    BubbleText.Fire(m_bubbleTextMessage, this);
                    // The message is cleared after Fire has received it. Strings are immutable, so
                    // Fire keeps the text it was given while the field starts empty for the next
                    // queued message.
                    m_bubbleTextMessage = string.Empty;
                }
            }
        }

#endregion
    }

    /// <summary>
    /// Reports whether this entity carries a huntable spawner helper. The three wrappers below act
    /// only when this would return true.
    /// </summary>
    public bool IsHuntableSpawner() {
        return m_huntableSpawner != null;
    }

    /// <summary>
    /// Forwards to the spawner when present. On an entity without a huntable spawner the call is
    /// silently a no-op.
    /// </summary>
    public void SetStagTime() {
        if (m_huntableSpawner != null) {
            m_huntableSpawner.SetStagTime();
        }
    }

    /// <summary>
    /// Returns the spawner's own limit when present, otherwise 0. A caller cannot tell an entity
    /// with no spawner apart from a spawner whose limit is 0.
    /// </summary>
    public int MaxAnimals() {
        if (m_huntableSpawner != null) {
            return m_huntableSpawner.MaxAnimals();
        }
        return 0;
    }

    /// <summary>
    /// Passes the requested animal tag to the spawner. When no huntable spawner is attached, the
    /// request is dropped without any signal to the caller.
    /// </summary>
    public void SpawnAnimal(TagEnum animal) {
        if (m_huntableSpawner != null) {
            m_huntableSpawner.SpawnAnimal(animal);
        }
    }
}
