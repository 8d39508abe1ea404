/// <summary>
/// Artifact quality grades from TATTERED 0 to PRISTINE 5, with ALL as 6.
/// </summary>
public enum ArtifactQuality
{
	TATTERED = 0,
	STANDARD = 1,
	REMARKABLE = 2,
	EXCEPTIONAL = 3,
	IMMACULATE = 4,
	PRISTINE = 5,
	ALL = 6,
}
