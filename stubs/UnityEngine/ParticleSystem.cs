// Part of the stand-in for the Unity engine: ParticleSystem, a data holder that keeps its settings and play state and draws nothing.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public bool enableEmission { get; set; } = true;
		public float emissionRate { get; set; } = 10f;
		public float startSize { get; set; } = 1f;
		public float startSpeed { get; set; } = 5f;
		public float startLifetime { get; set; } = 5f;
		public Color startColor { get; set; } = Color.white;
		public bool isPlaying { get; private set; }
		public float time { get; private set; }
		public int particleCount { get; private set; }

		public void Play() { Play(true); }
		public void Play(bool withChildren) { ForEach(withChildren, ps => ps.isPlaying = true); }
		public void Clear() { Clear(true); }
		public void Clear(bool withChildren) { ForEach(withChildren, ps => ps.particleCount = 0); }
		public void Emit(int count) { particleCount += count; }
		public void Simulate(float t) { Simulate(t, true, true); }
		// Like Unity, simulating pauses the system; restart starts its time again from zero.
		public void Simulate(float t, bool withChildren, bool restart)
		{
			ForEach(withChildren, ps =>
			{
				if (restart) { ps.time = 0f; ps.particleCount = 0; }
				ps.time += t;
				ps.isPlaying = false;
			});
		}

		void ForEach(bool withChildren, System.Action<ParticleSystem> action)
		{
			if (!withChildren) { action(this); return; }
			foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true)) action(ps);
		}
	}
}
