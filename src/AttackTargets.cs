/// <summary>
/// Holds three candidate target entities side by side: preferred, highValue and closest.
/// </summary>
public struct AttackTargets
{
	public EntityController preferred;
	public EntityController highValue;
	public EntityController closest;
}
