/*
 * Keeps a static queue of the five most recent message strings, joins them into one label text and
 * shows it in the global message window, then fades the label's alpha to zero and clears
 * everything. Add appends to the queue, drops the oldest entry, and rebuilds the text. It then
 * either restarts the running sequence or starts a new one through Play. While an age-up banner is
 * showing, Add only queues. AgeUp empties the global messages, shows the age name in its own
 * window with longer timing and sets m_aging. When that banner's sequence ends, ClearAging resumes
 * any text queued meanwhile. Both displays share the single m_sequence field.
 */
using System;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;

public class GlobalMessage
{
	/// <summary>
	/// Times are in seconds and go to HOTween as the hold interval and fade duration; Show reads
	/// showTime and transitionTime, AgeUp reads ageShowTime and ageTransitionTime.
	/// </summary>
	private class MessageData
	{
		public string msg;

		public float showTime = 2.5f;

		public float transitionTime = 0.33f;

		public float ageShowTime = 6f;

		public float ageTransitionTime = 0.33f;
	}

	private const int MAX_MESSAGES = 5;

	private static GlobalMessage.MessageData m_message = null;

	private static GlobalMessage.MessageData m_age_message;

	/// <summary>
	/// True from AgeUp until ClearAging; while set, Add skips Play, so new text waits in the queue.
	/// </summary>
	private static bool m_aging = false;

	/// <summary>
	/// Set by Play and cleared by ClearAll; it stops a second Show from building a second sequence
	/// while one is running.
	/// </summary>
	private static bool m_isPlaying = false;

	private static Sequence m_sequence;

	private static List<string> m_messageQueue = null;

	/// <summary>
	/// A message containing the error colour markup also plays the error sound and stops the click
	/// sound. With allowDuplicates false, text already queued is not added again, but the label is
	/// still rebuilt and the sequence restarted, so a repeated message extends the display time
	/// instead of stacking. Example: with five entries queued, a sixth makes six, and RemoveAt(0)
	/// drops the oldest, leaving five.
	/// </summary>
	public static void Add(string message, bool allowDuplicates)
	{
		if (message.Contains(UIMarkup.errorColor))
		{
			AudioMgr.Play(TagEnum.global_message_error);
			AudioMgr.Stop(TagEnum.ui_click);
		}
		if (m_messageQueue == null)
		{
			m_messageQueue = new List<string>();
		}
		if (m_message == null)
		{
			m_message = new GlobalMessage.MessageData();
		}
		// "[-]" closes any NGUI colour tag opened in the message, and the newline puts each entry
		// on its own line.
		string item = message + "[-]\n";
		if (m_messageQueue.Count < 1 || !m_messageQueue.Contains(item) || allowDuplicates)
		{
			m_messageQueue.Add(item);
		}
		if (m_messageQueue.Count > 5)
		{
			m_messageQueue.RemoveAt(0);
		}
		// The text is rebuilt from scratch on each call, oldest entry first.
		m_message.msg = string.Empty;
		for (int i = 0; i < m_messageQueue.Count; i++)
		{
			m_message.msg += m_messageQueue[i];
		}
		// Restart rewinds the sequence so the full hold interval begins again. The label is
		// written here because Show is not called again while m_isPlaying is true.
		if (m_sequence != null && m_isPlaying)
		{
			m_sequence.Restart();
			GameObject globalMessageWin = WinMgr.GetInstance().globalMessageWin;
			UILabel component = globalMessageWin.GetComponent<UILabel>();
			component.text = m_message.msg;
		}
		if (!m_aging)
		{
			GlobalMessage.Play();
		}
	}

	public static void Add(string message)
	{
		GlobalMessage.Add(message, false);
	}

