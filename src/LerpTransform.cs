/*
 * Places this transform between two stored local poses. Setting lerpValue clamps it to 0..1 and
 * immediately writes the interpolated local position and rotation. The context-menu entries copy
 * the current local pose into From or To and write either stored pose back, for setting up the two
 * ends in the editor.
 */
using UnityEngine;

public class LerpTransform : MonoBehaviour_CustomBase
{
	public Vector3			position_From;
	public Vector3			position_To;
	public Quaternion		rotation_From;
	public Quaternion		rotation_To;

	private float			_lerpValue; 
	public float			lerpValue
	{
		get { return _lerpValue; }
		set
		{
			_lerpValue = Mathf.Clamp01(value);

			_transform.localPosition = Vector3.Lerp(position_From,				position_To,				_lerpValue);
			// Slerp follows the shorter arc between the two rotations at a constant angular rate.
			_transform.localRotation = Quaternion.Slerp(rotation_From,			rotation_To,				_lerpValue);
		}
	}

	#region Editor
	#region lerpable params
	[ContextMenu ("Save current to From")]
	public void SaveCurrentToFrom()
	{
		position_From =					_transform.localPosition;
		rotation_From =					_transform.localRotation;
	}
	
	[ContextMenu ("Save current to To")]
	public void SaveCurrentToTo()
	{
		position_To =					_transform.localPosition;
		rotation_To =					_transform.localRotation;
	}

	[ContextMenu ("Load current to From")]
	public void LoadCurrentFromFrom()
	{
		_transform.localPosition =		position_From;
		_transform.localRotation =		rotation_From;
	}

	[ContextMenu ("Load current to To")]
	public void LoadCurrentFromTo()
	{
		_transform.localPosition =		position_To;
		_transform.localRotation =		rotation_To;
	}
	#endregion
	#endregion
}
