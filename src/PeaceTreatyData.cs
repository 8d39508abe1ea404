/// <summary>
/// Holds plain data for a peace treaty: its texts, its timings and a cost.
/// </summary>
public class PeaceTreatyData
{
    public TagEnum      id;
    public string       displayName;
    public string       description;
    public double       length;
    public double       cooldown;
    public TagEnum      costKey;
    public int          costAmount;
}
