/*
 * Turns this transform gradually toward target each frame.
 */
using UnityEngine;

public class LookAt : MonoBehaviour_CustomBase
{
	public Transform			target;
	public bool					keepVectorUp;
	public Vector3				vectorUp = Vector3.up;
	public float				lerpCoef = 1f;

	private void Update()
	{
		Vector3 normalLook = target.position - _transform.position;
		if(keepVectorUp)
			normalLook = Vector3.ProjectOnPlane(normalLook, vectorUp);

		// A zero vector has no direction to face, e.g. when the target sits directly along
		// vectorUp, so the rotation is left unchanged.
		if(normalLook != Vector3.zero)
			_transform.rotation = Quaternion.Slerp(_transform.rotation, Quaternion.LookRotation (normalLook), Time.deltaTime * lerpCoef);
	}
}
