// Stand-in for Unity's physics: Physics.Raycast, RaycastHit, Rigidbody and Collider. There is no
// physics world: a ray hits nothing, and a Rigidbody's Sleep and WakeUp change nothing.
namespace UnityEngine
{
	public static class Physics
	{
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = default(RaycastHit);
			return false;
		}
	}

	public struct RaycastHit
	{
		public Vector3 point { get; }
	}

	public class Rigidbody : Component
	{
		public void Sleep()
		{
		}

		public void WakeUp()
		{
		}
	}

	public class Collider : Component
	{
	}
}
