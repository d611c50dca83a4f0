using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent (typeof (ParticleSystem))]
public class AutoDestructibleParticleSystem : PoolableObject {

    public override void Init(string __gameObjectReferencedName)
    {
        base.Init (__gameObjectReferencedName);
	}

	public override void Activate()
	{
		base.Activate();
		
        StartCoroutine("PlayParticleSystemAndWaitForItsDeath");
    }
	
	public override void Desactivate()
	{
        StopCoroutine("PlayParticleSystemAndWaitForItsDeath");
        _particleSystem.Stop(true);
        base.Desactivate();
    }

    /// <summary>
    /// Clearing then waiting two frames makes sure old particles are gone before replaying.
    /// </summary>
    protected IEnumerator PlayParticleSystemAndWaitForItsDeath()
    {
        _particleSystem.Stop(true);
        _particleSystem.Clear(true);
        // Wait for the particle system to clear
        yield return null;
        yield return null;

        // A tiny prewarm simulation restarts the system from its own seed before playing.
        _particleSystem.Simulate(0.005f, true, true);
        _particleSystem.Play(true);

        while (_particleSystem.IsAlive(true))
        {
            yield return null; // Do not treat the case where the particle system becomes not alive just at the right frame (It should not occur.)
        }

        // Returns to the pool when a manager exists; otherwise deactivates and destroys itself.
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
