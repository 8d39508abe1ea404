/// <summary>
/// The game's tags, for the values the built code names; DEFAULT is what a missing tag reads as.
/// </summary>
public enum TagEnum
{
	DEFAULT,
	GEMS,
	ui_click,
}
