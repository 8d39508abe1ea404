using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using NemesisPathing;
 
public class PathingHelper 
{ 
	public static bool m_showDebug = false; 
	static Queue<FindPathRequest> m_findPathQueue = new Queue<FindPathRequest>(); 
	
	PatherInternal m_patherInternal;



	static List<PathingHelper> m_allHelpers;





	/* INIT
===================================================== */
	public static void StaticInit()
	{
		m_allHelpers = new List<PathingHelper>();
	}
	
	public static void RenderDebug()
	{
		foreach( var instance in m_allHelpers ) instance.RenderDebugInstance();
	}
	
	public static void StaticResetPaths()
	{
		foreach( var instance in m_allHelpers ) instance.ResetPaths();
	}
	
	public static void ToggleDebug()
	{
		m_showDebug = !m_showDebug;
	}
	
	//////////// INSTANCE METHODS ////////////
	
	EntityController m_go;
	IWaypointReceiver m_waypointReceiver;
	
	/// <summary>
	/// Construct a new PathingHelper
	/// </summary>
	public PathingHelper()
	{
		// Leaves the entity and receiver null, so only the overloads that take explicit positions
		// and a receiver can be used.
		Init();
	}
	
	
	public PathingHelper(EntityController go,IWaypointReceiver receiver)
	{
		m_waypointReceiver = receiver;
		m_go = go;
		Init();
	}


	
	public int Id {get{return m_patherInternal.Id;}}
	
	void Init()
	{
		m_patherInternal = new PatherInternal();
		// StaticInit must run before any helper is built, or this Add throws. Calling it again
		// forgets every helper registered so far.
		m_allHelpers.Add(this);
	}

#region LifecycleMethods
	
	public void Start(EntityController gameObject, NemesisPathing.IPathCostEvaluator evaluator = null)
	{
		m_patherInternal.InitWithObject(gameObject,evaluator);
	} 
#endregion	
	
	/* ASYNC FUNCTIONS
	===================================================== */
	
	/// <summary>
	/// Adds an instruction to do pathing for this entity to the path queue. 
	/// This pathing instruction will occur after other instructions in the queue preceeding it are done
	/// At the end of the pathing it will call OnComplete. 
	/// </summary>
	public void FindPathQueued(Vector3 toPos, System.Action OnComplete)
	{
		// The start position is read when the request is queued, not when it is processed.
		FindPathQueued(m_go.isobody.position, toPos, m_waypointReceiver, OnComplete);
	}
	
	/// <summary>
	/// Starts the pathfinding. Used internally and should be public but in normal use do not call. 
	/// Uses the GameObject's current position and the provided toPos to make a path. Calls the 
	/// provided receiver when waypoints become available.
	/// </summary>
	public void FindPath(Vector3 toPos)
	{
		FindPath(m_go.isobody.position, toPos, m_waypointReceiver);
	}
	
	/// <summary>
	/// Adds an instruction to do pathing for this entity to the path queue. 
	/// This pathing instruction will occur after other instructions in the queue preceeding it are done
	/// At the end of the pathing it will call OnComplete. 
	/// </summary>
	public void FindPathQueued(Vector3 fromPos, Vector3 toPos, IWaypointReceiver receiver, System.Action OnComplete)
	{
		m_findPathQueue.Enqueue(FindPathRequest.Get(this, fromPos, toPos, receiver, OnComplete));
	}

	public static void ClearPathingQueues()
	{
		// Pending requests from all helpers are dropped without their OnComplete being called.
		m_findPathQueue.Clear();
	}
	
	/// <summary>
	/// start coroutine of this if you want to do queued pathing requests
	/// method is static and serves any pathers reliant on this script.
	/// Processes up to MAX_PATHING_REQUESTS_PER_FRAME + 1 requests from the queue each cycle. 
	/// </summary>
	public static IEnumerator ProcessPathingQueue()
	{
		while(true)
		{
			if( m_findPathQueue.Count > 0 )
			{
				// Runs up to MAX_PATHING_REQUESTS_PER_FRAME + 1 requests per step, because the
				// do-while runs once before the count is tested. For example, 3 gives 4 requests,
				// and 0 or less still gives 1.
				int count = GlobalVars.MAX_PATHING_REQUESTS_PER_FRAME;
				do
				{
					FindPathRequest fpr = m_findPathQueue.Dequeue();
					fpr.pathingHelper.FindPath(fpr.fromPos, fpr.toPos, fpr.receiver);
					// OnComplete runs straight after FindPath returns. A null callback throws, and
					// the exception ends this coroutine for every helper.
					fpr.OnComplete();
					
					// Dequeue on an empty Queue throws, so the loop must stop here even when
					// budget is left.
					if( m_findPathQueue.Count == 0 ) break;
				}
				while( count-- > 0 );
			}
			
			// Resumes once per physics step, so the budget is per fixed step, not per rendered
			// frame.
			yield return new WaitForFixedUpdate(); 
		} 
	}

	/* INSTANCE FUNCTIONS
	===================================================== */
	public void FindPath(Vector3 fromPos, Vector3 toPos, IWaypointReceiver receiver)
	{
		m_patherInternal.FindPath(fromPos,toPos,receiver,null);
	} 
	
	/// <summary>
	/// Blocking version, used specifically for non-AI pathing. 
	/// </summary>
	public void FindPathImmed(Vector3 fromPos, Vector3 toPos, IWaypointReceiver receiver)
	{
		m_patherInternal.FindPathImmed(fromPos,toPos,receiver,null);
	} 
	
	
	/// <summary>
	/// Starts the pathfinding. Used internally and should be public but in normal use do not call. 
	/// Uses the provided fromPos and toPos to make a path. Calls the 
	/// provided receiver when waypoints become available. 
	/// </summary>
	public void FindPath(Vector3 fromPos, Vector3 toPos, IWaypointReceiver receiver, AStarQueryOptions options)
	{
		m_patherInternal.FindPath(fromPos,toPos,receiver,options);
	}

	/// <summary>
	/// Blocking version, used specifically for non-AI pathing. 
	/// </summary>
	public void FindPathImmed(Vector3 fromPos, Vector3 toPos, IWaypointReceiver receiver, AStarQueryOptions options)
	{
		m_patherInternal.FindPathImmed(fromPos,toPos,receiver,options);
	}
	
	public void Stop()
	{
		m_patherInternal.Stop(); 
	} 
	
	public void ReleaseQuery(PathQueryData data)
	{
		// A null context means there is no query to close.
		if( data.context != null ) m_patherInternal.CloseQuery(data.context);
	}
	
	public void RenderDebugInstance()
	{
		m_patherInternal.RenderDebug();
	}
	
	public void ResetPaths()
	{
		m_patherInternal.ResetPaths();
	}
}
