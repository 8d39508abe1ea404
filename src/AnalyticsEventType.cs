/// <summary>
/// Two analytics event kinds, Editor and Device, which IAnalyticsCall.ToURLString takes as its
/// argument.
/// </summary>
public enum AnalyticsEventType
{
	Editor = 0,
	Device = 1,
}
