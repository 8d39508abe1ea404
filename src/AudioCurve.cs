/// <summary>
/// Three audio curve shapes, None, Linear and Exponential, valued 0 to 2.
/// </summary>
public enum AudioCurve
{
	None = 0,
	Linear = 1,
	Exponential = 2,
}
