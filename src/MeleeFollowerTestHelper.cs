using System;
using UnityEngine;

/// <summary>
/// Everyone's got to have a test helper
/// </summary>
public class MeleeFollowerTestHelper
{
    private EntityController ec;

    private WaypointHelper m_waypointer;
    private PathingHelper m_pather;
    private EntityController m_wallTarget;

    private EntityController m_thingToFollow;
    private Vector3 m_followedPosition;

    private float m_retargetTime = 1.0f;
    private bool m_stopAtDistance;
    private bool m_attacking;
    private float m_attackCooldown = 1.5f;

    public MeleeFollowerTestHelper(EntityController ec)
    {
        this.ec = ec;

        m_waypointer = new WaypointHelper(ec);
        m_pather = new PathingHelper(ec, m_waypointer);
        m_pather.Start(ec, PathEvaluatorMgr.DefaultEvaluator);

        m_waypointer.OnBlockingWallDetected = delegate(EntityController wall)
        {
            m_wallTarget = wall;
        };
    }

    public void OnObjectTap(EntityController ec)
    {
        m_waypointer.ResetDebug();
        m_wallTarget = null;

        if (ec.name == "coolguy" && m_thingToFollow == null)
        {
            m_thingToFollow = ec;
        }
    }

    public void OnTerrainTap(Vector3 isoPos)
    {
    }

    private void ApproachTarget()
    {
        m_pather.Stop();
        m_wallTarget = null;
        m_waypointer.ResetDebug();

        Debug.Log("Starting approach");

        m_followedPosition = m_thingToFollow.GetPosition();
        // Aims for a point 0.5 out from the target's attack bounds; the meaning of the 50 is not
        // shown here.
        Vector3 destVec = Util.SquareIntersect(m_thingToFollow.GetPosition(), m_thingToFollow.GetAttackBounds(), 0.5f, 50f);
        if (Util.IsCompletelyOpenGridSquare(destVec))
        {
            // If we can, try to move towards an open grid square adjacent to us
            m_stopAtDistance = false;
            m_pather.FindPath(destVec);
        }
        else
        {
            // Otherwise, just head towards them and close to default striking distance
            m_stopAtDistance = true;
            m_pather.FindPath(m_thingToFollow.GetPosition());
        }
    }

    public void Update()
    {
        // Retargeting runs at most once per second, and only re-paths when the target's position
        // has changed since the last approach.
        m_retargetTime -= Time.deltaTime;
        if (m_thingToFollow != null && m_retargetTime <= 0)
        {
            m_retargetTime = 1.0f;

            // We don't do deep equals since if we're out of range we want to snap
            // back onto our target if they've moved
            if (!m_followedPosition.Equals(m_thingToFollow.GetPosition()))
            {
                ApproachTarget();
            }
        }

        if (m_thingToFollow != null)
        {
            float curDist = Util.GetAttackDistanceFromObject(m_thingToFollow, ec);
            // When heading straight at the target, the path ends inside it, so reaching 0.5 attack
            // distance counts as arrival.
            if (m_stopAtDistance && curDist <= 0.5f)
            {
                m_attacking = true;
            }
            else if (m_waypointer.IsFinalDestinationReached())
            {
                m_attacking = true;
            }
            else
            {
                m_attacking = false;
                // Waypoints are only stepped while not attacking; the speed of 2.0 is fixed for
                // this test.
                m_waypointer.Update(ec, 2.0f);

                // If we bumped into a wall, stop moving.
                if (m_wallTarget != null && Util.GetAttackDistanceFromObject(m_wallTarget, ec) <= 0.5f)
                {
                    m_waypointer.ClearWaypoints();
                    m_wallTarget = null;
                }
            }
        }

        // Face the target once per attack cooldown
        m_attackCooldown -= Time.deltaTime;
        // The cooldown keeps counting down while idle, so the first LookAt happens on the first
        // frame of attacking.
        if (m_attacking && m_attackCooldown <= 0)
        {
            m_attackCooldown = 1.5f;

            // Attacking is only set while m_thingToFollow is non-null, and nothing here clears the
            // target afterwards.
            ec.GetDisplayComponent().LookAt(m_thingToFollow);
        }
    }

    public void Reset()
    {
    }
}
