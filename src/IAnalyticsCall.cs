/// <summary>
/// Analytics call holding named string parameters and overrides, which can be sent or rendered as a
/// URL string per event type.
/// </summary>
public interface IAnalyticsCall
{
	string this[string parameter] { get; set; }

	void SetOverride(string key, string value);
	void RemoveOverride(string key);
	void Send(bool immediate, bool printEvent, bool sendingMultiple = false);
	string ToURLString(AnalyticsEventType type);
}
