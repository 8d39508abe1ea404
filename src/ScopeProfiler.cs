using System;
using System.Diagnostics;

/// <summary>
/// Times the block it wraps (a using statement) and, when enabled, logs the time on Dispose.
/// </summary>
public sealed class ScopeProfiler : IDisposable
{
	private readonly string m_name;
	private readonly ProfileCategory m_category;
	private readonly bool m_enabled;
	private readonly ProfileLoggingFlags m_flags;
	private readonly Stopwatch m_watch = Stopwatch.StartNew();

	public ScopeProfiler(string name, ProfileCategory category, bool enabled, ProfileLoggingFlags flags)
	{
		m_name = name;
		m_category = category;
		m_enabled = enabled;
		m_flags = flags;
	}

	/// <summary>
	/// The game's debug log and the Unity console are one log here; the HUD is not in this part of
	/// the game.
	/// </summary>
	public void Dispose()
	{
		m_watch.Stop();
		if (m_enabled && (m_flags & (ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity)) != 0)
			DBG.Log(string.Format("[PROFILE] {0} ({1}): {2:F3} ms", m_name, m_category, m_watch.Elapsed.TotalMilliseconds));
	}
}
