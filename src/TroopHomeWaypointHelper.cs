/*
 * Steers an entity home along a path. Waypoints arrive through IWaypointReceiver. Once
 * OnAllWaypointsAdded has set the flag, the next AddWaypoint takes itself as the final point and
 * rebuilds a shorter route from all collected points. The rebuild keeps only the points where a
 * straight line from the last kept point runs into a grid square that is not completely open, then
 * reports walls and buildings on the kept points through callbacks. Update is then called each
 * fixed step to pop the next target and step the entity toward it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using NemesisPathing;

public interface IWaypointReceiver
{
    void ClearWaypoints();
    void AddWaypoint(Vector3 waypoint);
    void OnAllWaypointsAdded();
}

[System.Serializable]
public class TroopHomeWaypointHelper : IWaypointReceiver
{
    [SerializeField]
    private List<Vector3> m_waypoints;
    private List<Vector3> m_debugWaypoints;
    [SerializeField]
    private bool m_allWaypointsAdded;
    private Vector3 m_nextMoveLocation;
    [SerializeField]
    float m_distanceToTravel;
    private Vector3 m_nextDirection;

    public System.Action<EntityController> OnBlockingWallDetected;
    public System.Action<EntityController> OnBlockingBuildingDetected;
    /// <summary>
    /// Starts as an empty lambda, so AddWaypoint invokes it without a null check; the other actions
    /// are null-checked before each call.
    /// </summary>
    public System.Action<Vector3> OnWaypointAdded = (Vector3 obj) => { };
    public System.Action allWaypointsAddedCallback;
    public System.Action OnAllWaypointsProcessed;
    EntityController ec;
    World m_world;
    bool m_deterministic;

    public EntityController homeBase;

    public bool moveEnabled = true;

    float m_distanceTravelled;

    List<Vector3> m_allWaypoints;
    bool m_isMoving;

    public TroopHomeWaypointHelper(EntityController ec)
    {
        Init(ec, false);
    }

    public TroopHomeWaypointHelper(EntityController ec, bool deterministic)
    {
        Init(ec, deterministic);
    }

    /// <summary>
    /// Reads the world from the Main singleton, so that must exist when a helper is constructed;
    /// deterministic selects the battle variant of the wall snap in AddWaypoint.
    /// </summary>
    void Init(EntityController ec, bool deterministic)
    {
        m_world = Main.GetInstance().m_world;

        m_waypoints = new List<Vector3>();
        m_debugWaypoints = new List<Vector3>();

        m_allWaypoints = new List<Vector3>();
        this.ec = ec;

        m_deterministic = deterministic;

        m_allWaypointsAdded = false;

        m_isMoving = false;
    }

    public void ClearWaypoints()
    {
        Reset();
    }

    List<Vector3> GetWaypoints()
    {
        return m_waypoints;
    }

    public Vector3 GetNextMoveLocation()
    {
        return m_nextMoveLocation;
    }

    float GetDistanceToTravel()
    {
        return m_distanceToTravel;
    }

    Vector3 GetNextDirection()
    {
        return m_nextDirection;
    }

    public float GetDistanceTravelled()
    {
        return m_distanceTravelled;
    }

    /// <summary>
    /// Steps along the unit direction by fixedDeltaTime times speed and counts that length off the
    /// remaining distance; for example, speed 2 with a 0.02 step moves 0.04.
    /// </summary>
    void Move(EntityController gameObject, float speed)
    {
        var time = Time.fixedDeltaTime;

        var curpos = gameObject.isobody.position;
        var newpos = curpos + (m_nextDirection * time * speed);
        var worldX = Main.GetInstance().GetWorld().GamePosToWorldPosX(newpos);
        var worldY = Main.GetInstance().GetWorld().GamePosToWorldPosY(newpos);
        if (worldX >= 0 && worldX < Main.GetInstance().GetWorld().Width
            && worldY >= 0 && worldY < Main.GetInstance().GetWorld().Height)
        {
            gameObject.SetPosition(newpos);
        }
        else
        {
            // A step that would leave the world grid is dropped and the remaining distance zeroed,
            // so the next Update treats the current target as reached.
            m_distanceToTravel = 0;
            return;
        }

        var increment = m_nextDirection.magnitude * Time.fixedDeltaTime * speed;
        m_distanceTravelled += increment;
        m_distanceToTravel -= increment;
    }

    public bool IsFinalDestinationReached()
    {
        // This is also true before any route exists, because the distance starts at 0 and the list
        // is empty, so nothing moves until a rebuild fills m_waypoints.
        return IsWaypointReached() && m_waypoints.Count == 0;
    }

    bool IsWaypointReached()
    {
        // The distance is counted down by Move, not measured again, so this relies on the
        // straight-line length taken in TryToSetupNextWaypoint.
        return m_distanceToTravel <= 0.1f;
    }

    bool TryToSetupNextWaypoint()
    {
        if (m_waypoints.Count > 0)
        {
            // Within range 1 of the home base, the remaining points are skipped: the last one
            // becomes the target and the list is emptied.
            if (Util.AttackerRangeCheck(homeBase, ec, 1f))
            {
                m_nextMoveLocation = m_waypoints[m_waypoints.Count - 1];
                m_waypoints.Clear();
            }
            else
            {
                var curPos = ec.isobody.position;
                m_nextMoveLocation = m_waypoints[0];
                m_waypoints.Remove(m_waypoints[0]);
                // A popped point closer than 0.7 is replaced by the one after it, at most once and
                // only if another remains.
                if (Vector3.Distance(curPos, m_nextMoveLocation) < 0.7f && m_waypoints.Count > 0)
                {
                    m_nextMoveLocation = m_waypoints[0];
                    m_waypoints.Remove(m_waypoints[0]);
                }
            }
            m_distanceToTravel = Vector3.Distance(m_nextMoveLocation, ec.isobody.position);
            m_nextDirection = m_nextMoveLocation - ec.isobody.position;
            // Normalized so that Move's increment is speed times the step length.
            m_nextDirection.Normalize();

            return true;
        }
        return false;
    }

    public bool ShouldMove()
    {
        return moveEnabled && !IsFinalDestinationReached();
    }

    public void ResetDebug()
    {
        m_debugWaypoints.Clear();
    }

    /// <summary>
    /// Re-enables movement but leaves m_nextMoveLocation and the debug list alone; AddWaypoint
    /// clears the debug list when the next path starts.
    /// </summary>
    void Reset()
    {
        m_waypoints.Clear();
        m_allWaypointsAdded = false;

        m_distanceToTravel = 0;
        moveEnabled = true;

        m_distanceTravelled = 0;

        m_allWaypoints.Clear();

        m_nextDirection = Vector3.zero;
    }

    public List<Vector3> GetAllWaypoints()
    {
        // Returns null until OnAllWaypointsAdded has run, so callers can tell a partial list from
        // a finished one.
        if (m_allWaypointsAdded)
        {
            return m_allWaypoints;
        }
        return null;
    }

    public void AddWaypoint(Vector3 waypoint)
    {
        // An empty raw list marks the start of a new path, so the old debug points are dropped.
        if (m_allWaypoints.Count == 0)
        {
            ResetDebug();
        }

        m_allWaypoints.Add(waypoint);
        OnWaypointAdded(waypoint);

        // Only a waypoint added after OnAllWaypointsAdded triggers the rebuild, and every later
        // call rebuilds from all points again. This branch reads m_allWaypoints[1], so it expects
        // at least two points.
        if (m_allWaypointsAdded)
        {
            var finalWaypoint = waypoint;

            m_waypoints.Clear();

            m_waypoints.Add(m_allWaypoints[0]);

            // high trails one raw point behind i; it is the point kept if the line to point i is
            // blocked.
            var high = m_allWaypoints[1];

            for (int i = 2; i < m_allWaypoints.Count; i++)
            {
                // Samples the line from the last kept point to raw point i every 0.25; the first
                // sample is taken before the loop and is not tested.
                var helper = LineHelper.GetOne(m_waypoints[m_waypoints.Count - 1],
                    m_allWaypoints[i], 0.25f);
                var current = helper.Next();
                while (!helper.Done())
                {
                    current = helper.Next();
                    if (!m_world.IsCompletelyOpenGridSquare(
                        m_world.GameXToWorldPosX(current.x),
                        m_world.GameYToWorldPosY(current.y)))
                    {
                        float xOffset = 0;
                        float yOffset = 0;

                        // The blocked corner is shifted by Util.GetPositionOffset before it is
                        // kept.
                        Util.GetPositionOffset(high, out xOffset, out yOffset);
                        if (xOffset != 0 || yOffset != 0)
                        {
                            high.x += xOffset;
                            high.y += yOffset;
                        }

                        m_waypoints.Add(high);
                        break;
                    }
                }
                // Hands back the helper from GetOne whether or not the walk stopped early.
                LineHelper.PutOneBack(helper);
                high = m_allWaypoints[i];
            }

            m_waypoints.Add(finalWaypoint);

            // Only interior points are handled here: the first is the start, and the i + 1 test
            // below excludes the last.
            for (int i = 1; i < m_waypoints.Count; i++)
            {
                var point = m_waypoints[i];
                var entity = m_world.GetEntityWithTag(point, TagEnum.wall);
                if (entity != null && i + 1 <= m_waypoints.Count - 1)
                {
                    // A wall the entity cannot pass between its neighbours is reported. A passable
                    // wall instead moves the point onto a 0.5 by 0.5 square around it, measured
                    // from the previous point.
                    if (!Util.CanMoveThroughWall(m_waypoints[i - 1], m_waypoints[i + 1], entity, true))
                    {
                        if (OnBlockingWallDetected != null)
                        {
                            OnBlockingWallDetected(entity);
                        }
                    }
                    else if (m_deterministic)
                    {
                        m_waypoints[i] = Util.SquareIntersectForBattle(m_waypoints[i - 1],
                            new Bounds(m_waypoints[i], new Vector3(0.5f, 0.5f, 0)), 0, 0);
                    }
                    else
                    {
                        m_waypoints[i] = Util.SquareIntersect(m_waypoints[i - 1],
                            new Bounds(m_waypoints[i], new Vector3(0.5f, 0.5f, 0)), 0, 0);
                    }
                }

                // point still holds the value from before any wall adjustment, so buildings are
                // looked up at the original spot.
                entity = m_world.GetEntityWithTag(point, TagEnum.building);
                if (entity != null && i + 1 <= m_waypoints.Count - 1)
                {
                    if (OnBlockingBuildingDetected != null)
                    {
                        OnBlockingBuildingDetected(entity);
                    }
                }
            }

            // Debug points accumulate across rebuilds until the next path starts; yellow shows the
            // kept route and red the raw one.
            if (PathingHelper.m_showDebug)
            {
                foreach (var w in m_waypoints)
                {
                    m_debugWaypoints.Add(w);
                }

                Util.VisualizePoints(m_debugWaypoints, m_debugWaypoints, Color.yellow);
                Util.VisualizePoints(m_allWaypoints, m_allWaypoints, Color.red);
            }

            if (OnAllWaypointsProcessed != null)
            {
                OnAllWaypointsProcessed();
            }
        }
    }

    public bool AreAllWaypointsAdded()
    {
        return m_allWaypointsAdded;
    }

    public void OnAllWaypointsAdded()
    {
        m_allWaypointsAdded = true;
        if (allWaypointsAddedCallback != null)
        {
            allWaypointsAddedCallback();
        }
    }

    public bool IsMoving()
    {
        return m_isMoving;
    }

    /// <summary>
    /// Returns false when there is no home base. Otherwise, until the destination is reached, it
    /// takes a new target when the current one is reached or the home base is within range 1, then
    /// moves. It returns true only on ticks where a new target was taken.
    /// </summary>
    public bool Update(EntityController gameObject, float speed)
    {
        if (homeBase == null)
        {
            return false;
        }

        // Cleared on every call, so IsMoving reflects only the latest tick.
        m_isMoving = false;
        var nonTrivialMove = false;
        if (!IsFinalDestinationReached())
        {
            if (IsWaypointReached() || Util.AttackerRangeCheck(homeBase, gameObject, 1f))
            {
                nonTrivialMove = TryToSetupNextWaypoint();
            }
            Move(gameObject, speed);
            m_isMoving = true;
        }

        return nonTrivialMove;
    }
}
