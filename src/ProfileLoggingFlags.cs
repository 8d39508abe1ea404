using System;

/// <summary>
/// Where a ScopeProfiler's timing goes: the game's debug log (Dbat), the Unity console, the HUD.
/// </summary>
[Flags]
public enum ProfileLoggingFlags
{
	None = 0,
	Dbat = 1,
	Unity = 2,
	Hud = 4,
}
