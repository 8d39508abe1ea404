/// <summary>
/// Advisor priorities stored as short, rising from None 0 to High 4.
/// </summary>
public enum EAdvisorPriority : short
{
	None = 0,
	Hidden = 1,
	Low = 2,
	Normal = 3,
	High = 4,
}
