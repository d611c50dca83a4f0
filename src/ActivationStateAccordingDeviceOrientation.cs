/*
 * Shows one of two lists of game objects depending on whether the device is held in landscape or
 * portrait. Start applies the current orientation once. Update polls Input.deviceOrientation every
 * frame and calls AdaptRotation only when the reading has changed and also differs from the
 * orientation last applied. AdaptRotation hides every list whose use flag is set, then activates
 * the list for the new orientation. Face up, face down and unknown readings leave the objects as
 * they are.
 */
using UnityEngine;
using System.Collections.Generic;

public class ActivationStateAccordingDeviceOrientation : MonoBehaviour_CustomBase 
{		
	protected DeviceOrientation lastDeviceOrientationDetected;
	/// <summary>
	/// Written by SetActiveObjects only when its list is enabled, so an orientation whose flag is
	/// off never counts as applied.
	/// </summary>
	public DeviceOrientation lastDeviceOrientationUsed;
	public bool useLandscape = false;
	public List<GameObject> objectsList_LandScape;
	public bool usePortrait = false;
	public List<GameObject> objectsList_Portrait;

	public void Start ()
	{
		AdaptRotation();
	}
	
	public void Update ()
	{
		if (Input.deviceOrientation != lastDeviceOrientationDetected)
		{
			lastDeviceOrientationDetected = Input.deviceOrientation;
			
			// Going back to the orientation already shown skips the rebuild, e.g. Portrait, then
			// FaceUp, then Portrait, because FaceUp never changes this field.
			if (Input.deviceOrientation != lastDeviceOrientationUsed)
			{
				AdaptRotation();
			}
		}
	}

	public void AdaptRotation ()
	{
		switch (Input.deviceOrientation)
		{
		case DeviceOrientation.FaceDown : 
		{
			break;
		}
		case DeviceOrientation.FaceUp : 
		{
			break;
		}
		case DeviceOrientation.Unknown : 
		{
			break;
		}
		case DeviceOrientation.LandscapeLeft :
		{
			// Hides both enabled lists before showing the landscape set.
			if (useLandscape)
			{
				DesactivateAllObjects();
			}

			SetActiveObjects(useLandscape, objectsList_LandScape);
			break;
		}
		case DeviceOrientation.LandscapeRight :
		{
			if (useLandscape)
			{
				DesactivateAllObjects();
			}

			SetActiveObjects(useLandscape, objectsList_LandScape);
			break;
		}
		case DeviceOrientation.Portrait :
		{
			if (usePortrait)
			{
				DesactivateAllObjects();
			}

			SetActiveObjects(usePortrait, objectsList_Portrait);
			break;
		}
		case DeviceOrientation.PortraitUpsideDown :
		{
			if (usePortrait)
			{
				DesactivateAllObjects();
			}

			SetActiveObjects(usePortrait, objectsList_Portrait);
			break;
		}
		}
	}

	public void DesactivateAllObjects ()
	{
		SetActiveObjects (useLandscape, objectsList_LandScape, false);
		SetActiveObjects (usePortrait, objectsList_Portrait, false);
	}

	public void SetActiveObjects (bool doIt, List<GameObject> objectsToActivate, bool newActiveState = true)
	{
		if (doIt)
		{
			lastDeviceOrientationUsed = Input.deviceOrientation;
			
			for (int i = 0; i < objectsToActivate.Count; i++)
			{
				objectsToActivate[i].SetActive(newActiveState);
			}
		}
	}
}
