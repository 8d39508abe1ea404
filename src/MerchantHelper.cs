/*
 * Drives a wandering merchant entity with a three-state machine. Idle picks a random road, or the
 * town hall when no road exists, and paths to it; moving walks there; working waits a fixed time
 * and returns to idle. FixedUpdate ticks the machine, advances the waypoint helper while moving,
 * and opens or closes any gate on the path as the entity comes within range. A one-time harvest
 * flag drives both the floating treasure icon and the trade action. InitOnceOnCreateNew must run
 * before FixedUpdate or OnAddedToSimulation, since it creates the icon, state machine and helpers
 * they use.
 */
using System.Collections.Generic;

public class MerchantHelper
{
    /// <summary>
    /// Seconds spent in the working state, measured by summing fixedDeltaTime on each tick.
    /// </summary>
    public static float WORK_TIME = 2.0f;

    public static string STATE_IDLE = "state_idle";
    public static string STATE_MOVING = "state_moving";
    public static string STATE_WORKING = "state_working";

    private WaypointHelper m_waypointer;
    private PathingHelper m_pathingHelper;
    private StateMachine m_stateMachine;

    EntityController m_target;
    float m_timeWorking;
    UnityEngine.Vector3 m_targetLoc;
    EntityController ec;
    GuitarPickController m_guitarPick;
    EntityController m_gate;
    bool m_isGateOnPath;
    bool m_isApproachingGate;

    public MerchantHelper(EntityController ec)
    {
        this.ec = ec;
    }

    /// <summary>
    /// Set by DoHarvest and never cleared in this class, so the icon and the harvest checks switch
    /// off for good after the first trade.
    /// </summary>
    bool m_harvested;

    public void InitOnceOnCreateNew()
    {
        m_guitarPick = Util.AttachGuitarpickToGameObject(ec, GuitarPick.Icon.Treasure);

        InitStateMachine();
    }

    void InitStateMachine()
    {
        m_stateMachine = new StateMachine();
        m_stateMachine.profilerId = this.GetType().ToString();

        m_stateMachine.nextState = STATE_IDLE;

        m_waypointer = new WaypointHelper(ec);
        // Each added waypoint that lands on a gate grid cell records the wall entity on that cell
        // as the gate to operate; if no wall entity is there, the gate flag is cleared. A later
        // gate waypoint replaces the earlier m_gate.
        m_waypointer.OnWaypointAdded = delegate(UnityEngine.Vector3 waypoint)
        {
            if (Main.GetInstance().CheckWorldCode(waypoint, World.GridCode.Gate))
            {
                World world = Main.GetInstance().GetWorld();
                int x = world.GamePosToWorldPosX(waypoint);
                int y = world.GamePosToWorldPosY(waypoint);
                m_isGateOnPath = true;
                EntityController gate = world.GetEntityWithTag(x, y, TagEnum.wall);
                if (gate != null)
                {
                    m_gate = gate;
                }
                else
                    m_isGateOnPath = false;
            }
        };

        m_pathingHelper = new PathingHelper(ec, m_waypointer);
        m_pathingHelper.Start(ec, PathEvaluatorMgr.TravelerEvaluator);

        m_stateMachine.register(STATE_IDLE, StateMachine.ON_ENTER, delegate
        {
            // Closes a gate that was still open from the previous walk before the flags are reset.
            if (m_isApproachingGate)
                m_gate.OpenGate(false);
            m_isApproachingGate = false;
            m_isGateOnPath = false;
            IList<EntityController> ecs = Main.GetInstance().tagQuery.Get(TagEnum.road);
            if (ecs.Count < 1)
                ecs = Main.GetInstance().tagQuery.Get(TagEnum.town_hall);
            m_target = ecs[Util.RandomRange(0, ecs.Count)];
            // Paths from the entity's position without its partial offset to the base center of
            // the chosen target.
            m_pathingHelper.FindPath(Util.IsoPositionWithoutPartialOffset(ec), m_target.GetIsoBodyComponent().GetBaseCenter(), m_waypointer);
            m_stateMachine.nextState = STATE_MOVING;
        });

        m_stateMachine.register(STATE_MOVING, StateMachine.ON_ENTER, delegate { ec.ChangeDisplayState(TagEnum.walk, TagEnum.n); });
        m_stateMachine.register(STATE_MOVING, StateMachine.ON_TICK, delegate
        {
            // Moving ends only once a target is set and the waypoint helper reports the final
            // destination.
            if (m_target)
                if (m_waypointer.IsFinalDestinationReached())
                    m_stateMachine.nextState = STATE_WORKING;
        });

        m_stateMachine.register(STATE_WORKING, StateMachine.ON_ENTER, delegate { m_timeWorking = 0.0f; ec.ChangeDisplayState(TagEnum.idle, TagEnum.n); });
        m_stateMachine.register(STATE_WORKING, StateMachine.ON_TICK, delegate
        {
            // fixedDeltaTime matches the FixedUpdate tick; e.g. with a 0.02 step the 2-second work
            // time lasts about 100 ticks.
            m_timeWorking += UnityEngine.Time.fixedDeltaTime;
            if (m_timeWorking > WORK_TIME)
                m_stateMachine.nextState = STATE_IDLE;
        });

    }

