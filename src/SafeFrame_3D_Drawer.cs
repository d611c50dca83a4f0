/*
 * Holds a distance and on/off flags for four aspect-ratio frames; the component also runs in edit
 * mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SafeFrame_3D_Drawer : MonoBehaviour_CustomBase 
{
	public float distanceFromComera = 10f;
	public bool display4_3 = true;
	public bool display3_2 = true;
	public bool display16_10 = true;
	public bool display16_9 = true;
}
