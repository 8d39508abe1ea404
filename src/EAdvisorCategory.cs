/// <summary>
/// Advisor categories with None as 0, then Economy, Army, Defenses and Techs.
/// </summary>
public enum EAdvisorCategory
{
	None = 0,
	Economy = 1,
	Army = 2,
	Defenses = 3,
	Techs = 4,
}
