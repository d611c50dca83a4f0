// Stand-in for Unity's Camera: holds the field of view, the per-layer cull distances and the
// target texture that the code sets; Camera.main is the first active, enabled camera tagged
// "MainCamera". Nothing is rendered: Render() draws nothing into the target texture.
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public static Camera main
		{
			get
			{
				foreach (Camera camera in Object.FindObjectsOfType<Camera>())
				{
					if (camera.isActiveAndEnabled && camera.gameObject.tag == "MainCamera")
						return camera;
				}
				return null;
			}
		}

		public float fieldOfView { get; set; } = 60f;

		public float[] layerCullDistances { get; set; } = new float[32];

		public bool layerCullSpherical { get; set; }

		public RenderTexture targetTexture { get; set; }

		public void Render()
		{
		}
	}
}
