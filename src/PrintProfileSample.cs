using System.Diagnostics;

/// <summary>
/// One named, timed sample of the print profiler; Duration is in milliseconds once ended.
/// </summary>
public class PrintProfileSample
{
	public readonly string Name;
	public double Duration;
	private readonly Stopwatch m_watch = Stopwatch.StartNew();

	public PrintProfileSample(string name)
	{
		Name = name;
	}

	public void End()
	{
		m_watch.Stop();
		Duration = m_watch.Elapsed.TotalMilliseconds;
	}

	public static string GetLogHeader()
	{
		return "[PROFILE] Duration (ms)\tSample";
	}

	public string GetLogOutput()
	{
		return string.Format("[PROFILE] {0,12:F1}\t{1}", Duration, Name);
	}
}
