/// <summary>
/// Sixteen condition identifiers valued 0 to 15, covering purchases, expiries, battles, logins,
/// artifacts, walls, crowns and upgrade lengths; None is 15, not 0.
/// </summary>
public enum ConditionalID
{
	SalePurchased = 0,
	PackagePurchased = 1,
	SaleExpired = 2,
	PackageExpired = 3,
	BadBattle = 4,
	BadBattleWar = 5,
	Login = 6,
	LastLogin = 7,
	EventTier = 8,
	ArtifactQuality = 9,
	ArtifactModifierLevel = 10,
	BuildingWall = 11,
	MinCrownThreshold = 12,
	BuildingUpgradeLength = 13,
	ResearchUpgradeLength = 14,
	None = 15,
}
