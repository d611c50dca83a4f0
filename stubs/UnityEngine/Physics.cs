// Stand-in for Unity's physics: Physics.Raycast, RaycastHit, Rigidbody and Collider. There is no
// physics world: a ray hits nothing, and a Rigidbody only records whether it was put to sleep.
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
		public Vector3 point { get; set; }
	}

	public class Rigidbody : Component
	{
		private bool sleeping;

		public void Sleep()
		{
			sleeping = true;
		}

		public void WakeUp()
		{
			sleeping = false;
		}
	}

	public class Collider : Component
	{
	}
}
