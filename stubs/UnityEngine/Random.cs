// Part of the stand-in for the Unity engine: UnityEngine.Random.
namespace UnityEngine
{
	public static class Random
	{
		static System.Random s_random = new System.Random();
		static int s_seed;

		public static int seed { get { return s_seed; } set { InitState(value); } }
		public static void InitState(int seed) { s_seed = seed; s_random = new System.Random(seed); }

		public static float value { get { return (float)s_random.NextDouble(); } }
		/// <summary>
		/// Unity's float Range and value can return max itself; here NextDouble stays below 1, so
		/// max is never reached.
		/// </summary>
		public static float Range(float min, float max) { return min + (float)s_random.NextDouble() * (max - min); }
		public static int Range(int min, int max) { return max <= min ? min : s_random.Next(min, max); }
		public static Vector3 onUnitSphere { get { var v = new Vector3(Gauss(), Gauss(), Gauss()); return v.sqrMagnitude > 0f ? v.normalized : Vector3.up; } }
		public static Vector3 insideUnitSphere { get { return onUnitSphere * Mathf.Pow(value, 1f / 3f); } }
		public static Vector2 insideUnitCircle { get { float a = Range(0f, 2f * Mathf.PI), r = Mathf.Sqrt(value); return new Vector2(Mathf.Cos(a) * r, Mathf.Sin(a) * r); } }
		public static Quaternion rotation { get { return Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f)); } }
		static float Gauss() { return Mathf.Sqrt(-2f * Mathf.Log(1f - value)) * Mathf.Cos(2f * Mathf.PI * value); }
	}
}
