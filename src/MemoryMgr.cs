using System;
using System.Diagnostics;

/// <summary>
/// The memory the process uses, counted in pages as the kernel counts it.
/// </summary>
public static class MemoryMgr
{
	public static int GetUsedMemory()
	{
		using (Process process = Process.GetCurrentProcess())
		{
			return (int)(process.WorkingSet64 / GetPageSize());
		}
	}

	public static int GetPageSize()
	{
		return Environment.SystemPageSize;
	}
}
