/// <summary>
/// One expedition reward given as a tag key, a FuzzedInt amount and a level.
/// </summary>
public struct ExpeditionReward
{
	public TagEnum Key;
	public FuzzedInt Amount;
	public int Level;
}
