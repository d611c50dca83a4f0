/*
 * Copies this component's fog, ambient light, halo, flare and skybox values into the global
 * RenderSettings when the scene starts. Fog is forced off whenever the PerformanceManager
 * singleton reports a low performance level, whatever the fog field says.
 */
using UnityEngine;

public class RenderSettingsPreset : MonoBehaviour
{
	public bool fog = false;
	public Color fogColor;
	public float fogDensity = 0f;
	public float fogStartDistance = 0f;
	public float fogEndDistance = 0f;
	public FogMode fogMode;
	public Color ambientLight;
	public float haloStrength;
	public float flareStrength;
	public Material skybox;

	void Start ()
	{
		RenderSettings.fog = Singleton<PerformanceManager>.Instance.HasLowPerfLevel() ? false : fog;
		RenderSettings.fogColor = fogColor;
		RenderSettings.fogDensity = fogDensity;
		RenderSettings.fogStartDistance = fogStartDistance;
		RenderSettings.fogEndDistance = fogEndDistance;
		RenderSettings.fogMode = fogMode;
		RenderSettings.ambientLight = ambientLight;
		RenderSettings.haloStrength = haloStrength;
		RenderSettings.flareStrength = flareStrength;
		RenderSettings.skybox = skybox;
	}
}
