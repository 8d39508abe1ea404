/*
 * Gives the entity one facade over its optional parts (troop and spell factories, troop-spell
 * container, troop camp, expansion display, notification sources and others) and keeps a static
 * per-type entity count. Nearly every instance method checks that one part field is set and
 * forwards the call, returning false, zero, null or an empty value when it is not. Where several
 * parts can answer, the order of the checks decides which one is used. The per-type count lives in
 * a shared static dictionary of fuzzed integers, all encoded and decoded with the one static
 * coefficients set.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public partial class EntityController : MonoBehaviour 
{
  /// <summary>
  /// Every count in countByType is built and read with these same coefficients, so a value stored
  /// under one set cannot be read correctly under another.
  /// </summary>
  static public FuzzingCoefficients countCoefficients = new FuzzingCoefficients{ random = FAKE_RANDOM, xor1 = XOR1, xor2 = XOR2 };
  private static int m_awayUniqueId = 50000;

  public static int m_battleId = 0;
  public static int count = 0;

  public static bool m_scheduleMapEditorFTUE = false;
  public static bool m_scheduleRevolutionFTUE = false;

  public void AddTerraCottaArmy()
  {
    if (m_terraCottaCamp != null)
    {
      m_terraCottaCamp.AddTerraCottaArmy();
    }
  }

  public void RemoveTerraCottaArmy()
  {
    if (m_terraCottaCamp != null)
    {
      m_terraCottaCamp.RemoveTerraCottaArmy();
    }
  }

  public void SetArmyInfo(FuzzingCoefficients fc, List<TagEnum> keys, List<FuzzedInt> amounts, List<FuzzedInt> levels, List<TagEnum> nations)
  {
    if (m_summonArmyMarker != null)
    {
      m_summonArmyMarker.SetArmyInfo(fc, keys, amounts, levels, nations);
    }
  }

  /// <summary>
  /// A troop factory takes precedence: the spell factory is consulted only when no troop factory is
  /// present, and entities with neither are never busy.
  /// </summary>
  public bool IsBusy()
  {
    if (m_troopFactory != null)
    {
      return m_troopFactory.GetEnqueuedTroopPopulation() > 0;
    }
    else if (m_spellFactory != null)
    {
      return m_spellFactory.GetEnqueuedSpellCount() > 0;
    }
    return false;
  }

  /// <summary>
  /// Decides whether this building can take no more production by matching its kind in a fixed
  /// order; an upgrading building always reports false. Fort and air barracks also own a troop
  /// factory but are kept out of the first branch so they reach their own rules further down.
  /// </summary>
  public bool IsFull()
  {
    if (!IsUpgrading())
    {
      if (m_troopFactory != null && !HasTag(TagEnum.fort) && !HasTag(TagEnum.air_barracks))
      {
        // Sums queued population across every ground_factory entity, not just this one. Example:
        // queues of 10 and 5 plus 40 existing troops for this cap stat give 55, which is full
        // against a capacity of 55.
        int queuedForMyQueueType = 0;
        IList<EntityController> factories = Main.GetInstance().tagQuery.Get(TagEnum.ground_factory);
        foreach (EntityController factory in factories)
        {
          queuedForMyQueueType += factory.GetEnqueuedTroopPopulation();
        }
        int totalQueued = queuedForMyQueueType + Main.GetInstance().troopMgr.GetTotalTroopPopulation(CapStat());
        return totalQueued >= Main.GetInstance().troopMgr.GetTroopCapacity(CapStat());
      }
      else if (m_spellFactory != null)
      {
        int queuedForMyQueueType = 0;
        IList<EntityController> factories = Main.GetInstance().tagQuery.Get(TagEnum.spell_factory);
        foreach (EntityController factory in factories)
        {
          queuedForMyQueueType += factory.GetEnqueuedSpellCount();
        }
        // The limit is this factory's own queue capacity, while the queued total spans all spell
        // factories plus the spells already owned.
        int ourCapacity = m_spellFactory.GetQueueCapacity();
        int totalQueued = queuedForMyQueueType + pm.GetTotalSpellCount();
        return totalQueued >= ourCapacity;
      }
      else if (m_troopSpellContainer != null)
      {
        return m_troopSpellContainer.IsAtTroopSpellCapacity();
      }
      else if (HasTag(TagEnum.mercenary_camp))
      {
        using (new ScopeProfiler("EntityController:mercenary_camp.IsFull()", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
        {
          // Both sides are integer-divided into whole blocks, so partial blocks are dropped.
          // Example: population 25 and cap 30 with block size 10 give 2 blocks against 3, so not
          // full.
          int totalMercBlocks = Main.GetInstance().troopMgr.GetTotalMercenaryPopulation() / GlobalVars.MercArmyBlockSize;
          int mercBlockCap = GetMercenaryCap() / GlobalVars.MercArmyBlockSize;
          return totalMercBlocks >= mercBlockCap;
        }
      }
      else if (HasTag(TagEnum.fort))
      {
        // Full once the active generals reach the total max GENERALS stat.
        int numTrainedGenerals = GetActiveGenerals().Count;
        int maxGeneralBooks = pm.GetTotalMaxStat(TagEnum.GENERALS);
        return numTrainedGenerals >= maxGeneralBooks;
      }
      else if (HasTag(TagEnum.air_barracks))
      {
        // Same rule as the ground branch, but the queue sum covers only air_barracks entities.
        int queuedForMyQueueType = 0;
        IList<EntityController> factories = Main.GetInstance().tagQuery.Get(TagEnum.air_barracks);
        foreach (EntityController factory in factories)
        {
          queuedForMyQueueType += factory.GetEnqueuedTroopPopulation();
        }
        int totalQueued = queuedForMyQueueType + Main.GetInstance().troopMgr.GetTotalTroopPopulation(CapStat());
        return totalQueued >= Main.GetInstance().troopMgr.GetTroopCapacity(CapStat());
      }
    }
    return false;
  }

  public void EnqueueTroopProduction(TagEnum troopType)
  {
    if (m_troopFactory != null)
    {
      m_troopFactory.EnqueueTroopProduction(troopType);
    }
  }

  public void RequeueGeneral(TagEnum troopType, int healthPercent)
  {
    if (m_troopFactory != null)
    {
      m_troopFactory.RequeueGeneral(troopType, healthPercent);
    }
  }

  /// <summary>
  /// Returns TagEnum.NULL without a troop factory; IsFull reaches its troop-population calls only
  /// for entities that have one.
  /// </summary>
  public TagEnum CapStat()
  {
    if (m_troopFactory != null)
    {
      return m_troopFactory.Config().capStat;
    }
    return TagEnum.NULL;
  }

  public void ForcePersistIfDirty()
  {
    if (m_troopFactory != null )
    {
      m_troopFactory.ForcePersistIfDirty();
    }
  }

  public void DequeueTroopProduction(TagEnum troopType)
  {
    if (m_troopFactory != null)
    {
      m_troopFactory.DequeueTroopProduction(troopType);
    }
  }

  public int GetEnqueuedTroopPopulation()
  {
    if (m_troopFactory != null)
    {
      return m_troopFactory.GetEnqueuedTroopPopulation();
    }
    return 0;
  }

  public void EnqueueSpell(TagEnum spellType)
  {
    if (m_spellFactory != null)
    {
      m_spellFactory.EnqueueSpell(spellType);
    }
  }

  public void DequeueSpell(TagEnum spellType)
  {
    if (m_spellFactory != null)
    {
      m_spellFactory.DequeueSpell(spellType);
    }
  }

  public int GetEnqueuedSpellCount()
  {
    if (m_spellFactory != null)
    {
      return m_spellFactory.GetEnqueuedSpellCount();
    }
    return 0;
  }

  public bool CanActivateTroopSpells()
  {
    if (m_troopSpellContainer != null)
    {
      return m_troopSpellContainer.CanActivateTroopSpells();
    }
    return false;
  }

  public void ActivateTroopSpell(TagEnum spellType, Action OnComplete)
  {
    if (m_troopSpellContainer != null)
    {
      // The third argument is always passed as false from here; the same holds for
      // DeactivateTroopSpell.
      m_troopSpellContainer.ActivateTroopSpell(spellType, OnComplete, false);
    }
  }

  public void DeactivateTroopSpell(TagEnum spellType, Action OnComplete)
  {
    if (m_troopSpellContainer != null)
    {
      m_troopSpellContainer.DeactivateTroopSpell(spellType, OnComplete, false);
    }
  }

  public void ClearActiveTroopSpellCounts()
  {
    if (m_troopSpellContainer != null)
    {
      m_troopSpellContainer.ClearActiveTroopSpellCounts();
    }
  }

  public void CheckActiveTroopSpellCount(TagEnum spellType, int count)
  {
    if (m_troopSpellContainer != null)
    {
      m_troopSpellContainer.CheckActiveTroopSpellCount(spellType, count);
    }
  }

  public void CheckTroopSpellDesyncs()
  {
    if (m_troopSpellContainer != null)
    {
      m_troopSpellContainer.CheckTroopSpellDesyncs();
    }
  }

  public void AddActiveAirMercToStronghold(TagEnum troopType)
  {
    if (m_troopSpellContainer != null)
    {
      m_troopSpellContainer.AddActiveAirMercToStronghold(troopType);
    }
  }

  public void AssignTroopSpellToStronghold(TagEnum spellType, int amount)
  {
    if (m_troopSpellContainer != null)
    {
      m_troopSpellContainer.AssignTroopSpellToStronghold(spellType, amount);
    }
  }

  public void UpdateTroopSpellsInStronghold()
  {
    if (m_troopSpellContainer != null)
    {
      m_troopSpellContainer.UpdateTroopSpellsInStronghold();
    }
  }

  public int GetQueueCapacity()
  {
    if (m_troopFactory != null)
    {
      return m_troopFactory.GetQueueCapacity();
    }
    else if (m_spellFactory != null)
    {
      return m_spellFactory.GetQueueCapacity();
    }
    return 0;
  }

  /// <summary>
  /// This and the three methods after it prefer the troop factory, fall back to the spell factory,
  /// and return 0 when neither exists.
  /// </summary>
  public double GetQueueTime()
  {
    if (m_troopFactory != null)
    {
      return m_troopFactory.QueueTime;
    }
    else if (m_spellFactory != null)
    {
      return m_spellFactory.QueueTime;
    }
    return 0;
  }

  public double GetRemainingTimeInQueue()
  {
    if (m_troopFactory != null)
    {
      return m_troopFactory.RemainingTimeInQueue;
    }
    else if (m_spellFactory != null)
    {
      return m_spellFactory.RemainingTimeInQueue;
    }
    return 0;
  }

  public double GetRemainingTimeInQueuesTilCapacity()
  {
    if (m_troopFactory != null)
    {
      return m_troopFactory.GetRemainingTimeInQueuesTilCapacity();
    }
    else if (m_spellFactory != null)
    {
      return m_spellFactory.GetRemainingTimeInQueuesTilCapacity();
    }
    return 0;
  }

  public double GetRemainingTimeInQueues()
  {
    if (m_troopFactory != null)
    {
      return m_troopFactory.GetRemainingTimeInQueues();
    }
    else if (m_spellFactory != null)
    {
      return m_spellFactory.GetRemainingTimeInQueues();
    }
    return 0;
  }

  public List<TroopBucket> GetTroopBuckets()
  {
    if (m_troopFactory != null)
    {
      return m_troopFactory.GetTroopBuckets();
    }
    return null;
  }

  /// <summary>
  /// Without a spell factory, the troop-spell container's stronghold buckets are returned in the
  /// same list type.
  /// </summary>
  public List<SpellBucket> GetSpellBuckets()
  {
    if (m_spellFactory != null)
    {
      return m_spellFactory.GetSpellBuckets();
    }
    else if (m_troopSpellContainer != null)
    {
      return m_troopSpellContainer.GetStrongholdBuckets();
    }
    return null;
  }

  public List<SpellBucket> GetActiveTroopSpells()
  {
    if (m_troopSpellContainer != null)
    {
      return m_troopSpellContainer.GetActiveTroopSpells();
    }
    return null;
  }

  public int GetActiveTroopSpellCount()
  {
    if (m_troopSpellContainer != null)
    {
      return m_troopSpellContainer.GetActiveTroopSpellCount();
    }
    return 0;
  }

  public bool IsGeneralQueued()
  {
    if (m_troopFactory != null)
    {
      return m_troopFactory.IsGeneralQueued();
    }
    return false;
  }

  public bool IsTroopAvailable(TagEnum type)
  {
    if (m_troopFactory != null)
    {
      return m_troopFactory.IsTroopAvailable(type);
    }
    return false;
  }

  public bool IsTroopUnlocked(TagEnum type)
  {
    if (m_troopFactory != null)
    {
      return m_troopFactory.IsTroopUnlocked(type);
    }
    return false;
  }

  public bool IsTroopAvailableHere(TagEnum type)
  {
    if (m_troopFactory != null)
    {
      return m_troopFactory.IsTroopAvailableHere(type);
    }
    return false;
  }

  public bool IsSpellUnlocked(TagEnum type)
  {
    if (m_spellFactory != null)
    {
      return m_spellFactory.IsSpellUnlocked(type);
    }
    return false;
  }

  public void RefreshProgressBar()
  {
    if ( m_troopFactory != null )
    {
      m_troopFactory.RefreshProgressBar();
    }
  }

  public void MoveTroopToFormation(EntityController troop, TroopCampHelper.MethodToFormation methodToFormation)
  {
    if (m_troopCamp != null)
    {
      m_troopCamp.MoveTroopToFormation(troop, methodToFormation);
    }
  }

  public void UpdateTroopFormation()
  {
    if (m_troopCamp != null )
    {
      m_troopCamp.MoveTroopsIntoFormation(TroopCampHelper.MethodToFormation.MOVE);
    }
  }

  public void RebuildTroopFormation()
  {
    if (m_troopCamp != null)
    {
      m_troopCamp.RebuildTroopFormation(TroopCampHelper.MethodToFormation.MOVE);
    }
  }

  public void AddTroopToCamp(EntityController troop, bool autoMove)
  {
    if (troop != null && m_troopCamp != null )
    {
      m_troopCamp.AddTroopToCamp(troop, autoMove);
    }
  }

  /// <summary>
  /// Overload that always asks the camp to move the troop automatically.
  /// </summary>
  public void AddTroopToCamp(EntityController troop)
  {
    AddTroopToCamp( troop, true );
  }

  public void SetEntityColor(Color color)
  {
    if ( m_entityColor != null )
    {
      m_entityColor.SetEntityColor( color );
    }
  }

  public Color GetEntityColor()
  {
    if ( m_entityColor != null )
    {
      return m_entityColor.GetEntityColor();
    }
    // With no color part this is the default Color, all four channels zero.
    return new Color();
  }

  /// <summary>
  /// Builds a multi-line debug text. The wall type line appears only for walls and the
  /// road-connection count only for roads or buildings, and that last line has no trailing newline.
  /// </summary>
  public string GetDebugTooltip()
  {
    StringBuilder ret = new StringBuilder();
    ret.Append(string.Format("Name : {0}\n", name));
    ret.Append(string.Format("Position : {0}\n", isobody.position));
    ret.Append(string.Format("Level : {0}\n", GetLevel()));
    ret.Append(string.Format("Tags : {0}\n", m_tag.ToString()));
    ret.Append(string.Format("Health: {0} / {1}\n", GetHealth().ToString(), GetMaxHealth().ToString()));
    if(m_wall != null)
    {
      ret.Append("Type : " + GetWallType() + "\n");
    }
    if(m_road != null || m_building != null)
    {
      ret.Append("Connected by road: " + Util.GetNumberOfBuildingsConnectedByRoad(this));
    }
    return ret.ToString();
  }

  /// <summary>
  /// An upgrade notification wins over a wonder one; null means neither part has one pending.
  /// </summary>
  public LocalNotif GetUpgradeLocalNotification()
  {
    if (m_upgrade != null && m_upgrade.HasLocalNotification())
    {
      return m_upgrade.GetLocalNotification();
    }
    else if (m_wonder != null && m_wonder.HasLocalNotification())
    {
      return m_wonder.GetLocalNotification();
    }
    return null;
  }

  public LocalNotif GetTroopFactoryLocalNotification()
  {
    if (m_troopFactory != null && m_troopFactory.HasLocalNotification())
    {
      return m_troopFactory.GetLocalNotification();
    }
    return null;
  }

  /// <summary>
  /// Expansion notifications are checked before debris ones.
  /// </summary>
  public LocalNotif GetClearingLocalNotification()
  {
    if (m_expansion != null && m_expansion.HasLocalNotification())
    {
      return m_expansion.GetLocalNotification();
    }
    else if ( m_debris != null && m_debris.HasLocalNotification() )
    {
      return m_debris.GetLocalNotification();
    }
    return null;
  }

  public LocalNotif GetUniversityLocalNotification()
  {
    if (m_university != null && m_university.HasLocalNotification())
    {
      return m_university.GetLocalNotification();
    }
    return null;
  }

  public LocalNotif GetLibraryLocalNotification()
  {
    if (m_library != null && m_library.HasLocalNotification())
    {
      return m_library.GetLocalNotification();
    }
    return null;
  }

  public LocalNotif GetArmoryLocalNotification()
  {
    if (m_armory != null && m_armory.HasLocalNotification())
    {
      return m_armory.GetLocalNotification();
    }
    return null;
  }

  public LocalNotif GetExpeditionLocalNotification()
  {
    if (m_port != null && m_port.HasLocalNotification())
    {
      return m_port.GetLocalNotification();
    }
    return null;
  }

  public LocalNotif GetCitizenLocalNotification()
  {
    if (m_citizen != null && m_citizen.HasLocalNotification())
    {
      return m_citizen.GetLocalNotification();
    }
    return null;
  }

  /// <summary>
  /// This and the next two methods all gate on the harvest part's general HasLocalNotification and
  /// then ask for one specific resource's cap notification.
  /// </summary>
  public LocalNotif GetFarmCapNotification()
  {
    if (m_harvest != null && m_harvest.HasLocalNotification())
    {
      return m_harvest.GetFarmCapNotification();
    }
    return null;
  }

  public LocalNotif GetOilWellCapNotification()
  {
    if (m_harvest != null && m_harvest.HasLocalNotification())
    {
      return m_harvest.GetOilWellCapNotification();
    }
    return null;
  }

  public LocalNotif GetGoldCapNotification()
  {
    if (m_harvest != null && m_harvest.HasLocalNotification())
    {
      return m_harvest.GetGoldCapNotification();
    }
    return null;
  }

  public LocalNotif GetFragmentCapNotification()
  {
    if (m_serverHarvest != null && m_serverHarvest.HasLocalNotification())
    {
      return m_serverHarvest.GetFragmentCapNotification();
    }
    return null;
  }

  public List<ExpansionDisplayHelper.ExpansionDisplayLayer> GetExpansionDisplayLayers()
  {
    if (m_expansionDisplay != null)
    {
      return m_expansionDisplay.layers;
    }
    return null;
  }

  public bool IsBlocked()
  {
    if (m_expansionDisplay != null)
    {
      return m_expansionDisplay.IsBlocked();
    }
    return false;
  }

  public int GetAgeLimit(int age)
  {
    if (m_expansion != null)
    {
      return m_expansion.GetAgeLimit(age);
    }
    return 0;
  }

  public void HideOuterLayer()
  {
    if (m_expansionDisplay != null)
    {
      m_expansionDisplay.HideOuterLayer();
    }
  }

  public void ShowOuterLayer()
  {
    if (m_expansionDisplay != null)
    {
      m_expansionDisplay.ShowOuterLayer();
    }
  }

  /// <summary>
  /// Turns each live entity into a dictionary for saving. The Unity bool conversion skips both null
  /// and destroyed entities, so the list can be shorter than the input.
  /// </summary>
  public static List<object> GetSaveObjectList( ICollection<EntityController> gameObjects )
  {
    List<object> ret = new List<object>();
    foreach ( EntityController entity in gameObjects )
    {
      if ( entity )
      {
        ret.Add(Util.GameObjectToDictionary(entity));
      }
    }
    return ret;
  }

  public bool IsHuntable()
  {
    return m_huntable != null;
  }

  /// <summary>
  /// Any matching tag returns false and the rest warp in. Cavalry is excluded only above level 5:
  /// level 5 warps in, level 6 does not. Generals are excluded only when TroopConfig marks them as
  /// tank generals at their level.
  /// </summary>
  public bool ShouldWarpIn()
  {
    if(HasTag(TagEnum.air_unit))
    {
      return false;
    }
    if (HasTag(TagEnum.heavytank))
    {
      return false;
    }
    if(HasTag(TagEnum.merc_industrial_heavytank))
    {
      return false;
    }
    if(HasTag(TagEnum.defender_merc_industrial_heavytank))
    {
      return false;
    }
    if(HasTag(TagEnum.cavalry) && GetLevel() > 5)
    {
      return false;
    }
    if(HasTag(TagEnum.general) && TroopConfig.IsTankGeneral(entityId, GetLevel()))
    {
      return false;
    }
    if(HasTag(TagEnum.decoy))
    {
      return false;
    }
    return true;
  }

  /// <summary>
  /// Creates the dictionary on first use, then adds one to an existing count or starts a new one at
  /// 1.
  /// </summary>
  public static void AddCountByType(TagEnum type)
  {
    if(countByType == null)
    {
      countByType = new Dictionary<TagEnum, FuzzedInt>(TagEnumComparer.Instance);
    }
    if(countByType.ContainsKey(type))
    {
      countByType[type] = FuzzedInt.CreateAndAdd(ref EntityController.countCoefficients, countByType[type], 1);
    }
    else
    {
      countByType.Add(type, FuzzedInt.Create(ref EntityController.countCoefficients, 1));
    }
  }

  /// <summary>
  /// A no-op when the dictionary or key is missing. When a count falls below 1 its key is removed,
  /// so GetCountByType then reports 0. Example: after two adds and two removes the key is gone.
  /// </summary>
  public static void RemoveCountByType(TagEnum type)
  {
    if(countByType == null)
    {
      return;
    }
    if(countByType.ContainsKey(type))
    {
      countByType[type] = FuzzedInt.CreateAndRemove(ref EntityController.countCoefficients, countByType[type], 1);
      if(countByType[type].Get(ref EntityController.countCoefficients) < 1)
      {
        countByType.Remove(type);
      }
    }
  }

  /// <summary>
  /// Returns 0 both before any add and for types never counted or fully removed.
  /// </summary>
  public static int GetCountByType(TagEnum type)
  {
    if(countByType == null)
    {
      return 0;
    }
    if(countByType.ContainsKey(type))
    {
      return countByType[type].Get(ref EntityController.countCoefficients);
    }
    return 0;
  }

  /// <summary>
  /// Makes sure the dictionary exists, then empties it so all types read 0.
  /// </summary>
  public static void ResetCountByType()
  {
    if(countByType == null)
    {
      countByType = new Dictionary<TagEnum, FuzzedInt>(TagEnumComparer.Instance);
    }
    countByType.Clear();
  }

  public void ShowWonderCancelPopup()
  {
    if (m_wonder != null)
    {
      m_wonder.ShowWonderCancelPopup();
    }
  }

  /// <summary>
  /// Puts the building into regeneration first and then refreshes the display, so the display shows
  /// the new state.
  /// </summary>
  public void EmptyEventFillableBuilding()
  {
    if (m_eventFillableBuilding != null)
    {
      m_eventFillableBuilding.SetRegenerating();
      m_eventFillableBuilding.UpdateDisplay();
    }
  }

  public void FinishRegenerating()
  {
    if (m_eventFillableBuilding != null)
    {
      m_eventFillableBuilding.FinishRegenerating();
    }
  }

  public void SyncEmbassy(Dictionary<TagEnum, int> coalitionsAndLevels)
  {
    if (m_embassy != null)
    {
      m_embassy.SyncCoalitions(coalitionsAndLevels);
    }
  }

  public void ModifyRemainingPopCap(int delta)
  {
    if (m_troop != null)
    {
      m_troop.ModifyRemainingPopCap(delta);
    }
  }

  public int GetRemainingPopCap()
  {
    if (m_troop != null)
    {
      return m_troop.GetRemainingPopCap();
    }
    return 0;
  }

  public void ShowRangeRadiusGraphic()
  {
    if ( m_rangeRadiusGraphic != null )
    {
      m_rangeRadiusGraphic.SetActive( true );
    }
  }

  public void HideRangeRadiusGraphic()
  {
    if ( m_rangeRadiusGraphic != null )
    {
      m_rangeRadiusGraphic.SetActive( false );
    }
  }

  public void FindAndUpdateThreatLevel_Troop(EntityController troop)
  {
    if (m_threat != null)
    {
      m_threat.FindAndUpdateThreatLevel_Troop(troop);
    }
  }

  public void FindAndUpdateThreatLevel_Spell(TagEnum spell)
  {
    if (m_threat != null)
    {
      m_threat.FindAndUpdateThreatLevel_Spell(spell);
    }
  }

  public void SetSupplyDropDetails(SupplyDropLoot supplyDrop, SupplyDropEventConfig eventConfig)
  {
    if(m_supplyDrop != null)
    {
      m_supplyDrop.SetSupplyDropDetails(supplyDrop, eventConfig);
    }
  }

  public void SetSupplyDropDetails(SupplyDropLoot supplyDrop, string actionIcon)
  {
    if (m_supplyDrop != null)
    {
      m_supplyDrop.SetSupplyDropDetails(supplyDrop, actionIcon);
    }
  }

  public bool IsEventSupplyDrop()
  {
    if (m_supplyDrop != null)
    {
      return m_supplyDrop.IsEventSupplyDrop();
    }
    return false;
  }

  public void DisplayDestroyPopup(string title, string body, string okLabel, Action onComplete)
  {
    if (m_eventBuilding != null)
    {
      m_eventBuilding.DisplayDestroyPopup(title, body, okLabel, onComplete);
    }
  }

  public bool IsGlobalExpiration()
  {
    if (m_eventBuilding != null)
    {
      return m_eventBuilding.IsGlobalExpiration();
    }
    else if (m_boost != null)
    {
      return m_boost.IsGlobalExpiration();
    }
    return false;
  }

  public List<LootItem> GetAgeUpRewards(bool currentAge, Action onGot)
  {
    if (m_townHall != null)
    {
      return m_townHall.GetAgeUpRewards(currentAge, onGot);
    }
    return null;
  }

  public void ClearAgeUpRewards()
  {
    if (m_townHall != null)
    {
      m_townHall.ClearAgeUpRewards();
    }
  }

  /// <summary>
  /// Returns an empty list rather than null when there is no defender factory, so callers can
  /// iterate without a check.
  /// </summary>
  public List<EntityController> SpawnExtraDefenders(int count)
  {
    if (m_defenderFactory != null)
    {
      return m_defenderFactory.SpawnExtraDefenders(count);
    }
    return new List<EntityController>();
  }

  public void ActivateDecoy(EntityController parent)
  {
    if (m_decoyTrap != null)
    {
      m_decoyTrap.ActivateDecoy(parent);
    }
  }

  public void PerformSpellAttack(SpellConfig spell, int spellLevel, Vector3 targetLocation)
  {
    if (m_turtleShip != null)
    {
      m_turtleShip.PerformSpellAttack(spell, spellLevel, targetLocation);
    }
  }

  public bool CanUseConsumable(TagEnum consumable, int level)
  {
    if (m_archiveHelper != null)
    {
      return m_archiveHelper.CanUseConsumable(consumable, level);
    }
    return false;
  }


  /// <summary>
  /// Only the first part present is updated, checked in the order crown dock, traveling merchant,
  /// museum.
  /// </summary>
  public void UpdateOffScreenNotifications()
  {
    if (m_crownDock != null)
    {
      m_crownDock.UpdateOffScreenNotifications(false);
    }
    else if (m_travelingMerchant != null)
    {
      m_travelingMerchant.UpdateOffScreenNotifications();
    }
    else if (m_museum != null)
    {
      m_museum.UpdateOffScreenNotifications();
    }
  }

  public bool IsTreasurePassMissedFinalClaim()
  {
    if (m_crownDock != null)
    {
      return m_crownDock.IsMissedFinalClaim();
    }
    return false;
  }

  public void HandleTreasurePassMissedFinalClaim()
  {
    if (m_crownDock != null)
    {
      m_crownDock.HandleMissedFinalClaim();
    }
  }

  /// <summary>
  /// Batches resource-stolen effects so the particle call happens at most once per half second of
  /// real time. Each delta is added to a running total; once 0.5 s have passed since the last play,
  /// the whole total is played and reset.
  /// </summary>
  private struct StolenParticleCounter
  {
    private float amountStolenCounter;
    private float lastStolenTime;
    public void PlayResourceStolen(TagEnum type, float delta, EntityController ec)
    {
      amountStolenCounter += delta;
      if(Time.realtimeSinceStartup - lastStolenTime >= 0.5f)
      {
        ParticleEffectsMgr.instance.PlayResourceStolen(type, amountStolenCounter, ec);
        lastStolenTime = Time.realtimeSinceStartup;
        amountStolenCounter = 0;
      }
    }
  }
}
