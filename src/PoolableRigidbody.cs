using UnityEngine;
using System.Collections;

public class PoolableRigidbody : PoolableObject {
	
	public override void Init(string __gameObjectReferencedName)
	{
        base.Init(__gameObjectReferencedName);
        
        if(_rigidbody == null)
        {// Initialisation of the rigidbody component is done in MonoBehaviour_CustomBase
            Debug.LogError("PoolableObject(" + this.GetType().ToString() + ") " + this.name + " has no Rigidbody");
        }
	}
	
	public override void Activate()
	{
        base.Activate();

        //Reset the rigidbody to its default state
        if(_rigidbody != null)
        {
            // Held asleep for one frame after reuse, then woken by the coroutine.
            _rigidbody.Sleep();
            StartCoroutine("WakeRigidbodyUp_Coroutine");//Because the rigidbody makes strange perturbations when awaking inside an explosion 
        }
    }

    public override void Desactivate()
	{
        //Reset the rigidbody to its default state
        if(_rigidbody != null)
        {
            _rigidbody.Sleep();
            // Stopping the wake coroutine keeps a quickly released object from waking while
            // stored.
            StopCoroutine("WakeRigidbodyUp_Coroutine");
        }

        base.Desactivate();
    }
    protected IEnumerator WakeRigidbodyUp_Coroutine()
    {
        yield return null;
        this._rigidbody.WakeUp();
    }
}
