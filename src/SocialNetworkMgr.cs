using System.Collections.Generic;

/// <summary>
/// The game's social network settings.
/// </summary>
public static class SocialNetworkMgr
{
	/// <summary>
	/// What the game asks Facebook for at login: to publish for the player.
	/// </summary>
	public static readonly List<string> FB_PERMISSIONS = new List<string> { "publish_actions" };
}
