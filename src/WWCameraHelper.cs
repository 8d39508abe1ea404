/*
 * Zooms the world-war camera by scaling its z and pans it in x and y, keeping z between
 * WW_CAMERA_MAX_ZOOM_OUT and WW_CAMERA_MAX_ZOOM_IN. Pan keeps the visible edges within limits that
 * scale with zoom. OnSwipe stores m_velocity, which LateUpdate damps and keeps panning by while
 * GestureObserver reports no gestures. Each method fetches the camera afresh from
 * Main.GetInstance().wwCamera.
 */
using UnityEngine;

public class WWCameraHelper
{
    public static Vector2 Position
    {
        get { return Main.GetInstance().wwCamera.GetComponent<Camera>().transform.position; }
    }

    /// <summary>
    /// World units per second from the last swipe, decayed by LateUpdate.
    /// </summary>
    Vector3 m_velocity;

	/// <summary>
	/// With no active gesture, m_velocity shrinks by the dampening factor on each call; a factor of
	/// 0.9, for example, leaves about 35% after ten calls.
	/// </summary>
	public void LateUpdate(float deltaTime)
	{
		var camera = Main.GetInstance().wwCamera.GetComponent<Camera>();
		if (camera == null)
		{
			return;
		}

		// Clamp to maximum zoom.
		if (camera.transform.position.z > GlobalVars.WW_CAMERA_MAX_ZOOM_IN)
		{
			camera.transform.position = new Vector3(
				camera.transform.position.x, 
				camera.transform.position.y, 
				GlobalVars.WW_CAMERA_MAX_ZOOM_IN);
		}

		// Clamp to minimum zoom.
		if (camera.transform.position.z < GlobalVars.WW_CAMERA_MAX_ZOOM_OUT)
		{
			camera.transform.position = new Vector3(
				camera.transform.position.x, 
				camera.transform.position.y, 
				GlobalVars.WW_CAMERA_MAX_ZOOM_OUT);
		}

		//	panning
		if (GestureObserver.Instance.Count == 0)
		{
			m_velocity *= GlobalVars.MUTABLE_CAMERA_DAMPENING_FACTOR;
			Pan(m_velocity * Time.deltaTime);
		}
	}

    /// <summary>
    /// Moves the camera by delta, then pushes it back by however far any screen edge, measured in
    /// world space, passes ±maxPanX or ±maxPanY.
    /// </summary>
    public void Pan(Vector3 delta)
    {
        var camera = Main.GetInstance().wwCamera.GetComponent<Camera>();

        Vector3 oldPos = camera.transform.position;
        Vector3 newPos = oldPos + delta;
        camera.transform.position = newPos;

		// Ratio of world size at current zoom to world size at max allowed zoom
		float zoomFactor = GlobalVars.WW_CAMERA_MAX_ZOOM_IN / camera.transform.position.z;

		// With z at twice WW_CAMERA_MAX_ZOOM_IN, zoomFactor is 0.5 and both limits halve.
		float maxPanX = GlobalVars.WW_CAMERA_MAX_PAN_X * zoomFactor;
		float maxPanY = GlobalVars.WW_CAMERA_MAX_PAN_Y * zoomFactor;

		// Clamp building the world to the original camera placement
		float maxX = camera.ScreenToWorldPoint(new Vector3 (camera.pixelWidth, 0, 0)).x;
		if (maxX > maxPanX)
		{
			// Example: maxPanX 100 with the right edge at 110 shifts newPos.x left by 10.
			newPos.x -= (maxX - maxPanX);
		}
		float minX = camera.ScreenToWorldPoint(new Vector3 (0, 0, 0)).x;
		if (minX < -maxPanX)
		{
			// minX -110 with maxPanX 100 gives minX + maxPanX = -10, so newPos.x moves right by
			// 10.
			newPos.x -= (minX + maxPanX);
		}

		float maxY = camera.ScreenToWorldPoint(new Vector3 (0, camera.pixelHeight, 0)).y;
		if (maxY > maxPanY)
		{
			newPos.y -= (maxY - maxPanY);
		}
		float minY = camera.ScreenToWorldPoint(new Vector3 (0, 0, 0)).y;
		if (minY < -maxPanY)
		{
			newPos.y -= (minY + maxPanY);
		}

		camera.transform.position = newPos;
	}

