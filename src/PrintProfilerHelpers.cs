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
			// Arguments are swapped so the longest Duration comes first.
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
				string text = stringBuilder.ToString();
				while (text.Length > 1000)
				{
					// Searches back from index 999, so each chunk ends before a line break and
					// stays under 1000 characters; starting the rest at num + 1 drops that break.
					int num = text.LastIndexOf('\n', 999);
					Debug.Log(text.Substring(0, num));
					text = text.Substring(num + 1);
				}
				Debug.Log(text);
			}
			else
			{
				Debug.Log(stringBuilder);
			}
		}
		catch (Exception exception)
		{
			Debug.LogException(exception);
		}
	}
}
