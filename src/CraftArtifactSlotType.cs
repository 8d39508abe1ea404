/// <summary>
/// Three artifact crafting slot kinds, Single, Multi and Video, valued 0 to 2.
/// </summary>
public enum CraftArtifactSlotType
{
	Single = 0,
	Multi = 1,
	Video = 2,
}
