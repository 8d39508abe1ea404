/// <summary>
/// Alliance member ranks with numeric values, from ALLY 0 up to LEADER 3.
/// </summary>
public enum AllianceRank
{
	ALLY = 0,
	COUNCIL = 1,
	COLEADER = 2,
	LEADER = 3,
}
