/// <summary>
/// Four touch-finger phases, Placed, Stationary, Moved and Lifted, valued 0 to 3.
/// </summary>
public enum FingerState
{
	Placed = 0,
	Stationary = 1,
	Moved = 2,
	Lifted = 3,
}
