/// <summary>
/// Eight profiling categories, None as 0 through Binary as 7, each pinned to an explicit integer.
/// </summary>
public enum ProfileCategory
{
    None = 0,
    General = 1,
    Network = 2,
    Serialization = 3,
    MessageProcessing = 4,
    GamePlay = 5,
    Graphics = 6,
    Binary = 7,
}
