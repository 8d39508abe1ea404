/// <summary>
/// Parameterless delegate signature that answers a yes-or-no question with a bool.
/// </summary>
public delegate bool CanDoDelegate();
