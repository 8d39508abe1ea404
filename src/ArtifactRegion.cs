/// <summary>
/// Five artifact regions valued 0 to 4, with ALL as 5.
/// </summary>
public enum ArtifactRegion
{
	MEDITERRANEAN = 0,
	ASIA = 1,
	AMERICAS = 2,
	EUROPEAN = 3,
	AFRICAN = 4,
	ALL = 5,
}
