/*
 * A no-op profiling scope: both the constructor and Dispose do nothing.
 */
using System;

namespace UnityEngine.Profiling
{
	public struct ProfilerSample : IDisposable
	{
		public ProfilerSample(string name)
		{
		}

		public void Dispose()
		{
		}
	}
}
