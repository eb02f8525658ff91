using System.Diagnostics;

namespace live2d
{
	internal class UtSystem
	{
		private static readonly Stopwatch clock = Stopwatch.StartNew();

		/// <summary>
		/// Milliseconds from a monotonic clock, counted from the first use.
		/// </summary>
		internal static long getUserTimeMSec()
		{
			return clock.ElapsedMilliseconds;
		}
	}
}
