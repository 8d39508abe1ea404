/*
 * Carries one path search's inputs as a value type: the helper, the start and goal positions, the
 * receiver and a completion callback.
 */
using System;
using UnityEngine;

public struct FindPathRequest
{
	public PathingHelper pathingHelper;

	public Vector3 fromPos;

	public Vector3 toPos;

	public IWaypointReceiver receiver;

	public Action OnComplete;

	public static FindPathRequest Get(PathingHelper pathingHelper, Vector3 fromPos, Vector3 toPos, IWaypointReceiver receiver, Action OnComplete)
	{
		return new FindPathRequest
		{
			pathingHelper = pathingHelper,
			fromPos = fromPos,
			toPos = toPos,
			receiver = receiver,
			OnComplete = OnComplete
		};
	}
}
