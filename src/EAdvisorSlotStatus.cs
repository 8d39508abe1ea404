/// <summary>
/// Four advisor slot states, Normal, NeedAgeUp, FullyUpgraded and NeedLibrary, valued 0 to 3.
/// </summary>
public enum EAdvisorSlotStatus
{
	Normal = 0,
	NeedAgeUp = 1,
	FullyUpgraded = 2,
	NeedLibrary = 3,
}
