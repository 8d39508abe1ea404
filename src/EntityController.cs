using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using TransportableObject;

public partial class EntityController : MonoBehaviour {
	private const int FAKE_RANDOM = 123456789;
	private const uint XOR1 = 3287472563;
	private const uint XOR2 = 3549484382;

	public int initialOwnerId = -1;
	public static Dictionary<TagEnum, FuzzedInt> countByType = new Dictionary<TagEnum, FuzzedInt>();

	public TagEnum entityId;
	public int battleId;
	public PlayerModel pm;
	public EventMgr eventMgr;
	public bool isInAnimationInterrupt;
	public bool attackMode;

	#if T31_TOUCH
	#else
	private string m_bubbleTextMessage;
	#endif
	public ParticleSystem m_currentTargetSystem = null;

	private bool m_errorSent = false;
	private bool m_isAirUnit;
	private bool m_isAirFighterUnit;
	private bool m_isBomberUnit;
	private bool m_isTransportUnit;
	private bool m_isParatrooperUnit;
	private bool m_isSingleBattleUnit;
	private bool m_isHiddenInAttackHistory;
	private EntityController m_creatingFactory = null;
	bool m_killedAudioFlag;


	//######  BEGIN HELPERS ######//
	protected UpgradeHelper m_upgrade                                       = null;
	protected RoadUpgradeHelper m_roadUpgrade                               = null;
	protected BuildingHelper m_building                                     = null;
	protected TownHallHelper m_townHall                                     = null;
	public StatsHelper2 m_stats                                             = null;
	public StatsHelper2 m_maxStats                                          = null;
	private ResourceContainerHelper m_resourceContainer                     = null;
	private TradeGoodContainerHelper m_tradeGoodContainer                   = null;
	protected CannonHelper	m_cannon                                        = null;
	protected DoDamageAoEHelper m_doDamageAoE                               = null;
	protected RotatingShooterHelper  m_rotatingShooter                      = null;
	private int m_towerTroopLevel                                           = 1;
	protected AgeDisplayHelper m_ageDisplay                                 = null;
	protected CaravanHelper m_caravan                                       = null;
	protected NextHelper m_next                                             = null;
	protected CaravanLootHelper m_caravanLoot                               = null;
	protected CitizenHelper m_citizen                                       = null;
	protected DebrisHelper m_debris                                         = null;
	protected DecorationHelper m_decoration                                 = null;
	protected ExpansionHelper m_expansion                                   = null;
	protected GoodyHutHelper m_goodyHut                                     = null;
	protected ItemHelper m_item                                             = null;
	protected GoodyCampHelper m_goodyCamp                                   = null;
	protected GoldMineHelper m_goldMine                                     = null;
	protected HuntableHelper m_huntable                                     = null;
	protected WonderHelper m_wonder                                         = null;
	protected TrapHelper m_trap                                             = null;
	protected GravestoneHelper m_gravestone                                 = null;
	protected TroopHelper m_troop                                           = null;
	protected ArmoryHelper m_armory                                         = null;
	protected CitizenHomeHelper m_citizenHome                               = null;
	protected HarvestHelper m_harvest                                       = null;
	protected LibraryHelper m_library                                       = null;
	protected UniversityHelper m_university                                 = null;
	protected MuseumHelper m_museum                                         = null;
	protected ServerHarvestHelper m_serverHarvest                           = null;
	protected RoadHelper m_road                                             = null;
	protected TollHelper m_toll                                             = null;
	protected WallHelper m_wall                                             = null;
	protected GateHelper m_gate                                             = null;
	protected DescriptionHelper m_description                               = null;
	protected GatherableHelper m_gatherable                                 = null;
	protected PurchasedResourceHelper m_purchasedResource                   = null;
	protected PurchasedCollectibleHelper m_purchasedCollectible             = null;
	protected SpecialDealHelper m_specialDeal                               = null;
	protected FaunaHelper m_fauna                                           = null;
	protected TroopContainerHelper m_troopContainer                         = null;
	protected TerraCottaCampModel m_terraCottaCamp                          = null;
	protected TroopFactoryHelper m_troopFactory                             = null;
	protected SpellFactoryHelper m_spellFactory                             = null;
	protected TroopSpellContainerHelper m_troopSpellContainer               = null;
	protected TroopCampHelper m_troopCamp                                   = null;
	protected SpellResearchHelper m_spellResearch                           = null;
	protected TradeHelper m_trade                                           = null;
	protected GroupHelper m_group                                           = null;
	protected DefenderFactoryHelper m_defenderFactory                       = null;
	protected TestHelper m_testHelper                                       = null;
	protected GarrisonedDefenderHelper m_garrisonedDefender                 = null;
	protected NationSelecterHelper m_nationSelecter                         = null;
	protected SelectedInfoHelper m_selectedInfo                             = null;
	protected HealthBarHelper m_healthBar                                   = null;
	protected AmmoBarHelper m_ammoBar                                       = null;
	protected EntityColorHelper m_entityColor                               = null;
	protected ReplaceOnBuiltHelper m_replaceOnBuilt                         = null;
	protected HuntableSpawnerHelper m_huntableSpawner                       = null;
	protected DebrisSpawnerHelper m_debrisSpawner                           = null;
	protected GoodySpawnerHelper m_goodySpawner                             = null;
	protected TollCollectorHelper m_tollCollector                           = null;
	protected MultidropHelper m_multidrop                                   = null;
	protected DraggablePurchaseHelper m_draggablePurchase                   = null;
	protected DraggablePlacementHelper m_draggablePlacement                 = null;
	protected StashableHelper m_stashable                                   = null;
	protected ExpandSelectionHelper m_expandSelection                       = null;
	protected EmissaryHelper m_emissary                                     = null;
	protected LeagueBoatHelper m_leagueBoat                                 = null;
	protected LeagueDockHelper m_leagueDock                                 = null;
	protected PortHelper m_port                                      		= null;
	protected TurtleShipHelper m_turtleShip                         		= null;
	protected ExpeditionBoatHelper m_expeditionBoat                         = null;
	protected CrownPassBoatHelper m_crownPassBoat                          	= null;
	protected CrownPassBoatContainerHelper m_crownPassBoatContainer         = null;
	protected EmissaryGuardHelper m_emissaryGuard                           = null;
	protected DonatedTroopsMarkerHelper m_donatedTroopsMarker               = null;
	protected MercenaryArmyMarkerHelper m_mercenaryArmyMarker               = null;
	protected TerraCottaArmyMarkerHelper m_terraCottaArmyMarker             = null;
	protected SummonArmyMarkerHelper m_summonArmyMarker             		= null;
	protected ReinforcementHelper m_reinforcements                          = null;
	protected TendHelper m_tend                                             = null;
	protected BoostHelper m_boost                                           = null;
	protected PowerPlantHelper m_powerPlant                                 = null;
	protected ActivationHelper m_activation                                 = null;
	protected TilesetHelper m_tileset                                       = null;
	protected FTUEHelper m_ftue                                             = null;
	protected RoadLootHelper m_roadLoot                                     = null;
	protected VaultHelper m_vault                                           = null;
	protected ShipmentHelper m_shipment                                     = null;
	protected AllianceGateHelper m_allianceGate                               = null;
	protected EmbassyHelper m_embassy                                         = null;
	protected CoalitionHelper m_coalition                                     = null;
	protected GeneralHelper m_general                                         = null;
	protected GeneralDefenderHelper m_generalDefender                           = null;
	protected SpellMarkerHelper m_spellMarker                                 = null;
	protected DonatedDefendersHelper m_donatedDefenders                       = null;
	protected HealHelper m_heal                                               = null;
	protected DamageHelper m_damage                                           = null;
	protected ExpansionDisplayHelper m_expansionDisplay                       = null;
	protected HiddenObjectHelper m_hiddenObject                               = null;
	protected MongolGeneralHelper m_mongolGeneral                             = null;
	protected TroopZoneHelper m_troopZone                                     = null;
	protected TreatyHelper m_treaty                                           = null;
	protected PartisanHelper m_partisan                                       = null;
	protected WorldWarLootHelper m_worldWarLoot                               = null;
	protected WorldWarPlanHelper m_worldWarPlan                               = null;
	protected NinjaCampHelper m_ninjaCamp                                     = null;
	protected EventBuildingHelper m_eventBuilding                             = null;
	protected EventGeneralBuildingHelper m_eventGeneralBuilding               = null;
	protected EventPresentWorkshopHelper m_eventPresentWorkshop               = null;
	protected EventPresentWorkshopV2Helper m_eventPresentWorkshopV2           = null;
	protected EventSpellFactoryHelper m_eventSpellFactory                     = null;
	protected EventDonateBuildingHelper m_eventDonateBuilding                 = null;
	protected EventFillableBuildingHelper m_eventFillableBuilding             = null;
	protected EventHarvestHelper m_eventHarvest                               = null;
	protected DecoyTroopHelper m_decoyTroopHelper                           = null;
	protected TravelingMerchantHelper m_travelingMerchant                   = null;
	protected TravelingMerchantDebrisHelper m_travelingMerchantDebris             = null;
	protected GateControlHelper m_gateControlHelper                         = null;
	protected TKUIScaleHelper m_tkUIScaleHelper                             = null;
	protected ThreatHelper m_threat                  						= null;
	protected SupplyDropSpawnerHelper m_supplyDropSpawner					= null;
	protected SupplyDropHelper m_supplyDrop									= null;
	protected DecoyTrapHelper m_decoyTrap									= null;
	protected CrownDockHelper m_crownDock = null;
	protected ArchiveHelper m_archiveHelper = null;
	protected RotatableHelper m_rotatableHelper = null;
	protected BastionHelper m_bastion = null;
	protected TroopDamageReductionHelper m_troopDamageReductionHelper = null;

