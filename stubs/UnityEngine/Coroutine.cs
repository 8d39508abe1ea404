// Stand-in for Unity's coroutines and yield instructions. A coroutine resumes on the next frame
// after `yield return null`, when its WaitForSeconds time has come, at the end of the frame for
// WaitForEndOfFrame, when a nested Coroutine is done, or when a CustomYieldInstruction stops waiting.
using System;
using System.Collections;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		readonly IEnumerator m_routine;
		object m_waitFor;
		float m_resumeAt;
		int m_frame;
		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			m_routine = routine;
		}

		internal void Advance()
		{
			try
			{
				if (!m_routine.MoveNext())
				{
					done = true;
					return;
				}
			}
			catch (Exception e)
			{
				done = true;
				Debug.LogException(e);
				return;
			}
			m_waitFor = m_routine.Current;
			m_frame = Time.frameCount;
			if (m_waitFor is WaitForSeconds wait)
				m_resumeAt = Time.time + wait.m_seconds;
		}

		internal bool Ready(bool fixedPhase, bool updatePhase, bool endOfFrame)
		{
			if (owner.m_destroyed)
			{
				done = true;
				return false;
			}
			switch (m_waitFor)
			{
			case WaitForEndOfFrame _:
				return endOfFrame;
			case WaitForFixedUpdate _:
				return fixedPhase && Time.frameCount > m_frame;
			case WaitForSeconds _:
				return updatePhase && Time.time >= m_resumeAt;
			case Coroutine nested:
				return nested.done;
			case CustomYieldInstruction custom:
				return updatePhase && !custom.keepWaiting;
			default:
				return updatePhase && Time.frameCount > m_frame;
			}
		}
	}

	public class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_seconds;

		public WaitForSeconds(float seconds)
		{
			m_seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	/// <summary>
	/// A yield instruction that says itself when it is done (WWW, an HTTP request).
	/// </summary>
	public abstract class CustomYieldInstruction
	{
		public abstract bool keepWaiting { get; }
	}
}
