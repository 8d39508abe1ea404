using UnityEngine;

/// <summary>
/// The game's logger: writes through Debug, at the level its severity names.
/// </summary>
public static class DBG
{
	public enum LogSeverity
	{
		INFO,
		WARN,
		ERROR,
	}

	public static void Log(string message)
	{
		Log(message, LogSeverity.INFO);
	}

	public static void Log(string message, LogSeverity severity)
	{
		switch (severity)
		{
		case LogSeverity.ERROR:
			Debug.LogError(message);
			break;
		case LogSeverity.WARN:
			Debug.LogWarning(message);
			break;
		default:
			Debug.Log(message);
			break;
		}
	}

	/// <summary>
	/// Logs in every build but a ship build (SHIP_BUILD defined).
	/// </summary>
	public static void LogNonShipbuild(string message, LogSeverity severity)
	{
#if !SHIP_BUILD
		Log(message, severity);
#endif
	}

	public static void Assert(bool condition)
	{
		Assert(condition, string.Empty);
	}

	/// <summary>
	/// A failed assertion is logged as an error; the game goes on.
	/// </summary>
	public static void Assert(bool condition, string message)
	{
		if (!condition)
			Log("Assertion failed " + message, LogSeverity.ERROR);
	}
}