    public void FixedUpdate()
    {
        // The icon shows only at the peaceful home view and before harvesting; the activeSelf
        // checks avoid toggling it again every tick.
        if (Main.GetInstance().IsAtPeacefulHome() && CanHarvest())
        {
            if (!m_guitarPick.gameObject.activeSelf)
            {
                Util.EnableGameObject(m_guitarPick.gameObject);
                m_guitarPick.ShowEnabledBackground();
            }
        }
        else
        {
            if (m_guitarPick.gameObject.activeSelf)
            {
                Util.DisableGameObject(m_guitarPick.gameObject);
            }
        }

        m_stateMachine.Tick();
        if (m_stateMachine.currentState == STATE_MOVING)
        {
            // Waypoints advance only while moving, at the body component's speed, and the walk
            // display state is reapplied each tick.
            m_waypointer.Update(ec, ec.GetIsoBodyComponent().speed);
            ec.ChangeDisplayState(TagEnum.walk, TagEnum.n);
        }

        if (m_stateMachine.currentState == STATE_MOVING && m_isGateOnPath)
        {
            // Opens the gate within 1.0 of it and closes it once the entity leaves that range,
            // which also ends tracking of that gate until a new gate waypoint is added.
            if (!m_isApproachingGate && Util.RangeCheck(1.0f, ec.GetIsoBodyComponent().position, m_gate.GetIsoBodyComponent().position))
            {
                m_isApproachingGate = true;
                m_gate.OpenGate(true);
            }
            else if (m_isApproachingGate && !Util.RangeCheck(1.0f, ec.GetIsoBodyComponent().position, m_gate.GetIsoBodyComponent().position))
            {
                m_isApproachingGate = false;
                m_isGateOnPath = false;
                m_gate.OpenGate(false);
            }
        }
    }

    public bool CanHarvest()
    {
        return !m_harvested;
    }

    public bool ShouldHarvestOnTap()
    {
        return !m_harvested;
    }

    public void DoHarvest()
    {
        // The second argument tells the window whether this is the first harvest, read before the
        // flag is set.
        WinMgr.GetInstance().ShowTollCollectorWin(ec, !m_harvested);
        m_harvested = true;
    }

    public void OnAddedToSimulation()
    {
        // Restarts the cycle: the next tick enters idle, which picks a new target and path.
        m_stateMachine.nextState = STATE_IDLE;
        ec.ChangeDisplayState(TagEnum.idle, TagEnum.n);
        m_timeWorking = 0.0f;
    }

    public void FillActionIconDataList(List<ActionIconData> actionIconDataList)
    {
        ActionIconData data = new ActionIconData();
        data.id = "action_trade";
        data.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_trade");
        data.icon = "items";
        // The trade action runs DoHarvest each time it is used, including after the first trade.
        data.action = () => { DoHarvest(); };

        actionIconDataList.Add(data);
    }
}