    public void OnPinch(Gesture gesture)
    {
		// Drops NaN, infinite, or factors outside 0.5 to 1.5; a factor of 1.6 leaves the camera
		// unchanged.
		if (float.IsNaN(gesture.DeltaPinch) || float.IsInfinity(gesture.DeltaPinch) || Mathf.Abs(1 - gesture.DeltaPinch) > 0.5f)
		{
			return;
		}

        var camera = Main.GetInstance().wwCamera.GetComponent<Camera>();
        var oldPos = camera.transform.position;
        var newPos = new Vector3(oldPos.x, oldPos.y, oldPos.z * gesture.DeltaPinch);

        if (newPos.z > GlobalVars.WW_CAMERA_MAX_ZOOM_IN)
        {
            newPos.z = GlobalVars.WW_CAMERA_MAX_ZOOM_IN;
        }

        if (newPos.z < GlobalVars.WW_CAMERA_MAX_ZOOM_OUT)
        {
            newPos.z = GlobalVars.WW_CAMERA_MAX_ZOOM_OUT;
        }

        camera.transform.position = newPos;
	}

	/// <summary>
	/// Multiplies z by deltaZoomAmount, so 0.8 gives 0.8 times z, then clamps to the zoom limits.
	/// </summary>
	public void UpdateZoom(float deltaZoomAmount)
	{
        var camera = Main.GetInstance().wwCamera.GetComponent<Camera>();
        var oldPos = camera.transform.position;
        var newPos = new Vector3(oldPos.x, oldPos.y, oldPos.z * deltaZoomAmount);
		
		
        if (newPos.z > GlobalVars.WW_CAMERA_MAX_ZOOM_IN)
        {
            newPos.z = GlobalVars.WW_CAMERA_MAX_ZOOM_IN;
        }
		
        if (newPos.z < GlobalVars.WW_CAMERA_MAX_ZOOM_OUT)
        {
            newPos.z = GlobalVars.WW_CAMERA_MAX_ZOOM_OUT;
        }
		
        camera.transform.position = newPos;
	}

    /// <summary>
    /// A delta of 0.1 multiplies z by 0.9; after clamping, Pan(Vector3.zero) re-applies the edge
    /// limits at the new zoom.
    /// </summary>
    public void OnMouseScrolled(float delta)
    {
        var camera = Main.GetInstance().wwCamera.GetComponent<Camera>();
        var oldPos = camera.transform.position;
        var newPos = new Vector3(oldPos.x, oldPos.y, oldPos.z * (1.0f - delta));

        if (newPos.z > GlobalVars.WW_CAMERA_MAX_ZOOM_IN)
        {
            newPos.z = GlobalVars.WW_CAMERA_MAX_ZOOM_IN;
        }

        if (newPos.z < GlobalVars.WW_CAMERA_MAX_ZOOM_OUT)
        {
            newPos.z = GlobalVars.WW_CAMERA_MAX_ZOOM_OUT;
        }

        camera.transform.position = newPos;

        Pan(Vector3.zero);
    }

    /// <summary>
    /// Screen points are unprojected at a depth equal to the camera's z; their world difference
    /// both pans the camera and, divided by Time.deltaTime, becomes m_velocity.
    /// </summary>
    public void OnSwipe(Gesture gesture)
    {
        var camera = Main.GetInstance().wwCamera.GetComponent<Camera>();
        var lastScreenPos = new Vector3(gesture.Position.x - gesture.DeltaSwipe.x, gesture.Position.y - gesture.DeltaSwipe.y, camera.transform.position.z);
        var currentScreenPos = new Vector3(gesture.Position.x, gesture.Position.y, camera.transform.position.z);

        // World deltas
        var worldDelta = camera.ScreenToWorldPoint(currentScreenPos) - camera.ScreenToWorldPoint(lastScreenPos);

        // Camera velocity
        m_velocity = worldDelta / Time.deltaTime;
        Pan(worldDelta);
    }
}
