/*
 * Formats profile samples into a text table, slowest first, and writes it to the Unity log,
 * splitting it into chunks under 1000 characters on Android. Any exception is logged rather than
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class PrintProfilerHelpers
{
	public static void PrintProfileLog(List<PrintProfileSample> samples)
	{
		try
		{
			// Sorting a copy leaves the caller's list in its original order.
			samples = new List<PrintProfileSample>(samples);
			// Comparing y to x gives descending order, so durations 2, 5, 3 print as 5, 3, 2.
			samples.Sort((PrintProfileSample x, PrintProfileSample y) => y.Duration.CompareTo(x.Duration));
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendLine("[PROFILE] Profile Log");
			stringBuilder.AppendLine("[PROFILE] ---------------------------------------------------------------------");
			stringBuilder.AppendLine(PrintProfileSample.GetLogHeader());
			stringBuilder.AppendLine("[PROFILE] ---------------------------------------------------------------------");
			foreach (PrintProfileSample printProfileSample in samples)
			{
				stringBuilder.AppendLine(printProfileSample.GetLogOutput());
			}
			stringBuilder.AppendLine("[PROFILE] ---------------------------------------------------------------------");
			if (Application.platform == RuntimePlatform.Android)
			{
				string log = stringBuilder.ToString();
				// Loops until the remaining text fits in a single Debug.Log call.
				while (log.Length > 1000)
				{
					// Searches back from index 999, so each chunk ends before a line break and
					// stays under 1000 characters; starting the rest at lineEnd + 1 drops that break.
					int lineEnd = log.LastIndexOf('\n', 999);
					Debug.Log(log.Substring(0, lineEnd));
					log = log.Substring(lineEnd + 1);
				}
				Debug.Log(log);
			}
			else
			{
				Debug.Log(stringBuilder);
			}
		}
		catch (Exception exception)
		{
			// A null samples list throws in the list copy and is reported here instead of reaching
			// the caller.
			Debug.LogException(exception);
		}
	}
}
