using System.Collections.Generic;

/// <summary>
/// Named samples timed across frames; ended samples are kept until the log is printed.
/// </summary>
public static class PrintProfiler
{
	private static readonly List<PrintProfileSample> s_samples = new List<PrintProfileSample>();

	public static PrintProfileSample BeginNamedSample(string name)
	{
		return new PrintProfileSample(name);
	}

	/// <summary>
	/// Ends and keeps the sample, and clears the caller's reference, so a sample ends once; a null
	/// sample is ignored.
	/// </summary>
	public static void EndNamedSample(ref PrintProfileSample sample)
	{
		if (sample == null)
			return;
		sample.End();
		s_samples.Add(sample);
		sample = null;
	}

	public static void PrintProfileLog(bool clear)
	{
		PrintProfilerHelpers.PrintProfileLog(s_samples);
		if (clear)
			s_samples.Clear();
	}
}
