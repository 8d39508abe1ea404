/// <summary>
/// Pairs a success flag with a retry count for one automation function result.
/// </summary>
public struct AutomationFunctionResult
{
	public bool m_success;
	public int m_retries;
}
