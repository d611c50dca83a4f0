// Stand-in for Unity's ParticleSystem: a system plays for its duration from Play() (it does not
// loop) and keeps the particles that Emit() makes, each living startLifetime seconds of game time.
// Nothing is simulated or drawn: a playing system emits nothing by itself and particles stay
// where they are put; Simulate() only clears the particles when asked to restart.
using System.Collections.Generic;

namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public struct Particle
		{
			internal float birthTime;

			public Vector3 position { get; set; }

			public float startLifetime { get; set; }

			public float lifetime { get; set; }

			public uint randomSeed { get; set; }
		}

		private static readonly System.Random seeds = new System.Random();

		private readonly List<Particle> particles = new List<Particle>();
		private bool playing;
		private float playStartTime;

		public float duration { get; } = 5f;

		public float emissionRate { get; set; } = 10f;

		public float startLifetime { get; } = 5f;

		public float startSpeed { get; set; } = 5f;

		public bool isPlaying
		{
			get { return playing && Time.time < playStartTime + duration; }
		}

		public int particleCount
		{
			get
			{
				particles.RemoveAll(p => Time.time >= p.birthTime + p.startLifetime);
				return particles.Count;
			}
		}

		public void Play(bool withChildren = true)
		{
			playing = true;
			playStartTime = Time.time;
		}

		public void Stop(bool withChildren = true)
		{
			playing = false;
		}

		public void Clear(bool withChildren = true)
		{
			particles.Clear();
		}

		public void Simulate(float t, bool withChildren, bool restart)
		{
			if (restart)
				Clear();
		}

		public bool IsAlive(bool withChildren)
		{
			return isPlaying || particleCount > 0;
		}

		public void Emit(int count)
		{
			for (int i = 0; i < count; i++)
			{
				Particle particle = new Particle();
				particle.birthTime = Time.time;
				particle.startLifetime = startLifetime;
				particle.randomSeed = (uint)seeds.Next();
				particles.Add(particle);
			}
		}

		public int GetParticles(Particle[] buffer)
		{
			int count = Mathf.Min(particleCount, buffer.Length);
			for (int i = 0; i < count; i++)
			{
				Particle particle = particles[i];
				particle.lifetime = particle.birthTime + particle.startLifetime - Time.time;
				buffer[i] = particle;
			}
			return count;
		}

		public void SetParticles(Particle[] buffer, int size)
		{
			particles.Clear();
			for (int i = 0; i < size; i++)
			{
				Particle particle = buffer[i];
				particle.birthTime = Time.time - (particle.startLifetime - particle.lifetime);
				particles.Add(particle);
			}
		}
	}
}
