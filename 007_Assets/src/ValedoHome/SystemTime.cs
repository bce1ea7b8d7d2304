using System.Diagnostics;

namespace ValedoHome
{
	/// <summary>
	/// Wall-clock seconds since start, for timing work.
	/// </summary>
	public static class SystemTime
	{
		/// <summary>
		/// Starts when the class is first used and runs independently of Unity's time scale and
		/// pause.
		/// </summary>
		private static Stopwatch ms_stopwatch = Stopwatch.StartNew();

		public static double time
		{
			get { return ms_stopwatch.Elapsed.TotalSeconds; }
		}
	}
}
