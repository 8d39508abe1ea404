/// <summary>
/// Helicopter modes: None, Attack, and three support mixes of transport and heal.
/// </summary>
public enum EHelicopterMode
{
	None = 0,
	Attack = 1,
	SupportTransport = 2,
	SupportTransportHeal = 3,
	SupportHeal = 4,
}
