// Stand-in for Unity's Profiler: the managed heap in use stands for the Mono heap.
using System;

namespace UnityEngine
{
	public static class Profiler
	{
		public static uint GetMonoUsedSize()
		{
			return (uint)GC.GetTotalMemory(false);
		}
	}
}
