/// <summary>
/// The game's global settings and modes.
/// </summary>
public static class GlobalVars
{
	public static bool isInStreamingReplayMode = false;

	/// <summary>
	/// How long the loading window may stay up after leaving the world before it is an error.
	/// </summary>
	public static double LOADING_WIN_TIMEOUT_TIME_SECONDS = 30.0;

	public static bool ALLOW_SOFT_RESET_ON_LOADING_WIN_TIMEOUT = true;

	/// <summary>
	/// The last age; ages run from 0 to NUM_AGES.
	/// </summary>
	public const int NUM_AGES = 8;
}
