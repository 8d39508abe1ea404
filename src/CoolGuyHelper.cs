/*
 * Drives one entity either by tap-to-move pathing or by a test mode that flips its facing on a
 * timer. The constructor wires a waypoint helper into a path helper and records the first wall
 * that the waypointer reports as blocking. Update dispatches on the state each frame. SetLevel
 * switches into the test state, and from then on taps are ignored.
 */
using SimsEntityModel;
using UnityEngine;

public class CoolGuyHelper
{
	public const int STATE_DEFAULT = 1;
	public const int STATE_PERF_TEST = 2;

	public const float ATTACK_COOLDOWN = 0.07f;
	private EntityController ec;
	private WaypointHelper m_waypointer;
	private PathingHelper m_pather;
	private EntityController m_wallTarget;

	private int m_level;
	private int m_state;

	private float m_attackCooldown;
	private int m_attackCounter;

	public CoolGuyHelper (EntityController ec)
	{
		m_state = STATE_DEFAULT;

		this.ec = ec;
		m_waypointer = new WaypointHelper(ec);
		m_pather = new PathingHelper(ec, m_waypointer);

		m_pather.Start(ec, PathEvaluatorMgr.DefaultEvaluator);

		// Only the first reported wall is kept. Later reports are dropped until a tap or reaching
		// the wall clears the target.
		m_waypointer.OnBlockingWallDetected = delegate(EntityController wall) {
			if(m_wallTarget == null)
			{
				m_wallTarget = wall;
			}
		};
	}

	public void SetLevel(int level)
	{
		m_state = STATE_PERF_TEST;
		m_level = level;
		if(m_level == 0)
		{
			ec.SetEntityColor(Color.red);
		}
		else if(m_level == 1)
		{
			ec.SetEntityColor(Color.blue);
		}
		else
		{
			ec.SetEntityColor(Color.yellow);
		}
	}

	public void OnObjectTap(EntityController ec)
	{
		if(m_state != STATE_DEFAULT)
		{
			return;
		}
		m_waypointer.ResetDebug();

		m_wallTarget = null;
		// The goal is worked out from the tapped entity's attack bounds as seen from this entity's
		// position, and the path starts from GetFirstPositionFromWall of the current position.
		Vector3 target = Util.SquareIntersect(this.ec.GetPosition(), ec.GetAttackBounds(), 0.5f, 30f);
		m_pather.FindPath(Util.GetFirstPositionFromWall(this.ec.GetPosition(), true), target, m_waypointer);
	}

	public void OnTerrainTap(Vector3 isoPos)
	{
		if (m_state != STATE_DEFAULT)
		{
			return;
		}
		m_waypointer.ResetDebug();

		m_wallTarget = null;
		// Unlike an object tap, a terrain tap also clears the existing waypoints before it finds a
		// new path.
		m_waypointer.ClearWaypoints();
		m_pather.FindPath(Util.GetFirstPositionFromWall(this.ec.GetPosition(), true), isoPos, m_waypointer);
	}

	public void Update ()
	{
		if(m_state == STATE_DEFAULT)
		{
			DefaultFixedUpdate();
		}
		else if (m_state == STATE_PERF_TEST)
		{
			PerfTestUpdate();
		}
	}

	private void PerfTestUpdate ()
	{
		// The timer counts down by frame time. At 60 fps, 0.07 s runs out on about every fifth
		// frame, and each time it does the facing alternates: an odd counter faces right and an
		// even counter faces left.
		m_attackCooldown -= Time.deltaTime;
		if(m_attackCooldown <= 0)
		{
			m_attackCounter++;
			m_attackCooldown = CoolGuyHelper.ATTACK_COOLDOWN;
			string str = "attack";
			if(m_attackCounter % 2 == 1)
			{
				ec.GetDisplayComponent().direction = new Vector3(1, 0);
			}
			else
			{
				ec.GetDisplayComponent().direction = new Vector3(-1, 0);
			}
			if(m_level == 0)
			{
				str = str + "";
			}
			else if(m_level == 1)
			{
				str = str + "_b";
			}
			else if(m_level == 2)
			{
				str = str + "_c";
			}
		}
	}

	private void DefaultFixedUpdate ()
	{
		bool shouldUpdate = true;
		if(m_wallTarget != null)
		{
			// Once the entity is within 0.5 of the wall target, the waypoints and the target are
			// cleared and the waypointer skips this frame, so the entity stops there.
			if(Util.GetAttackDistanceFromObject(m_wallTarget, ec) <= 0.5f)
			{
				Debug.Log(Util.GetAttackDistanceFromObject(m_wallTarget, ec).ToString());
				m_waypointer.ClearWaypoints();
				m_wallTarget = null;
				shouldUpdate = false;
			}
		}
		if(shouldUpdate)
		{
			m_waypointer.Update (ec, 2);
		}
	}

	public void Reset ()
	{
	}
}
