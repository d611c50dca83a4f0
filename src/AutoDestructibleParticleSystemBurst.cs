/*
 * Plays a list of particle systems as one-shot bursts and then hands the object back once every
 * system has died. Activate starts the coroutine, which stops and clears each system, waits two
 * frames, emits each system's count and polls until none is alive. It then returns the object to
 * the pool manager, or, with no manager, deactivates and destroys it. Desactivate stops the same
 * coroutine by name and halts every system, so an object returned early never emits again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class AutoDestructibleParticleSystemBurst : PoolableObject {

    public List<ParticleSystem> particleSystems;

    /// <summary>
    /// Parallel to particleSystems: entry i is emitted by system i, and entries or systems past the
    /// shorter of the two lengths are skipped.
    /// </summary>
    public int[] numberOfParticlesInBurst;
    public void SetSpeedOfParticles(float particleSpeed)
    {
        for (int psIndex = 0; psIndex < particleSystems.Count; psIndex++)
        {
            ParticleSystem ps = particleSystems[psIndex];
            // Sets the start speed for particles emitted from now on, so call it before Activate
            // for it to affect the burst.
            ps.startSpeed = particleSpeed;
        }
    }
    public void SetTotalNumberOfParticlesInBurst(int numberOfParticles)
    {
        // Integer division drops the remainder: 10 particles over 3 emitters gives 3 each, 9 in
        // total. The list must be non-empty.
        int numberOfParticlesPerEmitter = numberOfParticles / particleSystems.Count;

        numberOfParticlesInBurst = new int[particleSystems.Count];

        for (int psIndex = 0; psIndex < particleSystems.Count; psIndex++)
        {
            numberOfParticlesInBurst[psIndex] = numberOfParticlesPerEmitter;
        }
    }
    public void SetNumberOfParticlesInBurstPerEmitter(int numberOfParticles)
    {
        numberOfParticlesInBurst = new int[particleSystems.Count];

        for (int psIndex = 0; psIndex < particleSystems.Count; psIndex++)
        {
            numberOfParticlesInBurst[psIndex] = numberOfParticles;
        }
    }

    public override void Init(string __gameObjectReferencedName)
    {
        base.Init(__gameObjectReferencedName);
    }

    public override void Activate()
    {
        base.Activate();

        StartCoroutine("PlayParticleSystemAndWaitForItsDeath");
    }

    public override void Desactivate()
    {
        // Stopping by name works because Activate started the coroutine by the same string.
        StopCoroutine("PlayParticleSystemAndWaitForItsDeath");
        for (int psIndex = 0; psIndex < particleSystems.Count; psIndex++)
        {
            ParticleSystem ps = particleSystems[psIndex];
            ps.Stop(true);
        }
        base.Desactivate();
    }

    protected IEnumerator PlayParticleSystemAndWaitForItsDeath()
    {
        for (int particleSystemIndex = 0; particleSystemIndex < particleSystems.Count; particleSystemIndex++)
        {
            ParticleSystem ps = particleSystems[particleSystemIndex];
            ps.Stop(true);
            ps.Clear(true);
        }
        // Wait for the particle system to clear
        yield return null;
        yield return null;

        for (int particleSystemIndex = 0; particleSystemIndex< particleSystems.Count &&  particleSystemIndex < numberOfParticlesInBurst.Length; particleSystemIndex++)
		{
			ParticleSystem ps = particleSystems[particleSystemIndex];
            ps.Emit(numberOfParticlesInBurst[particleSystemIndex]);
        }

        // IsAlive(true) includes child systems, so the loop ends only when every system and its
        // children have no live particles.
        while (particleSystems.Any(ps => {return ps.IsAlive(true);}))
        {
            yield return null; // Do not treat the case where the particle system becomes not alive just at the right frame (It should not occur.)
        }

        if (GameObjectPoolManager.manager != null)
        {
            GameObjectPoolManager.manager.DestroyGameObject(this._gameObject);
        }
        else
        {
            Desactivate(); // To come back to the default state of the object if this object is used outside of a pool
            Destroy(this._gameObject);
        }
    }
}
