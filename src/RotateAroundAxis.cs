/*
 * Spins the transform each frame at degreesPerSecond around axis, in local or world space.
 */
using UnityEngine;

public class RotateAroundAxis : MonoBehaviour_CustomBase {
	public float degreesPerSecond = 0f;
	public Vector3 axis = Vector3.zero;
	public bool rotateLocaly = true;

	public bool clampRotationSpeed = true;
	public float maxDegreesPerSecond = 360f;

	public void SetRotation(float rotationDegreesPerSecond, Vector3 rotationAxis) {
		// A zero axis is ignored, keeping the previous speed and axis; otherwise speed is clamped
		// to ±|maxDegreesPerSecond| when enabled and the axis is normalized.
		if(rotationAxis != Vector3.zero) {
			if(clampRotationSpeed) {
				degreesPerSecond = Mathf.Clamp(rotationDegreesPerSecond, -Mathf.Abs(maxDegreesPerSecond), Mathf.Abs(maxDegreesPerSecond));
			} else {
				degreesPerSecond = rotationDegreesPerSecond;
			}
			axis = rotationAxis.normalized;
		}
	}

	// Update is called once per frame
	protected void Update () {
		if(axis != Vector3.zero && degreesPerSecond != 0.0f) {
			_transform.Rotate(axis, Time.deltaTime * degreesPerSecond, rotateLocaly ? Space.Self : Space.World);
		}
	}
}
