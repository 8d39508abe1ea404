/// <summary>
/// Fourteen artifact categories valued 0 to 13, with ALL and ALL_MULTI entries beside the specific
/// kinds.
/// </summary>
public enum ArtifactCategory
{
	WEAPON = 0,
	ARMOR = 1,
	JEWELRY = 2,
	PAINTING = 3,
	LEGENDARY = 4,
	POTTERY = 5,
	STATUE = 6,
	TOOL = 7,
	BOOK = 8,
	INSTRUMENT = 9,
	EQUIPMENT = 10,
	ALL = 11,
	ALL_MULTI = 12,
	FRAGMENT = 13,
}
