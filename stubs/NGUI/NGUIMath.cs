// Stand-in for NGUI's NGUIMath.OverlayPosition, as GachaPanel and GameplayTrialEndScreen call it: places
// a transform over another one. With no renderer there is no camera projection here, so both are taken as
// seen by the same camera and the transform is moved to the target's world position.
using UnityEngine;

public static class NGUIMath
{
	public static void OverlayPosition(Transform trans, Transform target)
	{
		trans.position = target.position;
	}
}
