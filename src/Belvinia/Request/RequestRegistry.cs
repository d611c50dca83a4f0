using System.Collections.Generic;

namespace Belvinia.Request
{
	/// <summary>
	/// The requests sent and not yet cleared, so that the Controller can list and abort them.
	/// </summary>
	public static class RequestRegistry
	{
		private static readonly List<IRequest> requests = new List<IRequest>();

		public static IEnumerable<IRequest> Requests { get { return requests; } }

		public static void Add(IRequest request)
		{
			requests.Add(request);
		}

		public static void ClearFinished()
		{
			requests.RemoveAll(request => request.IsFinished);
		}

		/// <summary>
		/// Aborts every pending request (their callbacks never run) and empties the registry.
		/// </summary>
		public static void AbortAll()
		{
			foreach (IRequest request in requests.ToArray())
			{
				request.Abort();
			}
			requests.Clear();
		}
	}
}
