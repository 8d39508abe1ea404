/// <summary>
/// Lists the icon kinds a guitar pick can show; GuitarPickController.InstantiateGuitarPick maps
/// each value to its own prefab and throws for any value not listed.
/// </summary>
public class GuitarPick
{
	public enum Icon
	{
		Gold,
		Food,
		Oil,
		Battle,
		Treasure,
		Colosseum,
		Terracotta,
		Age,
		Expansion,
		FTUE,
		Armory,
		University,
		Library,
		Emissary,
		League,
		Mercenary,
		RearmTrap,
		Brandenburg,
		Vault,
		Event_Ninja_Camp,
		Event_Present_Workshop,
		Event_Genghiskhan_Building,
		Event_French_Consulate,
		Expedition,
		Event_Zulu_Camp,
		Event_Night_Witch,
		AssignedGeneral,
		Loot,
		Hourglass,
		Mysterious_Fragment,
		Museum_Artifact_Upgrade,
		Crown,
		New_Treasure_Pass,
		Marco_Polo,
		Treasure_Pass,
		Video,
		Speed_Up,
		Rubies,
		Satellites,
		Lotus_Temple
	}
}
