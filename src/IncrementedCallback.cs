/*
 * Counts calls under a lock, raising Incremented for each counted call and running the completion
 * action once the count reaches the threshold.
 */
using System;
using UnityEngine;

public class IncrementedCallback
{
	/// <summary>
	/// The empty default handler lets the event be raised without a null check.
	/// </summary>
	public event EventHandler Incremented = delegate(object a, EventArgs b) {  };

	public IncrementedCallback(int threshold, Action onComplete)
	{
		m_threshold = threshold;
		m_onComplete = onComplete;
		m_counter = 0;
		m_lock = new object();
	}

	public int Count
	{
		get
		{
			return m_counter;
		}
	}

	public int Threshold
	{
		get
		{
			return m_threshold;
		}
	}

	public Action OnComplete
	{
		get
		{
			return m_onComplete;
		}
	}

	public void Increment()
	{
		lock (m_lock)
		{
			// Checked under the lock, so two calls one below the threshold complete it once.
			if (Count >= Threshold)
			{
				// A threshold of zero or less returns here every time, so completion never runs.
				return;
			}
			m_counter++;
			Incremented(null, null);
			if (m_counter >= m_threshold)
			{
				m_onComplete();
			}
		}
	}

	private int m_threshold;

	private int m_counter;

	private Action m_onComplete;

	private object m_lock;
}
