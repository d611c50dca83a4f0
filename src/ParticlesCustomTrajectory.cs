using UnityEngine;

[ExecuteInEditMode()]
public class ParticlesCustomTrajectory : MonoBehaviour {

	public ParticleSystem				particleSystemToUse;
	
	public Transform					startPoint;
	public Transform					endPoint;

	public float						offsetAmplitude = 1.0f;

	#region Monobehaviour
	/// <summary>
	/// Runs after the particle system's own update so the positions written here replace the
	/// simulated ones each frame.
	/// </summary>
	protected void LateUpdate()
	{
		if (particleSystemToUse == null)
		{
			// Assume that the ParticlesCustomTrajectory object has no ParticleSystem for updating its particles
			this.enabled = false;
			return;
		}

		// Get particles of the system
		if (particleSystemToUse.isPlaying && startPoint != null && endPoint != null)
		{
			Vector3 startPointPosition = startPoint.localPosition;
			Vector3 endPointPosition = endPoint.localPosition;
			// The global random state is saved here and restored after the loop, so per-particle
			// seeding leaves other users of Random unaffected.
			int tmpRandomSeed = Random.seed;

			ParticleSystem.Particle[] particles = new ParticleSystem.Particle[particleSystemToUse.particleCount];
			int numParticleAlive = particleSystemToUse.GetParticles(particles);
			for (int i = 0; i < numParticleAlive; i++)
			{
				// Seeding from the particle's own seed gives the same offset every frame, so each
				// particle keeps one stable wavy path.
				Random.seed = (int)particles[i].randomSeed;
				// Calculate the offset
				Vector2 offsetOnPlanePerpendicularToToApex = Random.insideUnitCircle * offsetAmplitude;
				
				// Calculate the easing position along the trajectory
				float halfTime = Mathf.InverseLerp(particles[i].startLifetime, 0f, particles[i].lifetime);
				// Progress runs 0 at birth to 1 at death; for example a 2 s particle with 0.5 s
				// left gives 0.75.
				float alphaPosition = EasingMethod(halfTime);
				// states the amplitude of the apex relatively to the orientation of the trajectory
				float alphaApexAmplitude = OffsetEasingMethod(alphaPosition < 0.5f ? 2 * alphaPosition : 2 *(1 - alphaPosition));
				particles[i].position = Vector3.Lerp(startPointPosition, endPointPosition, alphaPosition)
					+ Vector3.up * offsetOnPlanePerpendicularToToApex.y * alphaApexAmplitude + Vector3.right * offsetOnPlanePerpendicularToToApex.x * alphaApexAmplitude;
				
			}

			Random.seed = tmpRandomSeed;
			particleSystemToUse.SetParticles(particles, numParticleAlive);
		}
	}
	#endregion

	#region
	protected virtual float EasingMethod(float t)
	{
		return t;
	}

	protected virtual float OffsetEasingMethod(float t)
	{
		return Easing.Circular.easeOut(t);
	}
	#endregion
}