	//######  END HELPERS ######//

	//######  BEGIN FLAT TAG ACCESS ######//
	public IsoBody isobody;
	public Display display;
	private Tag m_tag;
	private Overlay m_overlay;
	private GroupChild m_groupChild;
	private MovableArrows m_arrows;
	//######  END FLAT TAG ACCESS ######//

	//######  BEGIN prefab variables ######//
	public EntityConfig c;
	//###### END prefab variables ######//

	//######  misc variables ######//
	public TagEnum currentDisplayAction;
	private List<TagEnum> m_particleEffectsTracking=new List<TagEnum>();
	private int m_wallAttackerCount = 0;
	private int m_uniqueId = -1;
	private bool m_isNationOverriden = false;
	private TagEnum m_nationOverride = TagEnum.DEFAULT;
	private TagEnum m_cachedArtset = TagEnum.NULL;
	private bool m_fireBubbleText = false;
	private bool m_multiLines = false;
	private bool m_isSafeToDismiss = false;
	private bool m_buildingRegenerating = false;
	private GameObject m_targetedParticle = null;
	private GameObject m_targetedParticleContainer = null;
	private GameObject m_particle = null;
	public int debugC;
	private GameObject m_rangeRadiusGraphic = null;
	private GameObject m_minRangeRadiusGraphic = null;
	private GameObject m_damageRangeRadiusGraphic = null;
	#if T31_TOUCH
	#else
	private float m_tradeGoodThreshold;
	#endif

