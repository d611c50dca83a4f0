// Stand-in for Unity's RenderSettings, FogMode, LightmapSettings and LightmapData: hold the fog,
// ambient light, skybox and lightmaps that the code sets and reads. Nothing is rendered with
// them.
namespace UnityEngine
{
	public static class RenderSettings
	{
		public static bool fog { get; set; }

		public static Color fogColor { get; set; }

		public static float fogDensity { get; set; }

		public static float fogStartDistance { get; set; }

		public static float fogEndDistance { get; set; }

		public static FogMode fogMode { get; set; }

		public static Color ambientLight { get; set; }

		public static float haloStrength { get; set; }

		public static float flareStrength { get; set; }

		public static Material skybox { get; set; }
	}

	public enum FogMode
	{
	}

	public static class LightmapSettings
	{
		public static LightmapData[] lightmaps { get; set; } = new LightmapData[0];
	}

	public class LightmapData
	{
	}
}
