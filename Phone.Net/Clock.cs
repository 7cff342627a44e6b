/*
 * Exposes the Windows high-resolution performance counter and its ticks-per-second frequency
 * through kernel32 imports.
 */
using System.Runtime.InteropServices;

namespace Phone.Net
{
	public static class Clock
	{
	  [DllImport("kernel32.dll")]
	  public static extern int QueryPerformanceFrequency(out long frequency);

	  [DllImport("kernel32.dll")]
	  public static extern int QueryPerformanceCounter(out long counter);
	}
}
