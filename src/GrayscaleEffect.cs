using UnityEngine;

/// <summary>
/// Camera effect that turns the picture grey by effectAmount (0 in colour, 1 fully grey). The
/// engine's renderer is not here, so nothing draws the blend: the amount is only kept.
/// </summary>
public class GrayscaleEffect : MonoBehaviour
{
	[Range(0f, 1f)]
	public float effectAmount = 0f;
}