	/// <summary>
	/// Runs as the OnComplete of Show's sequence and at the start of AgeUp. It kills the window's
	/// tweens, hides the window, resets the flags and empties the queue; m_message and the queue
	/// are created together in Add, so the null check covers both.
	/// </summary>
	public static void ClearAll()
	{
		if (WinMgr.GetInstance().IsGlobalMessageWinInitialized())
		{
			GameObject globalMessageWin = WinMgr.GetInstance().globalMessageWin;
			if (globalMessageWin != null)
			{
				HOTween.Kill(globalMessageWin.GetComponent<TweenHandles>());
				NGUITools.SetActive(globalMessageWin, false);
			}
		}
		m_isPlaying = false;
		m_sequence = null;
		if (m_message != null)
		{
			m_message.msg = string.Empty;
			m_messageQueue.Clear();
		}
	}

	/// <summary>
	/// Runs as the OnComplete of AgeUp's sequence. AgeUp has already cleared the queue, so only
	/// messages added during the banner are played afterwards.
	/// </summary>
	public static void ClearAging()
	{
		GameObject ageUpWin = WinMgr.GetInstance().ageUpWin;
		if (ageUpWin != null)
		{
			HOTween.Kill(ageUpWin.GetComponent<TweenHandles>());
			NGUITools.SetActive(ageUpWin, false);
		}
		m_aging = false;
		m_age_message.msg = string.Empty;
		if (m_message != null && m_message.msg != string.Empty)
		{
			GlobalMessage.Play();
		}
	}

	private static void Play()
	{
		if (!m_isPlaying)
		{
			m_isPlaying = true;
			GlobalMessage.Show(m_message);
		}
	}

	/// <summary>
	/// The label colour is reset to opaque white because the previous run faded its alpha to zero.
	/// With the defaults, the label holds 2.5 s, fades over 0.33 s, and ClearAll runs after about
	/// 2.83 s.
	/// </summary>
	private static void Show(GlobalMessage.MessageData message)
	{
		GameObject globalMessageWin = WinMgr.GetInstance().globalMessageWin;
		NGUITools.SetActive(globalMessageWin, true);
		UILabel component = globalMessageWin.GetComponent<UILabel>();
		component.text = message.msg;
		component.color = UnityEngine.Color.white;
		m_sequence = new Sequence(new SequenceParms().OnComplete(new TweenDelegate.TweenCallback(GlobalMessage.ClearAll)));
		m_sequence.AppendInterval(m_message.showTime);
		m_sequence.Append(HOTween.To(globalMessageWin.GetComponent<TweenHandles>(), message.transitionTime, new TweenParms().Prop(TweenHandles.ALPHA_UILABEL, 0f)));
		m_sequence.Play();
	}

	/// <summary>
	/// The age argument only gates the call: ages of 1 or below are ignored. The displayed name
	/// comes from the player's current age, and the default timing holds 6 s then fades over 0.33
	/// s.
	/// </summary>
	public static void AgeUp(int age)
	{
		if (age <= 1)
		{
			return;
		}
		// Hides the global window and drops its sequence before m_sequence is overwritten with the
		// banner's sequence.
		GlobalMessage.ClearAll();
		GameObject ageUpWin = WinMgr.GetInstance().ageUpWin;
		NGUITools.SetActive(ageUpWin, true);
		if (m_age_message == null)
		{
			m_age_message = new GlobalMessage.MessageData();
		}
		m_age_message.msg = Age.GetAgeName(Main.GetInstance().pm.GetAge());
		m_aging = true;
		UILabel component = ageUpWin.GetComponent<UILabel>();
		component.text = m_age_message.msg;
		component.color = UnityEngine.Color.white;
		m_sequence = new Sequence(new SequenceParms().OnComplete(new TweenDelegate.TweenCallback(GlobalMessage.ClearAging)));
		m_sequence.AppendInterval(m_age_message.ageShowTime);
		m_sequence.Append(HOTween.To(ageUpWin.GetComponent<TweenHandles>(), m_age_message.ageTransitionTime, new TweenParms().Prop(TweenHandles.ALPHA_UILABEL, 0f)));
		m_sequence.Play();
	}
}
