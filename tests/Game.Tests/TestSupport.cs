using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world, as the engine is: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Collects the log lines written while it is open.
/// </summary>
public sealed class LogCapture : IDisposable
{
	public readonly List<(LogType type, string text)> Lines = new List<(LogType, string)>();

	public LogCapture()
	{
		Application.logMessageReceived += OnLog;
	}

	void OnLog(string condition, string stackTrace, LogType type)
	{
		lock (Lines)
			Lines.Add((type, condition));
	}

	public int Count(LogType type, string part)
	{
		lock (Lines)
			return Lines.Count(l => l.type == type && l.text.Contains(part));
	}

	public void Dispose()
	{
		Application.logMessageReceived -= OnLog;
	}
}
