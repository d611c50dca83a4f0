// Stand-in for Unity's AsyncOperation, ResourceRequest and AssetBundleRequest: handles that the engine
// loop marks done at the end of a frame (a level load's a frame later); a coroutine that yields one
// resumes once isDone.
namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
		/// <summary>Kept for the caller; the stand-in completes operations in the order they started.</summary>
		public int priority { get; set; }

		internal AsyncOperation() { }
	}

	public class ResourceRequest : AsyncOperation
	{
		public Object asset { get; internal set; }

		internal ResourceRequest() { }
	}

	public class AssetBundleRequest : AsyncOperation
	{
		/// <summary>No bundle holds assets here: always null.</summary>
		public Object asset { get; }

		internal AssetBundleRequest() { }
	}
}
