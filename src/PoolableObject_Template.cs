/*
 * Skeleton subclass whose overrides only forward to PoolableObject; subclasses add their own reset
 * steps around these calls.
 */
using UnityEngine;

public class PoolableObject_Template : PoolableObject
{ 
	public override void Init (string __gameObjectReferencedName)
	{
		base.Init (__gameObjectReferencedName);
	}

	public override void Activate ()
	{
		base.Activate ();
	}
	
	public override void Desactivate ()
	{
		base.Desactivate ();
	}
}
