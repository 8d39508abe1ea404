using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world, as the engine is: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Frames
{
	/// <summary>
	/// Steps frames of 1/30 s until the condition holds, giving other threads real time between
	/// frames; false when the real time runs out first.
	/// </summary>
	public static bool RunUntil(Func<bool> condition, double realSeconds = 10)
	{
		var clock = System.Diagnostics.Stopwatch.StartNew();
		while (!condition())
		{
			if (clock.Elapsed.TotalSeconds > realSeconds)
				return false;
			Engine.Step(1f / 30f);
			System.Threading.Thread.Sleep(2);
		}
		return true;
	}

	public static void Run(float seconds)
	{
		for (float end = Time.time + seconds; Time.time < end - 0.001f;)
			Engine.Step(1f / 30f);
	}
}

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