	private StolenParticleCounter stolenGoldParticleCounter = new StolenParticleCounter();
	private StolenParticleCounter stolenFoodParticleCounter = new StolenParticleCounter();
	private StolenParticleCounter stolenOilParticleCounter = new StolenParticleCounter();

	public float troopDamageBeingDoneToMe = 0;
	public EntityController myCurrentTroopTarget = null;
	public List<EntityController> troopsAttackingMe = new List<EntityController>();

	private bool m_reenableOverlay;

	public bool InSimulation { get; private set; }

	public int wallAttackerCount {
		get {
			return m_wallAttackerCount;
		}
		set {
			m_wallAttackerCount = value;

			if (m_wallAttackerCount < 0) {
				m_wallAttackerCount = 0;
			}
		}
	}
	public int uniqueId {
		get {
			return m_uniqueId;
		}
		set {
			m_uniqueId = value;
		}
	}
	public bool IsRotatingShooter() {
		return (m_rotatingShooter != null);
	}

	public bool HasGridCodeExclusions() {
		return (c.gridCodeExclusionConfig != null);
	}

	public List<Vector2> GetGridCodeExclusions(bool addEntityOffset = true) {
		if (c.gridCodeExclusionConfig != null) {
			return GetCoordinates(c.gridCodeExclusionConfig.GetCoordinates(), addEntityOffset);
		}
		return null;
	}

	public List<Vector2> GetCoordinates(List<Vector2> coordinates, bool addEntityOffset = true) {
		// Set up the values
		int leftX;
		int zPosition;
		int rightX;
		int upY;

		// Set the values from the entity
		Main.GetInstance().m_world.GetEntityExtents(this, out leftX, out rightX, out zPosition, out upY);

		// Set the main coordinates
		List<Vector2> tempCoords = new List<Vector2>();
		if(IsRotatable()) {
			tempCoords = RotateCoordinates(coordinates);
		} else {
			tempCoords = coordinates;
		}

		if(addEntityOffset) {
			// Add to the main coordinates
			List<Vector2> newCoords = new List<Vector2>();
			foreach(Vector2 v in tempCoords) {

				newCoords.Add(new Vector2(v.x + leftX, v.y + zPosition));
			}

			return newCoords;
		}

		return tempCoords;
	}

	public List<Vector2> GetBlockedCoordinates() {
		List<Vector2> exceptions = GetGridCodeExclusions(true);

		List<Vector2> blockedCoordinates = new List<Vector2>();
		int leftX, zPosition, rightX, upY;
		Main.GetInstance().m_world.GetEntityExtents(this, out leftX, out rightX, out zPosition, out upY);
		for (int i = zPosition; i <= upY; i++) {
			for (int j = leftX; j <= rightX; j++) {
				if (exceptions != null && exceptions.Contains(new Vector2(j, i))) {
					continue;
				}
				blockedCoordinates.Add(new Vector2(j, i));
			}
		}

		return blockedCoordinates;
	}

	public bool IsRotatable() {
		return (m_rotatableHelper != null);
	}

	public List<Vector2> RotateCoordinates(List<Vector2> coordinates) {
		if(m_rotatableHelper != null) {
			return m_rotatableHelper.RotateCoordinates(coordinates);
		}
		return coordinates;
	}

	public TagEnum GetOrientation() {
		if(m_rotatableHelper != null) {
			return m_rotatableHelper.GetOrientation();
		}
		return TagEnum.NULL;
	}

	public void SetOrientation(TagEnum orientation) {
		if(m_rotatableHelper != null) {
			m_rotatableHelper.SetOrientation(orientation);
		}
	}

}
